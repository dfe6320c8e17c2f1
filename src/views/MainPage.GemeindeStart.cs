using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Xamarin.Forms;
using System.Linq;

namespace Gem2Go.views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// The last step of a municipality switch (prepareMainPageForGemeinde, on a timer after the
        /// popping content): the municipality's start page, the menu, the help overlay and the push
        /// question. Returns false, so the timer fires once.
        /// </summary>
        private bool ShowGemeindeStart(FavoritenView.GemeindeSwitchMode mode, bool isPrepared, bool setPushGelesen, Action buildMenu, Action afterPrepareOnUiThread)
        {
            this.gsv = new GemeindeStartView();
            this.gsv.OnMenuItemClicked += this.menuClicked;

            var gsvc = new MainPageViewContainer
            {
                Content = this.gsv,
                ContentType = MainPageViewContainer.ViewContentType.GemeindeStart,
                ParkPosition = MainPageViewContainer.ViewParking.Visible
            };
            this.addViewContainer(gsvc);

            // In LoadGemeindeNoForeground mode the new container stays parked and is not
            // animated in. The busy indicator and help overlay are also skipped below.
            if (mode != FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground)
            {
                gsvc.viewMove(MainPageViewContainer.ViewParking.Visible, true, true);
            }

            var items = this.GetLastUsedItems();
            // The last argument is true for the SOLNOREN variants or when the start page has
            // never been recorded for this municipality.
            this.gsv.loadData(
                MainPage.instanceConfig,
                this.instanceTopItems,
                items,
                App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell ||
                SqlDatabase.getSetting(MainPage.instanceConfig.Gnr, userSetting.SettingType.Startseite_abgerufen, DateTime.MinValue) == DateTime.MinValue);

            this.imgMenuActive.IsVisible = false;
            this.imgMenu.IsVisible = true;

            // The menu is built only once per preparation.
            if (!isPrepared)
            {
                buildMenu();
            }

            if (mode != FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground)
            {
                this.busyIndicator.setLoading(false);

                if (App.ApplicationRunAs == App.AppRunAs.Gem2Go || App.ApplicationRunAs == App.AppRunAs.Shell || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN ||
                    App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
                {
                    // Settings stored under number 0 apply to all municipalities, not to one.
                    var helpOverlayShown = SqlDatabase.getSetting(0, userSetting.SettingType.HilfeOverlayAngezeigt, false);
                    if (!helpOverlayShown)
                    {
                        this.showHelpOverlay(false);
                    }
                }
            }

            this.updateSettingsPage(App.KioskGnr > 0);

            if ((MainPage.instanceConfig.HasApp && App.KioskGnr == 0) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell))
            {
                // Skips the question if the municipality already has its default tag, which is
                // the one with Onr 0 and an empty KachelGid, and also when loading without
                // foreground.
                if (mode != FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground &&
                    !SqlDatabase.gemeindePushList(MainPage.instanceConfig.Gnr).Any(x => x.Onr == 0 && x.KachelGid == Guid.Empty))
                {
                    var pushtagLastRequest = SqlDatabase.getSetting(MainPage.instanceConfig.Gnr, userSetting.SettingType.Startseite_abgerufen, DateTime.MinValue);
                    // An unset setting comes back as DateTime.MinValue, and one month after
                    // that is long past, so the first start always asks. Example: last
                    // answered on 15 March, so it asks again after 15 April (UTC).
                    if (pushtagLastRequest.AddMonths(1) < DateTime.UtcNow && !setPushGelesen)
                    {
                        if (App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell)
                        {
                            App.GetMessageBoxDialog(
                                AppResourceTexts.pushMsgBoxTitle,
                                string.Format(AppResourceTexts.pushSvcGemeinde, MainPage.instanceConfig.HeaderTitle),
                                DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok),
                                (sender, e) =>
                                {
                                    if (e.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
                                    {
                                        // Saying yes to push also marks the help overlay as
                                        // shown, so it does not appear again.
                                        SqlDatabase.setSetting(0, userSetting.SettingType.HilfeOverlayAngezeigt, true);
                                        if (App.ApplicationRunAs != App.AppRunAs.Shell)
                                        {
                                            this.busyIndicator.setLoading(true);
                                        }
                                        // Started on a separate task so the dialog callback
                                        // returns without waiting for it.
                                        new TaskFactory().StartNew(this.SubscribeGemeindePush);
                                    }

                                    // The timestamp is written whatever button was pressed, so
                                    // "No" also silences the question for a month.
                                    SqlDatabase.setSetting(MainPage.instanceConfig.Gnr, userSetting.SettingType.Startseite_abgerufen, DateTime.UtcNow);
                                });
                        }
                        else
                        {
                            // The SOLNOREN variants do not ask. They register the
                            // municipality's default tag directly and stamp the date the same
                            // way.
                            this.pushTagAdd(new pushTags
                            {
                                Gnr = MainPage.instanceConfig.Gnr
                            });
                            if (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN)
                            {
                                // Only this municipality gets an additional tag with a fixed
                                // TypoOnr.
                                if (MainPage.instanceConfig.Gnr == 2411)
                                {
                                    this.pushTagAdd(new pushTags
                                    {
                                        Gnr = MainPage.instanceConfig.Gnr,
                                        TypoOnr = "225096915"
                                    });
                                }
                            }
                            SqlDatabase.setSetting(MainPage.instanceConfig.Gnr, userSetting.SettingType.Startseite_abgerufen,
                                DateTime.UtcNow);
                        }
                    }
                }
                else
                {
                    // Runs when no question is asked: either the default tag exists or the
                    // mode has no foreground. It flags a resync unless the push list was
                    // already marked read, and it releases anyone waiting on arePushTagSync.
                    this.pushNeedResync = !setPushGelesen;
                    if (MainPage.arePushTagSync != null)
                    {
                        MainPage.arePushTagSync.Set();
                    }
                }
            }

            // Runs after the start view, menu and push handling are set up.
            this.ResumeTasks();
            this.StartKioskGuard();

            if (afterPrepareOnUiThread != null)
            {
                // Optional callback from the caller, invoked last.
                afterPrepareOnUiThread();
            }

            return false;
        }

        /// <summary>
        /// The yes to the push question of the start page: subscribes the municipality's general
        /// messages (its default tag: no object, no tile) and clears the busy indicator shown for it.
        /// </summary>
        private void SubscribeGemeindePush()
        {
            this.pushTagAdd(new pushTags
            {
                Gnr = MainPage.instanceConfig.Gnr
            });
            Device.BeginInvokeOnMainThread(() => this.busyIndicator.setLoading(false));
        }

        /// <summary>
        /// Takes the municipality list from the server when it changed there.
        /// </summary>
        private async Task UpdateGemeindeListAsync(GemeindeData gmdData)
        {
            // The list is downloaded again only when the server reports a change.
            if (await gmdData.IsGemeindeListModified())
            {
                FavoritenView.gemeinden = await gmdData.UpdateGemeindeList();
            }
        }

        /// <summary>
        /// Asks, when the beacon scanner has started for the municipality, whether to open the
        /// beacon tile mi.
        /// </summary>
        private void ShowBeaconPrompt(menuItem mi)
        {
            // Marks that a popup is open until the dialog closes. It is cleared whatever
            // button is pressed.
            App.PopUpVisible = true;
            App.GetMessageBoxDialog(
                AppResourceTexts.dlgTitleNote,
                AppResourceTexts.lblBeaconscanneraktiviert,
                DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok),
                (sender, e) => this.OnBeaconPromptClosed(mi, e));
        }

        private void OnBeaconPromptClosed(menuItem mi, App.MessageBoxResult e)
        {
            if (e.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
            {
                // On confirmation, the beacon tile opens as a generic view with its own
                // function.
                this.MainPage_SwitchContent(
                    this,
                    new LoadContentEventArgs
                    {
                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                        TargetFunktion = mi.KachelFunktion,
                        SourceItemData = mi
                    });
            }

            App.PopUpVisible = false;
        }

        /// <summary>
        /// Asks the server for the list of tile menuItem once, without the cache, so that it is
        /// at hand when the tile is opened (PreloadList).
        /// </summary>
        private async Task PreloadAsync<T>(menuItem menuItem) where T : jsonDataItem
        {
            // A zero delay returns a task that is already complete, so this await does not
            // yield.
            await Task.Delay(TimeSpan.FromSeconds(0));
            try
            {
                if (menuItem.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Muellkalender)
                {
                    var result = new Gem2GoHttpConnection(this.instanceHttpConnection.Gnr, this.instanceHttpConnection.SprachId, false)
                        .getDataList<jsonMuellkalenderStrassen>(menuItem.KachelFunktion.ToString(), null).Result;

                    // An empty street list or house-number list throws here. The exception is
                    // swallowed by the catch below, so nothing is preloaded.
                    var typoIdsContained = result.FirstOrDefault().hnrs.FirstOrDefault().muellkalendertypoonrs;

                    // The result is discarded; only the request is wanted. An empty string is
                    // sent as typeids when there are no type ids.
                    _ = new Gem2GoHttpConnection(this.instanceHttpConnection.Gnr, this.instanceHttpConnection.SprachId, false).getDataList<T>(
                        Gem2GoHttpConnection.Gem2GoFunktion.Veranstaltung.ToString(),
                        new KeyValuePair<string, string>("kachelgid", menuItem.KachelGid.ToString()),
                        new KeyValuePair<string, string>("typeids", typoIdsContained != null ? string.Join(",", typoIdsContained) : ""),
                        new KeyValuePair<string, string>("position", menuItem.Position.ToString())).Result;
                }
                else
                {
                    var reqList = new List<KeyValuePair<string, string>>();
                    reqList.Add(new KeyValuePair<string, string>("kachelgid", menuItem.KachelGid.ToString()));

                    // Only events and yellow pages send the tile id in addition to the GID.
                    if (menuItem.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Veranstaltung || menuItem.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.GelbeSeiten)
                        reqList.Add(new KeyValuePair<string, string>("kachelid", menuItem.KachelId.ToString()));

                    reqList.Add(new KeyValuePair<string, string>("position", menuItem.Position.ToString()));
                    // The first non-zero value wins: TypoOnr, then TypId, then
                    // GelbeseiteTypId. The final else belongs to the outer if, so every other
                    // function sends TypoOnr, even when it is 0.
                    if (menuItem.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.GelbeSeiten)
                        if (menuItem.TypoOnr > 0)
                            reqList.Add(new KeyValuePair<string, string>("typ", menuItem.TypoOnr.ToString()));
                        else if (menuItem.TypId > 0)
                            reqList.Add(new KeyValuePair<string, string>("typ", menuItem.TypId.ToString()));
                        else
                            reqList.Add(new KeyValuePair<string, string>("typ", menuItem.GelbeseiteTypId.ToString()));
                    else
                        reqList.Add(new KeyValuePair<string, string>("typ", menuItem.TypoOnr.ToString()));

                    _ = new Gem2GoHttpConnection(this.instanceHttpConnection.Gnr, this.instanceHttpConnection.SprachId, false)
                        .getDataList<T>(menuItem.KachelFunktion.ToString(), reqList.ToArray()).Result;
                }
            }
            catch (Exception)
            {
            }
        }

        #region handlers of the views MainPage_SwitchContent creates

        /// <summary>
        /// A view has loaded its content: the busy indicator that the switch left on is cleared.
        /// </summary>
        private void v_ContentLoaded(object s, EventArgs em)
        {
            this.busyIndicator.setLoading(false);
        }

        private void v_ContentLoadedKiosk(object s, EventArgs ef)
        {
            this.busyIndicator.setLoading(false);
        }

        /// <summary>
        /// A tap on the full-screen photo closes it.
        /// </summary>
        private void v_OnFotoClicked(object s, EventArgs ef)
        {
            this.SendBackButton();
            // In kiosk mode any navigation counts as activity.
            if (App.KioskGnr > 0)
                this.ResetIdleTimeout();
        }

        /// <summary>
        /// A tap in the kiosk view closes it; a tap on a document of the playlist opens it.
        /// </summary>
        private void v_OnKioskClicked(object s, EventArgs ef)
        {
            bool isKioskLoad = false;
            // Only kiosk load arguments carry a document to open after going back.
            if (ef != null && ef is kioskView.KioskLoadEventArgs)
            {
                isKioskLoad = true;
            }
            this.SendBackButton();
            if (isKioskLoad)
                this.OpenPDFViewer((kioskView.KioskLoadEventArgs)ef); this.ResetIdleTimeout();
        }

        /// <summary>
        /// While the photo is zoomed, the page's swipe gestures are off.
        /// </summary>
        private void v_OnFotoZoomed(object se, bool zoomedIn)
        {
            this.RemovePanGestureRecognizer = zoomedIn;
        }

        private void masterListView_GoBack(object s, EventArgs ef)
        {
            this.SendBackButton();
        }

        private void masterDetailView_GoBack(object s, EventArgs ef)
        {
            this.SendBackButton();
        }

        /// <summary>
        /// The tile a list belongs to (its default image): by tile id, else by function.
        /// </summary>
        private menuItem masterListView_OnRequestCurrentMenuItem(object s, MasterListView.DefaultImageRequestEventArgs er)
        {
            // ?? binds tighter than ?:, so a null menu list gives null. Otherwise the tile id
            // is tried first and the function is used as the fallback.
            return this.instanceMenuItems == null ? null : this.instanceMenuItems.FirstOrDefault(x => x.KachelId == er.KachelId) ?? this.instanceMenuItems.FirstOrDefault(x => x.KachelFunktion == er.KachelFunktion);
        }

        /// <summary>
        /// A search hit opens its app link (LoadContentByUrlEventArgs in MainPage_SwitchContent).
        /// </summary>
        private void vc_LoadContentByUrl(string url)
        {
            this.MainPage_SwitchContent(this, new LoadContentByUrlEventArgs { Url = url });
        }

        /// <summary>
        /// A push channel was switched: every open message centre updates its badges.
        /// </summary>
        private void pushListView_PushesChanged(Gem2GoHttpConnection.Gem2GoFunktion funktion, bool add, int totalCount)
        {
            var l = this.viewContainers.Where(f => f.Content is nachrichtencenterView);
            // Every open message center gets the badge update, not only the visible one.
            if (l != null && l.Any())
            {
                foreach (var nv in l)
                {
                    ((nachrichtencenterView)nv.Content).SetNavigationBadgeLabel(funktion, add, totalCount);
                }
            }
        }

        /// <summary>
        /// The text size changed: the start page is built again.
        /// </summary>
        private void mySettingsView_Refresh(object s, EventArgs eF)
        {
            this.cleanViewContainer(false);
            this.reloadGmdConfig(App.KioskGnr > 0 ? FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome : FavoritenView.GemeindeSwitchMode.ReloadGemeinde);
            if (this.favoritenLayout != null)
                this.favoritenLayout.UpdateSearchView(false);
        }

        /// <summary>
        /// The language changed: the settings list in the new language.
        /// </summary>
        private void sprachenView_UpdateFavs(object s, EventArgs eS)
        {
            this.updateSettingsPage(App.KioskGnr > 0);
        }

        /// <summary>
        /// The language changed: the municipality and the municipality list are read again in the
        /// new language (reloadGmdConfig clears the busy indicator the language list left on).
        /// </summary>
        private void sprachenView_LanguageChanged(object s, EventArgs eF)
        {
            this.cleanViewContainer(false);
            // In kiosk mode returning home reloads the municipality data. Otherwise it only
            // reloads the configuration.
            this.reloadGmdConfig(App.KioskGnr > 0 ? FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome : FavoritenView.GemeindeSwitchMode.ReloadGemeinde);
            if (this.favoritenLayout != null)
                this.favoritenLayout.UpdateSearchView(true);
        }

        /// <summary>
        /// A newspaper (GetZeitungDetail) with exactly one file opens that file.
        /// </summary>
        private void OpenZeitung(LoadContentEventArgs lcd)
        {
            try
            {
                // Blocks on .Result, so this must not run on the UI thread. The launch itself
                // is dispatched to the main thread.
                var zeitunglist = this.instanceHttpConnection.getDataList<jsonZeitungListItem>(
                    lcd.TargetFunktion.ToString(),
                    new KeyValuePair<string, string>("detailonr", lcd.SourceItemData.onrAsInt.ToString()), new KeyValuePair<string, string>("onrgnr", lcd.SourceItemData.onrGnrAsInt.ToString())).Result;
                // A file is launched only if exactly one entry with a non-empty file comes
                // back. Otherwise nothing happens and no message is shown.
                if (zeitunglist != null && zeitunglist.Count == 1 && string.IsNullOrEmpty(zeitunglist[0].datei) == false)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        App.GetUriLauncher(zeitunglist[0].datei);
                    });
                }
            }
            catch (Exception)
            {
                // Any failure, including a network error wrapped by .Result, ends in a generic
                // "could not load" message.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, null);
                });
            }
        }

        /// <summary>
        /// A file of the file list (DateiMenuFunktionen) opens when exactly one file stands for it.
        /// </summary>
        private void OpenDatei(LoadContentEventArgs lcd)
        {
            try
            {
                var dateilist = this.instanceHttpConnection.getDataList<jsonDateiListItem>(
                    lcd.TargetFunktion.ToString(),
                    new KeyValuePair<string, string>("detailonr", lcd.SourceItemData.onrAsInt.ToString()), new KeyValuePair<string, string>("onrgnr", lcd.SourceItemData.onrGnrAsInt.ToString())).Result;
                // Same rule as for newspapers: exactly one entry with a file name.
                if (dateilist != null && dateilist.Count == 1 && string.IsNullOrEmpty(dateilist[0].datei) == false)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        if (App.GetUriLauncher != null)
                        {
                            App.GetUriLauncher(dateilist[0].datei);
                        }
                    });
                }
            }
            catch (Exception)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, null);
                });
            }
        }

        /// <summary>
        /// An Amtsweg (ACO_AMTSWEGE_DETAIL) opens its form link.
        /// </summary>
        private void loadAmtswegeDetail(LoadContentEventArgs lcd)
        {
            try
            {
                // Only amtswegeItem sources carry a form link. Other sources, or an empty
                // link, do nothing.
                if (lcd != null && lcd.SourceItemData != null &&
                    lcd.SourceItemData is amtswegeItem)
                {
                    var amtswegeFormularLink = ((amtswegeItem)lcd.SourceItemData).Externallink;
                    if (!string.IsNullOrEmpty(amtswegeFormularLink))
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            if (App.GetUriLauncher != null)
                            {
                                App.GetUriLauncher(amtswegeFormularLink); 
                            }
                        });
                    }
                }
            }
            catch (Exception)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, null);
                });
            }
        }

        /// <summary>
        /// The next container has moved in: the one it covers is hidden.
        /// </summary>
        private bool nextViewContainer_MoveFinished(Task<bool> t, MainPageViewContainer currentViewContainer)
        {
            // Hiding the outgoing container must happen on the main thread. The tap flag is
            // reset right away.
            Device.BeginInvokeOnMainThread(() =>
            {
                currentViewContainer.IsVisible = false;
            });
            this._userTapped = false;
            // This is a continuation, so t has completed and Result does not block.
            return t.Result;
        }

        /// <summary>
        /// The current container has moved out: the stack below the new one is cleaned up.
        /// </summary>
        private void currentViewContainer_MoveFinished(Task<bool> t, MainPageViewContainer nextViewContainer, Boolean clearStack, bool keepMenuOnStack)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                int i = 0;
                // Stops before the last container, so the view that was just added is never
                // removed. When an entry is removed the list shifts down, so i only moves on
                // for entries that are kept.
                while (i < this.viewContainers.Count - 1)
                {
                    // Favorites and the municipal start page are always kept. The menu is kept
                    // only when keepMenuOnStack is set. Without clearStack, an entry is also
                    // kept unless both it and the next container are InnerLayout views of the
                    // same content type and the next one is not a Grid with a faqDetailView as
                    // its second child.
                    if (this.viewContainers[i].ContentType ==
                        MainPageViewContainer.ViewContentType.FavoritenLayout ||
                        this.viewContainers[i].ContentType ==
                        MainPageViewContainer.ViewContentType.GemeindeStart
                        || (this.viewContainers[i].ContentType ==
                            MainPageViewContainer.ViewContentType.Menu &&
                            keepMenuOnStack)
                        || (!clearStack && (
                            (nextViewContainer.ContentType !=
                             MainPageViewContainer.ViewContentType.InnerLayout
                             || this.viewContainers[i].ContentType !=
                             MainPageViewContainer.ViewContentType.InnerLayout || (nextViewContainer.Content is Grid &&
                            ((Grid)nextViewContainer.Content).Children[1] is faqDetailView) ||
                             this.viewContainers[i].Content.GetType() !=
                             nextViewContainer.Content.GetType()))))
                    {
                        i++;
                        continue;
                    }

                    this.removeViewContainer(this.viewContainers[i]);
                }


                // Forces a collection right after the removed containers are dropped from the
                // stack.
                GC.Collect();
                this.printViewContainerInfo("add/clean");
                // Allows taps again once the stack has been cleaned up.
                this._userTapped = false;
            });
        }

        /// <summary>
        /// A tap on a map pin: a municipality (favourites map) is switched to, content and app
        /// links are opened. Returns whether the tap was taken.
        /// </summary>
        private bool mv_OnPinClicked(object pcSender, EventArgs clickActionData)
        {
            // The type of the event arguments decides the action. Unknown types fall through
            // and return false.
            if (clickActionData is FavoritenView.FavoriteViewContentLoadedEventArgs)
            {
                this.busyIndicator.setLoading(true);
                // Switching municipality from favorites shows the busy indicator until
                // preparation has finished.
                this.MainPage_OnGemeindeSwitch(((FavoritenView.FavoriteViewContentLoadedEventArgs)clickActionData).GnrToPrepare, FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome, () => { this.busyIndicator.setLoading(false); }, null);
                return true;
            }

            if (clickActionData is LoadContentEventArgs)
            {
                this.MainPage_SwitchContent(pcSender, clickActionData);
                return true;
            }

            if (clickActionData is LoadContentByUrlEventArgs)
            {
                // The scheme is prefixed so that the bare URL can be parsed like an app link.
                var param = this.loadAppParamFromUrl("gem2go://" + ((LoadContentByUrlEventArgs)clickActionData).Url);
                // The numeric ids are copied into their string forms, which the target view
                // reads.
                param.onr = param.Onr.ToString();
                param.onrgnr = param.OnrGnr.ToString();

                this.MainPage_SwitchContent(
                        pcSender,
                        new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = param.Funktion, SourceItemData = param, TypId = param.Typ, KachelGid = param.KachelGid, Schnitzeljagd = param.Schnitzeljagd, SenderOnr = param.SenderOnr, LebenslagePageContentId = param.ContentId, LebenslagePageLk = param.Lk, ProviderId = param.ProviderId });
            }

            return false;
        }

        #endregion

        /// <summary>
        /// The phone's back button goes back as the bar's back button does.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            this.SendBackButton();
            return true;
        }

        /// <summary>
        /// Back: closes the full-screen photo or kiosk view, the intro, or the top container (a
        /// view that handles back itself, e.g. by closing its search, keeps it); the container
        /// below comes back into view. The first container (favourites or start page) stays.
        /// </summary>
        private void SendBackButton()
        {
            if (this.rootGrid.Children.Last() is fotoView || this.rootGrid.Children.Last() is kioskView)
            {
                this.rootGrid.Children.Remove(this.rootGrid.Children.Last());
                App.SetScreenOrientation(false);
                if (App.IsAnimationEnabled() == false)
                {
                    mainLayout.Opacity = 1;
                }
                else
                {
                    mainLayout.FadeTo(1, 250);
                }
                return;
            }

            if (this.introPage != null)
            {
                this.removeIntro();
                return;
            }

            if (this.viewContainers.Count == 0)
                return;

            MainPageViewContainer currentViewContainer = this.viewContainers.Last();
            ViewContainer vc = currentViewContainer.Content as ViewContainer;
            if (vc == null && currentViewContainer.ContentType == MainPageViewContainer.ViewContentType.InnerLayout && currentViewContainer.Content is Grid)
            {
                vc = ((Grid)currentViewContainer.Content).Children[1] as ViewContainer;
            }
            if (vc != null && vc.OnBackButtonPressed())
                return;

            if (this.viewContainers.Count < 2)
                return;

            MainPageViewContainer previousViewContainer = this.viewContainers[this.viewContainers.Count - 2];

            this._userTapped = true;
            if (currentViewContainer.ContentType == MainPageViewContainer.ViewContentType.Menu)
            {
                this.imgMenuActive.IsVisible = false;
                this.imgMenu.IsVisible = true;
            }
            if (previousViewContainer.ContentType == MainPageViewContainer.ViewContentType.Menu)
            {
                this.imgMenu.IsVisible = false;
                this.imgMenuActive.IsVisible = true;
                // The menu's bar buttons, as addViewContainer gives them.
                if (App.ApplicationRunAs != App.AppRunAs.KioskMode && App.ApplicationRunAs != App.AppRunAs.TalroNo && App.ApplicationRunAs != App.AppRunAs.IxraLio)
                    this.SetBarButtons(null, new ViewContainer.BarButtonEventArgs { addButton = false, barButtons = BarButtons.ButtonHome | BarButtons.ButtonNotification });
            }

            // Content views lie in the inner layout: it stays in view only when the container
            // below is one of them.
            if (previousViewContainer.ContentType == MainPageViewContainer.ViewContentType.Content)
            {
                this.innerLayout.viewMove(MainPageViewContainer.ViewParking.Visible, false, true);
            }
            else if (currentViewContainer.ContentType == MainPageViewContainer.ViewContentType.Content)
            {
                this.innerLayout.viewMove(MainPageViewContainer.ViewParking.Right, true, true);
            }

            previousViewContainer.viewMove(MainPageViewContainer.ViewParking.Visible, true, true);
            if (previousViewContainer.ContentType == MainPageViewContainer.ViewContentType.InnerLayout && previousViewContainer.Content is Grid
                && ((Grid)previousViewContainer.Content).Children[1] is ViewContainer)
            {
                ((ViewContainer)((Grid)previousViewContainer.Content).Children[1]).RestoreBarButtons();
            }

            currentViewContainer.viewMove(MainPageViewContainer.ViewParking.Right, true, true).ContinueWith((t) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.removeViewContainer(currentViewContainer);
                    this.printViewContainerInfo("back");
                    this._userTapped = false;
                });
            });
        }

        /// <summary>
        /// A page of its own for content: a top bar with back button and headerText over content,
        /// put on the stack. trackingTitle, when given, is tracked as the page's view.
        /// </summary>
        private MainPageViewContainer getGenericInnerContentPage(string trackingTitle, string headerText, View content)
        {
            if (!string.IsNullOrEmpty(trackingTitle))
            {
                piwikTracker.trackAction(null, trackingTitle, null);
            }

            var grid = new Grid
            {
                BackgroundColor = Color.White,
                RowDefinitions = {
                    // HEADER ROW
                    new RowDefinition
                    {
                        Height = new GridLength(LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.TopBottomBar))
                    },
                    // CONTENT ROW
                    new RowDefinition
                    {
                    }
                },
                RowSpacing = 0,
            };
            // The view must be the grid's second child: addViewContainer and the bar buttons
            // look for it there.
            grid.Children.Add(getTopBar(TopBarType.IndivBar, headerText), 0, 0);
            grid.Children.Add(content, 0, 1);

            var innerContentPage = new MainPageViewContainer
            {
                Content = grid,
                ContentType = MainPageViewContainer.ViewContentType.InnerLayout,
                ParkPosition = MainPageViewContainer.ViewParking.Right
            };
            addViewContainer(innerContentPage);
            return innerContentPage;
        }

        /// <summary>
        /// The badge of the message centre button: the number of messages in notifications, hidden
        /// at 0. raised: new messages came; a message centre on top then loads again.
        /// </summary>
        public static void SetBadge(bool raised)
        {
            // The bottom bar has no message centre button (kiosk, WPF, old interface).
            if (lblBadge == null || alBadge == null)
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                lblBadge.Value = notifications.Count;
                lblBadge.Text = lblBadge.Value.ToString();
                alBadge.IsVisible = lblBadge.Value > 0;
                if (raised)
                {
                    lblBadge.RaiseValue();
                }
            });
        }

        /// <summary>
        /// Reads the device's messages of the connection's municipality into notifications and
        /// sets the badge. shown: the message centre is being opened to show them, so the badge
        /// does not ask it to load again. force: reads even while another read is running.
        /// </summary>
        public static async Task GetNewNotifications(Gem2GoHttpConnection connection, bool shown, bool force)
        {
            if (connection == null || (nachrichtenDienstLoading && !force))
                return;

            nachrichtenDienstLoading = true;
            try
            {
                List<jsonNotificationListItem> read = await connection.getDataList<jsonNotificationListItem>(
                    Gem2GoHttpConnection.Gem2GoFunktion.GET_ALL_USERNOTIFICATION_MESSAGES_NOTIFICATION_CENTER.ToString(),
                    new KeyValuePair<string, string>("deviceId", Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId ?? ""))).ConfigureAwait(false);
                if (read == null)
                    return;

                List<notificationItem> items = new List<notificationItem>();
                foreach (var json in read)
                {
                    var item = new notificationItem();
                    item.loadFromJson(connection.Gnr, true, json);
                    items.Add(item);
                }

                // The list is changed on the main thread, before the views that wait for this
                // read show it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    bool newMessages = items.Any(n => !notifications.Any(o => o.MsgId == n.MsgId && o.onr == n.onr));
                    notifications.Clear();
                    foreach (var item in items)
                    {
                        notifications.Add(item);
                    }
                    SetBadge(newMessages && !shown);
                });
            }
            finally
            {
                nachrichtenDienstLoading = false;
            }
        }
    }
}
