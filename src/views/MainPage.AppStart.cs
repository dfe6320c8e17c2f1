/*
 * Turns a start link into an App.AppStartParameter and drives the main page to the municipality
 * and content that the link names. loadAppParamFromUrl reads the query string into typed fields
 * and returns null when the link's shape, or any value present in it, is invalid.
 * loadContentFromUrl then either puts a sign-in view in front, or builds the favourites list and,
 * for a parameter with a positive Gnr, calls MainPage_OnGemeindeSwitch. That method works on a
 * background task: it prepares the municipality page, syncs push settings and, when no menu tiles
 * are cached, fetches and stores them, re-entering itself to open a requested tile. The intro
 * overlay and StopTasks share page fields such as instanceMenuItems, favoritenLayout and the wait
 * handles, along with the App flags autoSwitched and solvingQuiz.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using gem2go.data;
using gem2go.data.sql;
using System.Net;
using System.Text.RegularExpressions;

namespace Gem2Go.views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// The while loop is only a block to leave with break, so every rejection ends at the null
        /// return, and a valid link returns from inside the first pass. An absent optional
        /// parameter keeps its default (0, null or Guid.Empty). A present one that does not parse
        /// rejects the whole link.
        /// </summary>
        public App.AppStartParameter loadAppParamFromUrl(string url)
        {
            while (url != null)
            {
                //check for valid uri
                Match m = Regex.Match(url, "(\\w+)://(\\w+)/?\\?");
                if (!m.Success) break;
                //cut to ?-position to avoid mixed parameters
                url = url.Substring(url.IndexOf(m.Value));

                // gnr is required: when it is absent the group value is empty, TryParse fails and
                // the link is rejected. gnr and onr are anchored to ? or &, so "onr=" is not found
                // within "redirectonr=" or "senderonr="; the others can match inside longer names.
                Match arg0 = Regex.Match(url, "[\\?&]gnr=(\\d+)");
                Match arg1 = Regex.Match(url, "[\\?&]onr=(\\d+)");
                Match arg8 = Regex.Match(url, "typ=(\\d+)");
                Match arg10 = Regex.Match(url, "menukachelid=(\\d+)");
                Match arg2 = Regex.Match(url, "onrgnr=(\\d+)");
                // Captures a comma-separated list such as onrs=12,34,56 as the raw text 12,34,56;
                // it stays a string and later decides the Funktion.
                Match arg6 = Regex.Match(url, "onrs=(((\\d+),?)+)");
                Match arg3 = Regex.Match(url, "category=(\\w+)");
                // These values run up to the next & or ?. Only header is URL-decoded below;
                // contentid, instanceid and lk are kept exactly as written.
                Match arg4 = Regex.Match(url, "header=([^&?]+)");
                Match arg9 = Regex.Match(url, "kachelgid=([^&?]+)");
                Match arg11 = Regex.Match(url, "schnitzeljagd=([^&?]+)");
                Match arg12 = Regex.Match(url, "contentid=([^&?]+)");
                Match arg15 = Regex.Match(url, "instanceid=([^&?]+)");
                Match arg7 = Regex.Match(url, "lk=([^&?]+)");
                Match arg19 = Regex.Match(url, "msgId=([^&?]+)");

                Match arg5 = Regex.Match(url, "redirectonr=(\\d+)"); //Quiz
                Match arg13 = Regex.Match(url, "senderonr=(\\d+)"); //Quiz und Push
                Match arg20 = Regex.Match(url, "providerId=(\\d+)");

                // c holds onrgnr, ro redirectonr, so senderonr and pId providerId; each stays 0
                // when its parameter is absent.
                int g = 0, o = 0, c = 0, ro = 0, pId = 0, so = 0;
                string onrs = null, header = null, contentid = null, instanceId = null;
                Guid kachelgid = Guid.Empty, msgId = Guid.Empty;

                bool isSch = false, isNewPushAllMode = false;

                string locationLk = null;

                // Reset for every link whose shape matched. It is set to true again only when the
                // link is accepted, so a link rejected from here on leaves it false.
                App.autoSwitched = false;

                Gem2GoHttpConnection.Gem2GoFunktion f = Gem2GoHttpConnection.Gem2GoFunktion.None;

                // Example: ?gnr=20&onr=7 gives g=20, o=7 and c=0. For onr and onrgnr the pattern
                // only matches digits, so onrgnr=abc is ignored rather than rejected, and TryParse
                // fails only when the digit run is too long for an int.
                if (!int.TryParse(arg0.Groups[1].Value, out g)
                    || (arg1.Success && !int.TryParse(arg1.Groups[1].Value, out o))
                    || (arg2.Success && !int.TryParse(arg2.Groups[1].Value, out c))
                    )
                    break;

                if (arg6.Success)
                    onrs = arg6.Groups[1].Value;

                // category must name a Gem2GoFunktion member. Enum.TryParse is case-sensitive here
                // and also accepts a numeric string, since \w+ allows digits.
                if (arg3.Success && !Enum.TryParse(arg3.Groups[1].Value, out f))
                    break;

                if (arg4.Success)
                    header = WebUtility.UrlDecode(arg4.Groups[1].Value);

                int t2 = 0, t3 = 0;
                // typ and menukachelid match only digits, so they fail only on overflow. kachelgid
                // and msgId must be Guid text, and schnitzeljagd must be true or false in any
                // letter case; otherwise the link is rejected.
                if (
                    (arg8.Success && !int.TryParse(arg8.Groups[1].Value, out t2))
                    || (arg10.Success && !int.TryParse(arg10.Groups[1].Value, out t3))
                    || (arg9.Success && !Guid.TryParse(arg9.Groups[1].Value, out kachelgid))
                    || (arg11.Success && !bool.TryParse(arg11.Groups[1].Value, out isSch))
                    || (arg19.Success && !Guid.TryParse(arg19.Groups[1].Value, out msgId))

                    )
                    break;

                if (arg12.Success)
                    contentid = arg12.Groups[1].Value;

                if (arg15.Success)
                    instanceId = arg15.Groups[1].Value;

                if (arg7.Success)
                    locationLk = arg7.Groups[1].Value;

                if (
                    (arg5.Success && !int.TryParse(arg5.Groups[1].Value, out ro))
                    || (arg13.Success && !int.TryParse(arg13.Groups[1].Value, out so))
                    || (arg20.Success && !int.TryParse(arg20.Groups[1].Value, out pId))
                    )
                    break;

                // Both are plain substring tests on the cut link with & included, so they see
                // these flags only when another parameter comes before them.
                bool tryCastDetailType = url.Contains("&startType=Push");
                isNewPushAllMode = url.Contains("&hasAllPushes=true");

                // A treasure-hunt link that names no sender while App.nextPoi is set may be
                // redirected to that POI's quiz.
                if (isSch && so <= 0 && App.nextPoi > 0)
                {
                    var lstSchnitzeljagd = SqlDatabase.SchnitzelJagdList(g,
                        SqlDatabase.getSetting<string>(0, userSetting.SettingType.SchnitzeljagdUserName, ""),
                        SqlDatabase.getSetting<string>(0, userSetting.SettingType.SchnitzeljagdUserKey, ""));
                    // Applies only when the link's onr is the expected next POI. The hunt list for
                    // g, read with the saved user name and key, must also hold an active, unsent,
                    // unsolved quiz entry for it.
                    if (App.nextPoi == o && lstSchnitzeljagd != null && lstSchnitzeljagd.Any(a => a.poiOnr.Equals(o) && a.aktiv && !a.sent && a.isQuiz && !a.quizSolved))
                    {
                        var sItem = lstSchnitzeljagd.FirstOrDefault(a => a.poiOnr.Equals(o) && a.aktiv && !a.sent && a.isQuiz && !a.quizSolved);

                        // Example: an entry with poiOnr 7 and quizOnr 42 turns onr=7 into Funktion
                        // QuizView, Onr 42 and RedirectOnr 7. With quizOnr 0, Funktion and Onr
                        // stay as linked, and only SenderOnr and App.solvingQuiz change.
                        if (sItem.quizOnr > 0)
                        {
                            f = Gem2GoHttpConnection.Gem2GoFunktion.QuizView;
                            ro = sItem.poiOnr;
                            o = sItem.quizOnr;
                        }

                        so = sItem.onrAsInt;

                        App.solvingQuiz = true;
                    }
                }
                
                App.autoSwitched = true;

                // OnrGnr falls back to the gnr, so gnr=20 without onrgnr gives 20. A non-empty
                // onrs list switches Funktion to Abfall, except on WPF or when IfVersionId is
                // below 300, where the parsed category stays. PushSwitchStatus starts as RequestOn
                // only for hasAllPushes=true.
                return new App.AppStartParameter
                {
                    Gnr = g,
                    Onr = o,
                    RedirectOnr = ro,
                    ProviderId = pId,
                    SenderOnr = so,
                    OnrGnr = (c > 0 ? c : g),
                    Onrs = onrs,
                    Funktion = (String.IsNullOrEmpty(onrs) || Gem2GoHttpConnection.IfVersionId < 300 || Device.RuntimePlatform == Device.WPF)
                        ? f
                        : Gem2GoHttpConnection.Gem2GoFunktion.Abfall,
                    Header = header,
                    Typ = (t2 > 0 ? t2 : 0),
                    Schnitzeljagd = isSch,
                    KachelGid = kachelgid,
                    isPush = tryCastDetailType,
                    ContentId = contentid,
                    Lk = locationLk,
                    MsgId = msgId,
                    PushSwitchStatus = isNewPushAllMode ? itemBase.SwitchStatus.RequestOn : itemBase.SwitchStatus.Ok,
                    InstanceId = instanceId,
                    MenuKachelId = t3 > 0 ? t3 : 0
                };
            }

            return null;
        }
        /// <summary>
        /// Accepts null for a plain start. A parameter with a positive Gnr makes the load quiet:
        /// the old view containers are cleared first, the favourites list is loaded with its first
        /// flag false, and the municipality switch follows.
        /// </summary>
        public void loadContentFromUrl(App.AppStartParameter param)
        {
            bool be_quiet = (param != null && param.Gnr > 0);

            if (be_quiet)
            {
                // Dropping the old containers before a forced full collection lets their views be
                // reclaimed before the new municipality is built.
                cleanViewContainer(false);

                System.GC.Collect(System.GC.MaxGeneration);
            }

            // When App.IndependentGnr is 3091, a reload callback exists and the user has not
            // signed in, the authentication view is shown instead, and no content loads until
            // Submit.
            if (App.IndependentGnr == 3091 && App.ReloadInitialization != null && !SqlDatabase.getSetting<bool>(0, userSetting.SettingType.signIn, false))
            {
                var authLayout = new userAuthentificationDetailView(busyIndicator, true);

                authLayout.ContentLoaded += delegate
                {
                    // The grid's last child is hidden while the auth view shows; Submit makes it
                    // visible again before the auth container is removed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((Grid)mainLayout.Content).Children.Last().IsVisible = false;
                    });

                    busyIndicator.setLoading(false);
                };

                var vcAuth = new MainPageViewContainer { Content = authLayout, ContentType = MainPageViewContainer.ViewContentType.GemeindeStart, ParkPosition = MainPageViewContainer.ViewParking.Visible };

                // After login the items are reloaded first, then the auth view is removed and the
                // same parameters are loaded again, now passing the signIn check.
                authLayout.Submit += delegate
                {
                    // Items reloaden
                    App.ReloadInitialization();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((Grid)mainLayout.Content).Children.Last().IsVisible = true;

                        removeViewContainer(vcAuth);

                        loadContentFromUrl(param);
                    });
                };

                addViewContainer(vcAuth);

                // Call
                authLayout.LoadDetailData(
                    new Gem2GoHttpConnection(App.IndependentGnr, (int)App.CurrentLanguage, false),
                    new MasterDetailView.DetailLoadingData
                    {
                        Funktion = Gem2GoHttpConnection.Gem2GoFunktion.Authentification
                    },
                    false);
            }
            else
            {
                // Only these four run modes, and only without a kiosk municipality, keep the
                // favourites list as the bottom view.
                if (App.ApplicationRunAs == App.AppRunAs.Gem2Go || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Shell || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
                {
                    if (App.KioskGnr == 0)
                    {
                        // The favourites view is created only when no container exists. Otherwise
                        // the first container is cast back to FavoritenView, so that container
                        // must hold it.
                        if (viewContainers.Count == 0)
                        {
                            favoritenLayout = new FavoritenView(busyIndicator, FavoritenView.FavoriteViewMode.ViewFavoriten);

                            favoritenLayout.OnGemeindeSwitch += MainPage_OnGemeindeSwitch;
                            favoritenLayout.SetBarButtons += SetBarButtons;
                            // When the list finishes loading it names a municipality to prepare.
                            // SwitchTo chooses a background load over one without welcome, and the
                            // busy indicator is cleared once preparation ends.
                            favoritenLayout.ContentLoaded += (s, e) =>
                            {
                                MainPage_OnGemeindeSwitch(((FavoritenView.FavoriteViewContentLoadedEventArgs)e).GnrToPrepare, ((FavoritenView.FavoriteViewContentLoadedEventArgs)e).SwitchTo ? FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground : FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome, delegate()
                                {
                                    busyIndicator.setLoading(false);
                                });
                            };
                            // Clearing all pushes marks the push tags for resync and reset, and
                            // wakes the tag-sync worker if its wait handle exists.
                            favoritenLayout.ResetAllPushes += delegate
                            {
                                pushNeedResync = true;

                                pushNeedReset = true;

                                if (arePushTagSync != null)
                                    arePushTagSync.Set();
                            };

                            addViewContainer(new MainPageViewContainer { Content = favoritenLayout, ContentType = MainPageViewContainer.ViewContentType.FavoritenLayout, ParkPosition = MainPageViewContainer.ViewParking.Visible });
                        }
                        else
                        {
                            favoritenLayout = (FavoritenView)viewContainers[0].Content;
                        }

                        // Runs on the first call, or whenever only the favourites view is present.
                        // The first flag is false for a quiet load; the second tells whether the
                        // link is a push or carries an instance id.
                        if (isInitialContentLoading || viewContainers.Count < 2)
                        {
                            busyIndicator.setIntro();
                            favoritenLayout.LoadListData(!be_quiet, param != null && (param.isPush || !string.IsNullOrEmpty(param.InstanceId)));
                        }
                    }
                }
                    
                if (be_quiet)
                {
                    // Indikator zeigen
                    if (!isInitialContentLoading && !busyIndicator.IsLoading)
                    {
                        busyIndicator.setLoading(true);
                    }

                    // Without a Funktion, the link opens either the tile chosen by menukachelid or
                    // the municipality itself.
                    if ((param.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.None))
                    {
                        // The tile can be looked up here only when menu tiles are already cached.
                        // Otherwise the else branch switches with param, and
                        // MainPage_OnGemeindeSwitch resolves MenuKachelId after it fetches the
                        // tiles.
                        if (param.MenuKachelId > 0 && instanceMenuItems != null)
                        {
                            menuItem mi = null;

                            if (instanceTopItems != null)
                            {
                                // Union lists menu tiles before top tiles, so a KachelId found in
                                // both resolves to the menu tile. If no tile matches, no switch
                                // happens here.
                                mi = instanceMenuItems.Union(instanceTopItems).FirstOrDefault(x => x.KachelId == param.MenuKachelId);
                            }
                            else
                            {
                                mi = instanceMenuItems.FirstOrDefault(x => x.KachelId == param.MenuKachelId);
                            }
                            

                            if (mi != null)
                            {
                                MainPage_OnGemeindeSwitch(param.Gnr, FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground, delegate ()
                                {
                                    MainPage_SwitchContent(this, new LoadContentEventArgs
                                    {
                                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                        TargetFunktion = mi.KachelFunktion,
                                        SourceItemData = mi,
                                        InstanceId = param.InstanceId
                                    });
                                }, param);
                            }
                        }
                        else
                        {
                            MainPage_OnGemeindeSwitch(param.Gnr, FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome, null, param);
                        }
                    }
                    else
                    {
                        // The string fields onr and onrgnr are filled from the parsed ints before
                        // param is handed over as SourceItemData.
                        param.onr = param.Onr.ToString();
                        param.onrgnr = param.OnrGnr.ToString();

                        // The target content opens only after the municipality is prepared, and
                        // the switch is marshalled back to the UI thread.
                        MainPage_OnGemeindeSwitch(param.Gnr, FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground, delegate ()
                        {
                            Device.BeginInvokeOnMainThread(delegate()
                            {
                                MainPage_SwitchContent(this, new LoadContentEventArgs
                                {
                                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                    TargetFunktion = param.Funktion,
                                    SourceItemData = param,
                                    TypId = param.Typ,
                                    KachelGid = param.KachelGid,
                                    Schnitzeljagd = param.Schnitzeljagd,
                                    SenderOnr = param.SenderOnr,
                                    LebenslagePageLk = param.Lk,
                                    LebenslagePageContentId = param.ContentId,
                                    InstanceId = param.InstanceId,
                                    ProviderId = param.ProviderId
                                });
                            });
                        }, param);
                    }
                }
            }

            // Cleared on every path, the sign-in one included, so a later call such as the one
            // after Submit loads the list only when fewer than two containers exist.
            isInitialContentLoading = false;
        }

        /// <summary>
        /// Covers the whole AbsoluteLayout with a new intro page (proportional bounds 0,0,1,1) and
        /// hides the favourites list; closing the intro runs removeIntro. The page is added on the
        /// calling thread, which is the UI thread when MainPage_OnGemeindeSwitch calls it.
        /// </summary>
        private void showIntro(bool initialShow)
        {
            if(favoritenLayout != null)
            {
                Device.BeginInvokeOnMainThread(delegate ()
                {
                    favoritenLayout.IsVisible = false;
                });
            }

            introPage = new IntroPage(initialShow);
            introPage.OnCloseIntro += removeIntro;

            AbsoluteLayout.SetLayoutBounds(introPage, new Rectangle(0.0, 0.0, 1.0, 1.0));
            AbsoluteLayout.SetLayoutFlags(introPage, AbsoluteLayoutFlags.All);

            ((AbsoluteLayout)Content).Children.Add(introPage);
        }

        /// <summary>
        /// Undoes showIntro on the UI thread: the favourites list is shown again, the page is
        /// removed and dropped, then a collection runs to reclaim it.
        /// </summary>
        private void removeIntro()
        {
            Device.BeginInvokeOnMainThread(delegate ()
            {

                if (favoritenLayout != null)
                {
                    favoritenLayout.IsVisible = true;
                }

                if (introPage != null)
                {
                    ((AbsoluteLayout)Content).Children.Remove(introPage);
                }

                introPage = null;

                System.GC.Collect();
            });

        }

        public void OnAppStart()
        {
        }

        /// <summary>
        /// Loads municipality gnr in the given mode on a background task and runs
        /// afterPrepareOnUiThread once the page is prepared. Params carries the start link, whose
        /// MenuKachelId and push fields are read here.
        /// </summary>
        private void MainPage_OnGemeindeSwitch(int gnr, FavoritenView.GemeindeSwitchMode mode, Action afterPrepareOnUiThread = null, App.AppStartParameter Params = null)
        {
            isInitialRegister = true;

            // StartNew with an async lambda returns an outer task that completes at the lambda's
            // first await. The stored task therefore does not cover the tile request below.
            gemeindeSwitchLoaderTask = Task.Factory.StartNew(async () =>
            {
                #region Intro
                if (mode == FavoritenView.GemeindeSwitchMode.LoadIntroOnly)
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        showIntro(true);
                    });

                    return;
                }
                #endregion

                #region Default
                // NoForeground loads leave the busy indicator as it is; every other mode switches
                // it on.
                if (mode != FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground)
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        busyIndicator.setLoading(true);
                    });
                }

                // The returned gnr can differ from the requested one; values of 0 or less skip the
                // visual update and the callback. A requested municipality that comes back as 0
                // could not be loaded: the busy indicator goes and the error shows.
                int requestedGnr = gnr;
                gnr = FavoritenView.HandleGemeindeSwitch(gnr, mode);
                if (requestedGnr > 0 && gnr == 0)
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        busyIndicator.setLoading(false);
                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, null);
                    });
                }

                

                if (gnr > 0)
                {
                    // The intro visual is updated for every loaded municipality except the
                    // independent one.
                    if (gnr > 0 && gnr != App.IndependentGnr)
                    {
                        Device.BeginInvokeOnMainThread(delegate ()
                        {
                            mainLayout.Intro.UpdateVisual(gnr);
                        });
                    }

                    

                    // The municipality's page is prepared; it ends with the start page
                    // (ShowGemeindeStart), then the callback runs on the UI thread.
                    prepareMainPageForGemeinde(Params, gnr, mode, delegate ()
                    {
                        if (afterPrepareOnUiThread != null)
                            afterPrepareOnUiThread();
                    });
                }
                #endregion

                #region Push Sync
                // With no cached tiles, a plain sync runs. Otherwise push is requested when the
                // link opens specific content (header, tile Guid, treasure hunt, typ or instance)
                // and gnr has no push entry yet. Example: typ=3 for a municipality without an
                // entry gives RequestOn and SyncPushSettings(gnr, true).
                if (instanceMenuItems == null || instanceMenuItems.Count == 0)
                {
                    gem2goPush.SyncPushSettings(gnr);
                }
                else
                {
                    // A link that asks for all pushes keeps its request.
                    if (Params != null)
                        Params.PushSwitchStatus = (Params.PushSwitchStatus == itemBase.SwitchStatus.RequestOn || (!string.IsNullOrEmpty(Params.Header) || Params.KachelGid != Guid.Empty || Params.Schnitzeljagd || Params.Typ > 0 || !string.IsNullOrEmpty(Params.InstanceId)) && !gem2goPush.hasPushEntryForGnr(gnr)) ? itemBase.SwitchStatus.RequestOn : itemBase.SwitchStatus.Ok;

                    if (Params != null && Params.PushSwitchStatus == itemBase.SwitchStatus.RequestOn)
                    {
                        gem2goPush.SyncPushSettings(gnr, true);
                    }
                    else
                    {
                        gem2goPush.SyncPushSettings(gnr);
                    }
                }
                #endregion

                #region Bild-URL
                // Runs only while no tiles are cached. It fetches the municipality detail, parses
                // menu and top tiles into the shared fields and stores their order. The callback
                // returns false when the request failed or gave no response, and leaves the fields
                // untouched in that case.
                if (instanceMenuItems == null || instanceMenuItems.Count == 0)
                {
                    Gem2GoHttpConnection conn2 = new Gem2GoHttpConnection(gnr, (int)App.CurrentLanguage, false);
                    await conn2.RequestAsync(delegate ()
                    {
                        if (!conn2.LastSuccessful || conn2.Response == null)
                        {
                            return false;
                        }
                         
                        bool refreshBilderNeeded = false;

                        int menuKachelId = 0;

                        if (Params != null && Params.MenuKachelId > 0)
                        {
                            menuKachelId = Params.MenuKachelId;
                        }

                        instanceMenuItems = gem2goListItemXmlParser.parseGemeindeDetailDocument(conn2.Response, ref refreshBilderNeeded, Params != null ? Params.InstanceId : "");
                        instanceTopItems = gem2goListItemXmlParser.parseGemeindeDetailTopDocument(conn2.Response);

                        if (instanceMenuItems != null)
                        {
                            // Order is saved for normal menu tiles and, with the true flag, for
                            // top tiles; quick-scan tiles are left out of both.
                            instanceMenuItems.Where(((a) => { return !a.KachelIsTop && !a.KachelIsQuickscan; })).SaveSqliteOrder(gnr);
                        }

                        if (instanceTopItems != null)
                        {
                            instanceTopItems.Where(((a) => { return a.KachelIsTop && !a.KachelIsQuickscan; })).SaveSqliteOrder(gnr, true);
                        }

                        // menuKachelId is positive only when Params is non-null, so
                        // Params.InstanceId below cannot meet a null Params. The recursive switch
                        // runs only when a tile matched, so instanceMenuItems is non-empty by then
                        // and the fetch above is skipped.
                        if (menuKachelId > 0 && instanceMenuItems != null)
                        {
                            menuItem mi = null;

                            if (instanceTopItems != null)
                            {
                                mi = instanceMenuItems.Union(instanceTopItems).FirstOrDefault(x => x.KachelId == menuKachelId);
                            }
                            else
                            {
                                mi = instanceMenuItems.FirstOrDefault(x => x.KachelId == menuKachelId);
                            }


                            if (mi != null)
                            {

                                MainPage_OnGemeindeSwitch(gnr, FavoritenView.GemeindeSwitchMode.LoadGemeindeNoForeground, delegate ()
                                {
                                    MainPage_SwitchContent(this, new LoadContentEventArgs
                                    {
                                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                        TargetFunktion = mi.KachelFunktion,
                                        SourceItemData = mi,
                                        InstanceId = Params.InstanceId
                                    });
                                }, Params);

                                return true;
                            }
                        }

                        return true;
                    });
                }
                #endregion
            });
        }

        /// <summary>
        /// Stops the kiosk idle timer and the push tag-sync worker and drops their handles. The
        /// idle worker is told to end through KioskEndTask and a Set but is not waited for. The
        /// tag-sync worker is woken and waited on before its handle is cleared.
        /// </summary>
        public void StopTasks(bool OnlyTasksAndAutoReset = false)
        {
            #region KioskAwait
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
            #endregion

            #region TaskWorker
            areKioskGuard = null;
            taskIdleTimer = null;            
            #endregion

            #region TagSyncAwait
            if (arePushTagSync != null)
            {
                arePushTagSync.Set();
                if (taskPushTagSync != null)
                    taskPushTagSync.Wait();
            }
            arePushTagSync = null;
            #endregion

            #region ResetVars
            // With OnlyTasksAndAutoReset true, App.autoSwitched and App.solvingQuiz keep their
            // values; otherwise both are cleared.
            if (!OnlyTasksAndAutoReset)
            {
                App.autoSwitched = false;
                App.solvingQuiz = false;
            }
            #endregion

        }
    }
}
