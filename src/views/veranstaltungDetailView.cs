/*
 * Builds the detail page for a single event. loadDetailData fetches the event from the server and
 * goes on only when exactly one item comes back. On the main thread it then fills a
 * veranstaltungItem and adds, in order, action bar buttons, a header, the text, the organizer and
 * venue contact blocks, an extra HTML block and a map. The filled item stays in itemData, which
 * getOnMapClickData reads to build a one-pin map and which is null until a load has succeeded. A
 * local hasContent flag puts a separator line before the text, contact and map sections only after
 * an earlier one of these was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class veranstaltungDetailView : MasterDetailView
    {
        /// <summary>
        /// Null until the main-thread callback in loadDetailData assigns it, so it always holds the
        /// item from the last successful load.
        /// </summary>
        veranstaltungItem itemData;

        public veranstaltungDetailView()
            : base()
        {
            itemData = null;
        }

        /// <summary>
        /// if the view has a MapView child: the already set map data is returned (or null if none)
        /// </summary>
        /// <returns></returns>
        public override mapViewData getOnMapClickData()
        {
            // Before any successful load there is nothing to pin, so callers get null instead of
            // an empty pin list.
            if (itemData == null)
            {
                return null;
            }

            mapViewData mapData = new mapViewData() { Pins = new List<mapViewDataPin>() };

            // The title falls back from Venue to Title when Venue is empty, and the click action
            // exists only when VenueLink is set. The same pin is built again for the inline map
            // near the end of loadDetailData, so a change here must be made in both places.
            mapData.Pins.Add(new mapViewDataPin()
            {
                Latitude = itemData.Latitude,
                Longitude = itemData.Longitude,
                PinTitle = (!string.IsNullOrEmpty(itemData.Venue)) ? itemData.Venue : itemData.Title,
                PinFoto = itemData.Foto,
                PinIcon = itemData.mapIcon,
                PinIconDesc = itemData.mapIconDesc,
                ClickActionData = (string.IsNullOrEmpty(itemData.VenueLink)) ? null : new LoadContentByUrlEventArgs() { Url = itemData.VenueLink }
            });

            return mapData;
        }


        /// <summary>
        /// ladet die Daten
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="data"></param>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Reading .Result blocks until the request finishes, so the whole network call runs on
            // the calling thread. The Funktion name and both numbers are sent as string
            // parameters.
            List<jsonVeranstaltungListItem> veranstaltunglist = connection.getDataList<jsonVeranstaltungListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())
            ).Result;


            // A null list, an empty list and a list with several items are all rejected the same
            // way: the page stays unchanged and itemData keeps its previous value.
            if (veranstaltunglist == null || veranstaltunglist.Count != 1)
            {
                return;
            }

            // All UI building, including the assignment of itemData, runs in this main-thread
            // callback, so getOnMapClickData still sees the old value until the callback has run.
            Device.BeginInvokeOnMainThread(() =>
            {
                bool hasContent = false;
                itemData = new veranstaltungItem();
                itemData.loadFromJson(connection.Gnr, false, veranstaltunglist[0]);

                //#### Icon- and Menü-Buttons #####

                //kontakt
                //--> Contakt-Block im Inhalt wird gesetzt

                //call
                if (!string.IsNullOrEmpty(itemData.KonTel1))
                {
                    // KonTel1 is preferred. KonTel2 is used only when KonTel1 is empty, so at most
                    // one phone button is added.
                    addActionBarItem(ActionType.Telefon, new ContactData()
                    {
                        Telefon1 = itemData.KonTel1,
                        Vorname = itemData.KonVorname,
                        Nachname = itemData.KonNachname,
                        TitelVorangestellt = itemData.KonTitel,
                        TitelNachgestellt = itemData.KonhTitel
                    });
                }
                else if (!string.IsNullOrEmpty(itemData.KonTel2))
                {
                    addActionBarItem(ActionType.Telefon, new ContactData()
                    {
                        Telefon1 = itemData.KonTel2,
                        Vorname = itemData.KonVorname,
                        Nachname = itemData.KonNachname,
                        TitelVorangestellt = itemData.KonTitel,
                        TitelNachgestellt = itemData.KonhTitel
                    });
                }

                //mail
                if (!string.IsNullOrEmpty(itemData.KonEmail))
                {
                    addActionBarItem(ActionType.Mail, new ContactData()
                    {
                        EMail = itemData.KonEmail,
                        Vorname = itemData.KonVorname,
                        Nachname = itemData.KonNachname,
                        TitelVorangestellt = itemData.KonTitel,
                        TitelNachgestellt = itemData.KonhTitel
                    });
                }

                //contact
                if (!string.IsNullOrEmpty(itemData.KonVorname) || !string.IsNullOrEmpty(itemData.KonNachname))
                {
                    // One first or last name is enough for the contact button, which carries the
                    // full address and both phone numbers, with KonTel2 as Mobile.
                    addActionBarItem(ActionType.Contact, new ContactData()
                    {
                        Vorname = itemData.KonVorname,
                        Nachname = itemData.KonNachname,
                        TitelVorangestellt = itemData.KonTitel,
                        TitelNachgestellt = itemData.KonhTitel,
                        Mobile = itemData.KonTel2,
                        Telefon1 = itemData.KonTel1,
                        Strasse = itemData.KonStrasse,
                        Hausnummer = itemData.KonhNr,
                        Plz = itemData.KonPlz,
                        Ort = itemData.KonOrt,
                        EMail = itemData.KonEmail,
                        Web = itemData.KonLink
                    });
                }

                //datei
                if (!string.IsNullOrEmpty(itemData.Datei))
                {
                    // The file button is the only one here that gets an explicit label, lblFile.
                    addActionBarItem(ActionType.File, new FileData()
                    {
                        FileUrl = itemData.Datei,
                        FileSize = itemData.DateiSize,
                        FileBez = itemData.DateiBez,
                        FileExtension = itemData.DateiExtension,
                    }, AppResourceTexts.lblFile);
                }

                //kalender
                VeranstaltungDatum nextDate = itemData.Dates.FirstOrDefault();
                // The first entry of Dates is the one shown as the date. With no entries there is
                // no calendar button and the date text stays empty.
                if (nextDate != null)
                {
                    addActionBarItem(ActionType.CalenderEvents, itemData);
                }

                #region add start elements
                StringBuilder termin = new StringBuilder();

                if (nextDate != null)
                {
                    // With more than one date, lblTerminNext is put in front to mark the shown
                    // date as the next of several.
                    if (itemData.Dates.Count > 1)
                    {
                        termin.Append(AppResourceTexts.lblTerminNext + " ");
                    }

                    // DayOfWeek is 0 for Sunday, so adding 1 passes 1 to 7 to TextDayLong. For
                    // example, a Monday passes 2. The date itself is written as dd.MM.yyyy.
                    termin.AppendFormat("{0}: {1}", AppResourceTexts.lblTermin, TextDayLong((int)nextDate.dtVon.DayOfWeek + 1) + " " + nextDate.dtVon.ToString("dd.MM.yyyy"));
                    if (itemData.ShowTime)
                    {
                        // The all-day flag is checked first, so an all-day date never shows clock
                        // times even when its end is 23:59:59.
                        if (itemData.Dates[0].isGanztaegig)
                        {
                            termin.Append(AppResourceTexts.lblAllDay);
                        }
                        else if (itemData.Dates[0].dtBis.Hour == 23 && itemData.Dates[0].dtBis.Minute == 59 && itemData.Dates[0].dtBis.Second == 59)
                        {
                            termin.AppendFormat(AppResourceTexts.lblTimeFrom, itemData.Dates[0].dtVon.ToString("HH:mm"));
                        }
                        else
                        {
                            termin.AppendFormat(" {0} - {1}", itemData.Dates[0].dtVon.ToString("HH:mm"), itemData.Dates[0].dtBis.ToString("HH:mm"));
                        }
                    }
                }

                //start Elements
                LoadStartElements(itemData.Foto, itemData.Title, termin.ToString(), !hasActionBarItems(), true);
                // The !hasActionBarItems() value passed just above is taken after every button in
                // this callback has been added, so a button added later would not affect it.
                addActionsGrid();
                #endregion

                // The event text is rendered as HTML in a full-width web view.
                if (!string.IsNullOrEmpty(itemData.Text))
                {
                    if (hasContent)
                    {
                        addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                    }
                    hasContent = true;

                    WebViewRender mWebView = new WebViewRender();
                    mWebView.HtmlBodyContent = itemData.Text;
                    addContainer(ContainerType.FullWidth, mWebView);
                }

                #region contact blocks

                StackLayout contactBlock;

                // A null result from addContactBlock means no block is added, and in that case
                // neither a separator nor the flag changes. When KonTitel is empty, the leading
                // title falls back to KonAnrede.
                contactBlock = addContactBlock(
                    AppResourceTexts.contactVeranstalter,
                    new ContactBlockData()
                    {
                        Bezeichnung = itemData.KonVeranstalter,
                        Vorname = itemData.KonVorname,
                        Nachname = itemData.KonNachname,
                        TitelVorangestellt = string.IsNullOrEmpty(itemData.KonTitel) ? itemData.KonAnrede : itemData.KonTitel,
                        TitelNachgestellt = itemData.KonhTitel,
                        Plz = itemData.KonPlz,
                        Ort = itemData.KonOrt,
                        Strasse = itemData.KonStrasse,
                        Hausnummer = itemData.KonhNr,
                        Telefon1 = itemData.KonTel1,
                        Telefon2 = itemData.KonTel2,
                        EMail = itemData.KonEmail,
                        Web = itemData.KonLink,
                        WebBez = itemData.KonLinkBez
                    });

                if (contactBlock != null)
                {
                    if (hasContent)
                    {
                        addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                    }
                    hasContent = true;

                    // Only the organizer block shows itemData.Logo beside it.
                    addContainer(ContainerType.Content, contactBlock, true, false, itemData.Logo, "Logo");
                }

                // The venue block takes its data from the Adr fields and has no person name or
                // logo.
                contactBlock = addContactBlock(
                    AppResourceTexts.contactVeranstaltungsort,
                    new ContactBlockData()
                    {
                        Bezeichnung = itemData.Venue,
                        Plz = itemData.AdrPlz,
                        Ort = itemData.AdrOrt,
                        Strasse = itemData.AdrStrasse,
                        Hausnummer = itemData.AdrhNr,
                        Telefon1 = itemData.AdrTel1,
                        Telefon2 = itemData.AdrTel2,
                        EMail = itemData.AdrEmail,
                        Web = itemData.AdrLink,
                        WebBez = itemData.AdrLinkBez
                    });

                if (contactBlock != null)
                {
                    if (hasContent)
                    {
                        addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                    }
                    hasContent = true;

                    addContainer(ContainerType.Content, contactBlock, true, false, null, null);
                }
                #endregion

                // This block neither adds a separator nor sets hasContent, so the next section's
                // separator depends only on the earlier sections.
                if (!string.IsNullOrEmpty(itemData.VorHtml))
                {
                    WebViewRender mWebView = new WebViewRender();
                    // Links in this HTML are clickable and handled here only when App.KioskGnr is
                    // positive.
                    if (App.KioskGnr > 0)
                    {
                        mWebView.AllowLinkKlick = true;
                        mWebView.OnNavigateTo += (s, u) =>
                        {
                            string url = u.ToString();
                            // Any URL starting with "http", which covers https as well, is passed
                            // to OnSwitchContent as a generic "more" view, and the handler returns
                            // true.
                            if (url.StartsWith("http"))
                            {
                                //Maps will be opened by mainpage
                                OnSwitchContent(this, new LoadContentEventArgs()
                                {
                                    SourceItemData = new htmlLinkItem()
                                    {
                                        Url = url
                                    },
                                    TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.more,
                                    Target = LoadContentEventArgs.SwitchTarget.GenericView
                                });

                                return true;
                            }

                            //no other targets then http first is allowed (about:blank is used by android)
                            return url != "about:blank";
                        };
                    }

                    mWebView.HtmlBodyContent = itemData.VorHtml;
                    addContainer(ContainerType.FullWidth, mWebView);
                }

                // NaN marks a missing coordinate. With ||, one non-NaN coordinate is enough to
                // show the map.
                if (!double.IsNaN(itemData.Latitude) || !double.IsNaN(itemData.Longitude))
                {
                    if (hasContent)
                    {
                        addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                    }
                    hasContent = true;

                    // This builds the same pin as getOnMapClickData, with the same title and
                    // click-action rules.
                    addContainer(ContainerType.Content, ViewContainer.GetMap(
                        new mapViewDataPin()
                        {
                            Latitude = itemData.Latitude,
                            Longitude = itemData.Longitude,
                            PinTitle = (!string.IsNullOrEmpty(itemData.Venue)) ? itemData.Venue : itemData.Title,
                            PinFoto = itemData.Foto,
                            PinIcon = itemData.mapIcon,
                            PinIconDesc = itemData.mapIconDesc,
                            ClickActionData = (string.IsNullOrEmpty(itemData.VenueLink)) ? null : new LoadContentByUrlEventArgs() { Url = itemData.VenueLink }
                        },
                        connection.Gnr, this, null
                    ), true, false, null, null);
                    // The map bar button is turned on only when the inline map was added.
                    OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                }
            });
        }
    }
}
