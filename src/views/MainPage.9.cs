using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gem2Go.controls;
using Gem2Go.controls.Cell;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Xamarin.Forms;
using System.Linq;
using Gem2Go.PlatformImplementation;
using Gem2Go.views.AuthContentView;
using Gem2Go.XamControls;
using ZXing.Net.Mobile.Forms;
using Gem2Go.views.gem2goSGVK;

namespace Gem2Go.views
{
    public partial class MainPage : ContentPage
    {
        private sealed partial class xm
        {
            internal bool ShowGemeindeStart()
            {
                this.dsk.drq.gsv = new GemeindeStartView();
                this.dsk.drq.gsv.OnMenuItemClicked += this.dsk.drq.menuClicked;

                var gsvc = new MainPageViewContainer
                {
                    Content = this.dsk.drq.gsv,
                    ContentType = MainPageViewContainer.ViewContentType.GemeindeStart,
                    ParkPosition = MainPageViewContainer.ViewParking.Visible
                };
                this.dsk.drq.addViewContainer(gsvc);

                // In LoadGemeindeNoForeground mode the new container stays parked and is not
                // animated in. The busy indicator and help overlay are also skipped below.
                if (this.dsk.mode != FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground)
                {
                    gsvc.viewMove(MainPageViewContainer.ViewParking.Visible, true, true);
                }

                var items = this.dsk.drq.GetLastUsedItems();
                // The last argument is true for the SOLNOREN variants or when the start page has
                // never been recorded for this municipality.
                this.dsk.drq.gsv.loadData(
                    MainPage.instanceConfig,
                    this.dsk.drq.instanceTopItems,
                    items,
                    App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell ||
                    SqlDatabase.getSetting(MainPage.instanceConfig.Gnr, userSetting.SettingType.Startseite_abgerufen, DateTime.MinValue) == DateTime.MinValue);

                this.dsk.drq.imgMenuActive.IsVisible = false;
                this.dsk.drq.imgMenu.IsVisible = true;

                // The menu is built only once per preparation.
                if (!this.isPrepared)
                {
                    this.buildMenu();
                }

                if (this.dsk.mode != FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground)
                {
                    this.dsk.drq.busyIndicator.setLoading(false);

                    if (App.ApplicationRunAs == App.AppRunAs.Gem2Go || App.ApplicationRunAs == App.AppRunAs.Shell || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN ||
                        App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
                    {
                        // Settings stored under number 0 apply to all municipalities, not to one.
                        var helpOverlayShown = SqlDatabase.getSetting(0, userSetting.SettingType.HilfeOverlayAngezeigt, false);
                        if (!helpOverlayShown)
                        {
                            this.dsk.drq.showHelpOverlay(false);
                        }
                    }
                }

                this.dsk.drq.updateSettingsPage(App.KioskGnr > 0);

                if ((MainPage.instanceConfig.HasApp && App.KioskGnr == 0) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell))
                {
                    // Skips the question if the municipality already has its default tag, which is
                    // the one with Onr 0 and an empty KachelGid, and also when loading without
                    // foreground.
                    if (this.dsk.mode != FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground &&
                        !SqlDatabase.gemeindePushList(MainPage.instanceConfig.Gnr).Any(x => x.Onr == 0 && x.KachelGid == Guid.Empty))
                    {
                        var pushtagLastRequest = SqlDatabase.getSetting(MainPage.instanceConfig.Gnr, userSetting.SettingType.Startseite_abgerufen, DateTime.MinValue);
                        // An unset setting comes back as DateTime.MinValue, and one month after
                        // that is long past, so the first start always asks. Example: last
                        // answered on 15 March, so it asks again after 15 April (UTC).
                        if (pushtagLastRequest.AddMonths(1) < DateTime.UtcNow && !this.setPushGelesen)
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
                                                this.dsk.drq.busyIndicator.setLoading(true);
                                            }
                                            // Started on a separate task so the dialog callback
                                            // returns without waiting for it.
                                            new TaskFactory().StartNew(this.dsk.drz);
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
                                this.dsk.drq.pushTagAdd(new pushTags
                                {
                                    Gnr = MainPage.instanceConfig.Gnr
                                });
                                if (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN)
                                {
                                    // Only this municipality gets an additional tag with a fixed
                                    // TypoOnr.
                                    if (MainPage.instanceConfig.Gnr == 2411)
                                    {
                                        this.dsk.drq.pushTagAdd(new pushTags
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
                        this.dsk.drq.pushNeedResync = !this.setPushGelesen;
                        if (MainPage.arePushTagSync != null)
                        {
                            MainPage.arePushTagSync.Set();
                        }
                    }
                }

                // Runs after the start view, menu and push handling are set up.
                this.dsk.drq.ResumeTasks();
                this.dsk.drq.StartKioskGuard();

                if (this.dsk.afterPrepareOnUiThread != null)
                {
                    // Optional callback from the caller, invoked last.
                    this.dsk.afterPrepareOnUiThread();
                }

                return false;
            }
        }

        private sealed class GemeindeListScope
        {
            public GemeindeData gmdData;
            public xm prepareScope;
            public GemeindeListScope()
            {

            }

            internal async Task UpdateGemeindeListAsync()
            {
                // The list is downloaded again only when the server reports a change.
                if (await this.gmdData.IsGemeindeListModified())
                {
                    FavoritenView.gemeinden = await this.gmdData.UpdateGemeindeList();
                }
            }
        }

        private sealed class MenuGroupScope
        {
            public gem2go.data.sql.menuGroup mg;
            public MenuGroupScope()
            {
            }
            internal bool IsInGroup(gem2go.data.sql.menuItem w)
            {
                // An item belongs to a group when its group order equals the group's order value.
                return w.GruppeReihung == mg.Reihung;
            }
        }

        private sealed class BeaconPromptScope
        {
            public gem2go.data.sql.menuItem mi;
            public GemeindeListScope listScope;
            public BeaconPromptScope()
            {
            }

            internal void ShowBeaconPrompt()
            {
                // Marks that a popup is open until the dialog closes. It is cleared whatever
                // button is pressed.
                App.PopUpVisible = true;
                App.GetMessageBoxDialog(
                    AppResourceTexts.dlgTitleNote,
                    AppResourceTexts.lblBeaconscanneraktiviert,
                    DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok),
                    this.OnBeaconPromptClosed);
            }

            internal void OnBeaconPromptClosed(object sender, App.MessageBoxResult e)
            {
                if (e.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
                {
                    // On confirmation, the beacon tile opens as a generic view with its own
                    // function.
                    var page = this.listScope.prepareScope.dsk.drq;
                    page.MainPage_SwitchContent(
                        page,
                        new LoadContentEventArgs
                        {
                            Target = LoadContentEventArgs.SwitchTarget.GenericView,
                            TargetFunktion = this.mi.KachelFunktion,
                            SourceItemData = this.mi
                        });
                }

                App.PopUpVisible = false;
            }
        }

        private sealed class PushTagScope
        {
            public jsonPushListItem jpi;
            public PushTagScope()
            {

            }
            internal bool MatchesDefaultTag(gem2go.data.sql.pushTags x)
            {
                // The default tag of a tile is the one with Onr 0 and this tile's GID.
                return x.KachelGid == jpi.kachelgid && x.Onr == 0;
            }
        }

        private sealed class PreloadScope<T> where T : jsonDataItem
        {
            public gem2go.data.sql.menuItem menuItem;
            public MainPage page;
            public PreloadScope()
            {

            }
            internal async Task PreloadAsync()
            {
                // A zero delay returns a task that is already complete, so this await does not
                // yield.
                await Task.Delay(TimeSpan.FromSeconds(0));
                try
                {
                    if (this.menuItem.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Muellkalender)
                    {
                        var result = new Gem2GoHttpConnection(this.page.instanceHttpConnection.Gnr, this.page.instanceHttpConnection.SprachId, false)
                            .getDataList<jsonMuellkalenderStrassen>(this.menuItem.KachelFunktion.ToString(), null).Result;

                        // An empty street list or house-number list throws here. The exception is
                        // swallowed by the catch below, so nothing is preloaded.
                        var typoIdsContained = result.FirstOrDefault().hnrs.FirstOrDefault().muellkalendertypoonrs;

                        // The result is discarded; only the request is wanted. An empty string is
                        // sent as typeids when there are no type ids.
                        _ = new Gem2GoHttpConnection(this.page.instanceHttpConnection.Gnr, this.page.instanceHttpConnection.SprachId, false).getDataList<T>(
                            Gem2GoHttpConnection.Gem2GoFunktion.Veranstaltung.ToString(),
                            new KeyValuePair<string, string>("kachelgid", this.menuItem.KachelGid.ToString()),
                            new KeyValuePair<string, string>("typeids", typoIdsContained != null ? string.Join(",", typoIdsContained) : ""),
                            new KeyValuePair<string, string>("position", this.menuItem.Position.ToString())).Result;
                    }
                    else
                    {
                        var reqList = new List<KeyValuePair<string, string>>();
                        reqList.Add(new KeyValuePair<string, string>("kachelgid", this.menuItem.KachelGid.ToString()));

                        // Only events and yellow pages send the tile id in addition to the GID.
                        if (this.menuItem.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Veranstaltung || this.menuItem.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.GelbeSeiten)
                            reqList.Add(new KeyValuePair<string, string>("kachelid", this.menuItem.KachelId.ToString()));

                        reqList.Add(new KeyValuePair<string, string>("position", this.menuItem.Position.ToString()));
                        // The first non-zero value wins: TypoOnr, then TypId, then
                        // GelbeseiteTypId. The final else belongs to the outer if, so every other
                        // function sends TypoOnr, even when it is 0.
                        if (this.menuItem.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.GelbeSeiten)
                            if (this.menuItem.TypoOnr > 0)
                                reqList.Add(new KeyValuePair<string, string>("typ", this.menuItem.TypoOnr.ToString()));
                            else if (this.menuItem.TypId > 0)
                                reqList.Add(new KeyValuePair<string, string>("typ", this.menuItem.TypId.ToString()));
                            else
                                reqList.Add(new KeyValuePair<string, string>("typ", this.menuItem.GelbeseiteTypId.ToString()));
                        else
                            reqList.Add(new KeyValuePair<string, string>("typ", this.menuItem.TypoOnr.ToString()));

                        _ = new Gem2GoHttpConnection(this.page.instanceHttpConnection.Gnr, this.page.instanceHttpConnection.SprachId, false)
                            .getDataList<T>(this.menuItem.KachelFunktion.ToString(), reqList.ToArray()).Result;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private sealed class SwitchContentScope
        {
            public MasterDetailView.ActionLoadEventArgs ale;
            public MainPage page;
            public object sender;
            public LoadContentEventArgs lcd;
            public MainPageViewContainer currentViewContainer;
            public bool keepMenuOnStack;
            public MainPageViewContainer nextViewContainer;
            public SwitchContentScope()
            {

            }

            public void OnContactPromptClosed(object sb, App.MessageBoxResult eb)
            {
                // The Yes button is Ok on the third platform, which has no Yes/No buttons.
                if (eb.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
                {
                    App.GetContactManager((ContactData)this.ale.ActionValue);
                }
            }

            public void OnFilePromptClosed(object sb, App.MessageBoxResult eb)
            {
                // Download hands the URL to the system, while Open shows it in the built-in PDF
                // viewer. Any other button does nothing.
                if (eb.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Download, App.MessageBoxButtons.Download, App.MessageBoxButtons.Download))
                {
                    App.GetUriLauncher(
                            ((MasterDetailView.FileData)this.ale.ActionValue).FileUrl);
                }
                else if (eb.ButtonClicked
                         == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Open, App.MessageBoxButtons.Open, App.MessageBoxButtons.Open))
                {
                    this.page.OpenPDFViewer(this.ale);
                }

            }

            public void OnFileLinkPromptClosed(object sb, App.MessageBoxResult eb)
            {
                if (eb.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
                {
                    App.GetUriLauncher(((MasterDetailView.FileData)this.ale.ActionValue).FileUrl);
                }
            }

            public void OnZoomChanged(object se, bool zoomedIn)
            {
                this.page.RemovePanGestureRecognizer = zoomedIn;
            }

            public void OnLoadFinished(object s, EventArgs ef)
            {
                this.page.busyIndicator.setLoading(false);
            }

            public void OnBackRequested(object s, EventArgs ef)
            {
                this.page.SendBackButton();
                // In kiosk mode any navigation counts as activity.
                if (App.KioskGnr > 0)
                    this.page.ResetIdleTimeout();
            }

            public void OnViewLoaded(object s, EventArgs ef)
            {
                this.page.busyIndicator.setLoading(false);
            }

            public void OnKioskBackRequested(object s, EventArgs ef)
            {
                bool isKioskLoad = false;
                // Only kiosk load arguments carry a document to open after going back.
                if (ef != null && ef is kioskView.KioskLoadEventArgs)
                {
                    isKioskLoad = true;
                }
                this.page.SendBackButton();
                if (isKioskLoad)
                    this.page.OpenPDFViewer((kioskView.KioskLoadEventArgs)ef); this.page.ResetIdleTimeout();
            }

            public void OnMapLoaded(object s, EventArgs em)
            {
                this.page.busyIndicator.setLoading(false);
            }

            public void HideBusyIndicator()
            {
                this.page.busyIndicator.setLoading(false);
            }

            public void OnListLoaded(object s, EventArgs em)
            {
                this.page.busyIndicator.setLoading(false);
            }

            public void OnMenuItemClicked(object pcSender, EventArgs clickActionData)
            {
                var clickScope = new yh { dvz = this, clickActionData = clickActionData };
                Xamarin.Forms.Device.BeginInvokeOnMainThread(clickScope.dwa);
            }

            public void HideLoading()
            {
                this.page.busyIndicator.setLoading(false);
            }

            public void OnDetailLoaded(object s, EventArgs em)
            {
                this.page.busyIndicator.setLoading(false);
            }

            public void OnContentLoaded(object s, EventArgs em)
            {
                this.page.busyIndicator.setLoading(false);
            }

            public void OnHomeRequestedWithSearchReset(object s, EventArgs eF)
            {
                this.page.cleanViewContainer(false);
                // In kiosk mode returning home reloads the municipality data. Otherwise it only
                // reloads the configuration.
                this.page.reloadGmdConfig(App.KioskGnr > 0 ? FavoritenView.GemeindeSwitchMode.LoadGemeindeData : FavoritenView.GemeindeSwitchMode.None);
                if (this.page.favoritenLayout != null)
                    this.page.favoritenLayout.UpdateSearchView(true);
            }
            public void OnSettingsChanged(object s, EventArgs eS)
            {
                this.page.updateSettingsPage(App.KioskGnr > 0);
            }
            public void OnSearchLoaded(object s, EventArgs em)
            {
                this.page.busyIndicator.setLoading(false);
            }
            public void OnCameraPermission(bool allowed)
            {
                // Without camera permission the scanner is not opened and no message is shown.
                if (allowed == true)
                {
                    // An empty menuItem is passed because the scanner is not tied to a tile.
                    this.page.MainPage_SwitchContent(
                            null,
                            new LoadContentEventArgs()
                            {
                                Target =
                                    LoadContentEventArgs.SwitchTarget.QrScanner,
                                SourceItemData = new menuItem()
                            });
                }
            }
            public void OnBadgeChanged(Gem2GoHttpConnection.Gem2GoFunktion funktion, bool add, int totalCount)
            {
                var l = this.page.viewContainers.Where(f => f.Content is nachrichtencenterView);
                // Every open message center gets the badge update, not only the visible one.
                if (l != null && l.Any())
                {
                    foreach (var nv in l)
                    {
                        ((nachrichtencenterView)nv.Content).SetNavigationBadgeLabel(funktion, add, totalCount);
                    }
                }
            }
            public void OnHomeRequested(object s, EventArgs eF)
            {
                this.page.cleanViewContainer(false);
                this.page.reloadGmdConfig(App.KioskGnr > 0 ? FavoritenView.GemeindeSwitchMode.LoadGemeindeData : FavoritenView.GemeindeSwitchMode.None);
                if (this.page.favoritenLayout != null)
                    this.page.favoritenLayout.UpdateSearchView(false);
            }

            public void OpenZeitung()
            {
                try
                {
                    // Blocks on .Result, so this must not run on the UI thread. The launch itself
                    // is dispatched to the main thread.
                    var zeitunglist = this.page.instanceHttpConnection.getDataList<jsonZeitungListItem>(
                        this.lcd.TargetFunktion.ToString(),
                        new KeyValuePair<string, string>("detailonr", this.lcd.SourceItemData.onrAsInt.ToString()), new KeyValuePair<string, string>("onrgnr", this.lcd.SourceItemData.onrGnrAsInt.ToString())).Result;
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
            public void OpenDatei()
            {
                try
                {
                    var dateilist = this.page.instanceHttpConnection.getDataList<jsonDateiListItem>(
                        this.lcd.TargetFunktion.ToString(),
                        new KeyValuePair<string, string>("detailonr", this.lcd.SourceItemData.onrAsInt.ToString()), new KeyValuePair<string, string>("onrgnr", this.lcd.SourceItemData.onrGnrAsInt.ToString())).Result;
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
            public void OnGemeindeSwitch(int gnr, FavoritenView.GemeindeSwitchMode switchMode, Action afterPrepare, App.AppStartParameter Params)
            {
                // After the switch, the most-used row is rebuilt only if a start view exists.
                this.page.MainPage_OnGemeindeSwitch(gnr, switchMode, () =>
                {
                    var items = this.page.GetLastUsedItems();
                    if (this.page.gsv != null)
                    {
                        this.page.gsv.BuildMostUsed(items);
                    }
                }, Params);
            }
            public void OpenAmtswegeFormular()
            {
                try
                {
                    // Only amtswegeItem sources carry a form link. Other sources, or an empty
                    // link, do nothing.
                    if (this.lcd != null && this.lcd.SourceItemData != null &&
                        this.lcd.SourceItemData is amtswegeItem)
                    {
                        var amtswegeFormularLink = ((amtswegeItem)this.lcd.SourceItemData).Externallink;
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
            public void OnCloseRequested(object s, EventArgs ef)
            {
                this.page.SendBackButton();
            }
            public menuItem OnDefaultImageRequest(object s, MasterListView.DefaultImageRequestEventArgs er)
            {
                // ?? binds tighter than ?:, so a null menu list gives null. Otherwise the tile id
                // is tried first and the function is used as the fallback.
                var item = this.page.instanceMenuItems == null ? null : this.page.instanceMenuItems.FirstOrDefault(x => x.KachelId == er.KachelId) ?? this.page.instanceMenuItems.FirstOrDefault(x => x.KachelFunktion == er.KachelFunktion);
                return item ?? null;
            }
            public void OnBackButton(object s, EventArgs ef)
            {
                this.page.SendBackButton();
            }
            public bool OnTransitionDone(Task<bool> t)
            {
                // Hiding the outgoing container must happen on the main thread. The tap flag is
                // reset right away.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.currentViewContainer.IsVisible = false;
                });
                this.page._userTapped = false;
                // This is a continuation, so t has completed and Result does not block.
                return t.Result;
            }
            public void ShowLoading()
            {
                this.page.busyIndicator.setLoading(true);
            }

            public void HideLoadingIndicator()
            {
                this.page.busyIndicator.setLoading(false);
            }
        }

        private sealed class StackCleanupScope
        {
            public gem2go.data.sql.menuItem miTapped;
            public Boolean clearStack;
            public SwitchContentScope switchScope;
            public StackCleanupScope()
            {
            }

            public void OnTransitionDone(Task<bool> t)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    int i = 0;
                    // Stops before the last container, so the view that was just added is never
                    // removed. When an entry is removed the list shifts down, so i only moves on
                    // for entries that are kept.
                    while (i < this.switchScope.page.viewContainers.Count - 1)
                    {
                        // Favorites and the municipal start page are always kept. The menu is kept
                        // only when keepMenuOnStack is set. Without clearStack, an entry is also
                        // kept unless both it and the next container are InnerLayout views of the
                        // same content type and the next one is not a Grid with a faqDetailView as
                        // its second child.
                        if (this.switchScope.page.viewContainers[i].ContentType ==
                            MainPageViewContainer.ViewContentType.FavoritenLayout ||
                            this.switchScope.page.viewContainers[i].ContentType ==
                            MainPageViewContainer.ViewContentType.GemeindeStart
                            || (this.switchScope.page.viewContainers[i].ContentType ==
                                MainPageViewContainer.ViewContentType.Menu &&
                                this.switchScope.keepMenuOnStack)
                            || (!clearStack && (
                                (this.switchScope.nextViewContainer.ContentType !=
                                 MainPageViewContainer.ViewContentType.InnerLayout
                                 || this.switchScope.page.viewContainers[i].ContentType !=
                                 MainPageViewContainer.ViewContentType.InnerLayout || (this.switchScope.nextViewContainer.Content is Grid &&
                                ((Grid)this.switchScope.nextViewContainer.Content).Children[1] is faqDetailView) ||
                                 this.switchScope.page.viewContainers[i].Content.GetType() !=
                                 this.switchScope.nextViewContainer.Content.GetType()))))
                        {
                            i++;
                            continue;
                        }

                        this.switchScope.page.removeViewContainer(this.switchScope.page.viewContainers[i]);
                    }


                    // Forces a collection right after the removed containers are dropped from the
                    // stack.
                    GC.Collect();
                    this.switchScope.page.printViewContainerInfo("add/clean");
                    // Allows taps again once the stack has been cleaned up.
                    this.switchScope.page._userTapped = false;
                });
            }
        }

        private sealed class MenuClickScope
        {
            public mapView mv;
            public StackCleanupScope cleanupScope;
            public MenuClickScope()
            {
            }

            internal bool OnMenuClicked(object pcSender, EventArgs clickActionData)
            {
                var page = this.cleanupScope.switchScope.page;
                // The type of the event arguments decides the action. Unknown types fall through
                // and return false.
                if (clickActionData is FavoritenView.FavoriteViewContentLoadedEventArgs)
                {
                    page.busyIndicator.setLoading(true);
                    // Switching municipality from favorites shows the busy indicator until
                    // preparation has finished.
                    page.MainPage_OnGemeindeSwitch(((FavoritenView.FavoriteViewContentLoadedEventArgs)clickActionData).GnrToPrepare, FavoritenView.GemeindeSwitchMode.LoadGemeindeData, () => { page.busyIndicator.setLoading(false); }, null);
                    return true;
                }

                if (clickActionData is LoadContentEventArgs)
                {
                    page.MainPage_SwitchContent(this.cleanupScope.switchScope.sender, clickActionData);
                    return true;
                }

                if (clickActionData is LoadContentByUrlEventArgs)
                {
                    // The scheme is prefixed so that the bare URL can be parsed like an app link.
                    var param = page.loadAppParamFromUrl("gem2go://" + ((LoadContentByUrlEventArgs)clickActionData).Url);
                    // The numeric ids are copied into their string forms, which the target view
                    // reads.
                    param.onr = param.Onr.ToString();
                    param.onrgnr = param.OnrGnr.ToString();

                    page.MainPage_SwitchContent(
                            this.mv,
                            new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = param.Funktion, SourceItemData = param, TypId = param.Typ, KachelGid = param.KachelGid, Schnitzeljagd = param.Schnitzeljagd, SenderOnr = param.SenderOnr, LebenslagePageContentId = param.ContentId, LebenslagePageLk = param.Lk, ProviderId = param.ProviderId });
                }

                return false;
            }
        }

        private sealed partial class yh
        {
            public EventArgs clickActionData;
            public SwitchContentScope dvz;
            public yh()
            {
            }
        }
    }
}
