/*
 * Checks the settings store and the favourites of SqlDatabase against a fresh database file for
 * each test. The constructor points the static DatabasePath at a unique temporary file, and
 * Dispose clears the path and deletes the file. The collection attribute keeps these tests from
 * running in parallel with other tests of that collection, which matters because DatabasePath is
 * static and shared.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using gem2go.data;
using gem2go.data.sql;
using Xunit;
using SettingType = gem2go.data.sql.userSetting.SettingType;

namespace Gem2Go.Tests
{
    [Collection("SqlDatabase")]
    public class SqlDatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own file; "N" formats
        /// the Guid as 32 hex digits without dashes.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "gem2go-" + Guid.NewGuid().ToString("N") + ".db3");

        public SqlDatabaseTests()
        {
            SqlDatabase.DatabasePath = path;
        }

        public void Dispose()
        {
            // The path is cleared before the delete; an IOException, for example from a file still
            // in use, is ignored so cleanup does not fail the test.
            SqlDatabase.DatabasePath = null;
            try { File.Delete(path); } catch (IOException) { }
        }

        [Fact]
        public void SettingsRoundTripPerTypeAndGiveTheDefaultWhenMissing()
        {
            // AddTicks(1234567) adds 0.1234567 s, so the round trip must keep full tick precision,
            // not just whole seconds.
            var when = new DateTime(2024, 3, 1, 12, 30, 15, DateTimeKind.Utc).AddTicks(1234567);

            // Nothing has been stored yet, so each call returns the default passed in.
            Assert.Equal(-1, SqlDatabase.getSetting(99001, SettingType.LastUsedFilterGNR, -1));
            Assert.Equal("", SqlDatabase.getSetting(0, SettingType.MapType, ""));
            Assert.True(SqlDatabase.getSetting(0, SettingType.InsertHomeGemeinde, true));
            Assert.Equal(1.0, SqlDatabase.getSetting(0, SettingType.mainFontSkaleFaktor, 1.0));
            Assert.Equal(DateTime.MinValue, SqlDatabase.getSetting(99001, SettingType.Startseite_abgerufen, DateTime.MinValue));

            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Writing under de-AT (decimal comma) and reading under en-US (decimal point)
                // turns a culture-dependent format into a wrong value or failed read, for example
                // 1.15 stored as "1,15".
                CultureInfo.CurrentCulture = new CultureInfo("de-AT");
                SqlDatabase.setSetting(99001, SettingType.LastUsedFilterGNR, 42);
                // The second write replaces the first, so 43 is read back.
                SqlDatabase.setSetting(99001, SettingType.LastUsedFilterGNR, 43);
                SqlDatabase.setSetting(0, SettingType.MapType, "Satellite");
                // MapType and MAPTYPE differ only in case and must stay separate settings.
                SqlDatabase.setSetting(0, SettingType.MAPTYPE, "Hybrid");
                SqlDatabase.setSetting(0, SettingType.InsertHomeGemeinde, false);
                SqlDatabase.setSetting(0, SettingType.mainFontSkaleFaktor, 1.15);
                SqlDatabase.setSetting(99001, SettingType.Startseite_abgerufen, when);
                CultureInfo.CurrentCulture = new CultureInfo("en-US");

                Assert.Equal(43, SqlDatabase.getSetting(99001, SettingType.LastUsedFilterGNR, -1));
                // Settings are kept per gnr: 99002 never got a value and falls back to the
                // default.
                Assert.Equal(-1, SqlDatabase.getSetting(99002, SettingType.LastUsedFilterGNR, -1));
                Assert.Equal("Satellite", SqlDatabase.getSetting(0, SettingType.MapType, ""));
                Assert.Equal("Hybrid", SqlDatabase.getSetting(0, SettingType.MAPTYPE, ""));
                Assert.False(SqlDatabase.getSetting(0, SettingType.InsertHomeGemeinde, true));
                Assert.Equal(1.15, SqlDatabase.getSetting(0, SettingType.mainFontSkaleFaktor, 1.0));
                DateTime read = SqlDatabase.getSetting(99001, SettingType.Startseite_abgerufen, DateTime.MinValue);
                Assert.Equal(when, read);
                // The stored DateTime must come back with Kind Utc, not Local or Unspecified.
                Assert.Equal(DateTimeKind.Utc, read.Kind);
            }
            finally
            {
                // Restores the caller's culture even if an assertion failed.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FavouritesAreAddedUpdatedAndDeleted()
        {
            SqlDatabase.gemeindeFavoriteAddFavorite(new gemeindeFavorite { Gnr = 99001, Name = "Musterdorf", HasApp = true, LastUsed = new DateTime(2024, 1, 1) });
            SqlDatabase.gemeindeFavoriteAddFavorite(new gemeindeFavorite { Gnr = 99002, Name = "Beispielstadt", LastUsed = new DateTime(2024, 2, 1) });

            gemeindeFavorite musterdorf = SqlDatabase.gemeindeFavoriteGetList().Single(f => f.Gnr == 99001);
            Assert.Equal("Musterdorf", musterdorf.Name);
            Assert.True(musterdorf.HasApp);

            musterdorf.LastUsed = new DateTime(2024, 6, 1);
            SqlDatabase.gemeindeFavoriteUpdate(musterdorf);
            // Update changes the existing row: the list still has two favourites.
            Assert.Equal(new DateTime(2024, 6, 1), SqlDatabase.gemeindeFavoriteGetList().Single(f => f.Gnr == 99001).LastUsed);
            Assert.Equal(2, SqlDatabase.gemeindeFavoriteGetList().Count);

            SqlDatabase.gemeindeFavoriteDelFavorite(musterdorf);
            // Deleting by the favourite object leaves only 99002.
            Assert.Equal(new[] { 99002 }, SqlDatabase.gemeindeFavoriteGetList().Select(f => f.Gnr));
        }
    }
}
