/*
 * Parses the municipality detail XML that sits in the test output folder into tiles, then checks
 * their group ranks, functions, detail numbers and external link, and checks that saving them
 * fills the group table in the local database. Each test instance works on its own temporary
 * database file. The constructor points the static SqlDatabase path at that file, and Dispose
 * clears the path and deletes the file. The SqlDatabase collection keeps these tests from running
 * alongside other tests that set the same static path.
 */
using System;
using System.IO;
using System.Linq;
using gem2go.data;
using gem2go.data.sql;
using Xunit;

namespace Gem2Go.Tests
{
    // The tile menu of stubs/server/data/getGemeindeDetail_99001.xml (copied to the output).
    [Collection("SqlDatabase")]
    public class MenuXmlTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new file name, so tiles and icons stored by one test never
        /// show up in another.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "gem2go-" + Guid.NewGuid().ToString("N") + ".db3");
        /// <summary>
        /// Both tests parse this same text, read from the copy placed next to the test assembly.
        /// </summary>
        private readonly string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "getGemeindeDetail_99001.xml"));

        public MenuXmlTests()
        {
            // The path is static, so it must be set before any parse or save touches the database.
            SqlDatabase.DatabasePath = path;
        }

        public void Dispose()
        {
            SqlDatabase.DatabasePath = null;
            // A missing or still-locked file does not fail the test, so an IOException here is
            // swallowed.
            try { File.Delete(path); } catch (IOException) { }
        }

        [Fact]
        public void GroupTilesAreParsedIntoTilesAndStoredGroups()
        {
            bool refreshBilderNeeded = false;
            var tiles = gem2goListItemXmlParser.parseGemeindeDetailDocument(xml, ref refreshBilderNeeded, "");

            // Only ids up to 105 are kept, which are the grouped tiles these checks look at.
            var first = tiles.Where(t => t.KachelId <= 105).ToList();
            Assert.Equal(new[] { 101, 102, 103, 104, 105 }, first.Select(t => t.KachelId));
            // GruppeReihung is the rank of the tile's group: the first three tiles are in group 1
            // and the last two in group 2.
            Assert.Equal(new[] { 1, 1, 1, 2, 2 }, first.Select(t => t.GruppeReihung));
            Assert.Equal(Gem2GoHttpConnection.Gem2GoFunktion.TelevotingDetail, first[2].KachelFunktion);
            Assert.Equal(501, first[2].DetailOnr);
            Assert.Equal("https://musterdorf.example/", first[4].ExternalLink);
            Assert.True(refreshBilderNeeded); // no icons stored yet

            // Saving the tiles also stores their groups, and the read below depends on that.
            tiles.SaveSqliteOrder(99001);
            var groups = SqlDatabase.gemeindeKachelGruppeGetList(99001).OrderBy(g => g.Reihung);
            Assert.Equal(new[] { "Aktuelles", "Service" }, groups.Select(g => g.Bez).Take(2));

            // The flag is passed by ref, so it is reset here; otherwise the value from the first
            // parse would leak into this check.
            refreshBilderNeeded = false;
            gem2goListItemXmlParser.parseGemeindeDetailDocument(xml, ref refreshBilderNeeded, "");
            Assert.False(refreshBilderNeeded); // the stored icons are the same
        }

        [Fact]
        public void TopTilesAreTheTopElementsTiles()
        {
            // The first top tile is expected to be marked as top and to have group rank 0, which
            // puts it outside the numbered groups.
            var top = gem2goListItemXmlParser.parseGemeindeDetailTopDocument(xml);

            var tile = top.First();
            Assert.Equal(106, tile.KachelId);
            Assert.Equal(Gem2GoHttpConnection.Gem2GoFunktion.GemeindeInfo, tile.KachelFunktion);
            Assert.True(tile.KachelIsTop);
            Assert.Equal(0, tile.GruppeReihung);
        }
    }
}
