using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using gem2go.data.json;
using gem2go.data.sql;
using Gem2Go.views;
using SQLite;

namespace gem2go.data
{
    /// <summary>
    /// The app's local database: settings, favourites, the municipality list and configuration,
    /// menu tiles and groups, push subscriptions, the saved street, scavenger-hunt progress, seen
    /// awards, the running bonus-card ride and logins. One SQLite file (DatabasePath, given by
    /// the host or a test), opened at the first call; calls may come from any thread.
    /// </summary>
    public static class SqlDatabase
    {
        private static readonly object sync = new object();
        private static SQLiteConnection connection;
        private static string connectionPath;

        /// <summary>
        /// The database file. Set before the first call; when it is set to another file, the next
        /// call opens that one.
        /// </summary>
        public static string DatabasePath { get; set; }

        #region settings

        /// <summary>
        /// A setting of the municipality gnr (0: the app's); defaultValue when it was never set
        /// or does not read as T.
        /// </summary>
        public static T getSetting<T>(int gnr, userSetting.SettingType type, T defaultValue = default(T))
        {
            string text = run(db => db.Table<userSetting>().Where(s => s.Gnr == gnr && s.Type == type).FirstOrDefault()?.Value);
            if (text == null)
                return defaultValue;
            try
            {
                return (T)fromText(text, typeof(T));
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return defaultValue;
            }
        }

        public static void setSetting<T>(int gnr, userSetting.SettingType type, T value)
        {
            var setting = new userSetting { Gnr = gnr, Type = type, Value = toText(value) };
            run(db => db.InsertOrReplace(setting));
        }

        private static string toText(object value)
        {
            if (value == null)
                return null;
            if (value is DateTime)
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            if (value is double || value is float)
                return ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is IFormattable && !(value is Enum))
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        private static object fromText(string text, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string) || t == typeof(object))
                return text;
            if (t == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (t.IsEnum)
                return Enum.Parse(t, text);
            if (t == typeof(Guid))
                return Guid.Parse(text);
            return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }

        #endregion

        #region municipalities

        /// <summary>
        /// The stored configuration of the municipality; null when there is none.
        /// </summary>
        public static gemeindeKonfig gemeindeKonfigGet(int gnr)
        {
            return run(db => db.Find<gemeindeKonfig>(gnr));
        }

        /// <summary>
        /// Stores the configuration, replacing the municipality's earlier one.
        /// </summary>
        public static void gemeindeKonfigUpdate(gemeindeKonfig konfig)
        {
            run(db => db.InsertOrReplace(konfig));
        }

        public static void gemeindeKonfigDel(gemeindeKonfig konfig)
        {
            run(db => db.Delete<gemeindeKonfig>(konfig.Gnr));
        }

        /// <summary>
        /// Replaces the stored municipality list.
        /// </summary>
        public static void gemeindeListItemBulkUpdate(List<gemeindeListItem> gemeinden)
        {
            if (gemeinden == null)
                return;
            run(db => db.RunInTransaction(() =>
            {
                db.DeleteAll<gemeindeListItem>();
                db.InsertAll(gemeinden, false);
            }));
        }

        public static List<gemeindeFavorite> gemeindeFavoriteGetList()
        {
            return run(db => db.Table<gemeindeFavorite>().ToList());
        }

        public static void gemeindeFavoriteAddFavorite(gemeindeFavorite favorite)
        {
            run(db => db.InsertOrReplace(favorite));
        }

        /// <summary>
        /// Stores the changed values (e.g. LastUsed) of a stored favourite.
        /// </summary>
        public static void gemeindeFavoriteUpdate(gemeindeFavorite favorite)
        {
            run(db => db.Update(favorite));
        }

        public static void gemeindeFavoriteDelFavorite(gemeindeFavorite favorite)
        {
            run(db => db.Delete<gemeindeFavorite>(favorite.Gnr));
        }

        #endregion

        #region menu tiles

        /// <summary>
        /// The municipality's stored tiles, by group and position.
        /// </summary>
        public static List<menuItem> gemeindeKachelGetList(int gnr)
        {
            return run(db => db.Table<menuItem>().Where(k => k.Gnr == gnr).OrderBy(k => k.GruppeReihung).ThenBy(k => k.Position).ToList());
        }

