/*
 * Hosts the application object: it builds the single MainPage, forwards lifecycle events to it and
 * exposes static delegate fields that platform code fills with device services such as GPS,
 * beacons, dialogs, notifications and redirects. Start URLs pass through loadContentFromUrl, which
 * detects a kiosk link, stores the kiosk number as a setting and hands a start parameter to the
 * page. Two background loops, the beacon scanner and the Schnitzeljagd scanner, each run every
 * five seconds on their own CancellationTokenSource and are ended by the matching Stop method,
 * which cancels, waits and resets the shared static state. Both loops read appIsSleeping, which
 * OnSleep sets and OnStart and OnResume clear, to choose between redirecting inside the app and
 * sending a local notification.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Syncfusion.Licensing;
using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;
using Gem2Go.views;


namespace Gem2Go
{
    public partial class App : Application
    {
        /// <summary>
        /// Values passed as arrays to the CheckPermission delegate.
        /// </summary>
        public enum AppPermission
        {
            Camera, Media, Location, Contact, Calender, CalenderRead
        }

        public enum Language
        {
            German = 1, Italian = 2
        }

        public enum AppRunAs
        {
            Gem2Go, TalroNo, Gem2GoSOLNOREN, Gem2GoSOLNORENShell, Shell, KioskMode, CompanyGreen, Company, IxraLio, WellatroLand, FullScreen
        }
        public static App.AppRunAs ApplicationRunAs { get; set; }

        // Shell Funktionalität kann nachträglich festgelegt werden
        public static int IndependentGnr { get; set; }

        /// <summary>
        /// True when a nonzero IndependentGnr equals currentGnr, or when the main page's instance
        /// configuration is flagged as shell. For example, with IndependentGnr 0 only
        /// instanceConfig decides, and with IndependentGnr 12 a call with 12 is true regardless of
        /// instanceConfig.
        /// </summary>
        public static bool IsShell( int currentGnr )
        {
            return ( IndependentGnr != 0 && IndependentGnr == currentGnr ) ||
                   ( views.MainPage.instanceConfig != null && views.MainPage.instanceConfig.IsShell );
        }

        /// <summary>
        /// Platform hooks for beacon listening; both Start methods call AddBeaconListener and both
        /// Stop methods call RemoveBeaconListener directly, so these must be assigned before a
        /// scanner starts.
        /// </summary>
        public delegate void BeaconListenerAdd();
        public delegate void BeaconListenerRemove();
        public delegate void BeaconListenerRefresh();
        public static BeaconListenerAdd AddBeaconListener;
        public static BeaconListenerRemove RemoveBeaconListener;
        public static BeaconListenerRefresh RefreshBeaconListener;

        public delegate void InitReload();
        public static InitReload ReloadInitialization;

        /// <summary>
        /// Returns whether the permissions are granted; enableToast defaults to true and the
        /// callback is optional.
        /// </summary>
        public delegate bool PermissionCheck(AppPermission[] permissions, bool enableToast = true, PermissionCheckCallback pc = null);
        public static PermissionCheck CheckPermission { get; set; }

        /// <summary>
        /// Position returned by GetGpsLocation; SchnitzelJagdTask reads only lat and lng from it.
        /// </summary>
        public class GpsLocation
        {
            public double lat { get; set; }
            public double lng { get; set; }
            public GpsAccurracy accuracy { get; set; }
        }

        /// <summary>
        /// Start parameter for MainPage; the title shown for it is Header, and subtitle and image
        /// are always null.
        /// </summary>
        public class AppStartParameter:itemBase
        {
            public int Onr { get; set; }
            public int OnrGnr { get; set; }
            public int Typ { get; set; }
            public string Onrs { get; set; }
            public string Header { get; set; }
            public bool Schnitzeljagd { get; set; }
            public Guid KachelGid { get; set; }
            public bool isPush { get; set; }
            public Gem2GoHttpConnection.Gem2GoFunktion Funktion { get; set; }
            public string ContentId { get; set; }
            public string Lk { get; set; }
            public Guid MsgId { get; set; }
            public string InstanceId { get; set; }
            public int MenuKachelId { get; set; }
            public int RedirectOnr { get; set; }
            public int SenderOnr { get; set; }
            public int ProviderId { get; set; }

            protected override string getTitle()
            {
                return Header;
            }

            protected override string getSubTitle()
            {
                return null;
            }

            protected override string getImage()
            {
                return null;
            }

            /// <summary>
            /// Always returns false, so this item never loads itself from JSON; instances here come
            /// from loadAppParamFromUrl or from the kiosk fallback in loadContentFromUrl.
            /// </summary>
            protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
            {
                return false;
            }

        }

        public static bool PopUpVisible = false;

        public delegate void Keyboard();
        public static Keyboard CloseKeyboard;

        public delegate void changeLanguage(Language lg);
        public static changeLanguage ChangeLanguage;

        public delegate void AppSettings();
        public static AppSettings OpenAppSettings;

        public delegate void PermissionCheckCallback(bool hasPermisssion);

        public delegate void GpsListenerAdd();
        public delegate void GpsListenerRemove();
        public static GpsListenerAdd AddGpsListener;
        public static GpsListenerRemove RemoveGpsListener;

        public delegate void ScreenOrientation(bool allowLandscape);
        public static ScreenOrientation SetScreenOrientation;

        /// <summary>
        /// Both loops treat a null location as having no fix, so the GPS check of that pass finds
        /// nothing.
        /// </summary>
        public static Func<bool, GpsLocation> GetGpsLocation;
        /// <summary>
        /// Returns current beacon readings keyed by string; the dictionary key is the identity used
        /// in foundBeacons, while Beacon.Id is compared case-insensitively with stored instance
        /// ids.
        /// </summary>
        public static Func<Dictionary<string, Beacon>> GetBeacons;
        public delegate void FotoLauncherCallback(FotoData[] files);

        public delegate void FotoLauncher( bool allowMultiSelect, FotoLauncherCallback cb );
        public static FotoLauncher GetFotoLauncher;

        public delegate void CameraLauncher(FotoLauncherCallback cb);
        public static CameraLauncher GetCameraLauncher;

        public delegate void UriLauncher( string uri );
        public static UriLauncher GetUriLauncher;

        public delegate void PhoneDialer( string phoneNumber, string callToName);
        public static PhoneDialer GetPhoneDialer;

        public delegate void EmailLauncher( string mailAdr );
        public static EmailLauncher GetEmailLaucher;

        public delegate void sendPopupMessage();
        public static sendPopupMessage SendPopupMessage;

        public delegate void ContactManager(ContactData contactData);
        public static ContactManager GetContactManager;

        public delegate void CalendarManager(CalendarData cal);
        public static CalendarManager GetCalendarManager;

        public delegate void SendLocalNotification(string message, string link);
        public static SendLocalNotification SendLocalNotificaton;

        public delegate void Redirect(string link);
        public static Redirect DirektRedirect;

        /// <summary>
        /// Called only on iOS, with true when a scanner starts and false when it stops.
        /// </summary>
        public delegate void LocationBackground(bool Enable);
        public static LocationBackground EnableDisableLocationBackground;

        public delegate void Rate();
        public delegate void Share(string title, string uri);
        public static Rate RateApp;
        public static Share ShareUrl;

        public static Func<bool> IsPushEnabled;
        public static Func<bool> IsAnimationEnabled;

        /// <summary>
        /// Changed only by the lifecycle overrides; while true, the loops notify instead of
        /// redirecting and the beacon expiry window doubles.
        /// </summary>
        public static bool appIsSleeping { get; private set; }
        public static Func<bool> IsConnectedFast { get; set; }
        public static Func<Dictionary<string, string>> GetUserCalender { get; set; }

        public delegate void BatteryOptimization();
        public static BatteryOptimization RedirectToBatteryOptimization;


        public static Func<int> SDKVersion { get; set; }

        public static Func<string, double, int> CalculateWidth;

        public enum GpsAccurracy
        {
            Good, Average, Poor, None, Passive
        }

        /// <summary>
        /// Once the beacon loop has redirected automatically it sets this to true, and later finds
        /// only produce notifications.
        /// </summary>
        public static bool autoSwitched = false;
        /// <summary>
        /// Same gate for the Schnitzeljagd loop: the first quiz find while awake redirects, and
        /// later ones notify.
        /// </summary>
        public static bool solvingQuiz = false;
        public static Task taskSchnitzelJagd = null;
        /// <summary>
        /// Token source of the Schnitzeljagd loop; each StartSchnitzelJagdTask replaces it, and
        /// StopSchnitzelJagdTask disposes it and sets it to null.
        /// </summary>
        public static CancellationTokenSource cts = new CancellationTokenSource();
        public static Language CurrentLanguage = Language.German;
        /// <summary>
        /// A value above 0 means kiosk mode; loadContentFromUrl reloads it from the stored setting
        /// on every call.
        /// </summary>
        public static int KioskGnr = 0;
        /// <summary>
        /// Set by both Start methods, so the scanner started last decides the gnr used for HTTP
        /// reports and for the gnr in generated links.
        /// </summary>
        public static int ScannerGnr = 0;
        public static int SchnitzeljagdOnr = 0;
        public delegate void MessageBoxDialog(string Title, string Text, MessageBoxButtons buttons, MessageBoxButtonCallback callback = null);
        public static MessageBoxDialog GetMessageBoxDialog;

        public delegate void MessageBoxButtonCallback(object sender, MessageBoxResult e);
        public static MessageBoxButtonCallback GetMessageBoxButtonCallback;

        /// <summary>
        /// poiOnr values already acted on in the current Schnitzeljagd run, so each POI is handled
        /// at most once; null until the first start.
        /// </summary>
        public static List<int> foundPois = null;
        /// <summary>
        /// int.MinValue is the marker for "any POI"; any other value restricts finds to that
        /// poiOnr.
        /// </summary>
        public static int nextPoi = int.MinValue;
        public static Task taskBeaconScanner = null;
        public static CancellationTokenSource ctsBeaconScanner = new CancellationTokenSource();

        #region meldung
        /// <summary>
        /// Each value is a distinct bit, so buttons combine with |, for example Yes | No gives 0xC.
        /// </summary>
        [Flags]
        public enum MessageBoxButtons
        {
            None = 0x0,
            Cancel = 0x1,
            Ok = 0x2,
            Yes = 0x4,
            No = 0x8,
            Retry = 0x10,
            Facebook = 0x20,
            Download = 0x40,
            Open = 0x80,
            CancelNo = 0x100,
        }

        public class MessageBoxResult : EventArgs
        {
            public MessageBoxButtons ButtonClicked { get; set; }
        }

        public class FotoData
        {
            public string FileName;
            public System.IO.MemoryStream msFileData;
        }
        #endregion

        /// <summary>
        /// The only page instance; all lifecycle overrides and URL loading go through it.
        /// </summary>
        private MainPage _mainPage;

        /// <summary>
        /// The license is registered before the main page is created.
        /// </summary>
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");


            _mainPage = new MainPage();
            MainPage = _mainPage;
        }

        /// <summary>
        /// Beacons currently counted as found, by key; each beacon pass replaces it with a pruned
        /// copy.
        /// </summary>
        public static Dictionary<string, Beacon> foundBeacons = null;
        /// <summary>
        /// Built in each beacon pass from the entries of foundBeacons that have not yet expired.
        /// </summary>
        public static Dictionary<string, Beacon> newFoundBeacons = null;
        /// <summary>
        /// Handles a start URL, which may be null: a kiosk link switches the app into kiosk mode,
        /// and afterwards, whenever kiosk mode is stored, the start is forced to the kiosk gnr.
        /// </summary>
        public void loadContentFromUrl(string url)
        {
            if (url != null)
            {
                Match match = Regex.Match(url, @"^gem2go\w{0,4}://home/?\?kioskgnr=(\d+)");
                if (match.Success)
                {
                    KioskGnr = Int32.Parse(match.Groups[1].Value);
                    // The number is stored so that the setting read below reports kiosk mode even
                    // on later calls without a URL.
                    SqlDatabase.setSetting(0, userSetting.SettingType.KioskMode, KioskGnr);
                    // These parameters may appear anywhere; each value runs up to the next & or ?
                    // and is then URL-decoded, so "a%20b" becomes "a b".
                    Match m1 = Regex.Match(url, @"playerId=([^&?]+)");
                    Match m2 = Regex.Match(url, @"bez=([^&?]+)");
                    string playerId = "";
                    string playerBez = "";
                    if (m1.Success)
                        playerId = WebUtility.UrlDecode(m1.Groups[1].Value);
                    if (m2.Success)
                        playerBez = WebUtility.UrlDecode(m2.Groups[1].Value);
                    url = "gem2go://home?gnr=" + KioskGnr;
                    // With a player id, registration runs in the background and this method does
                    // not wait for it; without one, the licensed setting is reset to 0.
                    if (!string.IsNullOrEmpty(playerId))
                        Task.Factory.StartNew(async () =>
                        {
                            // Only a nonempty reply whose first status is above 0 is stored as the
                            // licensed onr, after which the page's idle timeout is restarted.
                            var c = await new Gem2GoHttpConnection(KioskGnr).setKioskPlayer(playerId, playerBez);
                            if (c != null && c.Count > 0 && c[0].status > 0)
                            {
                                SqlDatabase.setSetting(0, userSetting.SettingType.LicensedOnrForLicensedVersion, c[0].status);
                                if (_mainPage != null)
                                    _mainPage.ResetIdleTimeout();
                            }
                        });
                    else
                        SqlDatabase.setSetting(0, userSetting.SettingType.LicensedOnrForLicensedVersion, 0);
                }
            }
            AppStartParameter asp = _mainPage.loadAppParamFromUrl(url);
            // The stored setting, not the URL, decides kiosk mode, so a previous kiosk link keeps
            // applying. If it holds 42 and the URL is null or targets gnr 7, asp is replaced by a
            // content start for gnr 42.
            if ((KioskGnr = SqlDatabase.getSetting(0, userSetting.SettingType.KioskMode, 0)) > 0)
            {
                appIsSleeping = false;
                _mainPage.updateSettingsPage(true);
                if (url == null || (asp.Gnr != KioskGnr))
                    asp = new AppStartParameter() { Gnr = KioskGnr, Funktion = Gem2GoHttpConnection.Gem2GoFunktion.content };
            }
            _mainPage.loadContentFromUrl(asp);
        }

        /// <summary>
        /// Starts the beacon loop for gnr Gnr: every five seconds it matches current readings
        /// against BeaconView's stored beacons, records at most one new find per pass, then drops
        /// finds that have not been seen recently.
        /// </summary>
        public static void StartBeaconScannerTask(int Gnr)
        {
            ScannerGnr = Gnr;
            // A fresh token source for each run, because the Stop method disposes the previous
            // one.
            ctsBeaconScanner = new CancellationTokenSource();
            if (Device.RuntimePlatform == Device.iOS)
            {
                EnableDisableLocationBackground(true);
            }
            // StartNew with an async lambda yields a Task<Task>; Unwrap makes taskBeaconScanner
            // finish only when the loop itself ends, so the Stop method's Wait covers the whole
            // loop.
            taskBeaconScanner = Task.Factory.StartNew(async () =>
            {
                AddBeaconListener();
                bool change;
                CancellationToken token = ctsBeaconScanner.Token;
                while (true)
                {
                    change = false;
                    // Cancellation throws here or in the delay and ends the loop; the Stop method
                    // sees the failure as an AggregateException.
                    token.ThrowIfCancellationRequested();
                    if (foundBeacons == null)
                        foundBeacons = new Dictionary<string, Beacon>();
                    {
                        Dictionary<string, Beacon> beacons = GetBeacons();
                        if (beacons != null && beacons.Any())
                        {
                            // es wurde(n) ein Beacon gefunden > hier setzen wir uns in Bezug zu den entsprechenden gespeicherten Beacons
                            foreach (KeyValuePair<string, Beacon> newBeacon in beacons)
                            {
                                // BeaconView must have been set through subscribeForBeacon; its
                                // items hold the stored instance ids and distance thresholds.
                                ObservableCollection<beaconItem> beaconItems = BeaconView.BeaconItems;
                                if (beaconItems.Any(a => a.InstanceId != null && a.InstanceId.ToLower().Equals(newBeacon.Value.Id.ToLower())))
                                {
                                    var risBeacon = beaconItems.FirstOrDefault(a => a.InstanceId != null && a.InstanceId.ToLower().Equals(newBeacon.Value.Id.ToLower()));
                                    // After one new beacon is accepted in a pass, change is true
                                    // and the remaining readings of that pass are skipped,
                                    // including the refresh of beacons already found.
                                    if (!change)
                                    {
                                        // A reading counts as a new find only if its key is not
                                        // yet found and its distance is at most the stored
                                        // threshold: 1.5 against 2.0 is accepted, 2.5 waits until
                                        // the device is closer. A key already found just has its
                                        // entry replaced by the latest reading.
                                        if (!foundBeacons.ContainsKey(newBeacon.Key) && newBeacon.Value.Distance <= risBeacon.Distance)
                                        {
                                            newBeacon.Value.LastSeen = DateTime.Now;
                                            change = true;
                                            foundBeacons.Add(newBeacon.Key, newBeacon.Value);
                                            await BeaconView.SetBeaconFoundAsync(newBeacon.Value.Id, newBeacon.Value.Voltage, false);
                                            string DetailUrl = risBeacon.getObjektlinkUrl();
                                            if (!string.IsNullOrEmpty(DetailUrl))
                                            {
                                                // The first find while the app is awake redirects
                                                // directly; any later find, or any find while
                                                // sleeping, becomes a local notification.
                                                if (!autoSwitched && !appIsSleeping)
                                                {
                                                    autoSwitched = true;
                                                    // UI calls are posted to the main thread because
                                                    // this loop runs on a background task.
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        if (DirektRedirect != null)
                                                            DirektRedirect("gem2go://" + DetailUrl);
                                                    });
                                                }
                                                else
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        if (SendLocalNotificaton != null)
                                                            SendLocalNotificaton(risBeacon.Bezeichnung + " " + AppResourceTexts.lblGefunden, DetailUrl);
                                                    });
                                            }
                                        }
                                        else if (foundBeacons.ContainsKey(newBeacon.Key))
                                            foundBeacons[newBeacon.Key] = newBeacon.Value;
                                    }
                                }
                            }
                        }
                        // Expiry pruning. Entries seen within the last 60 seconds (120 while
                        // sleeping) are kept; one last seen 65 seconds ago while awake is dropped,
                        // and if the current readings still contain its key, that reading is set
                        // to maximum distance.
                        newFoundBeacons = new Dictionary<string, Beacon>();
                        foreach (KeyValuePair<string, Beacon> kvb in foundBeacons)
                        {
                            // On iOS a sleeping app refreshes every entry, so nothing expires
                            // during sleep.
                            if (Device.RuntimePlatform == Device.iOS && appIsSleeping)
                                kvb.Value.LastSeen = DateTime.Now;
                            if (kvb.Value.LastSeen.AddSeconds(appIsSleeping ? 120 : 60) > DateTime.Now)
                                newFoundBeacons.Add(kvb.Key, kvb.Value);
                            else if (beacons != null && beacons.ContainsKey(kvb.Key))
                                beacons[kvb.Key].SetDistanceToMax();
                        }
                        foundBeacons = newFoundBeacons;
                    }
                    // The delay also observes the token, so stopping does not wait out the five
                    // seconds.
                    await Task.Delay(TimeSpan.FromSeconds(5), token);
                }
            }, ctsBeaconScanner.Token).Unwrap();
        }

        /// <summary>
        /// Expects a scanner started by StartBeaconScannerTask, since it cancels ctsBeaconScanner
        /// and waits on taskBeaconScanner.
        /// </summary>
        public static void StopBeaconScannerTask()
        {
            // The using block disposes the source right after Cancel; the running loop already
            // holds its token.
            using (ctsBeaconScanner)
            {
                ctsBeaconScanner.Cancel();
            }
            try
            {
                // Blocks until the loop has observed cancellation; the resulting
                // AggregateException is the expected outcome and is ignored.
                taskBeaconScanner.Wait();
            }
            catch (AggregateException)
            {
            }
            finally
            {
                // The state is reset even if waiting throws, and emptying foundBeacons means the
                // next run reports the same beacons again.
                ctsBeaconScanner = null;
                taskBeaconScanner = null;
                RemoveBeaconListener();
                foundBeacons = new Dictionary<string, Beacon>();
                if (Device.RuntimePlatform == Device.iOS)
                {
                    EnableDisableLocationBackground(false);
                }
            }
        }

        /// <summary>
        /// Starts the Schnitzeljagd loop: every five seconds it collects active, unsent items
        /// within reach by GPS or beacon, and acts once per POI by awarding points, redirecting or
        /// notifying.
        /// </summary>
        public static void StartSchnitzelJagdTask(int Gnr, int schnitzeljagdOnr = int.MinValue)
        {
            ScannerGnr = Gnr;
            SchnitzeljagdOnr = schnitzeljagdOnr;
            cts = new CancellationTokenSource();
            if (Device.RuntimePlatform == Device.iOS)
            {
                EnableDisableLocationBackground(true);
            }
            taskSchnitzelJagd = Task.Factory.StartNew(async () =>
            {
                AddGpsListener();
                AddBeaconListener();
                // Each run begins with no POIs found and no required next POI.
                foundPois = new List<int>();
                nextPoi = int.MinValue;
                // Items are loaded for Gnr together with the stored icon and status settings.
                List<schnitzeljagdUserPunkteItem> sqlSchnitzelJagdItems = SqlDatabase.SchnitzelJagdList(Gnr, SqlDatabase.getSetting(0, userSetting.SettingType.SchnitzeljagdIcon, ""),
                                                                                                           SqlDatabase.getSetting(0, userSetting.SettingType.SchnitzeljagdStatus, "") );
                // With a specific schnitzeljagdOnr, only its unsolved, active, unsent items are
                // kept, ordered by reihung, and the first one's poiOnr becomes the only accepted
                // POI. Otherwise all active, unsent non-quiz items stay and any POI is accepted.
                if (schnitzeljagdOnr > 0)
                {
                    sqlSchnitzelJagdItems = sqlSchnitzelJagdItems.Where(w => w.onrAsInt == schnitzeljagdOnr && !w.quizSolved &&
                                                                              w.aktiv && !w.sent).OrderBy(o => o.reihung).ToList();
                    nextPoi = sqlSchnitzelJagdItems != null && sqlSchnitzelJagdItems.Any() ? sqlSchnitzelJagdItems.FirstOrDefault().poiOnr : int.MinValue;
                }
                else
                    sqlSchnitzelJagdItems = sqlSchnitzelJagdItems.Where(w => !w.isQuiz && w.aktiv && !w.sent).ToList();

                CancellationToken token = cts.Token;
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    // Any exception inside a pass is dropped and the loop tries again after the
                    // delay; the cancellation check and the delay sit outside this block, so
                    // stopping still ends the loop.
                    try
                    {
                        // Holds the instanceid parameter of the last beacon match in this pass,
                        // and it is appended to every link built in the same pass.
                        string extraParam = "";
                        List<schnitzeljagdUserPunkteItem> foundItems = SchnitzelJagdTask(sqlSchnitzelJagdItems);
                        Dictionary<string, Beacon> beacons = GetBeacons();
                        if (beacons != null && beacons.Any())
                        {
                            // es wurde(n) ein Beacon gefunden > hier setzen wir uns in Bezug zu den entsprechenden gespeicherten Beacons
                            foreach (KeyValuePair<string, Beacon> newBeacon in beacons)
                            {
                                // A reading matches an item when its Id equals the item's
                                // instanceId, ignoring case, and the item is active and unsent.
                                if (newBeacon.Value.Id != null && sqlSchnitzelJagdItems.Any(a => a.aktiv && !a.sent && a.instanceId != null &&
                                                                                               a.instanceId.ToLower().Equals(newBeacon.Value.Id.ToLower())))
                                {
                                    schnitzeljagdUserPunkteItem risBeacon = sqlSchnitzelJagdItems.FirstOrDefault(a => a.aktiv && !a.sent && a.instanceId != null &&
                                                                                                        a.instanceId.ToLower().Equals(newBeacon.Value.Id.ToLower()));
                                    // The beacon must be within the item's own beaconDistance;
                                    // only then is the reading's LastSeen refreshed.
                                    if (newBeacon.Value.Distance <= risBeacon.beaconDistance)
                                    {
                                        // Skips items that the GPS check of this pass has already
                                        // found, so an item is not handled twice.
                                        if (!foundItems.Contains(risBeacon))
                                        {
                                            foundItems.Add(risBeacon);
                                            // Only a POI not yet found and allowed by nextPoi is
                                            // reported to the server as discovered and tags the
                                            // links.
                                            if (!foundPois.Any(a => a.Equals(risBeacon.poiOnr)) && (risBeacon.poiOnr.Equals(nextPoi) || nextPoi == int.MinValue))
                                            {
                                                extraParam = "&instanceid=" + risBeacon.instanceId;
                                                await new Gem2GoHttpConnection(ScannerGnr).setBeaconDiscovered(newBeacon.Value.Id, newBeacon.Value.Voltage, false);
                                            }
                                        }
                                        newBeacon.Value.LastSeen = DateTime.Now;
                                    }
                                }
                            }
                        }
                        if (foundItems.Any())
                        {
                            foreach (schnitzeljagdUserPunkteItem foundItem in foundItems)
                            {
                                // Gate shared with the beacon path: with nextPoi 11, an item with
                                // poiOnr 11 passes and one with 12 does not; with int.MinValue any
                                // POI passes, and foundPois lets each POI through only once per
                                // run.
                                if (!foundPois.Any(a => a.Equals(foundItem.poiOnr)) && (foundItem.poiOnr.Equals(nextPoi) || nextPoi == int.MinValue))
                                {
                                    foundPois.Add(foundItem.poiOnr);
                                    // A plain POI awards its full points at once, stores them and
                                    // then updates the list view and sends a notification on the
                                    // main thread.
                                    if (!foundItem.isQuiz)
                                    {
                                        foundItem.userpunkte = foundItem.punkte;
                                        SqlDatabase.SchnitzelJagdUpdate(foundItem);
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            if (SchnitzeljagdView != null)
                                                SchnitzeljagdView.UpdateSchnitzeljadgPoints(foundItem);
                                            if (SendLocalNotificaton != null)
                                                SendLocalNotificaton(AppResourceTexts.lblSnPush, "detailview?category=PoiView&onr=" + foundItem.poiOnr + "&onrgnr=" + foundItem.Gnr + "&gnr=" + ScannerGnr + "&schnitzeljagd=true" + extraParam);
                                        });
                                    }
                                    else
                                    {
                                        // Quiz link example: quizOnr 7, Gnr 3, ScannerGnr 5,
                                        // poiOnr 11, onrAsInt 2 give
                                        // "detailview?category=QuizView&onr=7&onrgnr=3&gnr=5&redirectonr=11&senderonr=2&schnitzeljagd=true".
                                        // Without a quiz onr, the POI view is opened instead.
                                        string snlink = "detailview?category=";
                                        if (foundItem.quizOnr > 0)
                                            snlink += "QuizView&onr=" + foundItem.quizOnr + "&onrgnr=" + foundItem.Gnr + "&gnr=" + ScannerGnr + "&redirectonr=" + foundItem.poiOnr +
                                                        "&senderonr=" + foundItem.onrAsInt + "&schnitzeljagd=true" + extraParam;
                                        else
                                            snlink += "PoiView&onr=" + foundItem.poiOnr + "&onrgnr=" + foundItem.Gnr + "&gnr=" + ScannerGnr + "&senderonr=" + foundItem.onrAsInt + "&schnitzeljagd=true" + extraParam;
                                        // Only the first quiz find while awake redirects; later
                                        // ones, and finds while sleeping, become notifications.
                                        if (!solvingQuiz && !appIsSleeping)
                                        {
                                            solvingQuiz = true;
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                if (DirektRedirect != null)
                                                    DirektRedirect("gem2go://" + snlink);
                                            });
                                        }
                                        else
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                if (SendLocalNotificaton != null)
                                                    SendLocalNotificaton(AppResourceTexts.lblSnQuizJagd, snlink);
                                            });
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    await Task.Delay( TimeSpan.FromSeconds(5), token);
                }
            }, cts.Token).Unwrap();
        }

        /// <summary>
        /// Registers the list view that receives point updates; until then the updates are skipped.
        /// </summary>
        public static void subscribeForSchnitzeljagd(schnitzeljagdListView SchnitzeljagdListView)
        {
            SchnitzeljagdView = SchnitzeljagdListView;
        }

        private static schnitzeljagdListView SchnitzeljagdView;

        public static beaconListView BeaconView;

        /// <summary>
        /// Sets the beacon list that the beacon loop matches readings against.
        /// </summary>
        public static void subscribeForBeacon( beaconListView BeaconListView)
        {
            BeaconView = BeaconListView;
        }

        /// <summary>
        /// Counterpart of StartSchnitzelJagdTask with the same cancel, wait and reset order; it
        /// expects a running task.
        /// </summary>
        public static void StopSchnitzelJagdTask()
        {
            using (cts)
            {
                cts.Cancel();
            }
            try
            {
                taskSchnitzelJagd.Wait();
            }
            catch (AggregateException)
            {
            }
            finally
            {
                cts = null;
                taskSchnitzelJagd = null;
                RemoveGpsListener();
                RemoveBeaconListener();
                // Clears the run state so that a new run starts with no POIs found and no required
                // next POI.
                foundPois = new List<int>();
                nextPoi = int.MinValue;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    EnableDisableLocationBackground(false);
                }
            }
        }

        public static Func<List<schnitzeljagdUserPunkteItem>, object> RegisterGeoFences;



        /// <summary>
        /// Returns the items in GPS range: with no fix or no list the result is empty, otherwise
        /// each active, unsent item whose sicherheitsstufe is not 6902, 6903 or 6905 is tested
        /// against its maxDistance.
        /// </summary>
        static List<schnitzeljagdUserPunkteItem> SchnitzelJagdTask( List<schnitzeljagdUserPunkteItem> sqlSchnitzelJagdItems)
        {
            List<schnitzeljagdUserPunkteItem> schnitzeljagdItems = new List<schnitzeljagdUserPunkteItem>();
            GpsLocation loc = GetGpsLocation(true);
            if (loc != null && sqlSchnitzelJagdItems != null)
            {
                if (sqlSchnitzelJagdItems.Any(a => a.aktiv && !a.sent && a.sicherheitsstufe != 6902 &&
                                                   a.sicherheitsstufe != 6903 &&
                                                    a.sicherheitsstufe != 6905))
                {
                    foreach (schnitzeljagdUserPunkteItem snj in sqlSchnitzelJagdItems.Where(a => a.aktiv && !a.sent && a.sicherheitsstufe != 6902 &&
                                                                                                a.sicherheitsstufe != 6903 &&
                                                                                                a.sicherheitsstufe != 6905))
                    {
                        // The distance result is multiplied by 1000 before the comparison: a
                        // result of 0.05 gives 50, which is within a maxDistance of 60.
                        if (gpsTools.Distance2Postition(loc.lat, loc.lng, snj.Latitude, snj.Longitude) * 1000 <= snj.maxDistance)
                        {
                            schnitzeljagdItems.Add(snj);
                        }
                    }
                }
            }
            return schnitzeljagdItems;
        }


        protected override void OnStart()
        {
            appIsSleeping = false;
            _mainPage.OnAppStart();
        }

        /// <summary>
        /// Marking the app as sleeping makes the running loops send notifications and lengthens the
        /// beacon expiry to 120 seconds before the page stops its tasks.
        /// </summary>
        protected override void OnSleep()
        {
            appIsSleeping = true;
            _mainPage.StopTasks(false);
        }

        /// <summary>
        /// Clears the sleeping flag before resuming the page's tasks, so finds after resume can
        /// redirect again.
        /// </summary>
        protected override void OnResume()
        {
            appIsSleeping = false;
            _mainPage.ResumeTasks();
            _mainPage.CheckResumeRedirect();
            // On iOS every found beacon gets a fresh LastSeen, giving it a full expiry window
            // after resume.
            if (foundBeacons != null && Device.RuntimePlatform == Device.iOS)
            {
                foreach (KeyValuePair<string, Beacon> kvb in foundBeacons)
                    kvb.Value.LastSeen = DateTime.Now;
            }
            _mainPage.InitRating();
        }
    }
}
