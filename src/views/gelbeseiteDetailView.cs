/*
 * Shows the detail page of one directory entry and supplies the single map pin the page's map
 * button uses. loadDetailData runs off the main thread and fetches the entry, then queues one
 * main-thread block that fills itemData and builds the action bar, header and content sections in
 * a fixed order. After queuing it, the same worker thread fetches the entry's calendar dates and
 * events and queues each list as a later block, so both appear below the main content. The worker
 * needs the entry's onr from itemData, so it waits until the queued block has loaded it.
 * getKalenderItemTemplate builds the row layout for both lists, and DoSwitchContent opens a tapped
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.IO;
using System.Linq.Expressions;
using Syncfusion.SfRating.XForms;
using System.ComponentModel;
using ZXing.Net.Mobile.Forms;

namespace Gem2Go.views
{
    public class gelbeseiteDetailView : MasterDetailView
    {
        /// <summary>
        /// Sizes list images to the layout's list-image width and height; the calendar and event
        /// row templates use it through their image bindings.
        /// </summary>
        ImageSourceValueConverter imageSrcConverter;
        #region init page

        /// <summary>
        /// Starts as an empty item and is filled in loadDetailData's main-thread block; the worker
        /// thread reads its onr, and getOnMapClickData reads its coordinates.
        /// </summary>
        private gelbeseiteItem itemData { get; set; }

        public gelbeseiteDetailView() : base()
        {
            itemData = new gelbeseiteItem();
            // The preferred sizes are cast to int, so any fractional part of the layout width and
            // height is dropped.
            imageSrcConverter = new ImageSourceValueConverter(){ PreferedWidth=(int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage), PreferedHeight=(int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListImage) };
        }

        /// <summary>
        /// Returns one pin built from the same fields as the inline map in loadDetailData, so the
        /// full map shows the same marker and title as the inline map.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            // With no item there is no pin, and null is returned in place of an empty pin list.
            if (itemData == null)
                return null;

            var routeData = new mapViewData(){ Pins=new List<mapViewDataPin>() };
            routeData.Pins.Add(new mapViewDataPin()
            {
                Latitude = itemData.Latitude,
                Longitude = itemData.Longitude,
                PinTitle = itemData.Title,
                PinFoto = itemData.Foto,
                PinIcon = itemData.MapIcon,
                PinIconDesc = itemData.MapIconDesc
            });

            return routeData;
        }

        /// <summary>
        /// Runs on a worker thread and blocks on each HTTP call through .Result. UI changes are
        /// queued with Device.BeginInvokeOnMainThread, and the queued blocks run in the order they
        /// are queued.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            #region daten abfangen
            // The request uses the function name carried in data and passes the detail onr and its
            // gnr as "detailonr" and "onrgnr".
            var gelbeseitelist = connection.getDataList<jsonGelbeSeiteListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()), new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            // The page is built only when exactly one entry comes back; a null list, an empty list
            // or several entries leave the page without content.
            if (gelbeseitelist != null && gelbeseitelist.Count == 1)
            {
                #region init elemente
                /**
                 * init elements   
                 */
                StackLayout slKalender = new StackLayout();
                // Both layouts are created here and filled later on the worker thread. The action
                // bar takes a reference to one of them as its scroll target before they hold any
                // children.
                StackLayout slVeranstaltungen = new StackLayout();
                #endregion

                // Queued to the main thread; the worker continues at once, so this block and the
                // calendar and event fetches below can overlap.
                Device.BeginInvokeOnMainThread(() =>
                {
                    #region Hauptelement

                    // Tracks whether any section has been added yet. Each section adds a separator
                    // line only when something came before it, so the first section shown never
                    // starts with a line.
                    bool hasContent = false;
                    // Fills itemData from the server record; until this runs, itemData.onrAsInt
                    // stays int.MinValue, which the worker's waits below depend on.
                    this.itemData.loadFromJson(connection.Gnr, false, gelbeseitelist[0]);

                    #region actionbar

                    /**
                     * AKTION-LEISTE                 
                     */

                    if(data.SourceItem!=null && data.SourceItem is poiItem)
                    {
                        // A rating action is offered only when the page was opened from a POI item
                        // that has a ratings list.
                        var poiData = (poiItem)data.SourceItem;
                        // An empty ratings list gives the label alone; with at least one rating
                        // the label becomes the value, a "|" and the label, for example 4.5 and
                        // "Bewerten" give "4.5|Bewerten".
                        if (poiData.ratings != null)
                            addActionBarItem(ActionType.Review, poiData, (poiData.ratings.Count > 0 ? poiData.RatingValue + "|" : "") + AppResourceTexts.lblBewerten);
                    }

                    if (!string.IsNullOrEmpty(this.itemData.Datei))
                        addActionBarItem(ActionType.File, new FileData() { FileUrl = this.itemData.Datei, FileSize=this.itemData.DateiSize, FileBez= itemData.DateiBez, FileExtension= itemData.DateiExtension }, AppResourceTexts.lblFile);

                    // Each fallback chain takes the first non-empty number or address, so an entry
                    // shows at most one phone, one mail and one contact action.
                    ContactData contactData = null;
                    // The phone priority is address phone 1, address phone 2, contact phone 1,
                    // contact phone 2, then representative phone. The address and representative
                    // cases use the entry name Bez as the last name.
                    if (!string.IsNullOrEmpty(this.itemData.AdrTel1))
                        contactData = new ContactData() { Telefon1 = this.itemData.AdrTel1, Nachname = this.itemData.Bez};
                    else if (!string.IsNullOrEmpty(this.itemData.AdrTel2))
                        contactData = new ContactData() { Telefon1 = this.itemData.AdrTel2, Nachname = this.itemData.Bez};
                    else if (!string.IsNullOrEmpty(this.itemData.KonTel1))
                        contactData = new ContactData() { Telefon1 = this.itemData.KonTel1, Vorname=this.itemData.KonVorname, Nachname = this.itemData.KonNachname, TitelVorangestellt = itemData.KonTitel, TitelNachgestellt = itemData.KonHTitel };
                    else if (!string.IsNullOrEmpty(this.itemData.KonTel2))
                        contactData = new ContactData() { Telefon1 = this.itemData.KonTel2, Vorname = this.itemData.KonVorname, Nachname = this.itemData.KonNachname, TitelVorangestellt = itemData.KonTitel, TitelNachgestellt = itemData.KonHTitel };
                    else if (!string.IsNullOrEmpty(this.itemData.VorTel1))
                        contactData = new ContactData() { Telefon1 = this.itemData.VorTel1, Nachname = this.itemData.Bez };
                    if (contactData!=null)
                        addActionBarItem(ActionType.Telefon, contactData, null);

                    contactData = null;
                    // The mail priority is the address mail, then the first contact's mail, then
                    // the second contact's mail, then the representative's mail. Each case copies
                    // the name and titles of the person the mail belongs to.
                    if (!string.IsNullOrEmpty(this.itemData.AdrEmail))
                        contactData = new ContactData() { EMail = this.itemData.AdrEmail, Nachname = this.itemData.Bez };
                    else if (!string.IsNullOrEmpty(this.itemData.KonEmail))
                        contactData = new ContactData() { EMail = this.itemData.KonEmail, Vorname=this.itemData.KonVorname, Nachname = this.itemData.KonNachname, TitelVorangestellt = itemData.KonTitel, TitelNachgestellt = itemData.KonHTitel };
                    else if (!string.IsNullOrEmpty(this.itemData.KonEmail2))
                        contactData = new ContactData() { EMail = this.itemData.KonEmail2, Vorname = this.itemData.KonVorname2, Nachname = this.itemData.KonNachname2, TitelVorangestellt = itemData.KonTitel2, TitelNachgestellt = itemData.KonHTitel2 };
                    else if (!string.IsNullOrEmpty(this.itemData.VorEmail))
                        contactData = new ContactData() { EMail = this.itemData.VorEmail, Vorname = this.itemData.VorVorname, Nachname = this.itemData.VorNachname, TitelVorangestellt = itemData.VorTitel, TitelNachgestellt = itemData.VorHTitel };
                    if (contactData != null)
                        addActionBarItem(ActionType.Mail, contactData, null);

                    // The contact card prefers the address block when any of its two phones, its
                    // street or its mail is set. After that it tries contact 1, then contact 2 by
                    // name, and last the representative by phone.
                    contactData = null;
                    if ((!string.IsNullOrEmpty(this.itemData.AdrTel1)) || (!string.IsNullOrEmpty(this.itemData.AdrTel2)) || (!string.IsNullOrEmpty(this.itemData.AdrStrasse)) || (!string.IsNullOrEmpty(this.itemData.AdrEmail)))
                    {
                        // In this card, address phone 1 goes into Mobile and address phone 2 goes
                        // into Telefon1.
                        contactData = new ContactData() { Nachname = this.itemData.Bez, Mobile = this.itemData.AdrTel1, Telefon1 = this.itemData.AdrTel2, Strasse = this.itemData.AdrStrasse, Plz = this.itemData.AdrPlz, Ort = this.itemData.AdrOrt, EMail = this.itemData.AdrEmail, Web = itemData.AdrLink };
                    }
                    else if ((!string.IsNullOrEmpty(this.itemData.KonVorname)) || (!string.IsNullOrEmpty(this.itemData.KonNachname)))
                    {
                        contactData = new ContactData() { Vorname = this.itemData.KonVorname, Nachname = this.itemData.KonNachname, TitelVorangestellt = itemData.KonTitel, TitelNachgestellt = itemData.KonHTitel, Telefon1 = this.itemData.KonTel1 , Strasse= this.itemData.KonAdress, EMail= this.itemData.KonEmail };
                    }
                    else if ((!string.IsNullOrEmpty(this.itemData.KonVorname2)) || (!string.IsNullOrEmpty(this.itemData.KonNachname2)))
                    {
                        contactData = new ContactData() { Vorname = this.itemData.KonVorname2, Nachname = this.itemData.KonNachname2, TitelVorangestellt = itemData.KonTitel2, TitelNachgestellt = itemData.KonHTitel2, Telefon1 = this.itemData.KonTel2, Strasse = this.itemData.KonAdress2, EMail = this.itemData.KonEmail2 };
                    }
                    else if ((!string.IsNullOrEmpty(this.itemData.VorTel1)))
                    {
                        contactData = new ContactData() { Vorname = this.itemData.VorVorname, Nachname = this.itemData.VorNachname, TitelVorangestellt = itemData.VorTitel, TitelNachgestellt = itemData.VorHTitel, Telefon1 = this.itemData.VorTel1 };
                    }

                    if (contactData != null)
                        addActionBarItem(ActionType.Contact, contactData, null);

                    // Events take precedence over the calendar when both flags are set, so the
                    // scroll action points at slVeranstaltungen even if calendar dates are also
                    // shown.
                    if (this.itemData.ShowVa == true)
                        addActionBarItem(ActionType.scrollViewScrollToPosKalender, slVeranstaltungen, null);
                    else if (this.itemData.ShowKalendar == true)
                        addActionBarItem(ActionType.scrollViewScrollToPosKalender, slKalender, null);

                    #endregion

                    #region startelemente
                    // Called after every action bar item has been added, because the fourth
                    // argument is true only when hasActionBarItems finds none.
                    LoadStartElements(this.itemData.Foto, this.itemData.Title, null, !hasActionBarItems(), false);
                    #endregion

                    /**
                     * TAG/KATEGORIE-LEISTE
                     */
                    addActionsGrid();

                    #region Branchen

                    // The sectors section uses the server's own heading text BranchenUe and
                    // renders the sector list as HTML.
                    if (!string.IsNullOrEmpty(this.itemData.Branchen))
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line                      

                        hasContent = true;
                        Label lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lblTitle.Text = this.itemData.BranchenUe;
                        addContainer(ContainerType.Content, lblTitle); //label

                        WebViewRender htmlView = new WebViewRender();
                        htmlView.HtmlBodyContent = this.itemData.Branchen;
                        addContainer(ContainerType.FullWidth, htmlView); //branchen
                    }
                    #endregion

                    // The description text has no heading and is rendered full width as HTML.
                    if (!string.IsNullOrEmpty(this.itemData.Text))
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line

                        hasContent = true;
                        WebViewRender htmlView = new WebViewRender();
                        htmlView.HtmlBodyContent = this.itemData.Text;
                        addContainer(ContainerType.FullWidth, htmlView); //description
                    }

                    #region Produkte

                    if (!string.IsNullOrEmpty(this.itemData.Produkte))
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line

                        hasContent = true;
                        Label lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lblTitle.Text = AppResourceTexts.lblProducts;
                        addContainer(ContainerType.Content, lblTitle); //label

                        WebViewRender htmlView = new WebViewRender();
                        htmlView.HtmlBodyContent = this.itemData.Produkte;
                        addContainer(ContainerType.FullWidth, htmlView); //produkte
                    }
                    #endregion

                    #region Zeiten
                    // The opening-hours block is shown when there is opening-hours text or a known
                    // open or closed status. Zeiten is used only when neither is present.
                    if ((!string.IsNullOrEmpty(this.itemData.Oeffnungszeiten)) || this.itemData.Oeffnungsstatus!=Oeffnungsstatus.keinestatus)
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line

                        hasContent = true;
                        Label lblOeffnungszeitenBlock = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lblOeffnungszeitenBlock.Text = this.itemData.Oeffnungszeitenue;
                        addContainer(ContainerType.Content, lblOeffnungszeitenBlock); //label

                        // Open shows a green "now open" label and closed a red "now closed" label.
                        // Any other status adds no status label, only the heading and the hours
                        // text.
                        switch (this.itemData.Oeffnungsstatus)
                        {
                            case Oeffnungsstatus.open:
                                Label lblOpen = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lblOpen.Text = AppResourceTexts.lblNowOpen;
                                lblOpen.TextColor = Xamarin.Forms.Color.Green;
                                addContainer(ContainerType.Content, lblOpen);
                                break;
                            case Oeffnungsstatus.closed:
                                Label lblClosed = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lblClosed.Text = AppResourceTexts.lblNowClosed;
                                lblClosed.TextColor = Xamarin.Forms.Color.Red;
                                addContainer(ContainerType.Content, lblClosed);
                                break;
                        }

                        // A status can be shown without any hours text, so the HTML view is added
                        // only when text exists.
                        if (!string.IsNullOrEmpty(this.itemData.Oeffnungszeiten))
                        {
                            WebViewRender htmlView = new WebViewRender();
                            htmlView.HtmlBodyContent = this.itemData.Oeffnungszeiten;
                            addContainer(ContainerType.FullWidth, htmlView); //oeffnungszeiten
                        }
                    }
                    else if (!string.IsNullOrEmpty(this.itemData.Zeiten))
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line

                        hasContent = true;
                        // The Zeiten fallback uses the fixed lblNotdienstZeiten heading, not a
                        // server-supplied one.
                        Label lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lblTitle.Text = AppResourceTexts.lblNotdienstZeiten;
                        addContainer(ContainerType.Content, lblTitle); //label

                        WebViewRender htmlView = new WebViewRender();
                        htmlView.HtmlBodyContent = this.itemData.Zeiten;
                        addContainer(ContainerType.FullWidth, htmlView); //zeiten
                    }
                    #endregion

                    #region Adresse
                    // The address block gets all address fields. A null result skips the section,
                    // including its separator line.
                    StackLayout slAddress = addContactBlock(AppResourceTexts.contactAdress, new ContactBlockData()
                    {
                        Plz = this.itemData.AdrPlz,
                        Ort = this.itemData.AdrOrt,
                        Hausnummer = this.itemData.AdrHNr,
                        Strasse = this.itemData.AdrStrasse,
                        EMail = this.itemData.AdrEmail,
                        Web = this.itemData.AdrLink,
                        WebBez = this.itemData.AdrLinkBez,
                        Telefon1 = this.itemData.AdrTel1,
                        Telefon2 = this.itemData.AdrTel2,                    
                    });
                    if (slAddress != null)
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line

                        hasContent = true;
                        // The entry's logo is passed with the address block, so the logo appears
                        // only when the address block exists.
                        addContainer(ContainerType.Content, slAddress, true, false, itemData.Logo);
                    }
                    #endregion

                    #region Contakt
                    // The representative block is titled with the representative's function when
                    // it has one, otherwise with the generic contact heading.
                    StackLayout slContact = addContactBlock(!string.IsNullOrEmpty(this.itemData.VorFunktion) ? this.itemData.VorFunktion : AppResourceTexts.contactContact, new ContactBlockData()
                    {
                        Vorname = this.itemData.VorVorname,
                        Nachname = this.itemData.VorNachname,
                        TitelVorangestellt = this.itemData.VorTitel,
                        TitelNachgestellt = this.itemData.VorHTitel,
                        Strasse = this.itemData.VorAdress,
                        EMail = this.itemData.VorEmail,
                        Telefon1 = this.itemData.VorTel1,
                    });
                    if (slContact != null)
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line

                        hasContent = true;
                        addContainer(ContainerType.Content, slContact);
                    }

                    #endregion

                    // Entries of type "2" show no contact-person blocks. The comparison is on the
                    // string, so a null type also shows them.
                    if (this.itemData.TypId!="2")
                    {
                        #region Ansprechparner 1
                        // Contact 1 and contact 2 each take their own function as heading, falling
                        // back to the generic contact text.
                        StackLayout slContakt1 = addContactBlock(!string.IsNullOrEmpty(this.itemData.KonFunktion) ? this.itemData.KonFunktion : AppResourceTexts.contactContact, new ContactBlockData()
                        {
                            Vorname = this.itemData.KonVorname,
                            Nachname = this.itemData.KonNachname,
                            TitelVorangestellt = this.itemData.KonTitel,
                            TitelNachgestellt = this.itemData.KonHTitel,
                            Strasse = this.itemData.KonAdress,
                            EMail = this.itemData.KonEmail,
                            Telefon1 = this.itemData.KonTel1
                        });
                        if (slContakt1 != null)
                        {
                            if (hasContent)
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line

                            hasContent = true;
                            addContainer(ContainerType.Content, slContakt1);
                        }

                        #endregion

                        #region Ansprechparner 2
                        StackLayout slContakt2 = addContactBlock(!string.IsNullOrEmpty(this.itemData.KonFunktion2) ? this.itemData.KonFunktion2 : AppResourceTexts.contactContact, new ContactBlockData()
                        {
                            Vorname = this.itemData.KonVorname2,
                            Nachname = this.itemData.KonNachname2,
                            TitelVorangestellt = this.itemData.KonTitel2,
                            TitelNachgestellt = this.itemData.KonHTitel2,
                            Strasse = this.itemData.KonAdress2,
                            EMail = this.itemData.KonEmail2,
                            Telefon1 = this.itemData.KonTel2
                        });
                        if (slContakt2 != null)
                        {
                            if (hasContent)
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line

                            hasContent = true;
                            addContainer(ContainerType.Content, slContakt2);
                        }

                        #endregion
                    }

                    // The representative HTML text is appended without a separator line, and it
                    // does not change hasContent.
                    if(!string.IsNullOrEmpty(this.itemData.VorHtml))
                    {
                        WebViewRender htmlView = new WebViewRender();
                        // Link taps are enabled only in kiosk mode, when App.KioskGnr is above
                        // zero; otherwise the HTML view keeps its default link behaviour.
                        if (App.KioskGnr > 0)
                        {
                            htmlView.AllowLinkKlick = true;
                            // Links starting with "http", which covers https, open in the app's
                            // generic HTML view and the handler returns true. For other URLs it
                            // returns true unless the URL is "about:blank".
                            htmlView.OnNavigateTo += (s, u) =>
                            {
                                string url = u.ToString();
                                if (url.StartsWith("http"))
                                {
                                    OnSwitchContent(this, new LoadContentEventArgs() { SourceItemData = new htmlLinkItem() { Url = url }, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.ACO_HTML_SIMPLE, Target = LoadContentEventArgs.SwitchTarget.GenericView });
                                    return true;
                                }
                                return url != "about:blank";
                            };
                        }
                        htmlView.HtmlBodyContent = this.itemData.VorHtml;
                        addContainer(ContainerType.FullWidth, htmlView); //contacttext
                    }

                    #region Kartenansicht
                    // The inline map is added when at least one coordinate is a number, and it
                    // also turns on the map button in the bar, which then uses getOnMapClickData.
                    if ((!double.IsNaN(this.itemData.Latitude)) || (!double.IsNaN(this.itemData.Longitude)))
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line

                        hasContent = true;
                        addContainer(ContainerType.Content, ViewContainer.GetMap(new mapViewDataPin()
                        {
                            Latitude = itemData.Latitude,
                            Longitude = itemData.Longitude,
                            PinTitle = itemData.Title,
                            PinFoto = itemData.Foto,
                            PinIcon = itemData.MapIcon,
                            PinIconDesc = itemData.MapIconDesc
                        },connection.Gnr,this));
                        OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                    }

                    #endregion

                    #region Kalenderdaten
                    // The separator for the calendar section is added here in the main block,
                    // because the calendar list itself is appended later by the worker thread.
                    if (this.itemData.ShowKalendar == true)
                    {
                        addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); //line
                    }
                    #endregion

                    #endregion
                });

                #region Kalenderdaten
                // Calendar and event lists are fetched on this worker thread after the main UI
                // block was queued, so they are appended after it; the busy-wait spins until the
                // queued block has called loadFromJson and set the onr (int.MinValue until then),
                // and never ends if the entry has no onr.
                if (gelbeseitelist[0].showkalendar == true)
                {
                    while (itemData.onrAsInt == int.MinValue) ;  //try wait for onr

                    // Runs only after the wait above has ended, so the request uses the onr that
                    // loadFromJson set on the main thread.
                    var kalender = connection.getDataList<jsonKalenderListItem>(Gem2GoHttpConnection.Gem2GoFunktion.getKalenderList64.ToString(), new KeyValuePair<string, string>("detailonr", itemData.onrAsInt.ToString())).Result;
                    // When the request returns nothing, no calendar section is added, and the
                    // separator added in the main block stays on its own.
                    if (kalender != null && kalender.Count != 0)
                    {
                        List<kalenderItem> kalenderList = new List<kalenderItem>();

                        var lblKalender = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lblKalender.Text = AppResourceTexts.lblKalenderTermine;

                        kalenderList = new List<kalenderItem>();
                        // Each record is turned into a kalenderItem with the connection's gnr and
                        // true as its second argument, where the entry itself was loaded with
                        // false.
                        for (int i = 0; i < kalender.Count; i++)
                        {
                            kalenderItem kal = new kalenderItem();
                            kal.loadFromJson(connection.Gnr, true, kalender[i]);
                            if (kal != null)
                                kalenderList.Add(kal);
                        }
                        // The image column is used only if at least one date has a photo;
                        // otherwise the template gives that column a width of zero.
                        ListView lvKalender = new ListView()
                        {
                            ItemsSource = kalenderList,
                            ItemTemplate = getKalenderItemTemplate(kalenderList.Any(x => !string.IsNullOrEmpty(x.foto)))
                        };
                        // Tapping a date opens the calendar view for the tapped item through
                        // DoSwitchContent.
                        lvKalender.ItemTapped += delegate (object s, ItemTappedEventArgs e)
                        {
                            DoSwitchContent(s, e, Gem2GoHttpConnection.Gem2GoFunktion.KalenderView);
                        };
                        // Each row gets the fixed list-item height from the layout settings, and
                        // the template builds its rows to fit that height.
                        lvKalender.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                        // The children are added to slKalender on the worker thread before the
                        // layout is attached to the page, so the scroll action set earlier points
                        // at a filled layout.
                        slKalender.Children.Add(lblKalender);
                        slKalender.Children.Add(lvKalender);

                        // Queued after the main block, so the calendar appears after all other
                        // content, and before the event list, which is queued later.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            addContainer(ContainerType.Content, slKalender, true);
                        });
                    }
                }
                #endregion

                #region Veranstaltungsdaten
                // The event list is fetched after the calendar fetch has finished, on the same
                // thread, and waits on the same onr condition.
                if (gelbeseitelist[0].showva == true)
                {
                    while (itemData.onrAsInt == int.MinValue) ;  //try wait for onr

                    var va = connection.getDataList<jsonVeranstaltungListItem>(Gem2GoHttpConnection.Gem2GoFunktion.getVeranstaltungList100.ToString(), new KeyValuePair<string, string>("detailonr", itemData.onrAsInt.ToString())).Result;
                    if (va != null && va.Count != 0)
                    {
                        List<veranstaltungItem> vaList = new List<veranstaltungItem>();

                        var lblVeranstaltung = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lblVeranstaltung.Text = AppResourceTexts.lblVeranstaltungsTermine;

                        vaList = new List<veranstaltungItem>();
                        for (int i = 0; i < va.Count; i++)
                        {
                            veranstaltungItem vaitem = new veranstaltungItem();
                            vaitem.loadFromJson(connection.Gnr, true, va[i]);
                            if (vaitem != null)
                                vaList.Add(vaitem);
                        }
                        // Events reuse the calendar row template; the image column is used if any
                        // event has a photo.
                        ListView lvEvents = new ListView()
                        {
                            ItemsSource = vaList,
                            ItemTemplate = getKalenderItemTemplate(vaList.Any(x => !string.IsNullOrEmpty(x.Foto)))
                        };
                        // Tapping an event opens the event view for the tapped item.
                        lvEvents.ItemTapped += delegate (object s, ItemTappedEventArgs e)
                        {
                            DoSwitchContent(s, e, Gem2GoHttpConnection.Gem2GoFunktion.VeranstaltungView);
                        };
                        lvEvents.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                        slVeranstaltungen.Children.Add(lblVeranstaltung);
                        slVeranstaltungen.Children.Add(lvEvents);

                        // Appended last, after the calendar list if there is one, as its own
                        // content block.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            addContainer(ContainerType.Content, slVeranstaltungen, true);
                        });
                    }
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Builds one row layout for both calendar dates and events. The layout binds by name to
        /// Title, SubTitle and Image, so any item type listed with it needs those properties to
        /// fill the row.
        /// </summary>
        protected DataTemplate getKalenderItemTemplate(bool hasImages)
        {
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                // The grid has two columns, for the image and the text, and two rows. The second
                // row is one unit high and holds the separator line, and the image column is zero
                // wide when hasImages is false.
                Grid grLocal = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width=hasImages ? LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage): 0 },
                        new ColumnDefinition()
                    },
                    RowDefinitions =
                    {
                        new RowDefinition(),
                        new RowDefinition(){  Height=1 }
                    }
                };

                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                if (hasImages)
                {
                    CircledImage img = new CircledImage();
                    LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);
                    // The image URL goes through imageSrcConverter, which was set to the
                    // list-image size in the constructor.
                    img.SetBinding(CachedImage.CacheUrlSource, "Image", BindingMode.OneWay, imageSrcConverter);
                    
                    // The image's alt text follows the title label: each time the bound title text
                    // changes, it becomes sprbildfor, a space and the title.
                    lblTitle.PropertyChanged += (object sender, PropertyChangedEventArgs ev) =>
                    {
                        if (ev.PropertyName == Label.TextProperty.PropertyName)
                            img.AltText =  AppResourceTexts.sprbildfor + " " + lblTitle.Text;
                    };

                    // Inside an AbsoluteLayout the image keeps its natural size and sits at Y 0.5
                    // proportional, which centres it vertically in the row.
                    AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.YProportional);
                    grLocal.Children.Add(new AbsoluteLayout
                    {
                        Children =
                        {
                            img,
                        }

                    }, 0, 0);
                }

                // The title and subtitle are stacked and centred vertically in the text column.
                StackLayout sl = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                lblTitle.SetBinding(Label.TextProperty, "Title");
                sl.Children.Add(lblTitle);

                TextLabel lblSub = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                lblSub.SetBinding(Label.TextProperty, "SubTitle");
                sl.Children.Add(lblSub);

                // Column 1 is the text column, so the text keeps its position whether or not the
                // image column has width.
                grLocal.Children.Add(sl, 1, 0);

                // The black separator is placed in the one-unit second row and spans both columns,
                // so the line also runs under the image.
                BoxView bSeperator = new BoxView() { HeightRequest = 1, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Black };
                grLocal.Children.Add(bSeperator, 0, 1);
                Grid.SetColumnSpan(bSeperator, 2);

                // Each row is wrapped in the app's list cell type; the template creates a new grid
                // for every row it builds.
                return new ListBoxHelper.ViewCellListItem()
                {
                    View = grLocal
                };
            });

            return dataTemplate;
        }

        /// <summary>
        /// Only tap events open content; any other EventArgs does nothing. The tapped item is cast
        /// to itemBase, so every item in the list must derive from it, or the cast throws.
        /// </summary>
        protected virtual void DoSwitchContent(object sender, EventArgs e, Gem2GoHttpConnection.Gem2GoFunktion fnkt)
        {
            // The new view gets the current tile position from _loaderData, together with the
            // target function passed in by the caller.
            if (e is ItemTappedEventArgs)
                OnSwitchContent(sender, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = fnkt, KachelPosition = _loaderData.KachelPosition, SourceItemData = (itemBase)(((ItemTappedEventArgs)e).Item) });
        }
        #endregion
    }
}