        /// <summary>
        /// The municipality's stored tile groups by Reihung; null when none are stored.
        /// </summary>
        public static List<menuGroup> gemeindeKachelGruppeGetList(int gnr)
        {
            var groups = run(db => db.Table<menuGroup>().Where(g => g.Gnr == gnr).OrderBy(g => g.Reihung).ToList());
            return groups.Count > 0 ? groups : null;
        }

        /// <summary>
        /// Stores the changed values (use count, last use) of a stored tile.
        /// </summary>
        public static void gemeindeKachelUpdate(menuItem kachel)
        {
            int gnr = kachel.Gnr;
            Guid gid = kachel.KachelGid;
            bool top = kachel.KachelIsTop;
            run(db => db.RunInTransaction(() =>
            {
                if (db.Table<menuItem>().Delete(k => k.Gnr == gnr && k.KachelGid == gid && k.KachelIsTop == top) > 0)
                    db.Insert(kachel);
            }));
        }

        public static void gemeindeKachelDel(menuItem kachel)
        {
            int gnr = kachel.Gnr;
            Guid gid = kachel.KachelGid;
            bool top = kachel.KachelIsTop;
            run(db => db.Table<menuItem>().Delete(k => k.Gnr == gnr && k.KachelGid == gid && k.KachelIsTop == top));
        }

        /// <summary>
        /// The municipality's stored tiles: the list that the removal of a favourite clears
        /// under this name too (there is no separate store of new tiles).
        /// </summary>
        public static List<menuItem> gemeindeKachelGetListNew(int gnr)
        {
            return gemeindeKachelGetList(gnr);
        }

        public static void gemeindeKachelDelNew(menuItem kachel)
        {
            gemeindeKachelDel(kachel);
        }

        /// <summary>
        /// Stores the tiles in their order (Position 1, 2, …) as the municipality's top tiles
        /// (group 0) or its other tiles, replacing the stored ones of that kind; a tile stored
        /// before keeps its use count and last use. Stores the groups the tiles name.
        /// </summary>
        internal static void gemeindeKachelSaveOrder(int gnr, bool top, List<menuItem> kacheln)
        {
            run(db => db.RunInTransaction(() =>
            {
                var stored = db.Table<menuItem>().Where(k => k.Gnr == gnr && k.KachelIsTop == top).ToList();
                for (int i = 0; i < kacheln.Count; i++)
                {
                    menuItem kachel = kacheln[i];
                    kachel.Gnr = gnr;
                    kachel.KachelIsTop = top;
                    kachel.Position = i + 1;
                    if (top)
                        kachel.GruppeReihung = 0;
                    menuItem old = stored.FirstOrDefault(k => k.KachelGid == kachel.KachelGid);
                    if (old != null)
                    {
                        kachel.UsedCounter = Math.Max(kachel.UsedCounter, old.UsedCounter);
                        if (old.LastUsed > kachel.LastUsed)
                            kachel.LastUsed = old.LastUsed;
                    }
                }
                db.Table<menuItem>().Delete(k => k.Gnr == gnr && k.KachelIsTop == top);
                db.InsertAll(kacheln, false);

                if (top)
                {
                    if (db.Table<menuGroup>().Where(g => g.Gnr == gnr && g.Reihung == 0).Count() == 0)
                        db.Insert(new menuGroup { Gnr = gnr, Reihung = 0 });
                }
                else
                {
                    db.Table<menuGroup>().Delete(g => g.Gnr == gnr && g.Reihung != 0);
                    foreach (var gruppe in kacheln.Where(k => k.GruppeReihung != 0).GroupBy(k => k.GruppeReihung))
                        db.Insert(new menuGroup { Gnr = gnr, Reihung = gruppe.Key, Bez = gruppe.First().GruppeBez });
                }
            }));
        }

        #endregion

        #region push

        public static List<pushTags> gemeindePushList(int gnr)
        {
            return run(db => db.Table<pushTags>().Where(p => p.Gnr == gnr).ToList());
        }

        /// <summary>
        /// Stores the subscription (its dates as UTC); it gets its DataRecordId.
        /// </summary>
        public static void gemeindePushTagAdd(pushTags tag)
        {
            tag.ObjektAktionsDatum = utc(tag.ObjektAktionsDatum);
            tag.PushDate = utc(tag.PushDate);
            run(db => db.Insert(tag));
        }

