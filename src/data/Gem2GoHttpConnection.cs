using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using gem2go.data.json;
using gem2go.data.sql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace gem2go.data
{
    /// <summary>
    /// The app's link to the content server for one municipality (Gnr) and language (SprachId).
    /// A read is GET {ServerUrl}/{funktion}?gnr=…&amp;lang=…&amp;{parameters}, answering a JSON array;
    /// a write is POST {ServerUrl}/{funktion} with the values as a JSON object (plus gnr, lang, the
    /// device id and the session id), answering one JSON object.
    /// </summary>
    public class Gem2GoHttpConnection
    {
        /// <summary>
        /// The server's function names. Links name them as text ("category=poi") and are parsed
        /// with Enum.Parse, so the names are exactly the server's, case variants included.
        /// None comes first, so that it is the default value. 138 and 168 stay free: the kiosk
        /// hides the tiles of those numbers (prepareMainPageForGemeinde), which no name here means.
        /// </summary>
        public enum Gem2GoFunktion
        {
            None,
            Abfall, Abteilung_Detail, Abteilung_KatList, ACO_AMTSWEGE_DETAIL,
            ACO_AMTSWEGE_LIST, ACO_BEACON_VIEW, ACO_BEACONS_LIST, ACO_BESCHLUSS_DETAIL, ACO_DYNAMIC_VIEW,
            ACO_ELECTIONCHANCE, ACO_HTML_SIMPLE, ACO_LOGIN, ACO_NEWS_BOARD_MOBILE_VIEW, ACO_PHONEBOOK_LIST,
            ACO_QR_OPEN_NAVIGATION, ACO_SHOPPINGCARD_VIEW, ACO_SPRENGELDETAIL, ACO_VALECTIONSLISTE,
            ACO_VETERINARY_CATEGORY_LIST, ACO_WASTE_ASSIGNMENT_LIST, ACO_WASTE_LIST, addRezension,
            AmtlichesTermine_List, AmtlichesTermine_View, Amtstafel,
            amtstafelContentSolnorenList, amtstafelContentSolnorenView, AmtstafelMembers,
            AmtsTafelView, AmtstafelWithoutList, ANFRAGE,
            AnfrageFragen, AnfrageList, AppSettings,
            ArchivCategories, ArchivDetail, ArchivList, Authentification,
            AwardviewDetail, AwardviewQuestionnaire, Beacons,
            Betrieb_Detail, Betrieb_KatList, Betrieb_List, BT_Gem2Go_Sehenswuerdigkeit_Details,
            CALL_TARGET_AND_DISPLAY, content, dashboard_view, dashboardPager, DATEI, Datei_View,
            DateiMenuFunktionen, DateiVerwaltung_List, DateiVerwaltung_Stadt_List,
            DatenschutzListView, detailSchnitzeljagd,
            detailwahlsprengel, DISPLAY_ROUTE_DETAILS, DISPLAY_ROUTES_KAT, Ecombranchenliste, Einkaufen, Essen,
            Event, Events, Externaler_Link, F1008_GetVeranstaltungsTermine,
            FAQDetailView, FAQListView,
            fDetailSprechzeit, fDetailTelevoting,
            FloPersonList, foodCourt, FoPf, FoPfList, fotogalerieAnzeigenEins,
            FotogalerieBildnachweis, FotogalerieList, FotogalerieView, Fuehrungskraefte, fundamt,
            fundamtList, fundamtView, Galerie, Gastgeberverzeichnis, Gebuehr_Detail, Gebuehr_KatList,
            GelbeSeiten, GelbeseitenBranchen, GelbeseitenList, GelbeseitenNotdienste, GelbeseitenStadt,
            GelbeseitenVerordnungList,
            gemeindebetriebDetail, GemeindeInfo, GemeindeNachrichten, GemeldeteStoerung,
            Gesundheit, GET_ALL_USERNOTIFICATION_MESSAGES_NOTIFICATION_CENTER, GetBeaconById,
            getDatenByThemaNodeId, getFuehrungspersonDetail,
            getGelbeSeite, getGelbeSeiteBranche, getGelbeSeiteByRelationId, getGemeindebetriebe, getHelpText,
            getHtml133, getHtmlUrlFromJsonData, getKachelDetails, getKalenderDetail65, getKalenderList64,
            getMapDetails, GetNewsDetail_RSS, getNodeGruppenPoisByTextsuche, getNodeGruppenRoutesByTextsuche,
            getPoiByRelationId, getPushStreetsJson, getRouteByRelationId, getStrassenRegister, getThemaPois,
            getThemaPoisRoutes, getThemaRoutes, getThemenPoisRoutes, GETTYPO, getVeranstaltungDetail13,
            getVeranstaltungList100, GetZeitungDetail, glossarView, Highlights, Home, hotbuttonsaward,
            Hyperlink, IMMOBILIE_DETAIL, ImmobilienList, ImmobilienView, Internal_HtmlView,
            JobList, KachelOnly = 139, KalenderKatList, KalenderSearchList, KalenderSearchList_Stadt,
            KalenderView, KontaktInfo, Lebenslagen, LebenslagenDetail, link, LinkCatList,
            LinkList, LISTCONTENT, listSchnitzeljagdHints, Map_mit_Pins, MapView, menuePdfView,
            mitgliederList, mitgliedView, more, Muellkalender, Nachrichtencenter, NewsList, NewsView, NONE,
            notavailable, Notdienst_Detail, Notdienste, NotdiensteView, NotificationDetailView,
            NotificationListView = 169, Notruf, Notruf_Detail, NotrufList, openWahlDialog, pcardView, PdfView,
            Person, Personenliste, playSchnitzeljagd, poi, POIDETAIL, POIDetail,
            PoiDetail, poiDetail, poiGetDetailData, PoiKategorie, PoiKategorieDetail, PoiListAll,
            PoiListAll_Stadt, PoiView, PresseinfoList, pressReleaseView, PushList_Quartier,
            PushList_Stadt, pushreminder, pushtags, QRCode, Quiz,
            quiz, QuizView, readDatenschutzDetail, Review, RundgangKatList, saveMuellkalender,
            saveMuellkalenderData, Schnitzel, SchnitzelJagd, schnitzeljagdDetail,
            SchnitzelJagdPoiGoTo, SchnitzeljagdPoisGeo, SchnitzelJagdQRScanner, schnitzeljagdReset,
            schnitzeljagdStart, SehenwuerdigkeitList,
            SehenwuerdigkeitView, sendaction, settingsMuelllKalender, showSNFinisher, showSNProfil,
            Sitzungsbuch, Sitzungsbuch_Detail, SitzungsprotokollDetail, smartNewsLogin, smartNewsRangliste,
            solnorenBeschlusssammlung, solnorenParlamentsBeschluesseList, Sprechzeiten, StadtAmtstafelView,
            STELLE_DETAIL, StreetSearch, StreetSearchDep, Suche, TelevotingDetail, TelevotingList,
            Terminbeschreibung, termineVorschlagList, termineVorschlagView, Text, textItem, TextItemOnly,
            Textsuche, ThemenListAll, topicWithContent, TourenListAll, TourenView, tourinfo_calendar,
            tourinfo_cityselect, tourinfo_headlineDetail, undefiniert, UserLogin, v1_benutzer_aendern, v1_start,
            Veranstaltung, Veranstaltungen, VeranstaltungList, VeranstaltungList_Stadt,
            VeranstaltungView, VeranstaltungView_SS, Verkehrsknotenpunkte, verordnungDetail,
            verordnungList, videoList, videoList_Stadt, videoView, VorlagenBasicView,
            VorlagenBasicView_ACTIVETIME, VorlagenBasicView_SS, WebDetail, Wissenswertes, WLANCheck, Zeitung,
            ZeitungArchiv, Zusatzseite_List, Zusatzseite_View, Zusatzseiten_Stadt_List, Zustaendigkeit_AbtList,
            Zustaendigkeit_Detail,
            // the ZenteRo views' names (ZenteRoFunktion's names, joined onto this enum)
            list_zentero_CalenderList, list_zentero_CalenderList_3_Termin_From_Day,
            list_zentero_CalenderList_From_Day, list_zentero_CalenderListExt, list_zentero_FotogalerieFotos,
            list_zentero_Fotogalerien, list_zentero_GelbeSeite, list_zentero_Neuigkeiten,
            list_zentero_Neuigkeiten_IN_Kat, NachrichtencenterView,
            once_DetailKiosk, once_zentero_Beaconliste, PushTesten
        }

        private readonly bool useCache;

        /// <summary>
        /// useCache: a read may be answered from the answers kept by HttpRequest (while
        /// HttpRequest.EnableCaching is on); false always asks the server, and keeps its answer.
        /// </summary>
        public Gem2GoHttpConnection(int gnr, int sprachId = 1, bool useCache = true)
        {
            Gnr = gnr;
            SprachId = sprachId;
            this.useCache = useCache;
        }

        /// <summary>The base address of the content server, set by the host or a test.</summary>
        public static string ServerUrl { get; set; }

        /// <summary>The device's id, set by the platform; AppDeviceId stands in where it is null.</summary>
        public static string AppUniqueDeviceId { get; set; }
        public static string AppDeviceId { get; set; }

        /// <summary>The server interface version the app speaks (shown as "3.1.4").</summary>
        public static int IfVersionId
        {
            get { return 314; }
        }

        /// <summary>
        /// The code the app's requests identify themselves with: the interface version.
        /// </summary>
        public static string IfCode
        {
            get { return IfVersion; }
        }

        /// <summary>
        /// Until when the server's access token holds; the server's protocol has no token, so
        /// it never runs out.
        /// </summary>
        public static DateTime TokenValidUntil
        {
            get { return DateTime.MaxValue; }
        }

        public static string IfVersion
        {
            get { return IfVersionId.ToString(); }
        }

        public int Gnr { get; }
        public int SprachId { get; }

        /// <summary>The login session (set by the views after setLogin), sent with every write.</summary>
        public string SessionId { get; set; }

        /// <summary>The tile menu XML RequestAsync got, null when it failed.</summary>
        public string Response { get; private set; }

        /// <summary>Whether RequestAsync got an answer.</summary>
        public bool LastSuccessful { get; private set; }

        /// <summary>
        /// The records the server answers for funktion and the parameters, null when the request
        /// fails or the answer is no JSON array of T.
        /// </summary>
        public async Task<List<T>> getDataList<T>(string funktion, params KeyValuePair<string, string>[] args)
        {
            string text = await HttpRequest.getAsync(address(funktion) + "?" + query(args), useCache).ConfigureAwait(false);
            if (text == null)
                return null;
            try
            {
                return JsonConvert.DeserializeObject<List<T>>(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The record at url (absolute, or relative to ServerUrl): a JSON object, or the first of
        /// an array; null when there is none or the request fails.
        /// </summary>
        public async Task<jsonTextListItem> getData(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                url = (ServerUrl ?? "").TrimEnd('/') + "/" + url.TrimStart('/');
            string text = await HttpRequest.getAsync(url, useCache).ConfigureAwait(false);
            if (text == null)
                return null;
            try
            {
                JToken json = JToken.Parse(text);
                JObject record = (json is JArray ? json.First : json) as JObject;
                return record?.ToObject<jsonTextListItem>();
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the municipality's tile menu (getGemeindeDetail) into Response and
        /// LastSuccessful, then calls onDone.
        /// </summary>
        public async Task RequestAsync(Func<bool> onDone)
        {
            Response = await HttpRequest.getAsync(address("getGemeindeDetail") + "?" + query(null), useCache);
            LastSuccessful = Response != null;
            onDone();
        }

        /// <summary>Registers a kiosk player; the one answer's status is the licence (0: refused). Null when failed.</summary>
        public async Task<List<jsonStatusResponse>> setKioskPlayer(string playerId, string bez)
        {
            return statusList(await post("setKioskPlayer", new JObject { { "playerId", playerId }, { "bez", bez } }).ConfigureAwait(false));
        }

        /// <summary>Asks the server to send this device a test push; [0].success tells. Null when failed.</summary>
        public async Task<List<jsonStatusResponse>> testPush()
        {
            return statusList(await post("testPush", new JObject()).ConfigureAwait(false));
        }

        public async Task setBeaconDiscovered(string instanceId, float voltage, bool gesehen)
        {
            await post("setBeaconDiscovered", new JObject { { "instanceId", instanceId }, { "voltage", voltage }, { "gesehen", gesehen } }).ConfigureAwait(false);
        }

        /// <summary>Sends the device's push subscriptions; false when it failed.</summary>
        public async Task<bool> setPush(List<pushTags> tags, bool subscribeToTopics, bool removeTopics)
        {
            var values = new JObject
            {
                { "tags", tags != null ? JToken.FromObject(tags) : null },
                { "subscribeToTopics", subscribeToTopics },
                { "removeTopics", removeTopics }
            };
            return succeeded(await post("setPush", values).ConfigureAwait(false));
        }

        public async Task<bool> setFavoritenAnzahl(int anzahl)
        {
            return succeeded(await post("setFavoritenAnzahl", new JObject { { "anzahl", anzahl } }).ConfigureAwait(false));
        }

        /// <summary>
        /// Sends an enquiry (the files as base64 strings, latitude/longitude null when NaN) and
        /// returns its number; throws when it could not be sent.
        /// </summary>
        public async Task<int> setAnfrage(string name, string email, string tel, string anschrift, string betreff, string anfrage, double latitude, double longitude,
            MemoryStream[] files, string[] fileNames, int anfrageOnr, int antwortOnr, int typoOnr)
        {
            var values = new JObject
            {
                { "name", name }, { "email", email }, { "tel", tel }, { "anschrift", anschrift }, { "betreff", betreff }, { "anfrage", anfrage },
                { "latitude", double.IsNaN(latitude) ? null : (JToken)latitude },
                { "longitude", double.IsNaN(longitude) ? null : (JToken)longitude },
                { "files", files != null ? new JArray(files.Select(f => Convert.ToBase64String(f.ToArray()))) : null },
                { "fileNames", fileNames != null ? new JArray(fileNames) : null },
                { "anfrageOnr", anfrageOnr }, { "antwortOnr", antwortOnr }, { "typoOnr", typoOnr }
            };
            JObject answer = await post("setAnfrage", values).ConfigureAwait(false);
            if (!succeeded(answer))
                throw new HttpRequestException("setAnfrage: the server did not take the enquiry");
            return (int?)answer["onr"] ?? 0;
        }

        /// <summary>Marks a push message read (onr int.MinValue: none).</summary>
        public async Task setPushGelesen(Guid msgId, int onr)
        {
            await post("setPushGelesen", new JObject { { "msgId", msgId }, { "onr", onr } }).ConfigureAwait(false);
        }

        /// <summary>Marks a push message deleted (onr int.MinValue: none).</summary>
        public async Task setPushGeloescht(Guid msgId, int onr)
        {
            await post("setPushGeloescht", new JObject { { "msgId", msgId }, { "onr", onr } }).ConfigureAwait(false);
        }

        /// <summary>Starts a prepaid-card ride; returns the transaction number, null when refused or failed.</summary>
        public async Task<string> setStartTransaktion(int fahrgastOnr, int praemieOnr, double betrag)
        {
            JObject answer = await post("setStartTransaktion", new JObject { { "fahrgastOnr", fahrgastOnr }, { "praemieOnr", praemieOnr }, { "betrag", betrag } }).ConfigureAwait(false);
            return succeeded(answer) ? (string)answer["transaktionsnummer"] : null;
        }

        /// <summary>Stops (or with cancel, cancels) a ride; the answer's status, or -1 when refused or failed.</summary>
        public async Task<int> setStopTransaktion(string transaktionsnummer, bool cancel = false)
        {
            JObject answer = await post("setStopTransaktion", new JObject { { "transaktionsnummer", transaktionsnummer }, { "cancel", cancel } }).ConfigureAwait(false);
            return succeeded(answer) ? (int?)answer["status"] ?? 0 : -1;
        }

        public async Task setSchnitzelJagdGeraetePoi(int poiOnr, string email, string handy)
        {
            await post("setSchnitzelJagdGeraetePoi", new JObject { { "poiOnr", poiOnr }, { "email", email }, { "handy", handy } }).ConfigureAwait(false);
        }

        public async Task<bool> resetSchnitzeJagd(string detailOnr, string seriennummer, string passwort)
        {
            return succeeded(await post("resetSchnitzeJagd", new JObject { { "detailOnr", detailOnr }, { "seriennummer", seriennummer }, { "passwort", passwort } }).ConfigureAwait(false));
        }

        public async Task<bool> setUniCornGewinnspiel(string email)
        {
            return succeeded(await post("setUniCornGewinnspiel", new JObject { { "email", email } }).ConfigureAwait(false));
        }

        /// <summary>Casts a vote for the chosen answers (null: none, only the results are wanted); throws when it failed.</summary>
        public async Task setTelevoting(int onr, List<int> werteOnrs)
        {
            var values = new JObject { { "onr", onr }, { "werteOnrs", werteOnrs != null ? new JArray(werteOnrs) : null } };
            if (!succeeded(await post("setTelevoting", values).ConfigureAwait(false)))
                throw new HttpRequestException("setTelevoting: the server did not take the vote");
        }

        /// <summary>
        /// Writes (or with delete, deletes) a review of the object onr through the server function
        /// funktion ("setpoireview", "setroutereview"); returns the review's number, -1 when it
        /// failed. The values go under the names the review reads use (the object as "detailonr",
        /// the parameter its reviews are read by; the server numbers the review itself in "onr"),
        /// so that the review is listed.
        /// </summary>
        public async Task<int> setRating(int onrGnr, int stars, string text, string proTags, int ratingId, int onr, bool delete, string funktion)
        {
            var values = new JObject
            {
                { "onrgnr", onrGnr }, { "detailonr", onr }, { "rating", stars }, { "ratingtext", text }, { "proTags", proTags },
                { "ratingId", ratingId }, { "delete", delete }
            };
            JObject answer = await post(funktion, values).ConfigureAwait(false);
            return succeeded(answer) ? (int?)answer["onr"] ?? 0 : -1;
        }

        /// <summary>Logs in; returns the session id, null when refused or failed.</summary>
        public async Task<string> setLogin(string username, string passwort)
        {
            JObject answer = await post("setLogin", new JObject { { "username", username }, { "passwort", passwort } }).ConfigureAwait(false);
            return succeeded(answer) ? (string)answer["sessionid"] : null;
        }

        /// <summary>Ends the session SessionId on the server.</summary>
        public async Task setLogout()
        {
            await post("setLogout", new JObject()).ConfigureAwait(false);
        }

        private static string address(string funktion)
        {
            return (ServerUrl ?? "").TrimEnd('/') + "/" + Uri.EscapeDataString(funktion ?? "");
        }

        private string query(KeyValuePair<string, string>[] args)
        {
            var parameters = new List<string>();
            if (Gnr > 0)
                parameters.Add("gnr=" + Gnr);
            parameters.Add("lang=" + SprachId);
            // reads within a login (the bonus card) answer for its session, as the writes do
            if (!string.IsNullOrEmpty(SessionId))
                parameters.Add("sessionid=" + Uri.EscapeDataString(SessionId));
            // the values as the callers give them: a caller escapes what needs it (search, fotourl)
            if (args != null)
                foreach (var arg in args)
                    if (!string.IsNullOrEmpty(arg.Key))
                        parameters.Add(Uri.EscapeDataString(arg.Key) + "=" + arg.Value);
            return string.Join("&", parameters);
        }

        /// <summary>
        /// POSTs the values with gnr, lang, deviceId (escaped, as the reads send it) and sessionid;
        /// the answer object, null when the request failed.
        /// </summary>
        private async Task<JObject> post(string funktion, JObject values)
        {
            if (Gnr > 0)
                values["gnr"] = Gnr;
            values["lang"] = SprachId;
            string deviceId = AppUniqueDeviceId ?? AppDeviceId;
            if (!string.IsNullOrEmpty(deviceId))
                values["deviceId"] = Uri.EscapeDataString(deviceId);
            if (!string.IsNullOrEmpty(SessionId))
                values["sessionid"] = SessionId;
            string text = await HttpRequest.postAsync(address(funktion), values.ToString(Formatting.None)).ConfigureAwait(false);
            if (text == null)
                return null;
            try
            {
                return JObject.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static bool succeeded(JObject answer)
        {
            return answer != null && (bool?)answer["success"] != false;
        }

        private static List<jsonStatusResponse> statusList(JObject answer)
        {
            return answer != null ? new List<jsonStatusResponse> { answer.ToObject<jsonStatusResponse>() } : null;
        }
    }
}
