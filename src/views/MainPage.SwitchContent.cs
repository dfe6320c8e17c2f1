/*
 * Dispatches the main page's navigation requests through one handler. It sorts each event into an
 * action (push tag, calendar, contact, phone, mail, web link or file), a content load or a URL
 * load. It then runs the action, builds the requested view, or turns the URL into a content load
 * and calls itself again. New views are wrapped in MainPageViewContainer objects, added to
 * viewContainers with addViewContainer and then moved into place; the continuations of those moves
 * receive both the container being left and the one being shown. A finally block hides the busy
 * indicator unless a started view reports ContentLoaded itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using gem2go.data;
using gem2go.data.sql;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using static gem2go.data.Gem2GoHttpConnection;

namespace Gem2Go.views
{
    public partial class MainPage : ContentPage
	{
		#region Gem2GoViewSwitching

		/// <summary>
		/// Accepts a MasterDetailView.ActionLoadEventArgs, a LoadContentEventArgs or a
		/// LoadContentByUrlEventArgs; any other type returns early. The sections run in a fixed
		/// order: common state updates, then actions (which always return), then content loading
		/// (which returns), then URL loading, which re-enters this method with a
		/// LoadContentEventArgs. Re-entry also comes from the camera-permission callback, the
		/// newspaper-archive task and the community-switch callback, so every such pass repeats the
		/// idle-timer reset and the flag updates below.
		/// </summary>
		void MainPage_SwitchContent(object sender, EventArgs e)
		{
			// The idle timer is reset for every event except three: a photo-gallery load flagged
			// IsIdleTimerSlideshow, any kiosk load, and a load whose TargetFunktion is
			// menuePdfView. Events of unrelated types also reset it before the early return below.
			if (!(e is fotogalerieDetailView.LoadContentFotogalerieEventArgs && (e as fotogalerieDetailView.LoadContentFotogalerieEventArgs).IsIdleTimerSlideshow)
				&& !(e is kioskView.LoadContentKioskEventArgs))
			{
                if (!(e is LoadContentEventArgs && (e as LoadContentEventArgs).TargetFunktion == Gem2GoFunktion.menuePdfView))
                {
                    resetIdleTimer();
                }
            }

            // Cleared on each pass before any branch runs; nothing in this method sets it back to
            // true.
            RemovePanGestureRecognizer = false;

            // Captured before any branch adds a container, so currentViewContainer still names the
            // view being left after addViewContainer has run; the movement code at the end and the
            // move continuations rely on that.
            MainPageViewContainer currentViewContainer = viewContainers.Last();
			MainPageViewContainer nextViewContainer = null;

			MasterDetailView.ActionLoadEventArgs ale = null;
			LoadContentEventArgs lcd = null;
			LoadContentByUrlEventArgs lcul = null;

			// childViewForeground is set by every branch that starts a view with a ContentLoaded
			// subscription, and tells the finally block to leave the busy indicator on.
			bool childViewForeground = false;
			bool keepMenuOnStack = false;
			try
			{
				// The three checks are independent; subclasses such as the kiosk and photo-gallery
				// load args also land in lcd.
				if (e is MasterDetailView.ActionLoadEventArgs) ale = e as MasterDetailView.ActionLoadEventArgs;
				if (e is LoadContentEventArgs) lcd = e as LoadContentEventArgs;
				if (e is LoadContentByUrlEventArgs) lcul = e as LoadContentByUrlEventArgs;

				// The finally block still runs on this return and hides the busy indicator.
				if (lcd == null && ale == null && lcul == null) return;

				if (lcd != null)
				{
					// Bar buttons are cleared for every content load except a menuItem with an
					// ExternalLink, which becomes a Web action below and never reaches the
					// view-changing code, so the current buttons stay.
					if (!(lcd.SourceItemData is menuItem) || string.IsNullOrEmpty((lcd.SourceItemData as menuItem).ExternalLink))
					{
						SetBarButtons(null, new ViewContainer.BarButtonEventArgs { addButton = false, barButtons = BarButtons.None });
					}

					// The flag is true only for the fullscreen photo and kiosk targets and false
					// for every other content load; action and URL events do not change the
					// orientation here because lcd is null for them.
					App.SetScreenOrientation((lcd != null && (lcd.Target == LoadContentEventArgs.SwitchTarget.FullscreenFotoView || lcd.Target == LoadContentEventArgs.SwitchTarget.KioskView)));

                    if (lcd.SourceItemData != null)
                    {
                        // autoSwitched is cleared unless the source is an App.AppStartParameter
                        // with a non-empty InstanceId; a null source leaves it unchanged.
                        if (lcd.SourceItemData.GetType() != typeof(App.AppStartParameter) ||
                            lcd.SourceItemData.GetType() == typeof(App.AppStartParameter) && string.IsNullOrEmpty((lcd.SourceItemData as App.AppStartParameter).InstanceId))
                        {
                            App.autoSwitched = false;
                        }
                    }

                    // A load that names an InstanceId while the beacon view has an item list sets
                    // autoSwitched again and reports that beacon as discovered. Because this runs
                    // after the reset above, it wins when both apply.
                    if (App.BeaconView != null && App.BeaconView.Items != null && lcd != null && lcd.SourceItemData != null && !string.IsNullOrEmpty(lcd.InstanceId))
                    {
                        App.autoSwitched = true;
                        instanceHttpConnection.setBeaconDiscovered(lcd.InstanceId, float.MinValue, true);
                    }

                    // Any content load other than a QuizView or the menu ends quiz solving, so
                    // opening the menu during a quiz keeps solvingQuiz as it was.
                    if (lcd.TargetFunktion != Gem2GoFunktion.QuizView
                        && lcd.Target != LoadContentEventArgs.SwitchTarget.MenuView
                        )
                    {
                        App.solvingQuiz = false;
                    }
                }

                // The active menu image shows only while the menu is the target; action and URL
                // events reset it to the normal image because lcd is null for them.
                if (lcd != null && lcd.Target == LoadContentEventArgs.SwitchTarget.MenuView)
                {
                    imgMenu.IsVisible = false;
                    imgMenuActive.IsVisible = true;
                }
                else
                {
                    imgMenu.IsVisible = true;
                    imgMenuActive.IsVisible = false;
                }

                if (lcd != null && lcd.SourceItemData != null)
                {
                    // Items with an external link are turned into a Web action, so the action
                    // section below opens the link instead of loading a view. A newsItem qualifies
                    // only when its VorschauText is blank; with a preview text it continues to the
                    // content load. The three checks run in order, and a later match replaces an
                    // ale set by an earlier one.
                    if (lcd.SourceItemData is newsItem &&
                        !string.IsNullOrEmpty((lcd.SourceItemData as newsItem).ExternalLink) &&
                        string.IsNullOrWhiteSpace((lcd.SourceItemData as newsItem).VorschauText))
                    {
                        ale = new MasterDetailView.ActionLoadEventArgs
                        {
                            TypeOfAction =
                                MasterDetailView.ActionType.Web,
                            ActionValue = (lcd.SourceItemData as newsItem).ExternalLink
                        };
                    }

                    if (lcd.SourceItemData is menuItem && !string.IsNullOrEmpty((lcd.SourceItemData as menuItem).ExternalLink))
                    {
                        ale = new MasterDetailView.ActionLoadEventArgs
                        {
                            TypeOfAction =
                                MasterDetailView.ActionType.Web,
                            ActionValue = (lcd.SourceItemData as menuItem).ExternalLink
                        };
                    }

                    if (lcd.SourceItemData is notificationItem &&
                        !string.IsNullOrEmpty((lcd.SourceItemData as notificationItem).ExternalLink))
                    {
                        ale = new MasterDetailView.ActionLoadEventArgs
                        {
                            TypeOfAction =
                                MasterDetailView.ActionType.Web,
                            ActionValue = (lcd.SourceItemData as notificationItem).ExternalLink
                        };
                    }
                }

                #region Actions
                //actions
                if (ale != null)
				{
					if (ale.TypeOfAction == MasterDetailView.ActionType.PushTagAdd)
					{
						// An ActionValue of another type makes this cast throw, which leaves the
						// method after the finally block.
						pushTagAdd((pushTags) ale.ActionValue);
					}
					else if (ale.TypeOfAction == MasterDetailView.ActionType.PushTagDel)
					{
						pushTagDel((pushTags) ale.ActionValue);
					}
					else if (ale.TypeOfAction == MasterDetailView.ActionType.Calender)
					{
						//kalendereintrag eintragen
						piwikTracker.trackAction(null, "Aktion, Kalendereintrag hinzufügen", null);
                            // The calendar entry is written only when the platform supplied the
                            // calendar delegate, the value is CalendarData and the permission
                            // check returns true; otherwise the action is only tracked.
                            if (App.GetCalendarManager != null && ale.ActionValue is CalendarData &&
                                //Kalender Berechtigung
                                    App.CheckPermission(new []{App.AppPermission.Calender}, true, null))
                            {
                                App.GetCalendarManager((ale.ActionValue as CalendarData));
                            }
					}
					else if (ale.TypeOfAction == MasterDetailView.ActionType.Contact)
					{
						//Kontakt anlegen
						piwikTracker.trackAction(null, "Aktion, Kontakt hinzufügen", null);
                            // Same gate as the calendar case, with the contact delegate and the
                            // contact permission; saving then also needs the user's confirmation.
                            if (App.GetContactManager != null && ale.ActionValue is ContactData && 
                                //Kontakte Berechtigung
                                App.CheckPermission(new [] {App.AppPermission.Contact}, true, null))
                            {
                                // Builds the name for the confirmation text: a non-empty Vorname
                                // is followed by one space, so Vorname "A" and Nachname "B" give
                                // "A B", and an empty or null Vorname gives just "B".
                                string str_cName = (!string.IsNullOrEmpty((ale.ActionValue as ContactData).Vorname) ? (ale.ActionValue as ContactData).Vorname + " " : "") + (ale.ActionValue as ContactData).Nachname;
                                // The contact is saved only inside the dialog callback, when the
                                // user presses Yes where Yes/No is offered or Ok where Ok/Cancel
                                // is offered; any other button discards it.
                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, string.Format(AppResourceTexts.lblSaveKontakt, str_cName), DeviceExtensions.OnPlatform<App.MessageBoxButtons>(
                                        App.MessageBoxButtons.Yes | App.MessageBoxButtons.No,
                                        App.MessageBoxButtons.Yes | App.MessageBoxButtons.No,
                                        App.MessageBoxButtons.Ok | App.MessageBoxButtons.Cancel), (s, result) =>
                                    {
                                        if (result.ButtonClicked == App.MessageBoxButtons.Yes || result.ButtonClicked == App.MessageBoxButtons.Ok)
                                        {
                                            App.GetContactManager(ale.ActionValue as ContactData);
                                        }
                                    });
                            }
					}
					else if (ale.TypeOfAction == MasterDetailView.ActionType.Telefon)
					{
						//anrufen
						piwikTracker.trackAction(null, "Aktion, Telefonanruf", null);
							// Telefon1 is dialed when non-empty, otherwise Mobile, after
							// normalizing it with getNormalizedTelefon; the name from
							// getCombinedName goes along with the number.
							if (App.GetPhoneDialer != null && ale.ActionValue is ContactData)
							{
								App.GetPhoneDialer(ContactData.getNormalizedTelefon(!string.IsNullOrEmpty((ale.ActionValue as ContactData).Telefon1) ? (ale.ActionValue as ContactData).Telefon1 : (ale.ActionValue as ContactData).Mobile), (ale.ActionValue as ContactData).getCombinedName());
							}
					}
					else if (ale.TypeOfAction == MasterDetailView.ActionType.Mail)
					{
						//Email
						piwikTracker.trackAction(null, "Aktion, E-Mail verfassen", null);
							// Without the platform launcher or a ContactData value, the mail
							// action is only tracked.
							if (App.GetEmailLaucher != null && ale.ActionValue is ContactData)
							{
								App.GetEmailLaucher((ale.ActionValue as ContactData).EMail);
							}
					}
                    else if (ale.TypeOfAction == MasterDetailView.ActionType.Web
                        || ale.TypeOfAction == MasterDetailView.ActionType.File)
                    {
                            // Web and File share tracking and opening. Web tracking passes the URL
                            // and, for a menuItem source, appends its Text after a slash, e.g.
                            // Text "X" makes the label end in " / X"; file tracking names FileBez
                            // and passes FileUrl as the third argument.
                            if (ale.TypeOfAction == MasterDetailView.ActionType.Web)
                            {
                                var bez = "";
                                if (lcd != null && lcd.SourceItemData != null && lcd.SourceItemData is menuItem)
                                    bez = (lcd.SourceItemData as menuItem).Text;

                                piwikTracker.trackAction((string) ale.ActionValue,
                                    "Aktion, Webadresse aufrufen" + (!string.IsNullOrEmpty(bez) ? " / " + bez : ""), null);
                            }
                            else if (ale.ActionValue is MasterDetailView.FileData)
                            {
                                piwikTracker.trackAction(null, "Aktion, Webadresse (Datei: " + ((MasterDetailView.FileData) ale.ActionValue).FileBez + ") aufrufen", ((MasterDetailView.FileData) ale.ActionValue).FileUrl);
                            }

                        //Webadresse oder Download

                        //In Kiosk immer innerhalb der App öffnen
                            if (App.KioskGnr > 0)
                            {
                                OpenPDFViewer(ale);
                            }
                            else if (App.GetUriLauncher != null)
                        {
                                // Outside kiosk mode, and only when the platform supplied a URI
                                // launcher, FileData values get a dialog; any other value is used
                                // as a URL string.
                                if (ale.ActionValue is MasterDetailView.FileData)
                            {
                                // PDF detection relies only on FileExtension ending in ".pdf" in
                                // any letter case, so ".PDF" counts too; a null extension is
                                // treated as a non-PDF and gets the plain download confirmation.
                                if ((ale.ActionValue as MasterDetailView.FileData).FileExtension != null && (ale.ActionValue as MasterDetailView.FileData).FileExtension.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                                {
                                    App.GetMessageBoxDialog(AppResourceTexts.dlgDatei,
                                        string.Format(AppResourceTexts.dlgDownloadOpen,
                                        (ale.ActionValue as MasterDetailView.FileData).FileBez, (ale.ActionValue as MasterDetailView.FileData).FileSize),
                                        DeviceExtensions.OnPlatform<App.MessageBoxButtons>(
                                            App.MessageBoxButtons.Download | App.MessageBoxButtons.Open | App.MessageBoxButtons.CancelNo,
                                            App.MessageBoxButtons.Download | App.MessageBoxButtons.Open | App.MessageBoxButtons.CancelNo,
                                                App.MessageBoxButtons.Download | App.MessageBoxButtons.Open |
                                                App.MessageBoxButtons.Cancel),
                                    (s, messageBoxResult) =>
                                    {
                                        // Open starts OpenPDFViewer on a new task from the dialog
                                        // callback, Download hands FileUrl to the platform
                                        // launcher, and the cancel button does nothing.
                                        if (messageBoxResult.ButtonClicked == App.MessageBoxButtons.Open)
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                OpenPDFViewer(ale);
                                            });

                                        }
                                        else if (messageBoxResult.ButtonClicked == App.MessageBoxButtons.Download)
                                        	{
                                        		App.GetUriLauncher((ale.ActionValue as MasterDetailView.FileData).FileUrl);
                                        	}
                                    });
                                }
                                else
                                {
                                    // Non-PDF files are only offered for download: the dialog
                                    // shows FileBez and FileSize, and Yes or Ok launches FileUrl.
                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleDownload, string.Format(AppResourceTexts.dlgDownload, (ale.ActionValue as MasterDetailView.FileData).FileBez, (ale.ActionValue as MasterDetailView.FileData).FileSize), DeviceExtensions.OnPlatform<App.MessageBoxButtons>(
                                        App.MessageBoxButtons.Yes | App.MessageBoxButtons.No,
                                        App.MessageBoxButtons.Yes | App.MessageBoxButtons.No,
                                            App.MessageBoxButtons.Ok | App.MessageBoxButtons.Cancel), (s, result) =>
                                        {
                                            if (result.ButtonClicked == App.MessageBoxButtons.Yes ||
                                            result.ButtonClicked == App.MessageBoxButtons.Ok)
	                                        {
	                                            	App.GetUriLauncher((ale.ActionValue as MasterDetailView.FileData).FileUrl);
	                                        }
	                                    });
                                	}
                            }
                            else
                            {
                                if ((ale.ActionValue as string).StartsWith("gem2go://home?"))
                                {
                                    int gnr = 0;
                                    if (
                                        int.TryParse(
                                            Regex.Match(ale.ActionValue as string, "[\\?&]gnr=(\\d+)")
                                                .Groups[1].Value, out gnr))
                                    {
                                        MainPage_OnGemeindeSwitch(gnr,
                                                FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome,
                                                null, null);
                                        // Leaves right after starting the switch, with the same
                                        // effect as the return after the action chain.
                                        return;
                                    }
                                    else
                                    {
                                        App.GetUriLauncher(ale.ActionValue as string);
                                    }
                                }
                                else
                                {
                                    App.GetUriLauncher(ale.ActionValue as string);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other action type throws; the finally block still runs.
                        throw new Exception("Nicht ausprogrammiert (action, switchcontent)!");
                    }

                    return;
                }
				#endregion

				#region Content Load
				//content loading
				if (lcd != null)
				{
						// Set only in the generic branch below and read only when SourceItemData
						// is a menuItem, where the as-cast gave the same object.
						menuItem miTapped = null;

						// An object link URL overrides the request: category names the
						// Gem2GoFunktion, onr replaces the item's onr and typ sets TypId. E.g.
						// "...?category=NewsView&onr=0123&typ=4" gives NewsView, onr "123"
						// (int.Parse then ToString drops the leading zero) and TypId 4.
						string url = (lcd.SourceItemData != null) ? lcd.SourceItemData.getObjektlinkUrl() : null;
                        if (!string.IsNullOrEmpty(url))
                        {
                            // Enum.Parse needs the captured word to be a Gem2GoFunktion name in
                            // exact case; an empty match or an unknown name throws
                            // ArgumentException out of this method.
                            lcd.TargetFunktion = (Gem2GoFunktion) Enum.Parse(typeof (Gem2GoFunktion), Regex.Match(url, "category=(\\w+)").Groups[1].Value);
                            if (lcd.SourceItemData != null)
                            {
                                // A kalenderItem with a positive objektlink keeps its own onr; its
                                // detail load below uses objektlink as the detail number anyway.
                                // For other items a missing onr in the URL makes int.Parse throw.
                                if (!(lcd.SourceItemData is kalenderItem) || ((kalenderItem) lcd.SourceItemData).objektlink <= 0)
                                {
                                    lcd.SourceItemData.onr = int.Parse(Regex.Match(url, "onr=(\\d+)").Groups[1].Value).ToString();
                                }
                                int typ = 0;
                                Match mMatch = Regex.Match(url, "typ=(\\d+)");
                                // typ is optional: without a match, or with digits too large for
                                // int, TypId keeps its previous value.
                                if (mMatch.Success && int.TryParse(mMatch.Groups[1].Value, out typ))
                                    lcd.TypId = typ;
                            }
						}


                        // The intro is shown over the page without adding a view container;
                        // showIntro receives whether the request came from a FavoritenView.
                        if (lcd.Target == LoadContentEventArgs.SwitchTarget.Intro)
						{
							GC.Collect();

							//Intro
						piwikTracker.trackAction(null, "Intro", null);
						SetBarButtons(null, new ViewContainer.BarButtonEventArgs { addButton = false, barButtons = BarButtons.ButtonHome | BarButtons.ButtonNotification });
						showIntro(sender is FavoritenView);
						return;
					}
					if (lcd.Target == LoadContentEventArgs.SwitchTarget.HelpOverlay)
					{
						//Overlay
						piwikTracker.trackAction(null, "Overlay", null);
                        // The help overlay is marked as not yet shown, and the current community is
                        // reloaded, so that its start page shows the overlay again.
                        SqlDatabase.setSetting(0, userSetting.SettingType.HilfeOverlayAngezeigt, false);
                        MainPage_OnGemeindeSwitch(instanceConfig.Gnr, FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome, null, null);
                        return;
					}
					// The reminder setting is cleared and the home and notification bar buttons
					// are set before App.RateApp is called; no view container is added.
					if (lcd.Target == LoadContentEventArgs.SwitchTarget.RatingOverlay)
					{
						//Overlay
						piwikTracker.trackAction(null, "Bewertung Weiterleitung zum Store", null);
						SqlDatabase.setSetting(0, userSetting.SettingType.rateReminderViewActive, false);
						SetBarButtons(null, new ViewContainer.BarButtonEventArgs { addButton = false, barButtons = BarButtons.ButtonHome | BarButtons.ButtonNotification });

						App.RateApp();
						return;
					}
					// The fullscreen photo view is an overlay added to rootGrid, not a view
					// container, so it bypasses the stack movement at the end. If lcd is not a
					// LoadContentFotogalerieEventArgs, lcfgd is null, the view gets no
					// GalerieItems, is not an idle slideshow and is tracked.
					if (lcd.Target == LoadContentEventArgs.SwitchTarget.FullscreenFotoView)
					{
						//Fotoklick
						fotogalerieDetailView.LoadContentFotogalerieEventArgs lcfgd = lcd as fotogalerieDetailView.LoadContentFotogalerieEventArgs;
						fotoView v = new fotoView(instanceHttpConnection, lcfgd != null ? lcfgd.IsIdleTimerSlideshow : false);
						v.OnFotoZoomed += v_OnFotoZoomed;

						bool track = true;
						if (lcfgd != null)
						{
							v.GalerieItems = lcfgd.GalerieItems;
							// Idle-timer slideshows are not tracked.
							track = !v.IsIdleTimerSlideshow;
						}

						if (track)
						{
							//Fotogalerieansicht
							piwikTracker.trackAction("v1?" + lcd.Target.ToString(), null, null);
						}

						childViewForeground = true;
						v.ContentLoaded += v_ContentLoaded;
						v.OnFotoClicked += v_OnFotoClicked;
						v.LoadDetailData(lcd.SourceItemData as fotogalerieItem);

						// mainLayout is hidden behind the overlay: set to zero opacity at once
						// when animations are off, or faded over 250 ms otherwise.
						if (App.IsAnimationEnabled() == false)
						{
							// No animation
							mainLayout.Opacity = 0;
						}
						else
						{
							// Fancy animation!
							mainLayout.FadeTo(0, 250);
						}
						rootGrid.Children.Add(v);
						return;
					}
					if (lcd.Target == LoadContentEventArgs.SwitchTarget.KioskView)
					{
						// The kiosk target requires a kioskView.LoadContentKioskEventArgs; with
						// any other LoadContentEventArgs, lck is null and reading CurrentPlayList
						// throws.
						var lck = lcd as kioskView.LoadContentKioskEventArgs;
						var v = new kioskView(instanceHttpConnection, lck.CurrentPlayList, this.kiosk);
						childViewForeground = true;
						v.ContentLoaded += v_ContentLoadedKiosk;
						v.OnFotoClicked += v_OnKioskClicked;
						v.LoadDetailData(true);

                        if (App.IsAnimationEnabled() == false)
						{
							// No animation
							mainLayout.Opacity = 0;
						}
						else
						{
							// Fancy animation!
							mainLayout.FadeTo(0, 250);
						}
						// Like the photo view, the kiosk view goes straight into rootGrid after
						// mainLayout is hidden, and returns before the container movement.
						rootGrid.Children.Add(v);
						return;
					}
					if (lcd.Target == LoadContentEventArgs.SwitchTarget.MenuView)
					{
						//Hauptmenü
						piwikTracker.trackAction("v1?view=menu", "Menu", null);

						// When the first menu group has MenuGroupReihung -1 and no items, it is
						// filled with the three most used menu items. E.g. UsedCounter values 9,
						// 2, 5, 5 give 9, 5, 5; OrderByDescending is stable, so equal counts keep
						// their list order. Once filled, later menu opens skip the refill because
						// the group is no longer empty.
						if (menuGroupsView != null && menuGroupsView.Children.Count > 0 &&
							(menuGroupsView.Children[0] as menuGroupView).MenuGroupReihung == -1 &&
							!(menuGroupsView.Children[0] as menuGroupView).GetMenuItems().Any())
						{
							//Letzte Aufgerufene Tipps laden
							(menuGroupsView.Children[0] as menuGroupView).ClearMenuItems();
							foreach (menuItem mi in instanceMenuItems.OrderByDescending(x => x.UsedCounter).Take(3))
								(menuGroupsView.Children[0] as menuGroupView).AddMenuItem(mi);
						}

						// The menu target reuses the existing menuLayout container instead of
						// creating a new one.
						showSettings(false);
						nextViewContainer = menuLayout;
						addViewContainer(menuLayout);
					}
					else if (lcd.Target == LoadContentEventArgs.SwitchTarget.MapView || lcd.TargetFunktion == Gem2GoFunktion.MapView)
					{
						mapView mv = null;

						// An open wikitudeView container is removed before the map is pushed, so
						// the viewContainers.Last() checks below see the stack without it.
						MainPageViewContainer wikivc = viewContainers.Where(w => w.Content.GetType() == typeof(wikitudeView)).FirstOrDefault();
						if (wikivc != null) removeViewContainer(wikivc);

							// gemeindeView is true for MapView loads and when the top container
							// holds a GemeindeStartView; it adds " (Suche)" to the tracking label
							// and is passed to the mapView.
							bool gemeindeView = lcd.TargetFunktion == Gem2GoFunktion.MapView || viewContainers.Last().Content is GemeindeStartView;

						//Map aufrufen
						piwikTracker.trackAction(null, "Karte aufrufen" + (gemeindeView ? " (Suche)" : ""), null);

                        // A MapView function discards any incoming MapData and shows a single pin
                        // at instanceConfig's Title, Latitude and Longitude.
                        if (lcd.TargetFunktion == Gem2GoFunktion.MapView)
                        {
                                mapViewData gemeindeData = new mapViewData();
                                gemeindeData.Pins = new List<mapViewDataPin>();

                            gemeindeData.Pins.Add(new mapViewDataPin
                            {
                                PinTitle = instanceConfig.Title,
                                Latitude = instanceConfig.Latitude,
                                Longitude = instanceConfig.Longitude
                            });

                                lcd.MapData = gemeindeData;
                            }

							// The last two mapView arguments are (true, true) for
							// SchnitzeljagdPoisGeo, (true, false) when the top container holds a
							// schnitzeljagdListView, and (false, false) for every other map.
							if (lcd.TargetFunktion == Gem2GoFunktion.SchnitzeljagdPoisGeo ||
							    viewContainers.Last().Content is schnitzeljagdListView)
							  {
								if (lcd.TargetFunktion == Gem2GoFunktion.SchnitzeljagdPoisGeo)
								{
									mv = new mapView(instanceHttpConnection, busyIndicator, instanceMenuItems, gemeindeView,
										instanceConfig.HasWikitude, instanceConfig.HasBaseMap, true, true);
								}
								else
								{
									mv = new mapView(instanceHttpConnection, busyIndicator, instanceMenuItems, gemeindeView,
										instanceConfig.HasWikitude, instanceConfig.HasBaseMap, true, false);
								}
							}
							else
							{
								mv = new mapView(instanceHttpConnection, busyIndicator, instanceMenuItems, gemeindeView, instanceConfig.HasWikitude, instanceConfig.HasBaseMap, false, false);
						}

						MainPageViewContainer vc;
						nextViewContainer = vc = new MainPageViewContainer
						{
							Content = mv,
							ContentType = MainPageViewContainer.ViewContentType.Content,
							ParkPosition = MainPageViewContainer.ViewParking.Right
						};
						// The map container is parked Right and added before its data load starts;
						// the movement code at the end of the content section then moves the
						// containers.
						addViewContainer(vc);

						childViewForeground = true;

						mv.SetBarButtons += SetBarButtons;
						mv.ContentLoaded += v_ContentLoaded;
						// Pin taps go to mv_OnPinClicked; SetBarButtons is subscribed before the
						// load and RestoreBarButtons is called after it.
						mv.LoadDetailData(lcd.MapData, mv_OnPinClicked, true);

						mv.RestoreBarButtons();
					}
					else if (lcd.Target == LoadContentEventArgs.SwitchTarget.WikitudeView)
					{
						//Wikitude
						piwikTracker.trackAction(null, "Wikitude aufrufen", null);

                        wikitudeView v;
						MainPageViewContainer vc;
							
						nextViewContainer = vc = new MainPageViewContainer
						{
							Content = (v = new wikitudeView()),
							ContentType = MainPageViewContainer.ViewContentType.Content,
							ParkPosition = MainPageViewContainer.ViewParking.Visible
						};
						addViewContainer(vc);

						childViewForeground = true;
						v.ContentLoaded += v_ContentLoaded;
						// The pins come from lcd.MapData, so a Wikitude load needs MapData set;
						// unlike the map, its container starts parked Visible.
						v.LoadDetailData(instanceHttpConnection, lcd.MapData.Pins, (work, e) =>
							{
							});
					}
					else if (lcd.Target == LoadContentEventArgs.SwitchTarget.GemeindeManage)
					{
						//Meine Gemeinden
						keepMenuOnStack = true;
						busyIndicator.setLoading(true);
						childViewForeground = true;

						// The list runs in ViewVerwalten mode. Choosing an entry goes to
						// MainPage_OnGemeindeSwitch, and list changes reload the FavoritenView in
						// the first view container, which the cast requires to be a FavoritenView.
						FavoritenView favoritenView = new FavoritenView(busyIndicator, FavoritenView.FavoriteViewMode.ViewVerwalten);
						favoritenView.OnGemeindeSwitch += MainPage_OnGemeindeSwitch;
						favoritenView.OnFavoritesListChanged += ((FavoritenView)viewContainers[0].Content).ReloadFavorites;
						favoritenView.ContentLoaded += v_ContentLoaded;
						favoritenView.LoadListData(true, false);

						nextViewContainer = getGenericInnerContentPage(
							"Gemeinden verwalten",
							AppResourceTexts.lblGmdVerwalten,
							favoritenView);
					}
					else if (lcd.Target == LoadContentEventArgs.SwitchTarget.SprachenVerwalten)
					{
						//Meine Sprachen
						keepMenuOnStack = true;
						busyIndicator.setLoading(true);
						childViewForeground = true;

						// UpdateFavs handlers run in subscription order: sprachenView_UpdateFavs,
						// then the favorites reload when favoritenLayout exists, then
						// sprachenView_LanguageChanged.
						SprachenListView sprachenView = new SprachenListView(busyIndicator);
						sprachenView.ContentLoaded += v_ContentLoaded;
						sprachenView.LoadListData();
						sprachenView.UpdateFavs += sprachenView_UpdateFavs;
						if (favoritenLayout != null)
							sprachenView.UpdateFavs += favoritenLayout.ReloadFavorites;
						sprachenView.UpdateFavs += sprachenView_LanguageChanged;

						nextViewContainer = getGenericInnerContentPage(
							"Sprachen verwalten",
							AppResourceTexts.lblSprachenVerw,
							sprachenView);
					}
					else if (lcd.Target == LoadContentEventArgs.SwitchTarget.MySettings)
					{
						//Einstellungen
						keepMenuOnStack = true;
						busyIndicator.setLoading(true);
						childViewForeground = true;

						mySettingsView settingsView = new mySettingsView(busyIndicator);
						nextViewContainer = getGenericInnerContentPage(
							"Meine Einstellungen",
							AppResourceTexts.lblEinstellungen,
							settingsView);
						settingsView.LoadDetailData(instanceHttpConnection, null, false);
						settingsView.ContentLoaded += v_ContentLoaded;
					}
					else if (lcd.Target == LoadContentEventArgs.SwitchTarget.QrScanner || lcd.TargetFunktion == Gem2GoFunktion.ACO_QR_OPEN_NAVIGATION)
					{
							// CheckPermission receives the camera permission and a callback; when
							// that callback gets true it re-runs this method with the same lcd,
							// and the scanner opens on that pass. A false immediate result returns
							// without a view, so only the callback can open the scanner then.
							if (App.CheckPermission(new []{App.AppPermission.Camera}, true, (result) =>
								{
								    if (result)
								    {
								        MainPage_SwitchContent(sender, lcd);
								    }
								}))
							{
								//QR-Code Scanner
								keepMenuOnStack = true;

								busyIndicator.setLoading(true);
								qrScanView v = new qrScanView();
								nextViewContainer = getGenericInnerContentPage(
									"QR Scanner",
									AppResourceTexts.lblQrScanner,
									v);
							}
							else
							{
								return;
							}
					}
					else if (lcd.Target == LoadContentEventArgs.SwitchTarget.Gem2GoImpressum)
					{
						//Impressum
						keepMenuOnStack = true;

						// The imprint view loads with no connection or source data before it is
						// wrapped.
						impressumDetailView v = new impressumDetailView();
						v.LoadDetailData(null, null, false);
						nextViewContainer = getGenericInnerContentPage(
							"Impressum",
							AppResourceTexts.lblImprint,
							v);
					}
					else
					{
						//Part anlegen
						int notDienstTyp = 0;
						// Each case that breaks sets one of these two views, except Textsuche,
						// which adds its own container; the cases that open a file, newspaper or
						// detail on a worker task return instead.
						MasterDetailView masterDetailView = null;
						MasterListView masterListView = null;
						miTapped = lcd.SourceItemData as menuItem;

						// Turned off again by the finally block unless childViewForeground gets
						// set, which the list and detail setup below does.
						busyIndicator.setLoading(true);

							switch (lcd.TargetFunktion)
							{
								//Kachel ohne Funktion
								case Gem2GoFunktion.notavailable:
									masterDetailView = new notavailableDetailView(busyIndicator);
									break;

								//Push-Benachrichtigungen
								case Gem2GoFunktion.NotificationListView:
                                    masterListView = new notificationListView();
									break;

								case Gem2GoFunktion.NotificationDetailView:
                                    masterDetailView = new notificationDetailView();
									break;

								//FAQ
								case Gem2GoFunktion.FAQListView:
									keepMenuOnStack = true;
									masterListView = new faqListView();
									break;

							//Fotogalerie-Bildnachweis
							case Gem2GoFunktion.FotogalerieBildnachweis:
								keepMenuOnStack = true;
								masterListView = new bildnachweisListView();
								break;

								//Datenschutz-Erklaerung
								case Gem2GoFunktion.DatenschutzListView:
									keepMenuOnStack = true;
									masterListView = new datenschutzListView();
									break;

								case Gem2GoFunktion.FAQDetailView:
									masterDetailView = new faqDetailView();
									break;

								//Text-Html-Content
								case Gem2GoFunktion.Text:
									masterDetailView = new textDetailView();
									break;

								case Gem2GoFunktion.Veranstaltung:
									masterDetailView = new veranstaltungDetailEventsView(busyIndicator);
									break;

                                case Gem2GoFunktion.AwardviewQuestionnaire:
                                    masterDetailView = new unicornGewinnspielDetailView(busyIndicator);
                                    break;

                                //Review objekt
                                case Gem2GoFunktion.Review:
                                    masterDetailView = new reviewObjektDetailView(busyIndicator);
                                    break;

                                case Gem2GoFunktion.Textsuche:
									//Volltextsuche
									MainPageViewContainer vc;
									textSearchListView searchView;
									// The text search adds its own container, parked Visible, and
									// leaves both view variables null, so the list and detail
									// setup below is skipped and the code goes straight to the
									// movement. Its LoadContentByUrl events go to
									// vc_LoadContentByUrl, and the finally block hides the busy
									// indicator.
									nextViewContainer = vc = new MainPageViewContainer
									{
										Content = (searchView = new textSearchListView(instanceHttpConnection, instanceMenuItems)),
										ContentType = MainPageViewContainer.ViewContentType.Content,
										ParkPosition = MainPageViewContainer.ViewParking.Visible
									};

									addViewContainer(vc);
									searchView.RestoreBarButtons();
									searchView.LoadContentByUrl += vc_LoadContentByUrl;
									piwikTracker.trackAction("v1?view=textSearch", "Suche", null);
									break;

								//Push Nachrichten
								case Gem2GoFunktion.PushList_Stadt:
								case Gem2GoFunktion.PushList_Quartier:
								case Gem2GoFunktion.pushtags:
								case Gem2GoFunktion.pushreminder:
									keepMenuOnStack = false;
                                    // A pushStrassenSaveItem source is passed to the list; every
                                    // other source passes null. Changes in the list are reported
                                    // to pushListView_PushesChanged.
                                    masterDetailView =
                                            new pushListView(busyIndicator,
                                                lcd.SourceItemData is pushStrassenSaveItem
                                                    ? lcd.SourceItemData as pushStrassenSaveItem
                                                    : null);
                                    (masterDetailView as pushListView).PushesChanged += pushListView_PushesChanged;
                                    break;

								case Gem2GoFunktion.Nachrichtencenter:
								case Gem2GoFunktion.dashboardPager:
									masterDetailView = new nachrichtencenterView();
									break;

								case Gem2GoFunktion.AppSettings:
									// keepMenuOnStack is false when the sender is a
									// menuGroupView.menuItemView and true otherwise; Refresh
									// reaches mySettingsView_Refresh and, when favoritenLayout
									// exists, the favorites reload.
									keepMenuOnStack = !(sender is menuGroupView.menuItemView);
                                    masterDetailView = new appsettingsDetailView(busyIndicator);

                                    (masterDetailView as appsettingsDetailView).Refresh +=
										mySettingsView_Refresh;
									if (favoritenLayout != null)
										(masterDetailView as appsettingsDetailView).Refresh +=
											favoritenLayout.ReloadFavorites;
									break;

                                case Gem2GoFunktion.UserLogin:
									masterDetailView = new userAuthentificationDetailView(busyIndicator, false);
									break;

								case Gem2GoFunktion.Sprechzeiten:
									masterDetailView = new sprechzeitenDetailView();
									break;

								case Gem2GoFunktion.AnfrageList:
									masterListView = new anfrageListView();
									break;

								case Gem2GoFunktion.AnfrageFragen:
									masterDetailView = new anfrageDetailView(busyIndicator);
									break;

								case Gem2GoFunktion.NewsList:
								case Gem2GoFunktion.dashboard_view:
									masterListView = new newsListView();
									break;

								case Gem2GoFunktion.NewsView:
									masterDetailView = new newsDetailView();
									break;

								case Gem2GoFunktion.Zusatzseite_List:
								case Gem2GoFunktion.Zusatzseiten_Stadt_List:
									masterListView = new zusatzseiteListView();
									break;

								case Gem2GoFunktion.Zusatzseite_View:
									masterDetailView = new zusatzseiteDetailView();
									break;

								case Gem2GoFunktion.VeranstaltungList:
								case Gem2GoFunktion.VeranstaltungList_Stadt:
									masterListView = new veranstaltungListView();
									break;

								case Gem2GoFunktion.VeranstaltungView:
									masterDetailView = new veranstaltungDetailView();
									break;

								//Fotogalerie
								case Gem2GoFunktion.FotogalerieList:
									masterListView = new fotogalerieListView();
									break;

								//Fotogalerie
								case Gem2GoFunktion.FotogalerieView:
									masterDetailView = new fotogalerieDetailView();
									break;

								case Gem2GoFunktion.Personenliste:
									masterListView = new personListView();
									break;

								case Gem2GoFunktion.Person:
									masterDetailView = new personDetailView();
									break;

								case Gem2GoFunktion.Notdienste:
									masterListView = new notdienstListView();
									break;

								case Gem2GoFunktion.NotdiensteView:
									// Emergency-service items with a positive type open a list
									// filtered by that type, and other items open a detail view. A
									// source of any other type (a link) creates no view and
									// returns as the default case does.
									if (lcd.SourceItemData != null && lcd.SourceItemData is notdienstItem)
									{
										notdienstItem n = (notdienstItem)lcd.SourceItemData;
										if (n.Typ > 0)
										{
											notDienstTyp = n.Typ;
											masterListView = new notdienstListView();
										}
										else
										{
											masterDetailView = new notdienstDetailView(null);
										}
									}
									else
									{
										return;
									}
									break;

								case Gem2GoFunktion.GelbeseitenBranchen:
									masterListView = new branchenListView();
									break;

                                case Gem2GoFunktion.GelbeseitenNotdienste:
                                    masterListView = new gelbeseiteListView();
									break;

								case Gem2GoFunktion.GelbeseitenStadt:
									masterListView = new gelbeseiteListView();
									break;

								case Gem2GoFunktion.GelbeseitenList:
									masterListView = new gelbeseiteListView();
									break;

								case Gem2GoFunktion.WebDetail:
									masterDetailView = new gelbeseiteDetailView();
									break;

								case Gem2GoFunktion.Zeitung:
                                case Gem2GoFunktion.foodCourt:
									masterListView = new zeitungListView();
									break;

								case Gem2GoFunktion.GetZeitungDetail:
									// A newspaper of the list opens its file on a worker task; no container is added.
									new Task(() => OpenZeitung(lcd)).Start();
									return;

								case Gem2GoFunktion.ZeitungArchiv:
									// The newspaper archive is reopened through a URL switch on a
									// worker task. The URL carries the item's onr and gnr under the
									// names loadAppParamFromUrl reads, and the newspaper as category.
									new Task(() =>
									{
										// The URL already contains &gnr=, so the URL branch
										// appends nothing; if that gnr differs from the
										// connection's, the URL branch switches community first
										// and then loads GetZeitungDetail.
										MainPage_SwitchContent(sender, new LoadContentByUrlEventArgs()
										{
											Url =
												"gem2goapp://zeitungView?zhid=1&category=GetZeitungDetail&onr=" + lcd.SourceItemData.onr +
												"&gnr=" + lcd.SourceItemData.gnr,
										});
									}).Start();
									return;

								//Zuständigkeiten
								case Gem2GoFunktion.Zustaendigkeit_AbtList:
									masterListView = new zustaendigkeitListView();
									break;

								case Gem2GoFunktion.Zustaendigkeit_Detail:
									masterDetailView = new zustaendigkeitDetailView();
									break;

								//Abteilungen
								case Gem2GoFunktion.Abteilung_KatList:
									masterListView = new abteilungListView();
									break;

								case Gem2GoFunktion.Abteilung_Detail:
									masterDetailView = new abteilungDetailView();
									break;

								//Betriebe
								case Gem2GoFunktion.Betrieb_KatList:
                                case Gem2GoFunktion.Betrieb_List:
									masterListView = new gemeindebetriebListView();
									break;

								case Gem2GoFunktion.Betrieb_Detail:
									masterDetailView = new gemeindebetriebDetailView();
									break;

								case Gem2GoFunktion.FloPersonList:
									masterListView = new fuehrungspersonListView();
									break;

								case Gem2GoFunktion.getFuehrungspersonDetail:
									masterDetailView = new fuehrungspersonDetailView();
									break;

								case Gem2GoFunktion.AmtlichesTermine_List:
                                    masterListView = new amtlicherTerminListView();
									break;

								case Gem2GoFunktion.AmtlichesTermine_View:
									masterDetailView = new amtlicherTerminDetailView();
									break;

								//Gremium
								case Gem2GoFunktion.mitgliederList:
									masterListView = new gremiumListView();
									break;

								case Gem2GoFunktion.mitgliedView:
									masterDetailView = new gremiumDetailView();
									break;

								case Gem2GoFunktion.Gebuehr_KatList:
									masterListView = new gebuehrListView();
									break;

								case Gem2GoFunktion.Gebuehr_Detail:
									masterDetailView = new gebuehrDetailView();
									break;

								case Gem2GoFunktion.FoPfList:
									masterListView = new foerderungListView();
									break;

								case Gem2GoFunktion.FoPf:
									masterDetailView = new foerderungDetailView();
									break;

								case Gem2GoFunktion.NotrufList:
									masterListView = new notrufListView();
									break;

								case Gem2GoFunktion.Notruf:
									masterDetailView = new notrufDetailView();
									break;

								case Gem2GoFunktion.PresseinfoList:
									masterListView = new presseinfoListView();
									break;

								case Gem2GoFunktion.pressReleaseView:
									masterDetailView = new presseinfoDetailView();
									break;

								//DateiVerwaltung
								case Gem2GoFunktion.DateiVerwaltung_List:
								case Gem2GoFunktion.DateiVerwaltung_Stadt_List:
									masterListView = new dateiListView();
									break;

								case Gem2GoFunktion.DateiMenuFunktionen:
									// A file of the file list opens on a worker task; no container is added.
									new Task(() => OpenDatei(lcd)).Start();
									return;

								case Gem2GoFunktion.Datei_View:
									// Runs on a worker task and returns without a container. In
									// kiosk mode the file opens in the PDF viewer at once;
									// otherwise, with a launcher present, a dialog appears whose
									// callback acts only on Open. Device.OnPlatform gives the
									// CancelNo sets for iOS and Android and Cancel for Windows
									// Phone.
									new Task(() =>
									{
										if (lcd.SourceItemData != null && lcd.SourceItemData is MasterDetailView.FileData)
										{
											//datei in liste vorhanden

											piwikTracker.trackAction((lcd.SourceItemData as MasterDetailView.FileData).FileUrl,
												"Aktion, Webadresse ( Datei: " + (lcd.SourceItemData as MasterDetailView.FileData).FileBez +
												") aufrufen", null);

											if (App.KioskGnr > 0)
											{
												OpenPDFViewer(new MasterDetailView.ActionLoadEventArgs()
												{
													TypeOfAction = MasterDetailView.ActionType.Web,
													ActionValue = lcd.SourceItemData as MasterDetailView.FileData
												});
											}
											else if (App.GetUriLauncher != null)
											{
												App.GetMessageBoxDialog(AppResourceTexts.dlgDatei,
													string.Format(AppResourceTexts.dlgDownloadOpen,
														(lcd.SourceItemData as MasterDetailView.FileData).FileBez,
														(lcd.SourceItemData as MasterDetailView.FileData).FileSize),
													Device.OnPlatform<App.MessageBoxButtons>(
													App.MessageBoxButtons.Download | App.MessageBoxButtons.Open | App.MessageBoxButtons.CancelNo,
													App.MessageBoxButtons.Download | App.MessageBoxButtons.Open | App.MessageBoxButtons.CancelNo,
														App.MessageBoxButtons.Download | App.MessageBoxButtons.Open |
														App.MessageBoxButtons.Cancel),
												(s, messageBoxResult) =>
												{
													if (messageBoxResult.ButtonClicked == App.MessageBoxButtons.Open)
														{
															OpenPDFViewer(new MasterDetailView.ActionLoadEventArgs
															{
																TypeOfAction = MasterDetailView.ActionType.Web,
																ActionValue = lcd.SourceItemData as MasterDetailView.FileData
															});
														}
												});
											}
										}
									}).Start();
									return;

								//Archiv
								case Gem2GoFunktion.ArchivCategories:
								case Gem2GoFunktion.ArchivList:
									masterListView = new archivListView();
									break;

								case Gem2GoFunktion.ArchivDetail:
									masterDetailView = new archivDetailView();
									break;


								//Verschiedene Links
								case Gem2GoFunktion.LinkCatList:
								case Gem2GoFunktion.LinkList:
									masterListView = new linkListView();
									break;

								//Sitzungsprotokoll
								case Gem2GoFunktion.Sitzungsbuch:
									masterListView = new sitzungsprotokollListView();
									break;

								case Gem2GoFunktion.Sitzungsbuch_Detail:
									masterDetailView = new sitzungsprotokollDetailView();
									break;

								case Gem2GoFunktion.KalenderKatList:
									masterListView = new kalenderListView(null);
									break;

								case Gem2GoFunktion.KalenderSearchList:
									masterListView = new kalenderTypListView();
									break;

								case Gem2GoFunktion.KalenderSearchList_Stadt:
									{
										masterListView = new kalenderListView(busyIndicator);
										childViewForeground = true;
									}
									break;

								case Gem2GoFunktion.KalenderView:
									masterDetailView = new kalenderDetailView();
									break;
								case Gem2GoFunktion.AmtsTafelView:
								case Gem2GoFunktion.StadtAmtstafelView:
									// katListItemType stays 0 unless the source is a menuItem.
									int katListItemType = 0;
									if (lcd.SourceItemData is menuItem)
									{
										katListItemType = (lcd.SourceItemData as menuItem).ListImageTyp;
									}

									// E.g. ListImageTyp 8500 with IfVersionId 314 opens
									// amtstafelDetailView(true); 8500 with 313, or any other type,
									// opens the list; kiosk mode opens the detail view whatever
									// the type.
									if ((katListItemType == 8500 && Gem2GoHttpConnection.IfVersionId >= 314)
                                        || App.KioskGnr > 0)
									{
										masterDetailView = new amtstafelDetailView(true);
									}
                                    else 
                                    {
										masterListView = new amtstafelListView();
									}
									break;

                                case Gem2GoFunktion.AmtstafelWithoutList:
                                    masterDetailView = new amtstafelDetailView(false);
                                    break;

                                case Gem2GoFunktion.amtstafelContentSolnorenList:
                                    // The first argument is false only when the source is an
                                    // AmtstafelSolnorenListItem; TypeIds is passed through
                                    // unchanged.
                                    masterListView = new amtstafelSolnorenListView(!(lcd != null && lcd.SourceItemData != null && lcd.SourceItemData is AmtstafelSolnorenListItem), 
                                                lcd.TypeIds);
									break;

                                case Gem2GoFunktion.amtstafelContentSolnorenView:
									masterDetailView = new amtstafelSolnorenDetailView(lcd.TypeIds);
									break;

								case Gem2GoFunktion.SehenwuerdigkeitList:
									masterListView = new sehenswuerdigkeitListView();
									break;

								case Gem2GoFunktion.SehenwuerdigkeitView:
									masterDetailView = new sehenswuerdigkeitDetailView();
									break;

								case Gem2GoFunktion.TelevotingList:
									masterListView = new televotingListView();
									break;

								case Gem2GoFunktion.TelevotingDetail:
									masterDetailView = new televotingDetailView(busyIndicator);
									break;

								//Gemeindeinfo
								case Gem2GoFunktion.GemeindeInfo:
									masterDetailView = new gemeindeinfoDetailView();
									break;

								//Points of Interest
								case Gem2GoFunktion.PoiListAll:
									masterListView = new poiListView();
									break;

								case Gem2GoFunktion.PoiListAll_Stadt:
									masterListView = new poiListView();
									if (lcd.SourceItemData != null && lcd.SourceItemData is poiKat)
									{
										masterListView = new poiListView();
									}

									break;

								case Gem2GoFunktion.PoiView:
									masterDetailView = new poiDetailView();
									break;

								//Touren || Rundgang
								case Gem2GoFunktion.TourenListAll:
								case Gem2GoFunktion.RundgangKatList:
									masterListView = new routeListView();
									break;

								case Gem2GoFunktion.TourenView:
									masterDetailView = new routeDetailView();
									break;

								case Gem2GoFunktion.ThemenListAll:
								case Gem2GoFunktion.ACO_VETERINARY_CATEGORY_LIST:
								case Gem2GoFunktion.ACO_PHONEBOOK_LIST:
								case Gem2GoFunktion.topicWithContent:
								case Gem2GoFunktion.ACO_WASTE_LIST:
								case Gem2GoFunktion.ACO_WASTE_ASSIGNMENT_LIST:
								case Gem2GoFunktion.getThemaPoisRoutes:
									masterListView = new themaListView();
									break;

								case Gem2GoFunktion.ImmobilienList:
									masterListView = new immobilienListView();
									break;

								case Gem2GoFunktion.ImmobilienView:
									masterDetailView = new immobilienDetailView(null);
									break;

								case Gem2GoFunktion.JobList:
									masterListView = new jobsListView();
									break;

								case Gem2GoFunktion.VeranstaltungView_SS:
									masterDetailView = new jobsDetailView(null);
									break;

								//Lebenslagen
								case Gem2GoFunktion.Lebenslagen:
									masterListView = new lebenslageListView();
									break;

								case Gem2GoFunktion.LebenslagenDetail:
									masterDetailView = new lebenslageDetailView();
									break;

                                case Gem2GoFunktion.Schnitzel:
									masterListView = new schnitzeljagdListView();
									App.subscribeForSchnitzeljagd(masterListView as schnitzeljagdListView);
									break;

								case Gem2GoFunktion.ACO_DYNAMIC_VIEW:
								case Gem2GoFunktion.ACO_NEWS_BOARD_MOBILE_VIEW:
								case Gem2GoFunktion.schnitzeljagdReset:
									masterDetailView = new schnitzeljagdDetailView();
									break;

                                case Gem2GoFunktion.ACO_BEACONS_LIST:
                                    masterListView = new beaconListView();
                                    App.subscribeForBeacon(masterListView as beaconListView);
									break;

								case Gem2GoFunktion.AwardviewDetail:
									masterDetailView = new awardDetailView();
									break;

                                case Gem2GoFunktion.ACO_SHOPPINGCARD_VIEW:
									masterDetailView = new shoppingcardView();
									break;

								case Gem2GoFunktion.PdfView:
                                case Gem2GoFunktion.menuePdfView:
									masterDetailView = new PdfDetailView(busyIndicator);
									break;

                                case Gem2GoFunktion.StreetSearch:
                                case Gem2GoFunktion.StreetSearchDep:
                                    masterDetailView = new strassenSearchView(busyIndicator);
                                    break;
                                
                                case Gem2GoFunktion.GelbeseitenVerordnungList:
								case Gem2GoFunktion.verordnungList:
									masterListView = new verordnungListView();
									break;

								case Gem2GoFunktion.verordnungDetail:
									masterDetailView = new verordnungDetailView();
									break;

								case Gem2GoFunktion.VorlagenBasicView:
								case Gem2GoFunktion.VorlagenBasicView_SS:
								case Gem2GoFunktion.VorlagenBasicView_ACTIVETIME:
								case Gem2GoFunktion.ACO_BESCHLUSS_DETAIL:
									masterDetailView = new vorDetailView();
									break;

								case Gem2GoFunktion.solnorenParlamentsBeschluesseList:
									masterListView = new beschluesseSolnorenListView();
									break;

								case Gem2GoFunktion.solnorenBeschlusssammlung:
									masterDetailView = new beschluesseSolnorenDetailView();
									break;

								case Gem2GoFunktion.fundamtList:
									masterListView = new fundamtListView(busyIndicator);
									break;

								case Gem2GoFunktion.fundamtView:
									masterDetailView = new fundamtDetailView(null);
									break;

								case Gem2GoFunktion.videoList:
								case Gem2GoFunktion.videoList_Stadt:
									masterListView = new videoListView();
									break;

								case Gem2GoFunktion.videoView:
									masterDetailView = new videoDetailView();
									break;

								case Gem2GoFunktion.ACO_VALECTIONSLISTE:
									masterListView = new wahlListView();
									break;

								case Gem2GoFunktion.ACO_ELECTIONCHANCE:
									masterDetailView = new wahlDetailView();
									break;

								case Gem2GoFunktion.ACO_SPRENGELDETAIL:
									masterDetailView = new sprengelDetailView();
									break;

								case Gem2GoFunktion.ACO_LOGIN:
									{
										loginDetailView loginView = new loginDetailView(busyIndicator,
											lcd.RedirectFunktion);
										loginView.OnGemeindeSwitch +=
											MainPage_OnGemeindeSwitch;
										masterDetailView = loginView;
									}
									break;

								case Gem2GoFunktion.ACO_HTML_SIMPLE:
                                    masterDetailView = new htmlDetailView();
									break;

								case Gem2GoFunktion.ACO_BEACON_VIEW:
									masterDetailView = new beaconDetailView();

                                    if (App.BeaconView != null && App.BeaconView.Items != null &&
                                        lcd != null && lcd.SourceItemData != null && lcd.SourceItemData.GetType() == typeof(App.AppStartParameter))
                                    {
                                        App.AppStartParameter startParameter = (lcd.SourceItemData as App.AppStartParameter);
                                        if (startParameter != null)
                                        {
                                            lcd.SourceItemData = startParameter;
                                        }
                                    }

									break;

								case Gem2GoFunktion.ACO_AMTSWEGE_LIST:
									masterListView = new amtswegeListView();
									break;

                                case Gem2GoFunktion.ACO_AMTSWEGE_DETAIL:
                                    new Task(() => loadAmtswegeDetail(lcd)).Start();
                                    return;

								case Gem2GoFunktion.termineVorschlagList:
									masterListView = new ausschreibungListView();
									break;

                                case Gem2GoFunktion.termineVorschlagView:
									masterDetailView = new ausschreibungDetailView();
									break;

                                case Gem2GoFunktion.QuizView:
									masterDetailView = new quizDetailView();
									break;

                                case Gem2GoFunktion.smartNewsLogin:
									masterDetailView = new snloginDetailView(busyIndicator);
									break;

                                case Gem2GoFunktion.smartNewsRangliste:
									masterListView = new snRankingListView();
									break;

								case Gem2GoFunktion.pcardView:
									bool backFromScannView = false;
									// backFromScannView is true when the top container holds a
									// pcardDetailView, or holds a Grid with a qrScanView among its
									// children.
									if (viewContainers.Last().Content is pcardDetailView)
									{
										backFromScannView = true;
									}

									if (viewContainers.Last().Content is Grid)
									{
										if (((Grid) viewContainers.Last().Content).Children.Any(a => a.GetType() == typeof(qrScanView)))
										{
											backFromScannView = true;
										}
									}

							    // The third argument is the Text of the first menu item with the
							    // pcardView function, or null when instanceMenuItems is null or
							    // has no such item.
							    masterDetailView = new pcardDetailView(busyIndicator, backFromScannView,
							        instanceMenuItems != null &&
                                    instanceMenuItems.Any(f => f.KachelFunktion == Gem2GoFunktion.pcardView) ?
                                    instanceMenuItems.FirstOrDefault(f => f.KachelFunktion == Gem2GoFunktion.pcardView).Text : null);
									break;

								case Gem2GoFunktion.glossarView:
									masterDetailView = new glossarDetailView();
									break;

                                // Functions without a case create nothing and return;
                                // childViewForeground is still false, so the finally block hides
                                // the busy indicator.
                                default:
									return;
							}

							if (masterListView != null)
							{
								childViewForeground = true;
								masterListView.GoBack += masterListView_GoBack;
								masterListView.OnRequestCurrentMenuItem += masterListView_OnRequestCurrentMenuItem;
								masterListView.ContentLoaded += v_ContentLoaded;

								// List containers clear their parents unless the top container
								// holds a nachrichtencenterView, a pushItem opens a
								// notificationListView, the source is a route, topic or gelbeseite
								// category, or the list is a snRankingListView. E.g. a menuItem
								// opening a newsListView from the menu gives true.
								bool clearParents = !(viewContainers.Last().Content is nachrichtencenterView)
									&& (!(lcd.SourceItemData is pushItem) || !(masterListView is notificationListView))
									&& (!(lcd.SourceItemData is routesKatListItem) && !(lcd.SourceItemData is themaKatListItem) && !(lcd.SourceItemData is gelbeseiteItem))
									&& !(masterListView is snRankingListView);

								if (masterListView is faqListView)
								{
									nextViewContainer = getGenericInnerContentPage(null, "FAQ", masterListView);
								}
								else
								{
									MainPageViewContainer listContainer;
									nextViewContainer = listContainer = new MainPageViewContainer
									{
										ViewStackClearParents = clearParents,
										Content = masterListView,
										ContentType = MainPageViewContainer.ViewContentType.Content,
										ParkPosition = MainPageViewContainer.ViewParking.Right
									};
									addViewContainer(listContainer);
								}

								// Loads opened from a tile take every list parameter from the
								// tapped menuItem; FAQ lists get no caption.
								if (lcd.SourceItemData is menuItem)
								{
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = miTapped.KachelFunktion,
										KachelGuid = miTapped.KachelGid,
										KachelId = miTapped.KachelId,
										KachelPosition = miTapped.Position,
										GelbeSeiteTypId = miTapped.GelbeseiteTypId,
										TypoId = miTapped.TypoOnr,
										TypId = miTapped.TypId,
										Capiton = masterListView is faqListView ? null : miTapped.Text,
										ShowAdditionalFilter = miTapped.AdditionalFilter
									}, false);
								}
								else if (lcd.SourceItemData is gelbeseiteItem)
								{
									gelbeseiteItem gelbeseite = lcd.SourceItemData as gelbeseiteItem;
									int gelbeseiteTypId = 0;
									// TryParse leaves gelbeseiteTypId at 0 when TypId is empty or
									// not numeric, while GelbeSeiteTypId itself comes from
									// IMenuAsInt.
									int.TryParse(gelbeseite.TypId, out gelbeseiteTypId);
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = lcd.TargetFunktion,
										KachelId = lcd.KachelId,
										NotDienstTyp = notDienstTyp,
										GelbeSeiteTypId = gelbeseite.IMenuAsInt,
										GelbeSeiteBranchenId = gelbeseite.BranchenId,
										Capiton = gelbeseite.Title,
										TypId = gelbeseiteTypId
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is poiKat)
								{
									// katid must be numeric: int.Parse throws on an empty or
									// non-numeric value, and the same holds for the route and
									// topic categories below.
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = lcd.TargetFunktion,
										KachelId = lcd.KachelId,
										Capiton = lcd.SourceItemData.Title,
										TypId = int.Parse((lcd.SourceItemData as poiKat).katid),
										ShowAdditionalFilter = lcd.ShowAdditionalFilter
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is routesKatListItem)
								{
									// Route categories pass their own routes and Farbe along, so
									// the list shows items already held by the category.
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = lcd.TargetFunktion,
										KachelId = lcd.KachelId,
										Capiton = lcd.SourceItemData.Title,
										TypId = int.Parse((lcd.SourceItemData as routesKatListItem).katid),
										ListItems = (lcd.SourceItemData as routesKatListItem).routes,
										RoutesColor = (lcd.SourceItemData as routesKatListItem).Farbe,
										ShowAdditionalFilter = lcd.ShowAdditionalFilter
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is themaKatListItem)
								{
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = lcd.TargetFunktion,
										KachelId = lcd.KachelId,
										Capiton = lcd.SourceItemData.Title,
										TypId = int.Parse((lcd.SourceItemData as themaKatListItem).katid),
										ListItems = (lcd.SourceItemData as themaKatListItem).items,
										ShowAdditionalFilter = lcd.ShowAdditionalFilter
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is kalenderItem)
								{
									// Calendar items pass their onr as the category id, converted
									// through onrAsInt.
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = lcd.TargetFunktion,
										KachelId = lcd.KachelId,
										Capiton = lcd.SourceItemData.Title,
										KatId = (lcd.SourceItemData as kalenderItem).onrAsInt.ToString()
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is notdienstItem)
								{
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = lcd.TargetFunktion,
										KachelId = lcd.KachelId,
										Capiton = lcd.SourceItemData.Title,
										NotDienstTyp = notDienstTyp
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is AmtstafelSolnorenListItem)
								{
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = lcd.TargetFunktion,
										KachelId = lcd.KachelId,
										Capiton = lcd.SourceItemData != null ? lcd.SourceItemData.Title : null,
										KachelGuid = lcd.KachelGid,
										ListItems = lcd.SourceItemData != null ? (lcd.SourceItemData as AmtstafelSolnorenListItem).Amtstafeln : null
									}, false);
								}
								else if (lcd.TargetFunktion == Gem2GoFunktion.smartNewsRangliste && lcd.SourceItemData != null && lcd.SourceItemData is schnitzeljagdItem)
								{
									// Only a smartNewsRangliste load with a schnitzeljagdItem
									// source passes the whole item as ListItems.
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = lcd.TargetFunktion,
										KachelId = lcd.KachelId,
										Capiton = lcd.SourceItemData != null ? lcd.SourceItemData.Title : null,
										KachelGuid = lcd.KachelGid,
										ListItems = lcd.SourceItemData
									}, false);
								}
								else
								{
									// Fallback: TypoId gets lcd.TypId when positive and 0
									// otherwise, e.g. typ=4 from an object link gives 4; a null
									// source gives a null caption.
									masterListView.LoadListData(instanceHttpConnection, new MasterListView.ListLoadingData
									{
										Funktion = lcd.TargetFunktion,
										KachelId = lcd.KachelId,
										KachelGuid = lcd.KachelGid,
										Capiton = lcd.SourceItemData != null ? lcd.SourceItemData.Title : null,
										TypoId = lcd.TypId > 0 ? lcd.TypId : 0,
										ShowAdditionalFilter = lcd.ShowAdditionalFilter
									}, false);
								}
							}
							else if (masterDetailView != null)
							{
								childViewForeground = true;
								masterDetailView.GoBack += masterDetailView_GoBack;
								masterDetailView.ContentLoaded += v_ContentLoaded;

								// && binds tighter than ||, so a poiDetailView clears parents only
								// for a Schnitzeljagd load. Any detail opened from a menuItem tile
								// clears them.
								bool clearParents = lcd.SourceItemData is menuItem
									|| masterDetailView is anfrageDetailView
									|| masterDetailView is nachrichtencenterView
									|| masterDetailView is pushListView
									|| masterDetailView is strassenSearchView
									|| masterDetailView is poiDetailView && lcd.Schnitzeljagd
									|| masterDetailView is schnitzeljagdDetailView;

								// For these three views the value above is replaced: only a
								// nachrichtencenterView opened while one is already on the stack
								// clears parents; pushListView and strassenSearchView never do.
								if (masterDetailView is nachrichtencenterView || masterDetailView is pushListView || masterDetailView is strassenSearchView)
								{
									if (viewContainers.Any(a => a.Content is nachrichtencenterView) && masterDetailView is nachrichtencenterView)
									{
										clearParents = true;
									}
									else
									{
										clearParents = false;
									}
								}

								// Each detail view is bound to instanceConfig before its data
								// load.
								masterDetailView.BindingContext = instanceConfig;

								if (masterDetailView is faqDetailView)
								{
									nextViewContainer = getGenericInnerContentPage(null, "FAQ", masterDetailView);
								}
								else
								{
									MainPageViewContainer detailContainer;
									nextViewContainer = detailContainer = new MainPageViewContainer
									{
										ViewStackClearParents = clearParents,
										Content = masterDetailView,
										ContentType = MainPageViewContainer.ViewContentType.Content,
										ParkPosition = MainPageViewContainer.ViewParking.Right
									};
									addViewContainer(detailContainer);
								}

								// Request details read onr and gnr from a start parameter or an
								// anfrageItem, and take the address rule and coordinates from
								// instanceConfig; any other source leaves both numbers at their
								// defaults.
								if (lcd.TargetFunktion == Gem2GoFunktion.AnfrageFragen)
								{
									anfrageDetailView.AnfrageDetailLoadingData anfrageData = new anfrageDetailView.AnfrageDetailLoadingData();
									if (lcd.SourceItemData is App.AppStartParameter)
									{
										anfrageData.DetailOnr = (lcd.SourceItemData as App.AppStartParameter).onrAsInt;
										anfrageData.DetailOnrGnr = (lcd.SourceItemData as App.AppStartParameter).onrGnrAsInt;
									}
									else if (lcd.SourceItemData is anfrageItem)
									{
										anfrageData.DetailOnr = (lcd.SourceItemData as anfrageItem).onrAsInt;
										anfrageData.DetailOnrGnr = (lcd.SourceItemData as anfrageItem).onrGnrAsInt;
									}
									anfrageData.SourceItem = lcd.SourceItemData;
									anfrageData.erweiterteAnfrage = instanceConfig.HatBuergermeldung;
									anfrageData.adresseRequired = instanceConfig.AnfrageAdresseRequired;
									anfrageData.latitude = instanceConfig.Latitude;
									anfrageData.longitude = instanceConfig.Longitude;
									masterDetailView.LoadDetailData(instanceHttpConnection, anfrageData, false);
								}
								else if (lcd.TargetFunktion == Gem2GoFunktion.PoiView && lcd.SourceItemData is App.AppStartParameter)
								{
									// A PoiView started from an App.AppStartParameter gets a new
									// poiItem that carries only the parameter's onr, together with
									// Schnitzeljagd and SenderOnr.
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										SourceItem = new poiItem { onr = (lcd.SourceItemData as App.AppStartParameter).onrAsInt.ToString() },
										Funktion = lcd.TargetFunktion,
										Schnitzeljagd = lcd.Schnitzeljagd,
										SenderOnr = lcd.SenderOnr
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is lebenlageItem)
								{
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										SourceItem = lcd.SourceItemData,
										DetailOnr = lcd.SourceItemData.onrAsInt,
										LebenslageTypId = lcd.LebenslageTypId,
										LebenslagePageLk = lcd.LebenslagePageLk,
										LebenslagePageContentId = lcd.LebenslagePageContentId
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is notdienstItem)
								{
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										SourceItem = lcd.SourceItemData
									}, false);
								}
								else if (lcd.SourceItemData != null && (lcd.SourceItemData is immobilieListItem || lcd.SourceItemData is jobListItem || lcd.SourceItemData is fundamtItem))
								{
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										Funktion = lcd.TargetFunktion,
										SourceItem = lcd.SourceItemData
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is fuehrungspersonItem)
								{
									// DetailOnr comes from the first entry of Person, and First
									// throws InvalidOperationException when that list is empty;
									// the gnr comes from the item itself.
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										DetailOnr = (lcd.SourceItemData as fuehrungspersonItem).Person.First().onrAsInt,
										DetailOnrGnr = lcd.SourceItemData.onrGnrAsInt,
										Funktion = lcd.TargetFunktion,
										KachelPosition = lcd.KachelPosition
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is kalenderItem)
								{
									// objektlink wins over the item's own onr when positive, e.g.
									// objektlink 77 with onr 12 loads detail 77, while objektlink
									// 0 loads 12.
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										SourceItem = lcd.SourceItemData,
										DetailOnr = (lcd.SourceItemData as kalenderItem).objektlink > 0 ? (lcd.SourceItemData as kalenderItem).objektlink : lcd.SourceItemData.onrAsInt,
										KalenderTyp = (lcd.SourceItemData as kalenderItem).typid.ToString(),
										DetailOnrGnr = lcd.SourceItemData.onrGnrAsInt,
										Funktion = lcd.TargetFunktion,
										HnrId = lcd.HnrId
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is routesListListItem)
								{
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										DetailOnr = lcd.SourceItemData.onrAsInt,
										DetailOnrGnr = lcd.SourceItemData.onrGnrAsInt,
										Funktion = lcd.TargetFunktion,
										SourceItem = lcd.SourceItemData,
										ShowAdditionalFilter = lcd.ShowAdditionalFilter
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is poiKat)
								{
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										SourceItem = lcd.SourceItemData,
										Funktion = lcd.TargetFunktion,
										ShowAdditionalFilter = lcd.ShowAdditionalFilter
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is poiItem)
								{
									// For a poiItem the detail number is its querverweis, not its
									// onr.
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										SourceItem = lcd.SourceItemData,
										DetailOnr = (lcd.SourceItemData as poiItem).querverweis,
										DetailOnrGnr = lcd.SourceItemData.onrGnrAsInt,
										Funktion = lcd.TargetFunktion,
										ShowAdditionalFilter = lcd.ShowAdditionalFilter,
										Schnitzeljagd = lcd.Schnitzeljagd,
										SenderOnr = lcd.SenderOnr
									}, false);
								}
								else if (lcd.SourceItemData != null && lcd.SourceItemData is menuItem)
								{
									// Tiles pass their configured DetailOnr and Position, not an
									// onr.
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										DetailOnr = (lcd.SourceItemData as menuItem).DetailOnr,
										Funktion = lcd.TargetFunktion,
										SourceItem = lcd.SourceItemData,
										KachelPosition = (lcd.SourceItemData as menuItem).Position
									}, false);
								}
								else
								{
									// The fallback passes 0 for both numbers when there is no
									// source item and forwards every optional field carried by
									// lcd.
									masterDetailView.LoadDetailData(instanceHttpConnection, new MasterDetailView.DetailLoadingData
									{
										DetailOnr = lcd.SourceItemData != null ? lcd.SourceItemData.onrAsInt : 0,
										DetailOnrGnr = lcd.SourceItemData != null ? lcd.SourceItemData.onrGnrAsInt : 0,
										Funktion = lcd.TargetFunktion,
										SourceItem = lcd.SourceItemData,
										KachelPosition = lcd.KachelPosition,
										LebenslagePageLk = lcd.LebenslagePageLk,
										LebenslagePageContentId = lcd.LebenslagePageContentId,
										KachelGuid = lcd.KachelGid,
										HnrId = lcd.HnrId,
										ProviderId = lcd.ProviderId
									}, false);
								}
							}
					}

					// The container being left moves Left instead of Right only when the new
					// container clears parents and the current one is the menu or one of the
					// listed views. E.g. a tile from the menu opening a detail view gives true.
					bool clearStack = nextViewContainer.ViewStackClearParents
						&& (currentViewContainer.ContentType == MainPageViewContainer.ViewContentType.Menu
							|| currentViewContainer.Content is strassenSearchView
							|| currentViewContainer.Content is nachrichtencenterView
							|| currentViewContainer.Content is quizDetailView
							|| currentViewContainer.Content is schnitzeljagdDetailView
							|| currentViewContainer.Content is snloginDetailView);

					Task<bool> moveTask = null;
					// When the content types differ and the target is not the menu, a menu being
					// left moves two containers: the one at Count-3 goes Left and the one at
					// Count-2 goes Right, and only the second move is awaited.
					if (nextViewContainer.ContentType != currentViewContainer.ContentType)
					{
						if (nextViewContainer.ContentType != MainPageViewContainer.ViewContentType.Menu)
						{
							if (currentViewContainer.ContentType == MainPageViewContainer.ViewContentType.Menu)
							{
								viewContainers[viewContainers.Count - 3].viewMove(MainPageViewContainer.ViewParking.Left, true, true);
								_userTapped = true;
								moveTask = viewContainers[viewContainers.Count - 2].viewMove(MainPageViewContainer.ViewParking.Right, true, true);
							}
							else
							{
								_userTapped = true;
								moveTask = currentViewContainer.viewMove(clearStack ? MainPageViewContainer.ViewParking.Left : MainPageViewContainer.ViewParking.Right, true, true);
							}
						}

						// A Content target makes innerLayout visible; a target of another type
						// slides itself in instead.
						if (nextViewContainer.ContentType == MainPageViewContainer.ViewContentType.Content)
						{
							innerLayout.viewMove(MainPageViewContainer.ViewParking.Visible, false, true);
						}
						else
						{
							_userTapped = true;
							// nextViewContainer_MoveFinished receives the container being left
							// once the slide completes.
							nextViewContainer.viewMove(MainPageViewContainer.ViewParking.Visible, true, true).ContinueWith<bool>(t => nextViewContainer_MoveFinished(t, currentViewContainer));
						}
					}
					else
					{
						// With equal types, a non-Content target is slid to Visible while the
						// current container moves away; both moves start together.
						if (nextViewContainer.ContentType != MainPageViewContainer.ViewContentType.Content)
						{
							nextViewContainer.viewMove(MainPageViewContainer.ViewParking.Visible, true, true);
						}
						_userTapped = true;
						moveTask = currentViewContainer.viewMove(clearStack ? MainPageViewContainer.ViewParking.Left : MainPageViewContainer.ViewParking.Right, true, true);
					}

					keepMenuOnStack = true;
					if (moveTask != null)
					{
						// When a move of the current container was started, its completion calls
						// currentViewContainer_MoveFinished with the new container and clearStack.
						// moveTask stays null only when switching to a Menu from another content
						// type.
						moveTask.ContinueWith(t => currentViewContainer_MoveFinished(t, nextViewContainer, clearStack, keepMenuOnStack));
						return;
					}

					// Reached only when switching to a Menu container from a different content
					// type.
					printViewContainerInfo("add");
					return;
				}
				#endregion

				if (lcul != null)
				{
					// instanceConfig.Gnr is appended unless the URL already contains "&gnr=", e.g.
					// "...?category=NewsView&onr=5" becomes "...&onr=5&gnr=" plus that number; a
					// null Url is passed on unchanged.
					if (lcul.Url != null && !lcul.Url.Contains("&gnr="))
					{
						lcul.Url += "&gnr=" + instanceConfig.Gnr;
					}

					// The parsed Onr is copied into the string onr, because the content-load code
					// reads the parameter through SourceItemData.
					var param = loadAppParamFromUrl(lcul.Url);
					param.onr = param.Onr.ToString();

					// A Home function reloads the community named by the URL, with the parameter
					// passed along, instead of opening a view.
					if (param.Funktion == Gem2GoFunktion.Home)
					{
						MainPage_OnGemeindeSwitch(param.Gnr,
							FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome,
							null, param);
						return;
					}

					// An object in another community needs that community loaded first; the
					// GenericView load then runs from the switch callback.
					if (param.Gnr > 0 && instanceHttpConnection != null && instanceHttpConnection.Gnr != param.Gnr)
					{
						//Objekt öffnen in anderer gemeinde, wechsel in gemeinde und öffnung in view!
						param.onrgnr = param.OnrGnr.ToString();

						// The busy indicator is changed through BeginInvokeOnMainThread here and
						// in the callback, so those changes run on the UI thread.
						Device.BeginInvokeOnMainThread(() =>
							busyIndicator.setLoading(true));

						MainPage_OnGemeindeSwitch(param.Gnr,
							FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground,
							() =>
							{
								Device.BeginInvokeOnMainThread(() =>
									busyIndicator.setLoading(false));

								// The callback re-enters this method with a GenericView load built
								// from the parameter; GenericView matches none of the named
								// targets, so unless the function is MapView or
								// ACO_QR_OPEN_NAVIGATION it reaches the generic function switch.
								MainPage_SwitchContent(sender, new LoadContentEventArgs
								{
									Target = LoadContentEventArgs.SwitchTarget.GenericView,
									TargetFunktion = param.Funktion,
									SourceItemData = param,
									TypId = param.Typ,
									KachelGid = param.KachelGid,
									Schnitzeljagd = param.Schnitzeljagd,
									SenderOnr = param.SenderOnr,
									LebenslagePageContentId = param.ContentId,
									LebenslagePageLk = param.Lk,
									ProviderId = param.ProviderId
								});
							}, param);
						return;
					}

					// Same community: the GenericView load with the same fields is made at once.
					MainPage_SwitchContent(sender, new LoadContentEventArgs
					{
						Target = LoadContentEventArgs.SwitchTarget.GenericView,
						TargetFunktion = param.Funktion,
						SourceItemData = param,
						TypId = param.Typ,
						KachelGid = param.KachelGid,
						Schnitzeljagd = param.Schnitzeljagd,
						SenderOnr = param.SenderOnr,
						LebenslagePageContentId = param.ContentId,
						LebenslagePageLk = param.Lk,
						ProviderId = param.ProviderId
					});
				}
			}
			finally
			{
				// Runs on every exit, including early returns and exceptions; branches with
				// childViewForeground set leave the indicator on, and each of them has subscribed
				// a ContentLoaded handler.
				if (!childViewForeground)
				{
					busyIndicator.setLoading(false);
				}
			}
		}
		#endregion
    }
}