        /// <summary>
        /// Removes the stored subscription: its own record and any other of the same tile,
        /// object, date, category or street.
        /// </summary>
        public static void gemeindePushTagDel(pushTags tag)
        {
            if (tag == null)
                return;
            run(db => db.RunInTransaction(() =>
            {
                var same = db.Table<pushTags>().Where(p => p.Gnr == tag.Gnr).ToList()
                    .Where(p => p.DataRecordId == tag.DataRecordId
                        || (p.KachelGid == tag.KachelGid && p.Onr == tag.Onr && p.OnrGnr == tag.OnrGnr
                            && p.FunktionTypId == tag.FunktionTypId && p.TypoOnr == tag.TypoOnr && p.HnrId == tag.HnrId
                            && utc(p.ObjektAktionsDatum) == utc(tag.ObjektAktionsDatum)));
                foreach (var p in same)
                    db.Delete<pushTags>(p.DataRecordId);
            }));
        }

        /// <summary>
        /// A date as UTC; MinValue and MaxValue (no date) stay as they are.
        /// </summary>
        private static DateTime utc(DateTime date)
        {
            if (date == DateTime.MinValue || date == DateTime.MaxValue || date.Kind == DateTimeKind.Utc)
                return date;
            return date.ToUniversalTime();
        }

        /// <summary>
        /// The street saved for the municipality; null when there is none.
        /// </summary>
        public static pushStrassenSaveItem gemeindeStrassenItemGet(int gnr)
        {
            return run(db => db.Table<pushStrassenSaveItem>().Where(s => s.Gnr == gnr).FirstOrDefault());
        }

        /// <summary>
        /// Saves the street as the municipality's, replacing the one saved before.
        /// </summary>
        public static void gemeindeStrassenItemSet(pushStrassenSaveItem strasse)
        {
            int gnr = strasse.Gnr;
            run(db => db.RunInTransaction(() =>
            {
                db.Table<pushStrassenSaveItem>().Delete(s => s.Gnr == gnr);
                db.Insert(strasse);
            }));
        }

        public static void gemeindeStrassenItemDelete(pushStrassenSaveItem strasse)
        {
            int gnr = strasse.Gnr;
            run(db => db.Table<pushStrassenSaveItem>().Delete(s => s.Gnr == gnr));
        }

        #endregion

        #region scavenger hunt

        /// <summary>
        /// The user's stored hunt progress at the municipality (user and key name whose).
        /// </summary>
        public static List<schnitzeljagdUserPunkteItem> SchnitzelJagdList(int gnr, string user, string key)
        {
            string u = user ?? "";
            string k = key ?? "";
            return run(db => db.Table<schnitzeljagdUserPunkteItem>().Where(p => p.Gnr == gnr && p.user == u && p.key == k).ToList());
        }

        /// <summary>
        /// Stores the progress at the station, replacing what was stored for it.
        /// </summary>
        public static void SchnitzelJagdUpdate(schnitzeljagdUserPunkteItem punkt)
        {
            punkt.user = punkt.user ?? "";
            punkt.key = punkt.key ?? "";
            run(db => db.RunInTransaction(() =>
            {
                deleteSchnitzelJagd(db, punkt);
                db.Insert(punkt);
            }));
        }

        public static void SchnitzelJagdDel(schnitzeljagdUserPunkteItem punkt)
        {
            run(db => deleteSchnitzelJagd(db, punkt));
        }

        private static int deleteSchnitzelJagd(SQLiteConnection db, schnitzeljagdUserPunkteItem punkt)
        {
            int gnr = punkt.Gnr;
            string u = punkt.user ?? "";
            string k = punkt.key ?? "";
            string onr = punkt.onr;
            int poiOnr = punkt.poiOnr;
            return db.Table<schnitzeljagdUserPunkteItem>().Delete(p => p.Gnr == gnr && p.user == u && p.key == k && p.onr == onr && p.poiOnr == poiOnr);
        }

        /// <summary>
        /// The awards seen reached at the municipality.
        /// </summary>
        public static List<awardItem> AwardList(int gnr)
        {
            return run(db => db.Table<awardItem>().Where(a => a.Gnr == gnr).ToList());
        }

        public static void AwardAdd(awardItem award)
        {
            run(db => db.Insert(award));
        }

        #endregion

        #region bonus card and login

