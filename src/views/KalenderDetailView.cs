/*
 * Builds the detail page of one calendar entry. loadDetailData fetches the entry and builds the
 * page in one main thread callback, loading the first record into the kalenderItem created in the
 * constructor. The page shows a header with the next date, an optional file action and HTML texts.
 * A push reminder line follows, tied to an entry from the stored push list, then a row opening all
 * dates when there are several, then provider logos. The push state of the source item decides
 * whether reminder settings appear and how the stored push entry is found.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class kalenderDetailView : MasterDetailView
    {
        /// <summary>
        /// Created once in the constructor and refilled by loadFromJson inside the main thread
        /// callback, which also reads and changes it.
        /// </summary>
        kalenderItem itemData { get; set; }

        #region "constructor"

        public kalenderDetailView()
			: base() {
            itemData = new kalenderItem();
		}
		#endregion

        /// <summary>
        /// Returns whatever IsPushSettingsVisible(true) reports; in Xamarin.Forms a true result
        /// cancels the default back navigation.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            return IsPushSettingsVisible(true); 
        }
        

        #region "create content"

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Blocks on Result until the list arrives; typ is passed as the KalenderTyp string of
            // the loading data.
            var kalenderlist = connection.getDataList<jsonKalenderListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                new KeyValuePair<string, string>("typ", data.KalenderTyp),
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

            // Read on the calling thread before the callback is posted; the callback captures the
            // bool rather than the source item.
            var pushDisabled = false;
            if (data.SourceItem != null)
            {
                pushDisabled = data.SourceItem.PushSwitchStatus == gem2go.data.sql.itemBase.SwitchStatus.Disabled;
            }

            // A null or empty answer leaves the page without content; only the first record is
            // loaded.
            if (kalenderlist != null && kalenderlist.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var showActionPanel = false;
                    itemData.loadFromJson(connection.Gnr, false, kalenderlist[0]);
                    // A Disabled source item forces Disabled on the freshly loaded item too,
                    // whatever the JSON said.
                    if (pushDisabled)
                    {
                        itemData.PushSwitchStatus = gem2go.data.sql.itemBase.SwitchStatus.Disabled;
                    }
                    //Gridlayout
                    var gridLayout = new Grid { ColumnSpacing = 0, BackgroundColor = Color.White };
                    // Three columns: icon width, a middle column with the default star width
                    // taking the rest, and switch width.
                    gridLayout.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListIcon)
                    });
                    gridLayout.ColumnDefinitions.Add(new ColumnDefinition
                    {

                    });
                    gridLayout.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListSwitch)
                    });
                    //nächster Termin
                    var firstDate = itemData.dates.FirstOrDefault();
                    var dateText = new StringBuilder();
                    // With no dates, firstDate is null and the header gets an empty subtitle.
                    if (firstDate != null)
                    {
                        // The "next" prefix only appears when more than one date exists.
                        if (itemData.dates.Count > 1)
                        {
                            dateText.Append(AppResourceTexts.lblTerminNext + " ");
                        }
                        // DayOfWeek counts Sunday as 0, so the +1 hands TextDayLong 1 for Sunday
                        // up to 7 for Saturday; a Wednesday gives 3 + 1 = 4. The date follows as
                        // two digit day and month with a four digit year.
                        dateText.AppendFormat("{0}: {1}", AppResourceTexts.lblTermin, TextDayLong((int)firstDate.dtVon.DayOfWeek + 1) + " " + firstDate.dtVon.ToString("dd.MM.yyyy"));

                        // Times use dates[0], the same entry as firstDate, and are shown only when
                        // showtime is set.
                        if (itemData.showtime)
                        {
                            if (itemData.dates[0].isGanztaegig)
                            {
                                dateText.Append(AppResourceTexts.lblAllDay);
                            }
                            else
                            {
                                // An end of exactly 23:59:59 counts as an open end, so only the
                                // start time is shown through the lblTimeFrom format. Any other
                                // end gives a range such as " 09:00 - 11:30".
                                if (itemData.dates[0].dtBis.Hour == 23 && itemData.dates[0].dtBis.Minute == 59 && itemData.dates[0].dtBis.Second == 59)
                                {
                                    dateText.AppendFormat(AppResourceTexts.lblTimeFrom, itemData.dates[0].dtVon.ToString("HH:mm"));
                                }
                                else
                                {
                                    dateText.AppendFormat(" {0} - {1}", itemData.dates[0].dtVon.ToString("HH:mm"), itemData.dates[0].dtBis.ToString("HH:mm"));
                                }
                            }
                        }
                    }

                    LoadStartElements(itemData.foto, itemData.Title, dateText.ToString(), false, true);

                    //File Aktion
                    if (!String.IsNullOrEmpty(itemData.Datei))
                    {
                        // The file action carries URL, size, name and extension; setting
                        // showActionPanel makes a separator line follow the texts.
                        addActionBarItem(ActionType.File, new FileData
                        {
                            FileUrl = itemData.Datei,
                            FileSize = itemData.DateiSize,
                            FileBez = itemData.DateiBez,
                            FileExtension = itemData.DateiExtension
                        },
                        AppResourceTexts.lblFile);

                        showActionPanel = true;
                        addActionsGrid();
                    }
                    
                    //text           
					if (!String.IsNullOrEmpty(itemData.interneInfo))
					{
                        // interneInfo is added before the main text, each in its own full-width
                        // web view and only when not empty.
                        addContainer(ContainerType.FullWidth, new WebViewRender { HtmlBodyContent = itemData.interneInfo });
                    }
					//text           
					if (!String.IsNullOrEmpty(itemData.text))
                    {
                        addContainer(ContainerType.FullWidth, new WebViewRender { HtmlBodyContent = itemData.text });
                    }

                    // This separator only appears when a file action was added above.
                    if (showActionPanel)
                    {
                        addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                    }
                    //Push
                    showActionPanel = true;

                    // Stays null in kiosk mode (KioskGnr not 0), and is then passed as null to
                    // addPushEventLine.
                    pushTags kalPush = null;
                    //Push Erinnerung
				    if (App.KioskGnr == 0)
				    {
                        // Reminder label and settings are shown only when pushes are not disabled;
                        // the push lookup below still runs either way.
                        if (!pushDisabled)
                        {
                            TextLabel labelPush = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                            labelPush.Text = AppResourceTexts.lblPushReminder;
                            addContainer(ContainerType.Content, labelPush);

                            addContainer(ContainerType.Content, getReminderPushSettings(true), false, false, null, null);
                        }
                        //aktuellen Push-Stand holen
                        var currentPush = SqlDatabase.gemeindePushList(MainPage.instanceConfig.Gnr);
                        // With pushes switched off, the saved entry is found by the reminder type and
                        // HnrId; otherwise by event object with no action date.
                        if (pushDisabled && data.HnrId != Int32.MinValue)
                        {
                            // The stored HnrId is a string, so the int is converted to compare. An
                            // HnrId of Int32.MinValue takes the onr lookup below even when pushes
                            // are off.
                            kalPush = currentPush.Where(x => x.FunktionTypId == (int)EventTypes.Reminder && x.HnrId == data.HnrId.ToString()).FirstOrDefault();
                        }
                        else
                        {
                            // Matches on onr and onrgnr among entries whose ObjektAktionsDatum is
                            // DateTime.MinValue; the first match wins.
                            kalPush = currentPush.Where(x => x.Onr == itemData.onrAsInt && x.OnrGnr == itemData.onrGnrAsInt && x.ObjektAktionsDatum == DateTime.MinValue).FirstOrDefault();
                        }
                        // With no stored entry, a new one with the current Gnr, onr, onrgnr and a
                        // delay of 0 is built; it is not saved here.
                        if (kalPush == null)
                        {
                            kalPush = new pushTags
                            {
                                Gnr = MainPage.instanceConfig.Gnr,
                                Onr = itemData.onrAsInt,
                                OnrGnr = itemData.onrGnrAsInt,
                                PushDelay = 0
                            };
                        }
                        // A stored name is kept; only an empty Bez takes the item title.
                        if (String.IsNullOrEmpty(kalPush.Bez))
                        {
                            kalPush.Bez = itemData.Title;
                        }
                    }
                    // The push line is added only when dates exist.
                    if (firstDate != null)
                    {
                        // Compares the first start and the last end as formatted day strings, so
                        // times are ignored; the same day means a one-day text.
                        if (itemData.dates[0].dtVon.ToString("dd.MM.yyyy") == itemData.dates[itemData.dates.Count - 1].dtBis.ToString("dd.MM.yyyy"))
                        {
                            addPushEventLine(
                                kalPush, itemData.Title, null,
                            TextDayLong((int)itemData.dates[0].dtVon.DayOfWeek + 1) + " " + itemData.dates[0].dtVon.ToString("dd.MM.yyyy"),
                            itemData.bez,
                            itemData.dates.ToArray(), itemData.PushSwitchStatus == gem2go.data.sql.itemBase.SwitchStatus.Disabled);
                        }
                        else
                        {
                            var dateText2 = TextDayLong((int)itemData.dates[0].dtVon.DayOfWeek + 1) + " " + itemData.dates[0].dtVon.ToString("dd.MM.yyyy") + " - " +
                                            TextDayLong((int)itemData.dates[itemData.dates.Count - 1].dtBis.DayOfWeek + 1) + " " + itemData.dates[itemData.dates.Count - 1].dtBis.ToString("dd.MM.yyyy");
                            // Finds the end of the first run of dates. dtDateBest trails the
                            // previous start, and the first pass compares dates[0] with itself (0
                            // days). For starts on Mon, Tue, Wed and then Sat, Sat minus Wed is 3
                            // days, over 1, so dtBest becomes Wed and the loop stops. Days is a
                            // whole-day count, so a gap of 1 day 23 hours still counts as 1 and
                            // continues the run. Without a gap, dtBest keeps the last date's
                            // start.
                            var dtStart = itemData.dates[0].dtVon;
                            var dtDateBest = dtStart;
                            var dtBest = itemData.dates[itemData.dates.Count - 1].dtVon;
                            foreach (var date in itemData.dates)
                            {
                                if ((date.dtVon - dtDateBest).Days > 1)
                                {
                                    dtBest = dtDateBest;
                                    break;
                                }										  
                                dtDateBest = date.dtVon;
                            }
                            // A run ending on a later day than its start shows start - end of the
                            // run; otherwise only the first date is shown.
                            if (dtStart.Date != dtBest.Date)
                            {
                                dateText2 = TextDayLong((int)dtStart.DayOfWeek + 1) + " " + dtStart.ToString("dd.MM.yyyy") + " - " +
                                            TextDayLong((int)dtBest.DayOfWeek + 1) + " " + dtBest.ToString("dd.MM.yyyy");
                            }
                            else
                            {
                                dateText2 = TextDayLong((int)dtStart.DayOfWeek + 1) + " " + dtStart.ToString("dd.MM.yyyy");
                            }
                            // When the run stopped before the last date, a second line with
                            // lblTeminAndFurther is added. The Mon, Tue, Wed, Sat example shows
                            // "Mon - Wed" plus that line.
                            if (!dtBest.Equals(itemData.dates[itemData.dates.Count - 1].dtVon))
                            {
                                dateText2 = dateText2 + "\n" + AppResourceTexts.lblTeminAndFurther;
                            }
                            // The last argument tells addPushEventLine whether the item's push
                            // switch is disabled.
                            addPushEventLine(
                                kalPush, itemData.Title, null,
                            dateText2,
                            itemData.bez,
                            itemData.dates.ToArray(), itemData.PushSwitchStatus == gem2go.data.sql.itemBase.SwitchStatus.Disabled);
                        }
                    }

                    
                    //Folgetermine anzeigen
                    if (itemData.dates.Count > 1)
                    {
                        // This row is built only when there is more than one date.
                        FontAwesomeIconTextLabel labelFollowingDatesIcon = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIcon);
                        labelFollowingDatesIcon.Text = FontAwesome.FACalendar;

                        TextLabel labelFollowingDates = new TextLabel { Text = AppResourceTexts.lblShowAllDates };
                        labelFollowingDatesIcon.AltText = AppResourceTexts.spriconfor + " " + labelFollowingDates.Text;
                        // The icon goes in column 0 inside an AbsoluteLayout and the label in
                        // column 1; the switch column stays empty in this grid.
                        gridLayout.Children.Add(new AbsoluteLayout
                        {
                            Children = { labelFollowingDatesIcon },
                            VerticalOptions = LayoutOptions.Center
                        }, 0, 0);
                        LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem, labelFollowingDates);
                        gridLayout.Children.Add(labelFollowingDates, 1, 0);

                        // A tap anywhere on the grid opens the generic view with the Veranstaltung
                        // function, passing this item and HnrId. The handler reads
                        // CommandParameter at tap time, so setting it after the subscription is
                        // enough.
                        var tgr = new TapGestureRecognizer();
                        tgr.Tapped += (sender, e) =>
                        {
                            OnSwitchContent(sender, (LoadContentEventArgs)tgr.CommandParameter);
                        };
                        tgr.CommandParameter = new LoadContentEventArgs
                        {
                            Target = LoadContentEventArgs.SwitchTarget.GenericView,
                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Veranstaltung,
                            SourceItemData = itemData,
                            HnrId = data.HnrId
                        };
                        gridLayout.GestureRecognizers.Add(tgr);

                        addContainer(ContainerType.Content, gridLayout, true, false, null, null);
                        showActionPanel = true;
                    }

                    //Umweltprofi Logos
                    if (!String.IsNullOrEmpty(itemData.umweltprofislogo))
                    {
                        //Abstand vor dem Bild
                        if (showActionPanel)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        //Abstand nach dem Bild
                        showActionPanel = true;
                        // Three auto-width columns: label, first logo and an optional second logo.
                        var actionSL = new StackLayout();

                        var logosgrid = new Grid { ColumnSpacing = 0, BackgroundColor = Color.White };
                        logosgrid.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = GridLength.Auto //Texte
                        });
                        logosgrid.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = GridLength.Auto //Logo
                        });
                        logosgrid.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = GridLength.Auto //Logo
                        });

                        //WebLink
                        var tgrumweltprofis = new TapGestureRecognizer();
                        // A tap anywhere on the logo grid raises a Web action with providerurl.
                        tgrumweltprofis.CommandParameter = new ActionLoadEventArgs
                        {
                            TypeOfAction = ActionType.Web,
                            ActionValue = itemData.providerurl
                        };
                        tgrumweltprofis.Tapped += (sender, e) =>
                        {
                            OnSwitchContent(sender, (ActionLoadEventArgs)tgrumweltprofis.CommandParameter);
                        };
                        logosgrid.GestureRecognizers.Add(tgrumweltprofis);

                        //Service von
                        TextLabel labelServiceextern = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        labelServiceextern.Text = AppResourceTexts.lblServiceVon;
                        labelServiceextern.VerticalOptions = LayoutOptions.Center;
                        logosgrid.Children.Add(labelServiceextern, 0, 0);

                        //Logos
                        var _converterExtLogo = new ImageSourceValueConverter();

                        // setLayoutImage must run before the URL is built, because the resize uses
                        // the WidthRequest and HeightRequest it sets; the int casts drop
                        // fractions. In the URL, "objId=5" is replaced by "objId=4" before
                        // resizing.
                        CachedImage logoext = new CachedImage(false, true);
                        LayoutSettings.setLayoutImage(logoext, LayoutSettings.LayoutImage.ExtLogo);
                        logoext.UrlSource = _converterExtLogo.getResizedImageUrl(itemData.umweltprofislogo.Replace("objId=5", "objId=4"),
                                (int)logoext.WidthRequest, (int)logoext.HeightRequest, false);
                        logosgrid.Children.Add(logoext, 1, 0);

                        // The second logo is added only when bavlogo is set; otherwise column 2
                        // stays empty.
                        if (!String.IsNullOrEmpty(itemData.bavlogo))
                        {
                            CachedImage logobav = new CachedImage(false, true);
                            LayoutSettings.setLayoutImage(logobav, LayoutSettings.LayoutImage.ExtLogo);
                            logobav.UrlSource = _converterExtLogo.getResizedImageUrl(itemData.bavlogo,
                                (int)logobav.WidthRequest, (int)logobav.HeightRequest, false);
                            logosgrid.Children.Add(logobav, 2, 0);
                        }
                        
                        actionSL.Children.Add(logosgrid);
                        // EndAndExpand pushes the logo block to the end of the row.
                        actionSL.HorizontalOptions = LayoutOptions.EndAndExpand;

                        addContainer(ContainerType.Content, actionSL, true, false, null, null);
                    }
                });
            }
		}

      
        #endregion
	}
}
