/*
 * Drives the whole app through AppDriver's text screen, the way a user walks through the first
 * start and the favourites. Each step is wrapped in AsSoonAsShown, so it is retried until the
 * screen gets there; steps tap, type and answer dialogs by their visible labels. Results are
 * checked both on the rendered text and in the stored favourites and MainPage.instanceConfig.Gnr.
 * A test either starts fresh with Start or seeds favourites into a new database through
 * StartWithFavourites. Rows reduces the screen to the names in the favourites list.
 */
using System;
using System.IO;
using System.Linq;
using gem2go.data;
using gem2go.data.sql;
using Gem2Go.Host;
using Gem2Go.views;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// The first start and the municipality choice (FavoritenView) as a user goes through them.
    /// </summary>
    public class FavoritenJobTests
    {
        /// <summary>
        /// Screen.Gps is static and shared by all tests, so it is set before Start and cleared in
        /// finally, which keeps the location from leaking into later tests.
        /// </summary>
        [Fact]
        public void FirstStartShowsTheIntroAndAddsTheNearestMunicipalityAfterTheGpsQuestion()
        {
            // The phone stands next to Beispielstadt.
            Screen.Gps = (47.2600, 15.4100);
            try
            {
                Start();

                AsSoonAsShown(() => Assert.Contains("Einführung schließen", Screen.Show()));
                // Accepting the location question is what makes the app look up the nearest
                // municipality.
                AsSoonAsShown(() => Screen.Answer("Ok"));

                // Only the nearest municipality, 99002, is stored, and it becomes the current one.
                AsSoonAsShown(() => Assert.Equal(new[] { 99002 }, SqlDatabase.gemeindeFavoriteGetList().Select(f => f.Gnr)));
                AsSoonAsShown(() => Assert.Contains("Benachrichtigungen von Beispielstadt", Screen.Show()));
                Assert.Equal(99002, MainPage.instanceConfig.Gnr);

                AsSoonAsShown(() => Screen.Tap("Einführung schließen"));
                // Declining the notification question leaves the municipality open with the intro
                // closed.
                AsSoonAsShown(() => Screen.Answer("No"));
                string screen = Screen.Show();
                Assert.DoesNotContain("Einführung schließen", screen);
                Assert.Contains("Beispielstadt", screen);
            }
            finally
            {
                Screen.Gps = null;
            }
        }

        [Fact]
        public void SearchAddsAMunicipalityFromTheServersListAndOpensIt()
        {
            Start();
            // Cancelling the location question means nothing is added on its own, so the search
            // starts from an empty list.
            AsSoonAsShown(() => Screen.Answer("Cancel"));
            AsSoonAsShown(() => Screen.Tap("Einführung schließen"));
            AsSoonAsShown(() => Screen.Tap("Gemeinde hinzufügen"));

            // Typing "beisp" filters the server's list, so Beispielstadt is offered but Musterdorf
            // is not.
            AsSoonAsShown(() => Screen.Type("Gemeinde suchen", "beisp"));
            AsSoonAsShown(() =>
            {
                string screen = Screen.Show();
                Assert.Contains("Beispielstadt zu den Favoriten hinzufügen", screen);
                Assert.DoesNotContain("Musterdorf", screen);
            });
            AsSoonAsShown(() => Screen.Tap("Beispielstadt zu den Favoriten hinzufügen"));

            AsSoonAsShown(() => Assert.Contains("Benachrichtigungen von Beispielstadt", Screen.Show()));
            Assert.Equal(99002, MainPage.instanceConfig.Gnr);
            Assert.Equal(new[] { 99002 }, SqlDatabase.gemeindeFavoriteGetList().Select(f => f.Gnr));
            AsSoonAsShown(() => Screen.Answer("No"));

            CloseHints();
            AsSoonAsShown(() => Screen.Tap("Favoriten anzeigen"));
            // The tile list shows the one favourite followed by the add row.
            AsSoonAsShown(() => Assert.Equal(new[] { "Beispielstadt", "Gemeinde hinzufügen" }, Rows()));
        }

        [Fact]
        public void TappingAFavouriteSwitchesToThatMunicipality()
        {
            // Musterdorf (99001) was used more recently, so the app opens it first.
            StartWithFavourites((99001, DateTime.Now.AddHours(-1)), (99002, DateTime.Now.AddHours(-2)));
            AsSoonAsShown(() => Assert.Contains("Benachrichtigungen von Musterdorf", Screen.Show()));
            Screen.Answer("No");
            Assert.Equal(99001, MainPage.instanceConfig.Gnr);

            CloseHints();
            AsSoonAsShown(() => Screen.Tap("Favoriten anzeigen"));
            AsSoonAsShown(() => Screen.Tap("Beispielstadt"));

            AsSoonAsShown(() => Assert.Contains("Benachrichtigungen von Beispielstadt", Screen.Show()));
            Assert.Equal(99002, MainPage.instanceConfig.Gnr);
            Screen.Answer("No");
            Assert.Contains("Beispielstadt", Screen.Show());
            // Switching to Beispielstadt stamps its LastUsed with the current time in the
            // database.
            Assert.True(SqlDatabase.gemeindeFavoriteGetList().Single(f => f.Gnr == 99002).LastUsed > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void ManageModeFromTheSettingsListRemovesAFavouriteAfterTheConfirmation()
        {
            StartWithFavourites((99001, DateTime.Now.AddHours(-1)), (99002, DateTime.Now.AddHours(-2)));
            AsSoonAsShown(() => Screen.Answer("No"));

            OpenManageMode();
            AsSoonAsShown(() => Assert.Equal(new[] { "Musterdorf", "Beispielstadt" }, Rows()));

            AsSoonAsShown(() => Screen.Tap("Beispielstadt aus den Favoriten entfernen"));
            AsSoonAsShown(() => Assert.Contains("Möchten Sie Beispielstadt aus Ihren Gemeinden entfernen?", Screen.Show()));
            // Only after the confirmation is the favourite removed, both from the list and from
            // the database.
            Screen.Answer("Ok");

            AsSoonAsShown(() => Assert.Equal(new[] { "Musterdorf" }, Rows()));
            Assert.Equal(new[] { 99001 }, SqlDatabase.gemeindeFavoriteGetList().Select(f => f.Gnr));
        }

        [Fact]
        public void FavouritesAreOrderedByLastUseNewestFirst()
        {
            // Beispielstadt was used last, although Musterdorf has the lower number.
            StartWithFavourites((99001, DateTime.Now.AddHours(-2)), (99002, DateTime.Now.AddHours(-1)));
            // The most recently used favourite is the one opened at start.
            AsSoonAsShown(() => Assert.Contains("Benachrichtigungen von Beispielstadt", Screen.Show()));
            Screen.Answer("No");

            CloseHints();
            AsSoonAsShown(() => Screen.Tap("Favoriten anzeigen"));
            AsSoonAsShown(() => Assert.Equal(new[] { "Beispielstadt", "Musterdorf", "Gemeinde hinzufügen" }, Rows()));

            // Using Musterdorf puts it first, also in the list read again from the database.
            AsSoonAsShown(() => Screen.Tap("Musterdorf"));
            AsSoonAsShown(() => Assert.Contains("Benachrichtigungen von Musterdorf", Screen.Show()));
            Screen.Answer("No");
            OpenManageMode();
            // The manage list has no add row, and it is read again from the database, so the new
            // order there shows that LastUsed was stored.
            AsSoonAsShown(() => Assert.Equal(new[] { "Musterdorf", "Beispielstadt" }, Rows()));
        }

        /// <summary>
        /// Starts the app as a user who has used it before: the favourites (municipality, last
        /// use) are in the local database.
        /// </summary>
        static void StartWithFavourites(params (int Gnr, DateTime LastUsed)[] favourites)
        {
            // A new temporary folder on every call keeps tests from sharing a database.
            string data = Directory.CreateTempSubdirectory().FullName;
            // The path is set before the inserts so that they land in the new file; Boot then gets
            // the same folder.
            SqlDatabase.DatabasePath = Path.Combine(data, "gem2go.db3");
            foreach (var f in favourites)
                SqlDatabase.gemeindeFavoriteAddFavorite(new gemeindeFavorite { Gnr = f.Gnr, LastUsed = f.LastUsed });
            Program.Boot(null, data, null);
        }

        /// <summary>
        /// The help overlay over a municipality's first start: tapped through until it is gone.
        /// </summary>
        static void CloseHints()
        {
            // At most 20 taps, so a hint that never goes away ends the loop instead of hanging;
            // the loop stops as soon as no hint is shown.
            for (int i = 0; i < 20 && Screen.Show().Contains("Hinweis schließen"); i++)
                AsSoonAsShown(() => Screen.Tap("Hinweis schließen"));
        }

        /// <summary>
        /// Menu, settings, "Gemeinden verwalten", as the user taps them.
        /// </summary>
        static void OpenManageMode()
        {
            CloseHints();
            AsSoonAsShown(() => Screen.Tap("Menü anzeigen"));
            AsSoonAsShown(() => Screen.Tap("Einstellungen öffnen"));
            AsSoonAsShown(() => Screen.Tap("Gemeinden verwalten"));
            // The remove buttons appearing marks that manage mode is open.
            AsSoonAsShown(() => Assert.Contains("aus den Favoriten entfernen", Screen.Show()));
        }

        /// <summary>
        /// The rows the shown favourites list has, in its order: the tile list's "Name | Name" and
        /// the manage list's "… entfernen | Name | …"; the search and settings rows are left out.
        /// </summary>
        static string[] Rows()
        {
            // Only lines starting with "- " are rows, and their cells are split on " | ". A tile
            // row has two equal cells, such as "Beispielstadt | Beispielstadt", and gives the
            // first. A manage row has three cells, the first ending in the remove label, and gives
            // the second. Search and settings rows match neither shape.
            return Screen.Show().Split('\n')
                .Select(l => l.Trim())
                .Where(l => l.StartsWith("- "))
                .Select(l => l.Substring(2).Split(" | "))
                .Where(cells => cells.Length == 2 && cells[0] == cells[1] || cells.Length == 3 && cells[0].EndsWith("aus den Favoriten entfernen"))
                .Select(cells => cells.Length == 2 ? cells[0] : cells[1])
                .ToArray();
        }
    }
}
