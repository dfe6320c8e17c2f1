/*
 * Checks values that the json and item classes derive from server data, one rule per test. The
 * rules cover street names with their part of the municipality, the function a kiosk entry type
 * maps to, kiosk countdown and pane defaults, playlist colours, notification card fields and
 * visibility, and the short text and row ids of stored tiles. Most tests build an object in code
 * or deserialize a short piece of JSON and then read one derived property. Only the last test
 * touches the database: it sets the static database path to its own temporary file and resets it
 * in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;
using Funktion = gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion;

namespace Gem2Go.Tests
{
    /// <summary>
    /// The rules the tile menu, push, street and kiosk classes compute.
    /// </summary>
    [Collection("SqlDatabase")]
    public class MunicipalityPushKioskItemTests
    {
        [Theory]
        [InlineData("Hauptstraße", "Nord", "Hauptstraße (Nord)")]
        [InlineData("Hauptstraße", "", "Hauptstraße")]
        [InlineData("Hauptstraße", null, "Hauptstraße")]
        public void StreetNameCarriesItsPartOfTheMunicipalityInBrackets(string bez, string fraktion, string expected)
        {
            // The part goes in brackets after a space. An empty or null fraktion leaves the bare
            // name, so no empty brackets appear.
            Assert.Equal(expected, new jsonMuellkalenderStrassen { bez = bez, fraktion = fraktion }.bezWithFraktion);
        }

        [Theory]
        [InlineData(1, Funktion.AmtsTafelView)]
        [InlineData(2, Funktion.FotogalerieView)]
        [InlineData(0, Funktion.None)]
        [InlineData(7165, Funktion.None)]
        public void KioskEntryTypeNamesTheReadOfItsPictures(int funktiontypid, Funktion expected)
        {
            // Type 1 gives AmtsTafelView and type 2 gives FotogalerieView. Both 0 and an unlisted
            // type give None.
            Assert.Equal(expected, new jsonGmdKonfig.KachelGruppeItem { funktiontypid = funktiontypid }.getFunktion);
        }

        [Fact]
        public void KioskOverlayCountdownStartsAtTheFullPeriod()
        {
            // The JSON stores 0, but reading the property gives the full period of 3. Once a real
            // value is set, it reads back as set: 3 counts down to 2, and -6 stays -6.
            var kiosk = JsonConvert.DeserializeObject<jsonKiosk>("{\"overlayTimeout\": 3, \"nextOverlayTimeout\": 0}");
            Assert.Equal(3, kiosk.nextOverlayTimeout);

            kiosk.nextOverlayTimeout--;
            Assert.Equal(2, kiosk.nextOverlayTimeout);
            kiosk.nextOverlayTimeout = -6;
            Assert.Equal(-6, kiosk.nextOverlayTimeout);
        }

        [Fact]
        public void KioskEntryWithoutPositionPlaysInTheFirstPane()
        {
            var items = JsonConvert.DeserializeObject<List<jsonKioskTimelineItem>>("[{\"duration\": 5}, {\"positiontypid\": 2}]");

            // When positiontypid is absent from the JSON it stays int.MinValue, which the test
            // treats as the first pane. An explicit 2 equals LARGE_RIGHT.
            Assert.Equal(int.MinValue, items[0].positiontypid);
            Assert.Equal((int)kachelgruppen_position.LARGE_RIGHT, items[1].positiontypid);
        }

        [Fact]
        public void KioskPlaylistColourIsTransparentWhenNotSet()
        {
            Assert.Equal(Color.FromHex("#336699"), new jsonKioskPlaylist { hintergrundfarbe = "#336699" }.getColor());
            // With no hintergrundfarbe set, getColor returns Transparent.
            Assert.Equal(Color.Transparent, new jsonKioskPlaylist().getColor());
        }

        [Fact]
        public void NotificationShowsItsDateAndOnlyTheLinesItHas()
        {
            var message = new notificationItem();
            // This is a fully filled message. The second argument is true here and false for the
            // empty notification below.
            message.loadFromJson(99001, true, new jsonNotificationListItem
            {
                bez = "Straßensperre",
                datum = new DateTime(2021, 3, 5, 14, 0, 0),
                msgid = Guid.NewGuid(),
                kachelfunktion = "NewsView",
                backgroundcolor = "#2E7D32"
            });
            var empty = new notificationItem();
            // A kachelfunktion string that matches no enum member maps to None.
            empty.loadFromJson(99001, false, new jsonNotificationListItem { kachelfunktion = "NoSuchFunktion" });

            Assert.Equal("05.03.2021", message.SubTitle);
            // For this message the title and date lines are visible, while the detail text and
            // header infos stay hidden because the record has none.
            Assert.Equal((true, true, false, false), (message.BezeichnungVisible, message.DatumVisible, message.DetailTextVisible, message.HeaderInfosVisible));
            Assert.Equal(Funktion.NewsView, message.KachelFunktion);
            Assert.Equal(Color.FromHex("#2E7D32"), message.BackgroundColor);
            // Item returns the notification object itself.
            Assert.Same(message, message.Item);

            // Without a date, Datum stays at MinValue and SubTitle is null instead of a formatted
            // MinValue.
            Assert.Equal(DateTime.MinValue, empty.Datum);
            Assert.Null(empty.SubTitle);
            Assert.Equal((false, false), (empty.BezeichnungVisible, empty.DatumVisible));
            Assert.Equal(Funktion.None, empty.KachelFunktion);
            // A notification with no colours gets a Transparent border.
            Assert.Equal(Color.Transparent, empty.BorderColor);
        }

        [Fact]
        public void NotificationCardButtonsShowForMessagesNoticesAndUpdates()
        {
            var message = new notificationItem();
            message.loadFromJson(99001, true, new jsonNotificationListItem { msgid = Guid.NewGuid() });

            Assert.True(message.IsVisible);
            // The card's buttons show for an item with a message id, a DataRecordId or an
            // ExternalLink. An item with none of these hides them.
            Assert.True(new notificationItem { DataRecordId = 4 }.IsVisible);
            Assert.True(new notificationItem { ExternalLink = "https://musterdorf.example/update" }.IsVisible);
            Assert.False(new notificationItem().IsVisible);
        }

        [Fact]
        public void TileShortTextIsItsTextAndStoredTilesGetARowId()
        {
            string path = Path.Combine(Path.GetTempPath(), "gem2go-" + Guid.NewGuid().ToString("N") + ".db3");
            // The path is static, so it must be set before SaveSqliteOrder opens the database.
            SqlDatabase.DatabasePath = path;
            try
            {
                // The tiles are saved under municipality 99001 in list order, and the read back
                // below relies on that order.
                new List<menuItem>
                {
                    new menuItem { KachelGid = Guid.NewGuid(), Text = "Nachrichten", KachelFunktion = Funktion.NewsList },
                    new menuItem { KachelGid = Guid.NewGuid(), Text = "Website", KachelFunktion = Funktion.WebDetail }
                }.SaveSqliteOrder(99001);

                var stored = SqlDatabase.gemeindeKachelGetList(99001);
                // The stored KachelKurztext equals each tile's Text.
                Assert.Equal(new[] { "Nachrichten", "Website" }, stored.Select(k => k.KachelKurztext));
                // The database gives every stored row a positive DataRecordId, and no two rows
                // share one.
                Assert.All(stored, k => Assert.True(k.DataRecordId > 0));
                Assert.Equal(2, stored.Select(k => k.DataRecordId).Distinct().Count());
            }
            finally
            {
                // Resetting in finally clears the path even when an assertion fails, before the
                // file is deleted.
                SqlDatabase.DatabasePath = null;
                try { File.Delete(path); } catch (IOException) { }
            }
        }
    }
}