        /// <summary>
        /// The driver's running ride at the municipality; null when there is none.
        /// </summary>
        public static transaktionen transaktionGet(int gnr, int userOnr)
        {
            return run(db => db.Table<transaktionen>().Where(t => t.Gnr == gnr && t.UserOnr == userOnr).FirstOrDefault());
        }

        /// <summary>
        /// Stores the ride as the driver's running one.
        /// </summary>
        public static void transaktionAdd(transaktionen transaktion)
        {
            int gnr = transaktion.Gnr;
            int userOnr = transaktion.UserOnr;
            run(db => db.RunInTransaction(() =>
            {
                db.Table<transaktionen>().Delete(t => t.Gnr == gnr && t.UserOnr == userOnr);
                db.Insert(transaktion);
            }));
        }

        public static void transaktionDel(int gnr, int userOnr)
        {
            run(db => db.Table<transaktionen>().Delete(t => t.Gnr == gnr && t.UserOnr == userOnr));
        }

        /// <summary>
        /// The login at the municipality; null when there is none.
        /// </summary>
        public static userLoging userLoginGet(int gnr)
        {
            return run(db => db.Table<userLoging>().Where(l => l.Gnr == gnr).FirstOrDefault());
        }

        /// <summary>
        /// Stores the login as the municipality's, replacing the one before.
        /// </summary>
        public static void userLoginAdd(userLoging login)
        {
            int gnr = login.Gnr;
            run(db => db.RunInTransaction(() =>
            {
                db.Table<userLoging>().Delete(l => l.Gnr == gnr);
                db.Insert(login);
            }));
        }

        public static void userLoginDel(int gnr)
        {
            run(db => db.Table<userLoging>().Delete(l => l.Gnr == gnr));
        }

        #endregion

        #region preloaded content

        /// <summary>
        /// Reads the whole list of the tile's function (p.GenericListViewItemFunctions) for the
        /// municipality and keeps it in the local database as TItem rows, in place of the ones kept
        /// before; what was kept stays when the server can't be read.
        /// </summary>
        public static async Task loadAllContentItems<TJson, TItem>(gemeindeKonfig instanceConfig, GenericListView.GenericListViewParameter p)
            where TJson : jsonDataItem
            where TItem : itemBase, new()
        {
            int gnr = instanceConfig.Gnr;
            List<TJson> records = await new Gem2GoHttpConnection(gnr).getDataList<TJson>(p.GenericListViewItemFunctions.ToString()).ConfigureAwait(false);
            if (records == null)
                return;
            List<TItem> items = records.Select(r =>
            {
                var item = new TItem();
                item.loadFromJson(gnr, true, r);
                return item;
            }).ToList();
            run(db => db.RunInTransaction(() =>
            {
                db.CreateTable<TItem>();
                db.Table<TItem>().Delete(i => i.Gnr == gnr);
                db.InsertAll(items, false);
            }));
        }

        #endregion

        #region connection

        private static T run<T>(Func<SQLiteConnection, T> work)
        {
            lock (sync)
            {
                return work(open());
            }
        }

        private static void run(Action<SQLiteConnection> work)
        {
            lock (sync)
            {
                work(open());
            }
        }

        /// <summary>
        /// The connection to DatabasePath, opened (with its tables) at the first use and again
        /// when the path changed. Dates are stored as round-trip text, so they keep their kind.
        /// </summary>
        private static SQLiteConnection open()
        {
            if (connection != null && connectionPath == DatabasePath)
                return connection;
            if (string.IsNullOrEmpty(DatabasePath))
                throw new InvalidOperationException("SqlDatabase.DatabasePath is not set.");
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
            var db = new SQLiteConnection(new SQLiteConnectionString(DatabasePath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex,
                false, dateTimeStringFormat: "o"));
            db.CreateTable<userSetting>();
            db.CreateTable<gemeindeKonfig>();
            db.CreateTable<gemeindeListItem>();
            db.CreateTable<gemeindeFavorite>();
            db.CreateTable<menuItem>();
            db.CreateTable<menuGroup>();
            db.CreateTable<pushTags>();
            db.CreateTable<pushStrassenSaveItem>();
            db.CreateTable<schnitzeljagdUserPunkteItem>();
            db.CreateTable<awardItem>();
            db.CreateTable<transaktionen>();
            db.CreateTable<userLoging>();
            connection = db;
            connectionPath = DatabasePath;
            return db;
        }

        #endregion
    }
}
