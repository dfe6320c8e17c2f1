/*
 * Exercises the map screen opened from the bottom bar: its pins, map type, legend, own position,
 * in-map search and AR view. The checks read text dumps of the screen in which each pin appears as
 * "pin: name (lat,lon)". Because the map keeps the main thread busy, this class waits with its own
 * polling Soon, and its Shows repeats a full snapshot until all the texts appear together. Every
 * test fixes Screen.Gps and clears it in finally.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Gem2Go.Host;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// The map from the bottom bar with the pins of the screen it was opened from,
    /// its type (kept), legend, own position, the in-map search (suchekarte) and the AR view.
    /// </summary>
    public class MapViewJobTests
    {
        static void Tap(string text)
        {
            AsSoonAsShown(() => Screen.Tap(text));
        }

        // Retries step for at most 30 seconds without waiting for the main thread to stand still
        // (the map's search overlay keeps a 100 ms timer running).
        static void Soon(Action step)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    step();
                    return;
                }
                catch (Exception) when (clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(100);
                }
            }
        }

        static void Shows(params string[] texts)
        {
            // Each try takes a fresh snapshot, and it passes only when all the texts are in the
            // same one.
            Soon(() =>
            {
                string screen = Screen.Show();
                foreach (string text in texts)
                    Assert.Contains(text, screen);
            });
        }

        [Fact]
        public void PlaceMapShowsThePinsOwnPositionAndKeepsTheMapType()
        {
            // The own-position pin shows these coordinates without trailing zeros, as
            // "(47.21,15.33)".
            Screen.Gps = (47.2100, 15.3300);
            try
            {
                Start("gem2go://home?gnr=99001");
                ShownAfterTheStartQuestions("Entdecken");
                Tap("Entdecken");
                Tap("Ausflugsziele");
                ShownAfterTheStartQuestions("Einkehren und Einkaufen");

                Tap("Karte anzeigen");
                Shows("map at", "(street)", "pin: Badesee (47.212,15.3401)", "pin: Aussichtswarte Kogel (47.219,15.325)", "Karte schließen");
                Assert.DoesNotContain("Bäckerei Sonnenkorn", Screen.Show()); // no coordinates

                Tap("Meine Position anzeigen");
                Shows("pin: Meine Position (47.21,15.33)", "pin: Badesee");

                Tap("Kartentypen anzeigen");
                Tap("Satellitenkarte");
                Shows("(satellite)");

                // Closed and opened again, the map keeps the type chosen.
                Tap("Karte schließen");
                ShownAfterTheStartQuestions("Einkehren und Einkaufen");
                Tap("Karte anzeigen");
                Shows("(satellite)", "pin: Badesee");
                Tap("Kartentypen anzeigen");
                Tap("Basiskarte");
                Shows("(base map)");
                Tap("Standardkarte");
                Shows("(street)");
            }
            finally
            {
                Screen.Gps = null;
            }
        }

        [Fact]
        public void StartPageMapShowsWhatIsNearWithItsLegendAndSearchesIt()
        {
            Screen.Gps = (47.2100, 15.3300);
            try
            {
                Start("gem2go://home?gnr=99001");
                ShownAfterTheStartQuestions("Entdecken");

                Tap("Karte anzeigen");
                Soon(() => Screen.Answer("Ok")); // use the position for what is near
                Shows("pin: Meine Position (47.21,15.33)", "pin: Badesee", "pin: Aussichtswarte Kogel", "pin: Pfarrkirche");
                Assert.DoesNotContain("Burgruine Hochstein", Screen.Show()); // over 15 km away

                // The legend names the pins' icons (the legend button is named as the position one).
                Soon(() => Screen.Tap("Kartentypen anzeigen"));
                Soon(() => Screen.Tap("Meine Position anzeigen"));
                Shows("\nAussicht\n", "\nBaden\n", "Zurück zur Karte");
                // Back is called once, then Soon waits until the legend has closed.
                Assert.True(Screen.Back());
                Soon(() => Assert.DoesNotContain("Zurück zur Karte", Screen.Show()));

                Soon(() => Screen.Tap("Suche anzeigen"));
                Soon(() => Screen.Type("Suchen nach", "Kirche"));
                Shows("pin: Pfarrkirche (47.2055,15.3302)");
                // After the search only the matching pin remains, so Badesee disappears.
                Soon(() => Assert.DoesNotContain("pin: Badesee", Screen.Show()));
            }
            finally
            {
                Screen.Gps = null;
            }
        }

        // The in-map search runs once at least three letters are typed; shorter text keeps the pins.
        [Theory]
        [InlineData("Ki", "pin: Badesee")]
        [InlineData("Kirche", "pin: Pfarrkirche")]
        public void InMapSearchNeedsThreeLetters(string text, string pin)
        {
            Screen.Gps = (47.2100, 15.3300);
            try
            {
                Start("gem2go://home?gnr=99001");
                ShownAfterTheStartQuestions("Entdecken");
                Tap("Karte anzeigen");
                Soon(() => Screen.Answer("Ok"));
                Shows("pin: Badesee", "pin: Pfarrkirche");

                Soon(() => Screen.Tap("Suche anzeigen"));
                Soon(() => Screen.Type("Suchen nach", text));
                // The pause gives a search time to run; for "Ki" no search is meant to run, and
                // without the pause the check would pass before anything could change.
                Thread.Sleep(1500);
                Shows(pin);
                string screen = Screen.Show();
                // For "Ki" (length 2) both pins must still be shown; for "Kirche" (length 6) at
                // least one must be gone.
                Assert.Equal(text.Length < 3, screen.Contains("pin: Badesee") && screen.Contains("pin: Pfarrkirche"));
            }
            finally
            {
                Screen.Gps = null;
            }
        }

        [Fact]
        public void ArButtonOpensTheArViewWithTheMapPins()
        {
            // A position near the pins of municipality 99002.
            Screen.Gps = (47.2600, 15.4120);
            try
            {
                Start("gem2go://home?gnr=99002");
                ShownAfterTheStartQuestions("Entdecken");

                Tap("Karte anzeigen");
                Soon(() => Screen.Answer("Ok"));
                Shows("pin: Stadtpark", "pin: Stadtturm");
                Soon(() =>
                {
                    string screen = Screen.Show();
                    // If a dialog is open or the AR button is hidden, the dialog is answered with
                    // Ok when its third line offers [Ok], otherwise with Cancel. A dump with fewer
                    // lines throws, and Soon simply tries again.
                    if (screen.StartsWith("dialog:") || !screen.Contains("Augmented Reality anzeigen"))
                        Screen.Answer(screen.Split('\n')[2].Contains("[Ok]") ? "Ok" : "Cancel");
                    Screen.Tap("Augmented Reality anzeigen");
                });
                Shows("AR: ", "Stadtpark (47.2605,15.4125)", "Stadtturm (47.2612,15.4119)");
            }
            finally
            {
                Screen.Gps = null;
            }
        }
    }
}
