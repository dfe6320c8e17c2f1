/*
 * Shows one business or service entry as a detail page. loadDetailData requests the entry by
 * detailonr and onrgnr. When exactly one record comes back, it builds a gemeindebetriebItem on the
 * main thread and adds phone, mail and contact actions. It then appends sections in a fixed order:
 * description, opening status and hours, times, address block, people list, extra HTML and a map,
 * and a local flag puts a separator line between sections that appear. The item stays in itemData
 * so getOnMapClickData can return it as one map pin, and tapped people go through DoSwitchContent.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Syncfusion.SfChart.XForms;
using static gem2go.data.Gem2GoHttpConnection;
using gem2go.data;
using CarouselView.FormsPlugin.Abstractions;
using gem2go.data.json;
using Syncfusion.SfRating.XForms;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class gemeindebetriebDetailView : MasterDetailView
    {
        #region properties

        /// <summary>
        /// Holds the entry from the latest successful load and stays null until then, which makes
        /// getOnMapClickData return null.
        /// </summary>
        private gemeindebetriebItem itemData { get; set; } = null;

        #endregion

        #region initialization

        public gemeindebetriebDetailView() : base ()
        {
            
        }

        #endregion

        #region methoden

        /// <summary>
        /// Forwards a list tap as a content switch to a GenericView for the given function, passing
        /// the tapped row as its source data. Events that are not ItemTappedEventArgs are ignored,
        /// and a tapped item that is not an itemBase makes the cast throw.
        /// </summary>
        protected virtual void DoSwitchContent(object sender, System.EventArgs e, Gem2GoFunktion fnkt)
        {
            var item = e as ItemTappedEventArgs;
            if (item != null)
                OnSwitchContent(sender, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = fnkt, SourceItemData = (itemBase)item.Item });
        }

        /// <summary>
        /// Builds map data with one pin from the loaded entry's coordinates, title, photo and icon,
        /// and returns null before any load.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            if (itemData == null) return null;
            mapViewData ret = new mapViewData() { Pins = new List<mapViewDataPin>() };
            ret.Pins.Add(
                new mapViewDataPin() {
                    Latitude = itemData.Latitude,
                    Longitude = itemData.Longitude,
                    PinTitle = itemData.Title,
                    PinFoto = itemData.Foto,
                    PinIcon = itemData.MapIcon,
                    PinIconDesc = itemData.MapIconDesc
                }
            );
            return ret;
        }

        #endregion

        #region load

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Asks the server for this function's data, identifying the entry by detailonr and
            // onrgnr, and takes the call's Result before building anything.
            var res = connection.getDataList<jsonGemeindeBetriebListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>[] {
                    new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                    new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString()),
                }).Result;

            // Only a result of exactly one record is shown; null, empty or multi-record results
            // leave the page untouched.
            if (res != null && res.Count == 1)
            {

                // All view building runs inside this main-thread callback, because it creates and
                // adds Xamarin.Forms elements.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Set to true once a section has been added, so each later section that checks
                    // it gets a separator line above it and the first one does not.
                    bool first = false;

                    // A fresh item replaces any previous one. The false argument differs from the
                    // list view, which loads the same JSON type with true.
                    itemData = new gemeindebetriebItem();
                    itemData.loadFromJson(connection.Gnr, false, res[0]);

                    // At most one phone action is added, chosen in this order: address phone 1,
                    // address phone 2, then the contact person's phone with the person's name
                    // parts. Example: with AdrTel1 empty and AdrTel2 set, the action dials AdrTel2
                    // under the entry title.
                    if (!string.IsNullOrEmpty(itemData.AdrTel1))
                    {
                        addActionBarItem(ActionType.Telefon, new ContactData { Telefon1 = itemData.AdrTel1, Nachname = itemData.Title });
                    }
                    else if (!string.IsNullOrEmpty(itemData.AdrTel2))
                    {
                        addActionBarItem(ActionType.Telefon, new ContactData { Telefon1 = itemData.AdrTel2, Nachname = itemData.Title });
                    }
                    else if (!string.IsNullOrEmpty(itemData.KonTel1))
                    {
                        addActionBarItem(ActionType.Telefon, new ContactData { Telefon1 = itemData.KonTel1, Vorname = itemData.KonVorname, Nachname = itemData.KonNachname, TitelVorangestellt = itemData.KonTitel, TitelNachgestellt = itemData.KonHTitel });
                    }

                    // Mail follows the same pattern: the address e-mail wins, otherwise the
                    // contact person's e-mail is used with their name; with neither, no mail
                    // action is added.
                    if (!string.IsNullOrEmpty(itemData.AdrEmail))
                    {
                        addActionBarItem(ActionType.Mail, new ContactData { EMail = itemData.AdrEmail, Nachname = itemData.Title });
                    }
                    else if (!string.IsNullOrEmpty(itemData.KonEmail))
                    {
                        addActionBarItem(ActionType.Mail, new ContactData { EMail = itemData.KonEmail, Vorname = itemData.KonVorname, Nachname = itemData.KonNachname, TitelVorangestellt = itemData.KonTitel, TitelNachgestellt = itemData.KonHTitel });
                    }

                    // The contact action uses the full address card when a street or first phone
                    // exists. Otherwise it falls back to the contact person, but only if a first
                    // or last name is present; with neither, no contact action is added.
                    if (!string.IsNullOrEmpty(itemData.AdrStrasse) || !string.IsNullOrEmpty(itemData.AdrTel1))
                    {
                        addActionBarItem(ActionType.Contact, new ContactData { Nachname = itemData.Title, Telefon1 = itemData.AdrTel1, Mobile = itemData.AdrTel2, Strasse = itemData.AdrStrasse, Hausnummer = itemData.AdrHNr, Plz = itemData.AdrPlz, Ort = itemData.AdrOrt, EMail = itemData.AdrEmail, Web = itemData.AdrLink });
                    }
                    else if (!string.IsNullOrEmpty(itemData.KonVorname) || !string.IsNullOrEmpty(itemData.KonNachname))
                    {
                        addActionBarItem(ActionType.Contact, new ContactData { 
                            Vorname = itemData.KonVorname, 
                            Nachname = itemData.KonNachname, 
                            TitelVorangestellt = itemData.KonTitel, 
                            TitelNachgestellt = itemData.KonHTitel, 
                            Telefon1 = itemData.KonTel1, 
                            Strasse = itemData.KonAdress, 
                            EMail = itemData.KonEmail
                        });
                    }


                    //Startbild Detailansicht
                    LoadStartElements(itemData.Image, itemData.Title,null, !hasActionBarItems(), false);

                    // Runs after every addActionBarItem call of this load.
                    addActionsGrid();

                    if (!string.IsNullOrEmpty(itemData.Text))
                    {
                        // The description is rendered as HTML. On iOS the view is told not to
                        // resize itself and to fill the available space in both directions.
                        var webViewBeschreibung = new WebViewRender() { NoBounces = true };
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            webViewBeschreibung.NoWebViewResize = true;
                            webViewBeschreibung.VerticalOptions = LayoutOptions.FillAndExpand;
                            webViewBeschreibung.HorizontalOptions = LayoutOptions.FillAndExpand;
                        }
                        // first is still false at this point because this is the earliest section,
                        // so no separator is drawn above the description.
                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;

                        this.addContainer(MasterDetailView.ContainerType.FullWidth, webViewBeschreibung);

                        webViewBeschreibung.HtmlBodyContent = itemData.Text;
                    }

                    // Shown when either an hours text or a known open/closed status exists. The
                    // header label carries Oeffnungszeitenue, and the status line is green for
                    // Open, red for Closed and left out for any other status.
                    if(!string.IsNullOrEmpty(itemData.Oeffnungszeiten) || itemData.Oeffnungsstatus != Oeffnungsstatus.NotSet)
                    {

                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;

                        TextLabel lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = itemData.Oeffnungszeitenue;
                        this.addContainer(ContainerType.Content, lbl);

                        switch (itemData.Oeffnungsstatus)
                        {
                            case Oeffnungsstatus.Open:
                                lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lbl.Text = AppResourceTexts.lblNowOpen;
                                lbl.TextColor = Color.Green;
                                this.addContainer(ContainerType.Content, lbl);
                                break;
                            case Oeffnungsstatus.Closed:
                                lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lbl.Text = AppResourceTexts.lblNowClosed;
                                lbl.TextColor = Color.Red;
                                this.addContainer(ContainerType.Content, lbl);
                                break;
                        }

                        // The hours HTML is added only when present, so an entry with only a
                        // status shows just the header and the status line.
                        if (!string.IsNullOrEmpty(itemData.Oeffnungszeiten))
                        {
                            WebViewRender oeffnungszeiten = new WebViewRender();
                            oeffnungszeiten.HtmlBodyContent = itemData.Oeffnungszeiten;
                            this.addContainer(ContainerType.FullWidth, oeffnungszeiten);
                        }
                    }

                    // Times HTML forms its own section, with a separator when anything came before
                    // it.
                    if (!string.IsNullOrEmpty(itemData.Zeiten))
                    {
                        WebViewRender openTimes = new WebViewRender();
                        openTimes.HtmlBodyContent = itemData.Zeiten;
                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;
                        this.addContainer(MasterDetailView.ContainerType.FullWidth, openTimes);
                    }

                    // The address block is built from address fields only. A null return adds
                    // neither the block nor its separator.
                    StackLayout adressenLayout = addContactBlock(AppResourceTexts.contactAdress, new ContactBlockData()
                    {
                        Strasse = itemData.AdrStrasse,
                        Hausnummer = itemData.AdrHNr,
                        Plz = itemData.AdrPlz,
                        Ort = itemData.AdrOrt,
                        Telefon1 = itemData.AdrTel1,
                        Telefon2 = itemData.AdrTel2,
                        EMail = itemData.AdrEmail,
                        Web = itemData.AdrLink,
                        WebBez = itemData.AdrLinkBez,
                    });
                    if (adressenLayout != null)
                    {
                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;
                        this.addContainer(ContainerType.Content, adressenLayout);
                    }

                    // People are listed in a fixed order: Person1, Person2, Person3, then every
                    // Mitarbeiter entry, skipping null slots. Example: Person1 and Person3 set
                    // plus two staff entries gives four rows.
                    var lstPersons = new List<fuehrungspersonItem>();
                    if(itemData.Person1 != null) lstPersons.Add(itemData.Person1);
                    if(itemData.Person2 != null) lstPersons.Add(itemData.Person2);
                    if(itemData.Person3 != null) lstPersons.Add(itemData.Person3);
                    if(itemData.Mitarbeiter != null && itemData.Mitarbeiter.Count > 0) lstPersons.AddRange(itemData.Mitarbeiter);
                    if (lstPersons.Count > 0)
                    {
                        ListView lvPersons = new ListView();
                        lvPersons.ItemsSource = lstPersons;
                        // Tapping a row opens the Person view for that entry and then clears
                        // SelectedItem so the row does not stay selected.
                        lvPersons.ItemTapped += (sender, e) =>
                        {
                            DoSwitchContent(sender, e, Gem2GoFunktion.Person);
                            lvPersons.SelectedItem = null;
                        };

                        // RowHeight takes an int, so the layout height is truncated.
                        lvPersons.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);

                        lvPersons.ItemTemplate = this.getPersonItemTemplateItem(false);
                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;
                        this.addContainer(ContainerType.ListOnDetail, lvPersons);
                    }

                    // The extra HTML block neither checks nor sets first, so it is added without a
                    // separator line.
                    if (!string.IsNullOrEmpty(itemData.VorHtml))
                    {
						WebViewRender vorInfoHtml = new WebViewRender();

						// Only in kiosk mode (KioskGnr above zero) are links in this HTML made
						// clickable and routed through the handler below.
						if (App.KioskGnr > 0)
						{
							vorInfoHtml.AllowLinkKlick = true;
							vorInfoHtml.OnNavigateTo += (object s, Uri u) =>
							{
								string url = u.ToString();
								// Any URL starting with http, which also covers https, opens
								// inside the app as ACO_HTML_SIMPLE content and the handler
								// returns true. Other URLs except about:blank also return true
								// without opening anything, and about:blank returns false.
								if (url.StartsWith("http"))
								{
									OnSwitchContent(this, new LoadContentEventArgs
									{
										SourceItemData = new htmlLinkItem { Url = url },
										TargetFunktion = Gem2GoFunktion.ACO_HTML_SIMPLE,
										Target = LoadContentEventArgs.SwitchTarget.GenericView
									});
									return true;
								}
								else if (url != "about:blank")
								{
									return true;
								}
								else
								{
									return false;
								}
							};
						}
                        vorInfoHtml.HtmlBodyContent = itemData.VorHtml;
                        this.addContainer(MasterDetailView.ContainerType.FullWidth, vorInfoHtml);
                    }

                    //lokation
                    if (!Double.IsNaN(itemData.Latitude) || !Double.IsNaN(itemData.Longitude))
                    {
                        // The location section is entered when at least one coordinate is a
                        // number, and its separator line is added whatever first holds.
                        this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        this.addContainer(ContainerType.Content, ViewContainer.GetMap(
                            new mapViewDataPin()
                            {
                                Latitude = itemData.Latitude,
                                Longitude = itemData.Longitude,
                                PinTitle = itemData.Title,
                                PinFoto = itemData.Foto,
                                PinIcon = itemData.MapIcon,
                                PinIconDesc = itemData.MapIconDesc
                            }
                            , connection.Gnr, this));
                        // Turns on the map button in the bar once a map has been added.
                        OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                        first = true;
                    }

                });
            }
        }

        #endregion
    }
}
