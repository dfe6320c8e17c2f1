/*
 * Builds the detail page for one abteilungItem. The record is requested by its detailonr and
 * onrgnr, and only when exactly one record comes back is the page assembled on the main thread:
 * action bar buttons, header, an HTML text block, a contact block, a placeholder for persons,
 * optional extra HTML and a map. The linked persons are then fetched on the loading thread and put
 * into that placeholder by a second main-thread callback. Tapping a person switches to the person
 * view, and getOnMapClickData turns the loaded coordinates into one pin.
 */
using System;
using System.Collections.Generic;
using Gem2Go.views;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;
using System.Linq;

namespace Gem2Go.views
{
    public class abteilungDetailView : MasterDetailView
    {
        /// <summary>
        /// The converter is sized to the list-image width and height from LayoutSettings.
        /// </summary>
        private ImageSourceValueConverter imageSrcConverter;
        /// <summary>
        /// Stays null until loadDetailData has parsed a record; getOnMapClickData depends on this
        /// to return null before then.
        /// </summary>
        private abteilungItem itemData { get; set; }

        public abteilungDetailView()
            : base()
        {
            this.imageSrcConverter = new ImageSourceValueConverter()
            {
                PreferedWidth = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage),
                PreferedHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListImage)
            };
            this.itemData = null;
        }

        /// <summary>
        /// Acts only on list taps: the tapped row's item must be an itemBase and is passed as the
        /// source of a GenericView switch with the given function.
        /// </summary>
        protected virtual void DoSwitchContent(Object sender, EventArgs e, Gem2GoHttpConnection.Gem2GoFunktion fnkt)
        {
            if (e is ItemTappedEventArgs)
            {
                this.OnSwitchContent(sender, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = fnkt, SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item });
            }
        }

        /// <summary>
        /// Returns null before loading; afterwards returns one pin with the item's coordinates and
        /// title.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            if (this.itemData == null) return null;

            mapViewData data = new mapViewData() { Pins = new System.Collections.Generic.List<mapViewDataPin>() };

            data.Pins.Add(new mapViewDataPin()
            {
                Latitude = this.itemData.Latitude,
                Longitude = this.itemData.Longitude,
                PinTitle = this.itemData.Title
            });

            return data;
        }

        /// <summary>
        /// Both requests block with .Result on the calling thread, while every view change is
        /// posted to the main thread.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
        {
            var abteilunglist = connection.getDataList<jsonAbteilungListItem>(data.Funktion.ToString(),
                new KeyValuePair<String, String>("detailonr", data.DetailOnr.ToString()), new KeyValuePair<String, String>("onrgnr", data.DetailOnrGnr.ToString())).Result;

            // A missing result or any count other than one leaves the page empty, and the person
            // request is not made.
            if (abteilunglist != null && abteilunglist.Count == 1)
            {
                // These are declared outside the callbacks so the later person-list callback can
                // reach the list view, its container and the hidden separator created in the first
                // callback.
                StackLayout slPerson = null;
                ListView lvPersons = null;
                View personLine = null;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // needLine records whether a section has already been added, so that a
                    // separator line goes only between sections and never before the first one.
                    bool needLine = false;
                    this.itemData = new abteilungItem();
                    this.itemData.loadFromJson(connection.Gnr, false, abteilunglist[0]);

                    if (!String.IsNullOrEmpty(this.itemData.Tel))
                    {
                        this.addActionBarItem(ActionType.Telefon, new ContactData() { Telefon1 = this.itemData.Tel }, null);
                    }
                    if (!String.IsNullOrEmpty(this.itemData.Email))
                    {
                        this.addActionBarItem(ActionType.Mail, new ContactData() { EMail = this.itemData.Email }, null);
                    }
                    // The contact button needs a title and at least a phone number or an e-mail
                    // address; phone and mail buttons are added independently before it.
                    if (!String.IsNullOrEmpty(this.itemData.Title) &&
                        (!String.IsNullOrEmpty(this.itemData.Tel) || !String.IsNullOrEmpty(this.itemData.Email))
                        )
                    {
                        this.addActionBarItem(ActionType.Contact, new ContactData()
                        {
                            Nachname = this.itemData.Title,
                            Telefon1 = this.itemData.Tel,
                            Strasse = this.itemData.Strasse,
                            Hausnummer = this.itemData.HNr,
                            Plz = this.itemData.Plz,
                            Ort = this.itemData.Ort,
                            EMail = this.itemData.Email
                        }, null);
                    }



                    // The fourth argument is true only when none of the action bar items above
                    // were added.
                    this.LoadStartElements(this.itemData.Foto, this.itemData.Title, null,
                        !this.hasActionBarItems(), false);
                    this.addActionsGrid();

                    // This block is entered if any of the three fields is non-empty. A
                    // whitespace-only Amtsgebaeude or Zimmer enters it but adds nothing below.
                    if (!String.IsNullOrEmpty(this.itemData.Text) ||
                        !String.IsNullOrEmpty(this.itemData.Zimmer) ||
                        !String.IsNullOrEmpty(this.itemData.Amtsgebaeude))
                    {
                        if (needLine) this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        needLine = true;

                        WebViewRender web = new WebViewRender();
                        string html = this.itemData.Text;


                        if (!String.IsNullOrWhiteSpace(this.itemData.Amtsgebaeude))
                        {
                            // Each extra part is prefixed by a line break only when something
                            // precedes it. For example, an empty Text with Amtsgebaeude "A" and
                            // Zimmer "12" gives "<b>{AmtsgebaeudeUe}:</b> A<br
                            // /><b>{lblZimmer}:</b> 12".
                            html += (!String.IsNullOrEmpty(html) ? "<br />" : "") +
                                "<b>" + this.itemData.AmtsgebaeudeUe + ":</b> " + this.itemData.Amtsgebaeude;
                        }
                        if (!String.IsNullOrWhiteSpace(this.itemData.Zimmer))
                        {
                            html += (!String.IsNullOrEmpty(html) ? "<br />" : "") +
                                "<b>" + AppResourceTexts.lblZimmer + ":</b> " + this.itemData.Zimmer;
                        }

                        web.HtmlBodyContent = html;
                        this.addContainer(ContainerType.FullWidth, web);

                    }

                    StackLayout cb = this.addContactBlock(AppResourceTexts.contactAdress, new MasterDetailView.ContactBlockData()
                    {
                        Plz = this.itemData.Plz,
                        Ort = this.itemData.Ort,
                        Strasse = this.itemData.Strasse,
                        Hausnummer = this.itemData.HNr,
                        Telefon1 = this.itemData.Tel,
                        EMail = this.itemData.Email
                    });

                    if (cb != null)
                    {
                        if (needLine) this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        needLine = true;
                        this.addContainer(ContainerType.Content, cb, true);
                    }

                    slPerson = new StackLayout();
                    lvPersons = new ListView();
                    // Clears the selection after each tap so the same row can be tapped again.
                    lvPersons.ItemTapped += ((s, e) =>
                    {
                        this.DoSwitchContent(s, e, Gem2GoHttpConnection.Gem2GoFunktion.Person);
                        lvPersons.SelectedItem = null;
                    });
                    lvPersons.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                    lvPersons.ItemTemplate = this.getPersonItemTemplateItem(false);

                    // This separator starts hidden and is shown by the person-list callback only
                    // when at least one person was loaded.
                    if (needLine)
                    {
                        this.addContainer(ContainerType.Line, personLine = LayoutSettings.getLayoutLine());
                        personLine.IsVisible = false;
                    }

                    needLine = true;
                    this.addContainer(ContainerType.ListOnDetail, slPerson, true, false);

                    if (!string.IsNullOrEmpty(this.itemData.VorHtml))
                    {
                        WebViewRender web = new WebViewRender();
                        // Link handling is switched on only when KioskGnr is positive.
                        if (Gem2Go.App.KioskGnr > 0)
                        {
                            web.AllowLinkKlick = true;
                            web.OnNavigateTo += ((s, u) =>
                            {
                                string txturi = u.ToString();

                                // Links starting with "http" (which includes https) are opened as
                                // an htmlLinkItem in a GenericView with the GemeldeteStoerung
                                // function. Other URIs return true unless they are about:blank.
                                if (txturi.StartsWith("http"))
                                {
                                    OnSwitchContent(this, new LoadContentEventArgs()
                                    {
                                        SourceItemData = new htmlLinkItem() { Url = txturi },
                                        TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.GemeldeteStoerung,
                                        Target = LoadContentEventArgs.SwitchTarget.GenericView
                                    });
                                    return true;
                                }
                                else
                                {
                                    return txturi != "about:blank";
                                }
                            });
                        }

                        web.HtmlBodyContent = this.itemData.VorHtml;
                        this.addContainer(ContainerType.FullWidth, web);
                    }

                    // The map is added when either coordinate is a number, and the map button in
                    // the bar is switched on.
                    if (!Double.IsNaN(this.itemData.Latitude) || !Double.IsNaN(this.itemData.Longitude))
                    {
                        needLine = true;
                        this.addContainer(ContainerType.Content, ViewContainer.GetMap(new mapViewDataPin()
                        {
                            Latitude = this.itemData.Latitude,
                            Longitude = this.itemData.Longitude,
                            PinTitle = this.itemData.Title
                        }, connection.Gnr, this), true, false);
                        this.OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                    }

                });

                // The persons are requested with the onrAsInt of the loaded record rather than
                // data.DetailOnr.
                var personlist = connection.getDataList<jsonFuehrungsPersonListItem>(Gem2GoHttpConnection.Gem2GoFunktion.Fuehrungskraefte.ToString(),
                new KeyValuePair<String, String>("detailonr", abteilunglist.First().onrAsInt.ToString()),
                new KeyValuePair<String, String>("onrgnr", data.DetailOnrGnr.ToString())).Result;
                if (personlist != null && personlist.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var listitems = new List<personItem>();
                        foreach (var item in personlist)
                        {
                            // Entries that are null or have no person are skipped; otherwise only
                            // the first person is used, with the entry's funktion copied onto it.
                            if (item != null && item.person.Count > 0)
                            {
                                var person = new personItem();
                                person.loadFromJson(connection.Gnr, false, item.person.First());
                                person.Funktion = item.funktion;

                                listitems.Add(person);
                            }
                        }

                        // The list view is added to its container only here, once the items exist;
                        // if the first callback has not created it yet, nothing is shown.
                        if (lvPersons != null)
                        {
                            lvPersons.ItemsSource = listitems;
                            slPerson.Children.Add(lvPersons);
                        }

                        if (personLine != null) personLine.IsVisible = listitems.Count > 0;
                    });
                }
            }
        }
    }
}
