using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using gem2go.data.json;
using gem2go.data.sql;

namespace gem2go.data
{
    /// <summary>
    /// The municipality list (getGemeindeListe) and the municipalities' configuration
    /// (getGmdKonfig): read from the server, kept in the local database. An app bound to one
    /// municipality or region (independentGnr) is given only that one and its neighbours.
    /// </summary>
    public class GemeindeData
    {
        // The whole list as last read, for the whole process.
        private static List<gemeindeListItem> gemeinden;
        private static readonly object sync = new object();

        private readonly int independentGnr;

        // The list IsGemeindeListModified found changed; UpdateGemeindeList takes it.
        private List<gemeindeListItem> modifiedList;

        public GemeindeData() : this(0)
        {
        }

        /// <summary>
        /// independentGnr: the municipality (or region) the app is bound to; 0 for none.
        /// </summary>
        public GemeindeData(int independentGnr)
        {
            this.independentGnr = independentGnr;
        }

        /// <summary>
        /// The municipality list: the one held, or read from the server when forceNew is set or
        /// (loadIfEmpty) none is held; an empty list when there is none. Blocks on the request.
        /// </summary>
        public List<gemeindeListItem> GetGemeindeList(bool forceNew, bool loadIfEmpty)
        {
            List<gemeindeListItem> held;
            lock (sync)
                held = gemeinden;
            if (forceNew || (loadIfEmpty && (held == null || held.Count == 0)))
            {
                List<gemeindeListItem> read = Task.Run(() => readGemeindeList()).Result;
                if (read != null)
                    held = store(read);
            }
            return restrict(held ?? new List<gemeindeListItem>());
        }

        /// <summary>
        /// Whether the server's list differs from the one held; false when it can't be read.
        /// </summary>
        public async Task<bool> IsGemeindeListModified()
        {
            List<gemeindeListItem> read = await readGemeindeList().ConfigureAwait(false);
            if (read == null)
                return false;
            List<gemeindeListItem> held;
            lock (sync)
                held = gemeinden;
            if (held != null && signature(held) == signature(read))
                return false;
            modifiedList = read;
            return true;
        }

        /// <summary>
        /// Reads the list from the server (or takes the one IsGemeindeListModified read), stores
        /// and returns it; null when it can't be read.
        /// </summary>
        public async Task<List<gemeindeListItem>> UpdateGemeindeList()
        {
            List<gemeindeListItem> read = modifiedList ?? await readGemeindeList().ConfigureAwait(false);
            modifiedList = null;
            return read == null ? null : restrict(store(read));
        }

        /// <summary>
        /// The configuration of the municipality gnr: the stored one, unless reload is set or it
        /// was marked stale (LastModifyDate MinValue), then read from the server and stored. The
        /// stored one (or null) when the server can't be read.
        /// </summary>
        public async Task<gemeindeKonfig> GetGmdKonfig(int gnr, bool reload)
        {
            gemeindeKonfig stored = SqlDatabase.gemeindeKonfigGet(gnr);
            if (stored != null && !reload && stored.LastModifyDate != DateTime.MinValue)
                return stored;

            var connection = new Gem2GoHttpConnection(gnr, SprachId, false);
            List<jsonGmdKonfig> read = await connection.getDataList<jsonGmdKonfig>("getGmdKonfig").ConfigureAwait(false);
            jsonGmdKonfig json = read?.FirstOrDefault(k => k.gnr == gnr);
            if (json == null)
                return stored;

            var konfig = new gemeindeKonfig
            {
                Gnr = json.gnr,
                MobileName = json.mobilename,
                MobilePiwikId = json.mobilepiwikid,
                Domain = json.domain,
                Title = json.title,
                HeaderTitle = json.headertitle,
                HeaderIcon = json.headericon,
                StartImage = json.startimage,
                Latitude = json.latitude,
                Longitude = json.longitude,
                HasApp = json.hasapp,
                HasBaseMap = json.hasbasemap,
                HasWikitude = json.haswikitude,
                HasRole = json.hasrole,
                HasStrassenPush = json.hasstrassenpush,
                IsShell = json.isshell,
                HatBuergermeldung = json.hatbuergermeldung,
                AnfrageAdresseRequired = json.anfrageadresserequired,
                MenuTextColor = json.menutextcolor,
                BackgroundColor = json.backgroundcolor,
                BorderColor = json.bordercolor,
                LastModifyDate = DateTime.Now
            };
            SqlDatabase.gemeindeKonfigUpdate(konfig);
            return konfig;
        }

        /// <summary>
        /// The server's language number for the texts' language: 3 for Italian, 1 for German.
        /// </summary>
        internal static int SprachId
        {
            get
            {
                CultureInfo culture = Gem2Go.AppResourceTexts.Culture ?? CultureInfo.CurrentUICulture;
                return culture.TwoLetterISOLanguageName == "it" ? 3 : 1;
            }
        }

        /// <summary>
        /// The whole list from the server; null when it can't be read.
        /// </summary>
        private static async Task<List<gemeindeListItem>> readGemeindeList()
        {
            var connection = new Gem2GoHttpConnection(0, SprachId, false);
            List<jsonGemeindeListItem> read = await connection.getDataList<jsonGemeindeListItem>("getGemeindeListe").ConfigureAwait(false);
            if (read == null)
                return null;

            return read.Select(g => new gemeindeListItem
            {
                Gnr = g.gnr,
                Name = g.name,
                Plz = g.plz,
                Blnr = g.blnr,
                Latitude = g.latitude,
                Longitude = g.longitude,
                HasApp = g.hasapp,
                HasAmtswege = g.hasamtswege,
                HasMapfinder = g.hasmapfinder,
                FavImage = g.favimage,
                nachbarn = g.nachbarn ?? new List<int>()
            }).ToList();
        }

        /// <summary>
        /// independentGnr and its neighbours when the app is bound to one that is in the list;
        /// else the list.
        /// </summary>
        private List<gemeindeListItem> restrict(List<gemeindeListItem> list)
        {
            gemeindeListItem home = list.FirstOrDefault(g => g.Gnr == independentGnr);
            if (independentGnr <= 0 || home == null)
                return list;
            return list.Where(g => g == home || (home.nachbarn != null && home.nachbarn.Contains(g.Gnr))).ToList();
        }

        private static List<gemeindeListItem> store(List<gemeindeListItem> list)
        {
            SqlDatabase.gemeindeListItemBulkUpdate(list);
            lock (sync)
                gemeinden = list;
            return list;
        }

        // What the list comparison looks at: every field of every municipality, in order.
        private static string signature(List<gemeindeListItem> list)
        {
            return string.Join("\n", list.Select(g => string.Join("|", g.Gnr, g.Name, g.Plz, g.Blnr,
                g.Latitude.ToString(CultureInfo.InvariantCulture), g.Longitude.ToString(CultureInfo.InvariantCulture),
                g.HasApp, g.HasAmtswege, g.HasMapfinder, g.FavImage, string.Join(",", g.nachbarn ?? new List<int>()))));
        }
    }
}
