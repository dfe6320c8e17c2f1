/*
 * Prepares the main page for a municipality number. It decides whether the current HTTP connection
 * already serves that number, clears the view stack on the UI thread when switching, and loads the
 * configuration plus the stored tile groups and items. It then sets up the tracker, may start the
 * beacon scanner, and either hands off to ShowGemeindeStart or ends a prepare or reload by
 * resuming background tasks. Work is split between the calling thread and the UI thread: each UI
 * block that later steps depend on is posted and awaited through an AutoResetEvent. Fields such as
 * instanceHttpConnection, instanceConfig and the three menu lists are written here and read by
 * buildMenu and later tasks.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using gem2go.data;
using System.Threading.Tasks;
using gem2go.data.json;
using gem2go.data.sql;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using ZXing.Net.Mobile.Forms;
using System.Net.Http;
using System.Net.Http.Headers;


namespace Gem2Go.views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Because the method is async void, callers get control back at the first await and cannot
        /// await the end. For PrepareGemeinde and ReloadGemeinde, afterPrepareOnUiThread is the
        /// only sign that the work finished, and only when it is passed. For the other modes it is
        /// handed on to ShowGemeindeStart.
        /// </summary>
        public async void prepareMainPageForGemeinde(App.AppStartParameter Params, int gnr, FavoritenView.GemeindeSwitchMode mode = FavoritenView.GemeindeSwitchMode.PrepareGemeinde, Action afterPrepareOnUiThread = null)
        {
            // Rebuilds menuGroupsView from instanceMenuGroups and instanceMenuItems. It adds a
            // hidden TopUsed group with order -1, then one group view per group with Reihung above
            // 0, filled with items whose GruppeReihung equals that Reihung. Group 0, which holds
            // the top items, gets no view here. It touches views, so it only runs on the UI
            // thread.
            Action buildMenu = () =>
            {
                menuGroupsView.Children.Clear();
                menuGroupView groupView = new menuGroupView(instanceConfig, AppResourceTexts.menuMostUsed, -1, "", menuGroupView.GroupMode.TopUsed);
                groupView.OnMenuItemClicked += menuClicked;
                groupView.IsVisible = false;
                menuGroupsView.Children.Add(groupView);

                foreach (menuGroup menugroup in instanceMenuGroups.Where(x => x.Reihung > 0))
                {
                    groupView = new menuGroupView(instanceConfig, menugroup.Bez, menugroup.Reihung, menugroup.MenuTextColor, menuGroupView.GroupMode.Normal);
                    groupView.OnMenuItemClicked += menuClicked;
                    menuGroupsView.Children.Add(groupView);

                    foreach (menuItem item in instanceMenuItems.Where(x => x.GruppeReihung == menugroup.Reihung))
                    {
                        groupView.AddMenuItem(item);
                    }
                }
            };

            bool isPrepared = false;
            bool setPushGelesen = false;

            // True when a connection for the same gnr already exists. In that case no new
            // connection is made and, unless push or beacon parameters or a reload require it, no
            // data is reloaded.
            isPrepared = instanceHttpConnection != null && instanceHttpConnection.Gnr == gnr;

            //stop Beacon Scanner wenn aufgerufenes GNR nicht mit Beaconscanner GNR übereinstimmt 
            if (!isPrepared && App.taskBeaconScanner !=null && App.ScannerGnr != gnr)
            {
                // The beacon setting of settings owner 0 is switched off as well. The restart
                // check further down reads the same setting, so the scanner is not started again
                // for the new municipality.
                App.StopBeaconScannerTask();
                SqlDatabase.setSetting(0, userSetting.SettingType.BeaconServicesEnabled, false);
                Device.BeginInvokeOnMainThread(() => {
                });
            }

            // The calling thread blocks on this event until the UI block has run.
            // instanceHttpConnection is created inside that block and read afterwards (for example
            // before setPushGelesen), so skipping the wait could leave it null or stale.
            AutoResetEvent areWaitUIThread = new AutoResetEvent(false);

            Device.BeginInvokeOnMainThread(() => {
                // An indicator that is already showing is left as it is. Otherwise welcome mode
                // shows the intro and LoadGemeindeWithoutWelcome shows the plain loading state;
                // other modes change nothing here.
                if (!busyIndicator.IsLoading)
                {
                    if (mode == FavoritenView.GemeindeSwitchMode.LoadGemeindeWithWelcome)
                    {
                        busyIndicator.setIntro();
                    }
                    else if(mode == FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome)
                    {
                        busyIndicator.setLoading(true);
                    }
                }
                // PrepareGemeinde and ReloadGemeinde keep the current view stack. Every other mode
                // tears it down to the menu and favourites containers and resets the layouts.
                if (mode != FavoritenView.GemeindeSwitchMode.PrepareGemeinde && mode != FavoritenView.GemeindeSwitchMode.ReloadGemeinde)
                {
                    SetBarButtons(null, new ViewContainer.BarButtonEventArgs() { addButton = false, barButtons = MainPage.BarButtons.None });

                    // i advances only for kept containers. The loop can only end if
                    // removeViewContainer takes each removed container out of viewContainers.
                    for (int i = 0; i < viewContainers.Count;)
                    {
                        if (viewContainers[i].ContentType == MainPageViewContainer.ViewContentType.Menu || viewContainers[i].ContentType == MainPageViewContainer.ViewContentType.FavoritenLayout)
                        {
                            i++;
                            continue;
                        }

                        removeViewContainer(viewContainers[i]);
                    }


                    // Same pattern with RemoveAt: every child of rootGrid except mainLayout is
                    // dropped.
                    for (int i = 0; i < rootGrid.Children.Count;)
                    {
                        if(rootGrid.Children[i] == mainLayout)
                        {
                            i++;
                            continue;
                        }

                        rootGrid.Children.RemoveAt(i);
                    }


                    if(viewContainers.Count > 0)
                    {
                        // A favourites layout that is first in the list and currently visible is
                        // parked to the left, out of sight.
                        if (viewContainers[0].ContentType == MainPageViewContainer.ViewContentType.FavoritenLayout && viewContainers[0].ParkPosition == MainPageViewContainer.ViewParking.Visible)
                        {
                            viewContainers[0].viewMove(MainPageViewContainer.ViewParking.Left, true, true);
                        }
                    }

                    // With animations off the opacity is set directly; otherwise FadeTo with 0 ms
                    // gives the same result.
                    if (!App.IsAnimationEnabled())
                    {
                        mainLayout.Opacity = 1.0;
                    }
                    else
                    {
                        mainLayout.FadeTo(1.0, 0);
                    }

                    innerLayout.viewMove(MainPageViewContainer.ViewParking.Right, true, true);
                    menuLayout.viewMove(MainPageViewContainer.ViewParking.Right, true, true);
                }

                if (!isPrepared)
                {
                    // Language code 1 is sent for German and 3 for any other language.
                    instanceHttpConnection = new Gem2GoHttpConnection(gnr, (App.CurrentLanguage == App.Language.German ? 1 : 3));
                }

                areWaitUIThread.Set();
            });

            areWaitUIThread.WaitOne();

            // && binds tighter than ||, so any one of three cases loads data: a new connection for
            // a positive gnr, parameters that mark a push or carry a beacon instance id, or a
            // reload. Example: the same gnr, no parameters and PrepareGemeinde skip this whole
            // block and go straight to the final steps.
            if (!isPrepared && gnr > 0 || Params != null && (Params.isPush || !string.IsNullOrEmpty(Params.InstanceId)) || mode == FavoritenView.GemeindeSwitchMode.ReloadGemeinde)
            {
                GemeindeData gmdData = new GemeindeData(App.IndependentGnr);
                if (App.ApplicationRunAs == App.AppRunAs.IxraLio)
                {
                    // Only in this run mode is the municipality list refreshed first. The message
                    // resync and list update follow only when the page was not opened by push or
                    // beacon and the connection is fast.
                    FavoritenView.gemeinden = gmdData.GetGemeindeList(false, true);

                    if (!(Params != null && (Params.isPush || !string.IsNullOrEmpty(Params.InstanceId))) && App.IsConnectedFast() && gmdData != null)
                    {
                        // The resync runs on a worker task and is awaited, so
                        // UpdateGemeindeListAsync starts only after it has finished.
                        await Task.Factory.StartNew(() =>
                        {
                            gnrDataCollection.instance.reSyncMessages(gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.GemeindeNachrichten, true);
                        });
                        await UpdateGemeindeListAsync(gmdData);
                    }
                }
                // The second argument is true only for ReloadGemeinde.
                var konfig = await gmdData.GetGmdKonfig(gnr, mode == FavoritenView.GemeindeSwitchMode.ReloadGemeinde);
                // Without a configuration (none stored and none loaded) the municipality can't be
                // shown: as when its tiles could not be loaded, the busy indicator goes and the
                // error shows; the previous configuration stays for the tasks that read it, and
                // with no connection left a later switch prepares the municipality anew.
                if (konfig == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        instanceHttpConnection = null;
                        busyIndicator.setLoading(false);
                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, null);
                    });
                    return;
                }
                instanceConfig = konfig;


                if(Params != null && instanceHttpConnection != null)
                {
                    // A push is marked read only when it carries a message id and no Onrs list. An
                    // Onr of 0 or less is sent as int.MinValue. The setPushGelesen flag later sets
                    // pushNeedResync and is passed to ShowGemeindeStart.
                    if (Params.MsgId != Guid.Empty && string.IsNullOrEmpty(Params.Onrs))
                    {
                        setPushGelesen = true;
                        await instanceHttpConnection.setPushGelesen(Params.MsgId, Params.Onr > 0 ? Params.Onr : int.MinValue);
                    }
                }


                // Skipped on WPF and in kiosk mode. The icon shows when the configuration has an
                // app, or has a nonzero Gnr in the two SOLNOREN run modes. Old notifications are
                // cleared on the UI thread, while SetBadge is called from this thread.
                if (Device.RuntimePlatform != "WPF" && imgBotBarNotificationCenter != null && App.KioskGnr == 0)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        imgBotBarNotificationCenter.IsVisible = instanceConfig != null && (instanceConfig.HasApp || ((instanceConfig.Gnr != 0) && (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)));
                        notifications.Clear();
                    });

                    SetBadge(false);
                }



                // Tiles come from the local database. When the group list is null, the whole menu
                // and tracker setup is skipped and the menu lists of the previous municipality
                // stay in place.
                List<menuGroup> instanceSyncedGroups = SqlDatabase.gemeindeKachelGruppeGetList(gnr);
                List<menuItem> instanceSyncedItems = SqlDatabase.gemeindeKachelGetList(gnr);

                if (instanceSyncedGroups != null)
                {
                    instanceMenuGroups = new List<menuGroup>();
                    instanceMenuItems = new List<menuItem>();
                    instanceTopItems = new List<menuItem>();

                    // The tracker app id defaults to 1511. Gem2GoSOLNOREN picks its id by language, and
                    // all other listed run modes use 5.
                    int appId = 1511;
                    switch (App.ApplicationRunAs)
                    {
                        case App.AppRunAs.Gem2GoSOLNOREN:
                            appId = App.CurrentLanguage == App.Language.German ? 1934 : 1935;
                            break;
                        case App.AppRunAs.TalroNo:
                            appId = 5;
                            break;
                        case App.AppRunAs.Gem2GoSOLNORENShell:
                        case App.AppRunAs.Shell:
                            appId = 5;
                            break;
                        case App.AppRunAs.CompanyGreen:
                            appId = 5;
                            break;
                        case App.AppRunAs.Company:
                            appId = 5;
                            break;
                        case App.AppRunAs.IxraLio:
                            appId = 5;
                            break;
                    }

                    // A push takes precedence over a beacon instance id when both are set. Without
                    // parameters the tracker gets null.
                    string pushAction = null;
                    if (Params != null)
                    {
                        if (Params.isPush)
                        {
                            pushAction = "Push Aufruf";
                        }
                        else if (!string.IsNullOrEmpty(Params.InstanceId))
                        {
                            pushAction = "Beacon Aufruf";
                        }
                    }

                    // The tracker is set up anew for each loaded municipality, with the container
                    // size truncated to whole numbers.
                    piwikTracker.setupTracker(instanceConfig.MobileName, instanceConfig.MobilePiwikId
                                                                        , instanceConfig.Domain
                                                                        , (int)LayoutSettings.appContainerWidth
                                                                        , (int)LayoutSettings.appContainerHeight
                                                                        , wvrUA.UserAgentData
                                                                        , appId
                                                                        , pushAction);


                    //Insert Menu Groups And Welcome page
                    foreach (menuGroup mg in instanceSyncedGroups.OrderBy(x => x.Reihung))
                    {
                        // Groups are added in ascending Reihung. Items are matched by order
                        // number, not by group identity, so groups that share a Reihung each
                        // receive the same items.
                        instanceMenuGroups.Add(mg);
                        //get kacheln for current gruppe add to view
                        if (instanceSyncedItems != null)
                        {
                            foreach (menuItem mi in instanceSyncedItems.Where(x => x.GruppeReihung == mg.Reihung))
                            {
                                // In kiosk mode (KioskGnr above 0) tiles for gallery, external
                                // link, map with pins, QR code, WLAN check and function codes 138
                                // and 168 are left out of both lists.
                                if (App.KioskGnr > 0 && (mi.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Galerie || mi.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Externaler_Link ||
                                                         (int)mi.KachelFunktion == 138 ||
                                                         (int)mi.KachelFunktion == 168 ||
                                                         mi.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Map_mit_Pins ||
                                                         mi.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.QRCode ||
                                                         mi.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.WLANCheck))
                                {
                                    continue;
                                }

                                //Top Items (Gruppenreihung= 0 or -1?)
                                if (mg.Reihung == 0)
                                {
                                    instanceTopItems.Add(mi);
                                }
                                else
                                {
                                    instanceMenuItems.Add(mi);
                                }
                            }
                        }
                    }


                    //Starten des Beaconscanner
                    if(Params == null && SqlDatabase.getSetting<bool>(0, userSetting.SettingType.BeaconServicesEnabled, false) && !App.PopUpVisible)
                    {
                        // The beacon tile is searched in the menu and top items; FirstOrDefault
                        // returns the first match found.
                        menuItem mi = null;

                        if (instanceTopItems != null)
                        {
                            mi = instanceMenuItems.Union(instanceTopItems).FirstOrDefault(x => x.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Beacons);
                        }
                        else
                        {
                            mi = instanceMenuItems.FirstOrDefault(x => x.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Beacons);
                        }

                        if (mi != null)
                        {
                            //subscribe only if scanner not running
                            if (App.taskBeaconScanner == null)
                            {
                                var beList = new beaconListView();
                                beList.connection = instanceHttpConnection;
                                //start scanning for beacons in relevant region
                                List<jsonBeacon> newLB = instanceHttpConnection.getDataList<jsonBeacon>(gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.Beacons.ToString(), null).Result;
                                if (newLB != null && newLB.Count > 0)
                                {
                                    beList.Items.Clear();
                                    foreach (var newjb in newLB)
                                    {
                                        var bi = new gem2go.data.sql.beaconItem();
                                        bi.loadFromJson(instanceHttpConnection.Gnr, true, newjb);
                                        beList.Items.Add(bi);
                                    }
                                    App.subscribeForBeacon(beList);
                                    App.StartBeaconScannerTask(instanceHttpConnection.Gnr);
                                }
                            }

                            // A separate menuView is built with its top-left button hidden and
                            // asked to show the beacon tile's page. Its SwitchContent goes to
                            // ShowBeaconPrompt with that same tile.
                            Device.BeginInvokeOnMainThread(() => {
                                var menuView = new menuView(instanceConfig);
                                // The tile's page is offered, not opened at once.
                                menuView.SwitchContent += delegate { ShowBeaconPrompt(mi); };
                                menuView.leftTopButton.IsVisible = false;
                                menuView.showPageByItem(mi);
                            });

                        }
                    }


                    // This block binds the header, scrolls the menus to the top and, for prepare
                    // or reload, builds the menu. The calling thread waits for all of it before
                    // continuing.
                    areWaitUIThread = new AutoResetEvent(false);
                    Device.BeginInvokeOnMainThread(() => {
                        if (HeaderTitle != null)
                        {
                            HeaderTitle.BindingContext = instanceConfig;
                        }
                        // Each container in menuLayout is scrolled to the top without animation.
                        // Any exception is swallowed, including the cast failure when a
                        // container's Content is not a ScrollView.
                        foreach (View view in ((Grid)menuLayout.Content).Children.Where(x => x is MainPageViewContainer))
                        {
                            try
                            {
                                ((ScrollView)((MainPageViewContainer)view).Content).ScrollToAsync(0, 0, false);
                            }
                            catch(Exception) {}
                        }

                        // Only prepare and reload build the menu here. The switch modes pass
                        // buildMenu on to ShowGemeindeStart instead.
                        if (mode == FavoritenView.GemeindeSwitchMode.PrepareGemeinde || mode == FavoritenView.GemeindeSwitchMode.ReloadGemeinde)
                        {
                            buildMenu();
                        }

                        areWaitUIThread.Set();
                    });
                    areWaitUIThread.WaitOne();
                }
            }
            else
            {
                // With gnr 0 nothing is loaded, so the busy indicator is simply cleared.
                if (gnr == 0)
                {
                    Device.BeginInvokeOnMainThread(() => busyIndicator.setLoading(false));
                }
            }


            //Switch gerufen worden aus den FavoritenView
            if (mode != FavoritenView.GemeindeSwitchMode.PrepareGemeinde && mode != FavoritenView.GemeindeSwitchMode.ReloadGemeinde)
            {
                // The start page is shown through a timer: 260 ms after the call when parameters
                // are present, otherwise at once. The timer repeats while ShowGemeindeStart
                // returns true. The wait below only lasts until the timer is scheduled, not until
                // the page is shown. LoadGemeindeNoForeground tracks no home view.
                areWaitUIThread = new AutoResetEvent(false);
                if(mode != FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground)
                {
                    MainPage.piwikTracker.trackAction(Device.RuntimePlatform != "WPF" ? "v1?view=home" : "v1?view=home", "Startseite", null);
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, Params != null ? 260 : 0), () =>
                    {
                        //deay for the popping content
                        return ShowGemeindeStart(mode, isPrepared, setPushGelesen, buildMenu, afterPrepareOnUiThread);
                    });
                    areWaitUIThread.Set();

                });
                areWaitUIThread.WaitOne();

            }
            else if(afterPrepareOnUiThread != null)
            {
                // Reached only for prepare or reload with a callback; the same modes without a
                // callback skip the kiosk guard, push resync flag, task resume and indicator
                // reset. pushNeedResync stays true unless the push was already marked read above.
                StartKioskGuard();

                this.pushNeedResync = !setPushGelesen;
                if (arePushTagSync != null)
                {
                    arePushTagSync.Set();
                }

                ResumeTasks();

                Device.BeginInvokeOnMainThread(() =>
                {
                    updateSettingsPage((App.KioskGnr > 0));
                    // The reload ends here (the other modes end in ShowGemeindeStart): the busy
                    // indicator the switch turned on goes.
                    busyIndicator.setLoading(false);
                });

                // The callback is posted after the settings and indicator block.
                Device.BeginInvokeOnMainThread(afterPrepareOnUiThread);
            }


            // The first && chain forms one alternative: not WPF, interface version of at least
            // 300, a new connection and a positive gnr. A push or a reload alone is also enough,
            // even on WPF.
            if (Device.RuntimePlatform != "WPF" && Gem2GoHttpConnection.IfVersionId >= 300 && !isPrepared && gnr > 0 || ((Params != null && Params.isPush) || mode == FavoritenView.GemeindeSwitchMode.ReloadGemeinde))
            {
                if (App.KioskGnr == 0)
                {
                    if (instanceConfig.HasApp || (instanceConfig.Gnr != 0 && (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)))
                    {
                        // Calls with function codes 135 or 136 fetch no notifications and preload
                        // nothing.
                        if ( Params == null || ( Params != null && (int)Params.Funktion != 135 && (int)Params.Funktion != 136))
                        {
                            GetNewNotificationsAsync();

                            // Large lists are preloaded only on plain starts: no parameters, or
                            // parameters that are not a push, beacon or Schnitzeljagd call.
                            if (Params == null || (Params != null && !Params.isPush && string.IsNullOrEmpty(Params.InstanceId) && !Params.Schnitzeljagd))
                            {
                                PreLoadLargeLists();
                            }
                        }
                    }
                }
            }
        }
    }
}
