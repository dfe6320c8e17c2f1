/*
 * Runs the page's background loops and the list preloading. A push-tag worker waits on
 * arePushTagSync and sends the locally stored tags whenever pushNeedResync is raised; it is raised
 * by pushTagAdd or pushTagDel, which also wake the worker. In kiosk mode, an idle loop ticks about
 * once a second and counts down idleTimeout. When the countdown ends, the loop starts a photo
 * slideshow or steps through the kiosk playlist. A tap on the page restarts the countdown through
 * resetIdleTimer. ResumeTasks starts a loop only while its event field is null, so
 * ResetIdleTimeout clears that field before it calls ResumeTasks, and StartKioskGuard calls
 * ResumeTasks again when it sees KioskEndTask set.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Each loop is created only when its AutoResetEvent field is null, so calling this again
        /// while the fields are set starts nothing new. Both loops end once App.appIsSleeping is
        /// true, but they only see that flag after their current wait ends.
        /// </summary>
        public void ResumeTasks()
        {
            // PushSync
            if(arePushTagSync == null)
            {
                // The event starts unsignaled, so after the first pass the worker sleeps until
                // pushTagAdd or pushTagDel signals it, or until a failed attempt's 5 second retry
                // wait runs out.
                arePushTagSync = new AutoResetEvent(false);
                taskPushTagSync = Task.Factory.StartNew(() =>
                {
                    // Chooses the wait at the end of each pass: true gives a 5000 ms retry wait,
                    // false gives an endless wait (-1) until the next signal.
                    bool failed = false;

                    // The flag is checked before the wait, so a change made before the worker
                    // started is still sent on its first pass.
                    while (!App.appIsSleeping)
                    {
                        if (pushNeedResync)
                        {
                            // Set before the preconditions are checked. If Gnr is not positive and
                            // no reset is pending, or no device id exists yet, the flag stays true
                            // and pushNeedResync stays raised, so the worker polls again every 5
                            // seconds until the request can be sent.
                            failed = true;

                            if ((instanceConfig.Gnr > 0 || pushNeedReset) && !String.IsNullOrEmpty(Gem2GoHttpConnection.AppDeviceId))
                            {
                                // Cleared before the request rather than after, so a tag change
                                // that arrives while the request runs raises the flag again and is
                                // sent on the next pass.
                                pushNeedResync = false;
                                bool result = false;
                                try
                                {
                                    // Reads the current tag list for the config's Gnr from the
                                    // local database; this is the full set sent, not only the
                                    // changed tag.
                                    List<pushTags> updatedPushTags = SqlDatabase.gemeindePushList(instanceConfig.Gnr);

                                    // A connection is made here only for a reset while none exists
                                    // yet, with 0 and language code 1 for German and 3 for any
                                    // other language.
                                    if (instanceHttpConnection == null && pushNeedReset)
                                    {
                                        instanceHttpConnection = new Gem2GoHttpConnection(0, App.CurrentLanguage == App.Language.German ? 1 : 3);
                                    }

                                    // Blocks this worker thread on the async call through .Result.
                                    // Any exception, including one from a missing connection,
                                    // skips the rest of the try block and leaves result false.
                                    result = instanceHttpConnection.setPush(updatedPushTags, isInitialRegister, pushNeedReset).Result;

                                    // An empty tag list marks the next send as an initial
                                    // registration. If this send succeeds, the success branch
                                    // below clears the flag again, so it only survives into a
                                    // retry.
                                    if (updatedPushTags.Count == 0)
                                    {
                                        isInitialRegister = true;
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                                // A reset is tried once, whether the send succeeds or fails.
                                pushNeedReset = false;
                                // On failure, the flag is raised again and failed stays true, so
                                // the worker retries after 5 seconds. On success, the worker waits
                                // for the next signal.
                                if (!result)
                                {
                                    pushNeedResync = true;
                                }
                                else
                                {
                                    failed = false;
                                    isInitialRegister = false;
                                }
                            }
                        }
                        else
                        {
                            // Nothing pending, so the worker sleeps until signaled rather than
                            // polling.
                            failed = false;
                        }
                        if (arePushTagSync != null)
                        {
                            // With failed true, this waits at most 5 seconds; otherwise it waits
                            // until pushTagAdd or pushTagDel calls Set.
                            arePushTagSync.WaitOne(failed ? 5000 : -1);
                            arePushTagSync.Reset();
                        }
                    }
                });
            }

            //IdleTimer
            if (areIdleTimer == null && App.KioskGnr > 0)
            {
                // A recognizer is made when none exists or when Content holds no recognizers. This
                // keeps a single global tap handler on the current Content instead of adding one
                // each time this runs.
                if (tgrGlobalKlick == null || Content.GestureRecognizers.Count == 0)
                {
                    tgrGlobalKlick = new TapGestureRecognizer();
                    // Every tap on the page restarts the idle countdown. When the countdown has
                    // already reached 0 and a photo or kiosk view is on top, the slideshow or
                    // playlist is running, so the tap also leaves it by clearing the containers
                    // and loading the kiosk's Gnr without the welcome screen.
                    tgrGlobalKlick.Tapped += (s, e) =>
                    {
                        if(Device.RuntimePlatform == Device.Android)
                        {
                            App.CloseKeyboard();
                        }
                        
                        // rootGrid.Children.Last() is the top-most view; tests on it throughout
                        // this class decide which content is showing.
                        if (this.rootGrid.Children.Last() is fotoView || this.rootGrid.Children.Last() is kioskView)
                        {
                            if (idleTimeout == 0)
                            {
                                cleanViewContainer(false);
                                MainPage_OnGemeindeSwitch(App.KioskGnr, FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome, null, null);
                                resetIdleTimer();
                                return;
                            }
                        }
                        resetIdleTimer();
                        return;
                    };
                    Content.GestureRecognizers.Add(tgrGlobalKlick);
                }

                // The loop uses this event only as an interruptible one second sleep;
                // ResetIdleTimeout calls Set on it to wake the loop so it can end.
                areIdleTimer = new AutoResetEvent(false);
                taskIdleTimer = Task.Factory.StartNew(() =>
                {
                    // The kiosk the player is licensed for (the status setKioskPlayer answered); 0,
                    // no licence, means no kiosk record: the loop then runs the photo slideshow
                    // branch with the default 300 second timeout.
                    int onr = SqlDatabase.getSetting<int>(0, userSetting.SettingType.LicensedOnrForLicensedVersion);

                    // The kiosk record is fetched once for each run of the loop. A failed or empty
                    // fetch leaves kiosk null or unchanged, and a null kiosk sends every tick into
                    // the slideshow branch.
                    if (onr > 0)
                    {
                        try
                        {
                            Gem2GoHttpConnection kioskCon = new Gem2GoHttpConnection(App.KioskGnr, App.CurrentLanguage == App.Language.German ? 1 : 3);
                            // Asks for once_DetailKiosk with detailonr set to the licensed onr and
                            // keeps the first record returned.
                            var newKiosk = kioskCon.getDataList<jsonKiosk>(Gem2GoHttpConnection.Gem2GoFunktion.once_DetailKiosk.ToString(), new KeyValuePair<string, string>("detailonr", onr.ToString())).Result;
                            if (newKiosk != null && newKiosk.Any())
                            {
                                kiosk = newKiosk[0];
                            }
                        }
                        catch (Exception e)
                        {
                            kiosk = null;
                        }
                    }

                    // Must follow the kiosk fetch, because resetIdleTimer takes the countdown
                    // start from kiosk.inactivityTime.
                    resetIdleTimer();

                    // Local to this run of the loop, so a restart through ResetIdleTimeout begins
                    // the playlist from its first entry again.
                    jsonKioskPlaylist currentPlayList = null;
                    // False while this loop runs. StartKioskGuard reads it, and ResetIdleTimeout
                    // sets it to true to end the loop.
                    KioskEndTask = false;
                    // One pass takes about one second because of the WaitOne(1000) at its end, so
                    // idleTimeout and nextFotoTimer count seconds. For example, a countdown of 300
                    // triggers after about 300 passes, roughly five minutes plus the time the work
                    // takes.
                    while (!App.appIsSleeping && !KioskEndTask)
                    {
                        if (kiosk == null)
                        {
                            // At 0 the idle state has been reached; the countdown is not
                            // decremented below 0 and stays there until a tap or a reset restarts
                            // it.
                            if (idleTimeout > 0)
                            {
                                // Pre-decrement: the slideshow is triggered only on the pass that
                                // takes the value from 1 to 0.
                                if (--idleTimeout == 0)
                                {
                                    // The gallery fetch runs on its own task so the one second
                                    // tick keeps going. Any view change is sent to the UI thread
                                    // with BeginInvokeOnMainThread.
                                    Task.Run(() =>
                                    {
                                        bool autoRun = false;

                                        // Try to get Fotogalerien
                                        var newFotos = instanceHttpConnection.getDataList<jsonFotogalerieListItem>(Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_Fotogalerien.ToString()).Result;
                                        if (newFotos != null && newFotos.Any())
                                        {
                                            // Only the first gallery returned is shown; its onr
                                            // and onrgnr select its photos.
                                            jsonFotogalerieListItem firstFotoGalerie = newFotos.First();
                                            var fotoList = instanceHttpConnection.getDataList<jsonFotogalerieListItem>(Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_FotogalerieFotos.ToString(), new KeyValuePair<string, string>("detailonr", firstFotoGalerie.onr), new KeyValuePair<string, string>("onrgnr", firstFotoGalerie.onrgnr)).Result;
                                            if (fotoList != null && fotoList.Any())
                                            {
                                                List<fotogalerieItem> fotoItems = new List<fotogalerieItem>();
                                                foreach (var foto in fotoList)
                                                {
                                                    // Photos missing either a thumbnail or a full image
                                                    // string are skipped, so a gallery made only of such
                                                    // entries counts as empty.
                                                    if (!String.IsNullOrEmpty(foto.thumbnail) && !String.IsNullOrEmpty(foto.foto))
                                                    {
                                                        fotogalerieItem tmpFotoItem = new fotogalerieItem();
                                                        tmpFotoItem.loadFromJson(instanceConfig.Gnr, false, (jsonDataItem)foto);
                                                        fotoItems.Add(tmpFotoItem);
                                                    }
                                                }
                                                if (fotoItems.Any())
                                                {
                                                    autoRun = true;
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        if(Device.RuntimePlatform == Device.Android)
                                                        {
                                                            App.CloseKeyboard();
                                                        }
                                                        cleanViewContainer(false);
                                                        // Opens the full-screen photo view at the first
                                                        // photo, marked as the idle slideshow.
                                                        // resetNextFotoTimer then starts the 15 second count
                                                        // to the next photo.
                                                        MainPage_SwitchContent(null, new fotogalerieDetailView.LoadContentFotogalerieEventArgs() { SourceItemData = fotoItems[0], GalerieItems = fotoItems, IsIdleTimerSlideshow = true, Target = LoadContentEventArgs.SwitchTarget.FullscreenFotoView });
                                                        resetNextFotoTimer();
                                                    });
                                                }
                                            }
                                        }

                                        // Nothing was shown and no tap has restarted the countdown
                                        // since, so the countdown starts again and the fetch is
                                        // retried after another full timeout.
                                        if (!autoRun && idleTimeout == 0)
                                        {
                                            // Nothing found, reset timer
                                            resetIdleTimer();
                                        }
                                    });
                               }
                            }

                            //Kiosk without Playlist Foto Slideshow
                            if (idleTimeout == 0 && nextFotoTimer > 0) 
                            {
                                // Advances the slideshow every 15 passes while idle. If the photo
                                // view is no longer on top when the count reaches 0, the count
                                // stays at 0, and photos stop advancing until resetNextFotoTimer
                                // runs again.
                                if (--nextFotoTimer == 0 && this.rootGrid.Children.Last() is fotoView)
                                {
                                    // The top view is looked up again when the UI thread runs
                                    // this, not when it was queued.
                                    Device.BeginInvokeOnMainThread(() => { (this.rootGrid.Children.Last() as fotoView).switchFoto(true); });
                                    resetNextFotoTimer();
                                }
                            }
                        }
                        else
                        {
                            // Kiosk record present: when the countdown ends, the loop plays the
                            // next playlist entry instead of the slideshow.
                            if (idleTimeout > 0)
                            {
                                if (--idleTimeout == 0)
                                {
                                    bool autoRun = false;

                                    // Kiosk with Playlist
                                    try
                                    {
                                        if (kiosk != null
                                            && kiosk.playlist != null
                                            && kiosk.playlist.Any())
                                        {
                                            currentPlayList = currentPlayList == null ? null : currentPlayList;
                                            if (currentPlayList != null)
                                            {
                                                // Steps to the entry after the current one and wraps
                                                // around at the end. For example, with playlist [A,
                                                // B, C] and current C, IndexOf gives 2, Skip(3)
                                                // yields nothing, and the check below falls back to
                                                // A. A current entry not found in the list gives
                                                // IndexOf -1, so Skip(0) yields the first entry.
                                                currentPlayList = kiosk.playlist.Skip(kiosk.playlist.IndexOf(currentPlayList) + 1).FirstOrDefault();
                                            }
                                            if (currentPlayList == null)
                                            {
                                                currentPlayList = kiosk.playlist.FirstOrDefault();
                                            }
                                            autoRun = true;

                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                // A kiosk view already on top switches to the new
                                                // entry in place. Otherwise the containers are
                                                // cleared and a new kiosk view is opened with that
                                                // entry.
                                                if (this.rootGrid.Children.Last() is kioskView)
                                                {
                                                    (this.rootGrid.Children.Last() as kioskView).initialize = false;
                                                    (this.rootGrid.Children.Last() as kioskView).SwitchPlaylist(currentPlayList, kiosk);
                                                }
                                                else
                                                {
                                                    if (Device.RuntimePlatform == Device.Android)
                                                    {
                                                        App.CloseKeyboard();
                                                    }
                                                    cleanViewContainer(false);
                                                    MainPage_SwitchContent(null, new kioskView.LoadContentKioskEventArgs() { CurrentPlayList = currentPlayList, Target = LoadContentEventArgs.SwitchTarget.KioskView });
                                                }
                                            });
                                        }
                                        // Reached when the kiosk has no playlist entries.
                                        if (!autoRun && idleTimeout == 0)
                                        {
                                            if (kiosk == null || kiosk.playlist == null || !kiosk.playlist.Any())
                                            {
                                                // Restarts the idle loop: ResumeTasks starts a new
                                                // task that fetches the kiosk record again, and this
                                                // return ends the current task without reaching the
                                                // KioskEndTask assignment at its end.
                                                ResetIdleTimeout();
                                                return;
                                            }
                                            else
                                            {
                                                // Nothing found, reset timer
                                                resetIdleTimer();
                                            }
                                        }

                                    }
                                    catch(Exception ex)
                                    {
                                        // something went wrong just disable it
                                        ResetIdleTimeout();
                                        return;
                                    } 
                                }
                            }
                            // Once idle with a kiosk view on top, the view's IdleTimer is called
                            // on every pass. The call runs on this background thread, not through
                            // BeginInvokeOnMainThread.
                            if (idleTimeout == 0 && this.rootGrid.Children.Last() is kioskView)
                            {
                                //refresh every second
                                try
                                {
                                    (this.rootGrid.Children.Last() as kioskView).IdleTimer();
                                }
                                catch(Exception ex)
                                {
                                    // something went wrong just disable it
                                    ResetIdleTimeout();
                                    return;
                                }
                            }
                        }
                        // ResetIdleTimeout can null this field from another thread, so it is
                        // checked before the wait and again after it.
                        if (areIdleTimer != null)
                        {
                            // Returns after one second, or earlier when Set is called.
                            areIdleTimer.WaitOne(1000);
                        }
                        if (areIdleTimer != null)
                        {
                            areIdleTimer.Reset();
                        }
                    }
                    // Lets StartKioskGuard see that the loop has ended. This runs only when the
                    // loop condition fails, not on the early return paths.
                    KioskEndTask = true;
                });

            }
        }

        /// <summary>
        /// Stops the current idle loop and starts a fresh one. KioskEndTask ends the old loop's
        /// condition, Set wakes it from its one second wait, and clearing areIdleTimer lets
        /// ResumeTasks create a new event and task. The old task is not awaited, so it may still
        /// finish its last pass after the new one starts.
        /// </summary>
        public void ResetIdleTimeout()
        {
            if (areIdleTimer != null)
            {
                KioskEndTask = true;
                areIdleTimer.Set();
                if (taskIdleTimer != null)
                {
                    taskIdleTimer = null;
                }
            }
            areIdleTimer = null;

            ResumeTasks();
        }

        /// <summary>
        /// Runs only in kiosk mode and replaces any earlier guard fields on each call. The guard
        /// wakes at least every two seconds and counts its wakes. On every fifth wake, it restarts
        /// the tasks if the idle loop has ended; it exits if the loop is running.
        /// </summary>
        public void StartKioskGuard()
        {
            if (App.KioskGnr > 0)
            {
                taskGuard = null;
                areKioskGuard = null;
                areKioskGuard = new AutoResetEvent(false);
                try
                {
                    taskGuard = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            int noKioskCounter = 0;
                            while (!App.appIsSleeping && areKioskGuard != null)
                            {
                                areKioskGuard.WaitOne(2000);
                                // The counter grows on every wake. For example, if the loop is
                                // running at the fifth wake (about ten seconds), the guard exits.
                                // If the loop has ended, the guard calls StopTasks(true) and
                                // ResumeTasks, sets the counter back to 0, and checks again five
                                // wakes later.
                                noKioskCounter++;
                                if (KioskEndTask)
                                {
                                    if (noKioskCounter >= 5)
                                    {
                                        StopTasks(true);
                                        ResumeTasks();
                                        noKioskCounter = 0;
                                    }
                                }
                                else
                                {
                                    if (noKioskCounter >= 5)
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Walks the timelines in order and returns the first item of the first timeline that has
        /// any items. It returns null when timeline is null, empty, or holds only empty timelines.
        /// </summary>
        jsonKioskTimelineItem GetFirstTimelineItem(jsonKioskPlaylist playlist)
        {
            if (playlist.timeline != null && playlist.timeline.Any())
            {
                foreach (var timeline in playlist.timeline)
                {
                    if(timeline.timelineitem != null && timeline.timelineitem.Any())
                    {
                        return timeline.timelineitem.FirstOrDefault();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Offers to open the beacon list when a beacon scanner task exists, no automatic switch
        /// has happened, no popup is showing, a connection exists, and the top container is not
        /// already the beacon list. An empty or null container list leaves targetView null, so no
        /// offer is made.
        /// </summary>
        public void CheckResumeRedirect()
        {
            if (App.taskBeaconScanner != null && !App.autoSwitched && !App.PopUpVisible && instanceHttpConnection != null)
            {
                MainPageViewContainer targetView = null;
                if (viewContainers != null && viewContainers.Any())
                {
                    targetView = viewContainers.Last();
                }

                if (targetView != null && targetView.Content != null && !(targetView.Content is beaconListView))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Set on the UI thread before the dialog opens, and cleared in its
                        // callback whichever button is pressed, so a second call meanwhile fails
                        // the PopUpVisible check and shows no second dialog.
                        App.PopUpVisible = true;
                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, AppResourceTexts.lblBeaconscanneraktiviert, DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok), (sender, e) =>
                        {
                            // The confirming button is picked per platform by the same OnPlatform
                            // order as the button set: Yes for the two Yes/No platforms, Ok for
                            // the Cancel/Ok one.
                            if (e.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
                            {
                                menuItem beacon = null;
                                if (instanceTopItems != null)
                                {
                                    // Looks for a tile with once_zentero_Beaconliste in the menu
                                    // items and top items together; the first match is opened as a
                                    // generic view.
                                    beacon = instanceMenuItems.Union(instanceTopItems).FirstOrDefault(x =>
                                    {
                                        return x.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.once_zentero_Beaconliste;
                                    });
                                }
                                else
                                {
                                    beacon = instanceMenuItems.FirstOrDefault(x =>
                                    {
                                        return x.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.once_zentero_Beaconliste;
                                    });
                                }
                                if (beacon != null)
                                {
                                    MainPage_SwitchContent(this, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = beacon.KachelFunktion, SourceItemData = beacon });
                                }
                            }
                            App.PopUpVisible = false;
                        });
                    });
                }

            }
        }

        /// <summary>
        /// 15 passes of the idle loop, about 15 seconds per photo.
        /// </summary>
        void resetNextFotoTimer()
        {
            nextFotoTimer = 15;
        }

        void resetIdleTimer()
        {
            // The countdown is in idle-loop passes, about seconds. For example, inactivityTime 60
            // gives about one minute. No kiosk record, or a value of 0 or less, gives 300, about
            // five minutes.
            idleTimeout = kiosk != null && kiosk.inactivityTime > 0 ? kiosk.inactivityTime : 300;
        }

        void pushTagAdd(pushTags tag)
        {
            // The tag is removed before it is added. The flag is raised before Set, so the woken
            // worker finds work to do. If the worker is not running, the flag waits for its first
            // pass.
            SqlDatabase.gemeindePushTagDel(tag);
            SqlDatabase.gemeindePushTagAdd(tag);
            pushNeedResync = true;
            if (arePushTagSync != null)
            {
                arePushTagSync.Set();
            }
        }

        void pushTagDel(pushTags tag)
        {
            // A null tag skips the delete but still queues a resync of the stored list.
            if (tag != null)
            {
                SqlDatabase.gemeindePushTagDel(tag);
            }
            pushNeedResync = true;
            if (arePushTagSync != null)
            {
                arePushTagSync.Set();
            }
        }

        /// <summary>
        /// Waits in one second steps, up to 15 times, until IfCode is set and TokenValidUntil is in
        /// the future. After that it continues anyway; with a valid token already present, it does
        /// not wait at all. It then hands the first matching tile of each list kind to PreloadList.
        /// Events and news are looked up in the menu items first and the top items second; the
        /// other three kinds only in the menu items. Each PreloadList call starts its own task, so
        /// the lists load side by side. Exceptions in this task are caught and dropped.
        /// </summary>
        public void PreLoadLargeLists()
        {
            var t = Task.Factory.StartNew(async () => 
            {
                try
                {
                    for (int Retry = 15; Retry > 0 && (String.IsNullOrEmpty(Gem2GoHttpConnection.IfCode) || DateTime.Now >= Gem2GoHttpConnection.TokenValidUntil); Retry--)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    }

                    // Veranstaltungen preloaden
                    menuItem tmpItem = null;
                    if (instanceMenuItems != null && instanceMenuItems.Any(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderList || a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderListExt))
                    {
                        tmpItem = instanceMenuItems.FirstOrDefault(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderList || a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderListExt);
                    }
                    else if (instanceTopItems != null && instanceTopItems.Any(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderList || a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderListExt))
                    {
                        tmpItem = instanceTopItems.FirstOrDefault(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderList || a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderListExt);
                    }
                    if (tmpItem != null)
                    {
                        PreloadList<jsonVeranstaltungListItem>(tmpItem);
                    }

                    // News preloaden
                    tmpItem = null;
                    if (instanceMenuItems != null && instanceMenuItems.Any(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_Neuigkeiten || a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_Neuigkeiten_IN_Kat))
                    {
                        tmpItem = instanceMenuItems.FirstOrDefault(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_Neuigkeiten || a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_Neuigkeiten_IN_Kat);
                    }
                    else if (instanceTopItems != null && instanceTopItems.Any(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_Neuigkeiten || a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_Neuigkeiten_IN_Kat))
                    {
                        tmpItem = instanceTopItems.FirstOrDefault(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_Neuigkeiten || a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_Neuigkeiten_IN_Kat);
                    }
                    if (tmpItem != null)
                    {
                        PreloadList<jsonNewsListItem>(tmpItem);
                    }

                    // Kalender preloaden
                    tmpItem = null;
                    if (instanceMenuItems != null)
                    {
                        if (instanceMenuItems.Any(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderList_3_Termin_From_Day))
                        {
                            tmpItem = instanceMenuItems.FirstOrDefault(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderList_3_Termin_From_Day);
                        }
                    }
                    if (tmpItem != null)
                    {
                        PreloadList<jsonKalenderListItem>(tmpItem);
                    }

                    // Kalender first 10
                    tmpItem = null;
                    if (instanceMenuItems != null)
                    {
                        if (instanceMenuItems.Any(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderList_From_Day))
                        {
                            tmpItem = instanceMenuItems.FirstOrDefault(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_CalenderList_From_Day);
                        }
                    }
                    if (tmpItem != null)
                    {
                        PreloadList<jsonKalenderListItem>(tmpItem);
                    }

                    // PreFetch gelben seiten
                    tmpItem = null;
                    if (instanceMenuItems != null)
                    {
                        if (instanceMenuItems.Any(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_GelbeSeite))
                        {
                            tmpItem = instanceMenuItems.FirstOrDefault(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.list_zentero_GelbeSeite);
                        }
                    }
                    if (tmpItem != null)
                    {
                        PreloadList<jsonGelbeSeiteListItem>(tmpItem);
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Waits up to 10 seconds for IfCode and fetches the tile's list once. Then, unless
        /// favourites are on top, it loads all content items for that tile into the database. The
        /// parameter is built the same way the generic list view would build it.
        /// </summary>
        public void PreloadList<T>(menuItem menuItem) where T : jsonDataItem
        {
            var t = Task.Factory.StartNew(async () =>
            {
                for (int Retry = 10; Retry > 0 && String.IsNullOrEmpty(Gem2GoHttpConnection.IfCode); Retry--)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }

                // The tile's list is asked for once, so that it is at hand when the tile opens.
                await PreloadAsync<T>(menuItem);

                var lastView = viewContainers.Last();
                if (lastView != null && lastView.Content != null && !(lastView.Content is FavoritenView))
                { 
                    var parameter = new GenericListView.GenericListViewParameter();
                    parameter.SearchWithoutFilter = true;
                    parameter.GenericListViewItemFunctions = menuItem.KachelFunktion;
                    parameter.additionalValue = menuItem.additionalValue;
                    parameter.hideTopHeader = false;
                    // The title falls back to the tile's short text when the tile has no category
                    // title.
                    if (String.IsNullOrEmpty(menuItem.KategorieTitel))
                    {
                        parameter.TitleText = menuItem.KachelKurztext;
                    }
                    else
                    {
                        parameter.TitleText = menuItem.KategorieTitel;
                    }
                    parameter.Kategorie = menuItem.KategorieTitel;
                    parameter.MenuItem = menuItem;

                    Type type = typeof(T);
                    bool appStatus = App.appIsSleeping;

                    // Picks the content-item type by the name of T. Only these four list types
                    // load content; for any other T nothing more happens after the first fetch.
                    switch(type.Name)
                    {
                        case "jsonVeranstaltungListItem":
                            await SqlDatabase.loadAllContentItems<jsonVeranstaltungListItem, veranstaltungenContentItem>(instanceConfig, parameter);
                            break;

                        case "jsonNewsListItem":
                            await SqlDatabase.loadAllContentItems<jsonNewsListItem, newsContentItem>(instanceConfig, parameter);
                            break;

                        case "jsonKalenderListItem":
                            await SqlDatabase.loadAllContentItems<jsonKalenderListItem, kalenderContentItem>(instanceConfig, parameter);
                            break;

                        case "jsonGelbeSeiteListItem":
                            await SqlDatabase.loadAllContentItems<jsonGelbeSeiteListItem, gelbeSeiteContentItem>(instanceConfig, parameter);
                            break;
                    }

                    if (App.appIsSleeping || appStatus != App.appIsSleeping)
                    {
                        return;
                    }
                }
            });
        }

        /// <summary>
        /// Starts the work and returns at once; nothing waits for it. It waits up to 10 seconds for
        /// IfCode, then fetches new notifications unless the notification centre is already on top.
        /// A null or empty container list means nothing is fetched.
        /// </summary>
        public void GetNewNotificationsAsync()
        {
            var task = Task.Factory.StartNew(async () =>
            {

                for (int Retry = 10; Retry > 0 && String.IsNullOrEmpty(Gem2GoHttpConnection.IfCode); Retry--)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }

                MainPageViewContainer targetView = null;
                if (viewContainers != null && viewContainers.Any())
                {
                    targetView = viewContainers.Last();
                }

                if (targetView != null && targetView.Content != null && !(targetView.Content is nachrichtencenterView))
                {
                    await GetNewNotifications(instanceHttpConnection, false, false);
                }
            });
        }

    }
}
