using System;
using System.Collections.Generic;
using System.Linq;
using gem2go.data;
using Gem2Go.Host;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    // A municipality's start page and its tile menu (the menu of
    // stubs/server/data/getGemeindeDetail_99001.xml).
    public class MenuJobTests
    {
        // Starts on Musterdorf's start page and answers the location and push questions.
        static void StartAtMusterdorf()
        {
            Start("gem2go://home?gnr=99001");
            AsSoonAsShown(() => Screen.Answer("Cancel"));
            AsSoonAsShown(() => Screen.Answer("No"));
            AsSoonAsShown(() => Assert.Contains("Neue Radwege im Ortszentrum", Screen.Show()));
        }

        // The start page's part of the screen: from the municipality's name to its first highlight.
        static string StartPageShortcuts()
        {
            string screen = Screen.Show();
            int from = screen.IndexOf("Musterdorf");
            return screen.Substring(from, screen.IndexOf("Gemeindeinfo", from) - from);
        }

        static string Lines(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines);
        }

        static int UsedCounter(string tile)
        {
            return SqlDatabase.gemeindeKachelGetList(99001).Single(k => k.Text == tile).UsedCounter;
        }

        [Fact]
        public void StartPageShowsHighlightsAndMostUsedTilesAndEntdeckenOpensTheMenu()
        {
            StartAtMusterdorf();

            string screen = Screen.Show();
            Assert.Contains("Gemeindeinfo", screen);
            Assert.Contains("Dorffest am Hauptplatz", screen);
            Assert.Contains("Nachrichten", StartPageShortcuts()); // no tile used yet: the menu's first three
            Assert.DoesNotContain("RATHAUS", screen);

            // a most-used shortcut opens its tile and counts its use
            AsSoonAsShown(() => Screen.Tap("Veranstaltungen"));
            AsSoonAsShown(() =>
            {
                Assert.StartsWith(Lines("Zurück", "Musterdorf", "Veranstaltungen"), Screen.Show());
                Assert.Equal(1, UsedCounter("Veranstaltungen"));
            });
            AsSoonAsShown(() => Screen.Tap("Zurück"));

            AsSoonAsShown(() => Screen.Tap("Entdecken"));

            AsSoonAsShown(() =>
            {
                string menu = Screen.Show();
                Assert.Contains("RATHAUS", menu);
                Assert.Contains("Ansprechpersonen", menu);
                Assert.Contains("FREIZEIT", menu);
            });
        }

        [Fact]
        public void TappingATileCountsItsUseAndOpensItsScreen()
        {
            StartAtMusterdorf();
            AsSoonAsShown(() => Screen.Tap("Entdecken"));
            AsSoonAsShown(() => Screen.Tap("Fundamt"));

            AsSoonAsShown(() =>
            {
                Assert.StartsWith(Lines("Zurück", "Musterdorf", "Fundamt"), Screen.Show());
                Assert.Equal(1, UsedCounter("Fundamt"));
            });
        }

        [Fact]
        public void ATileWithAnExternalLinkOpensTheLink()
        {
            StartAtMusterdorf();
            var opened = new List<string>();
            Platform.Run(() =>
            {
                var launch = App.GetUriLauncher;
                App.GetUriLauncher = uri => { opened.Add(uri); launch(uri); };
            });
            AsSoonAsShown(() => Screen.Tap("Entdecken"));
            AsSoonAsShown(() => Screen.Tap("Website"));

            AsSoonAsShown(() => Assert.Equal(new[] { "https://musterdorf.example/" }, opened));
        }

        [Fact]
        public void ATileOfFunctionNotavailableOpensTheNotAvailablePage()
        {
            StartAtMusterdorf();
            AsSoonAsShown(() => Screen.Tap("Entdecken"));
            AsSoonAsShown(() => Screen.Tap("Handyparken"));

            AsSoonAsShown(() => Assert.Contains("Dieser Inhalt ist in der App leider nicht verfügbar.", Screen.Show()));
        }

        // Rule: the start page's shortcuts are the three most used tiles, most used first; tiles
        // used equally often keep the menu's order. The counts are kept in the local database.
        [Fact]
        public void MostUsedTilesComeFirstInTheOrderOfTheirUse()
        {
            StartAtMusterdorf();
            AsSoonAsShown(() => Screen.Tap("Entdecken"));
            foreach (string tile in new[] { "Glossar", "Fundamt", "Fundamt" })
            {
                AsSoonAsShown(() => Screen.Tap(tile));
                // the tile's page (its header: back and the municipality) stands over the menu
                AsSoonAsShown(() => Assert.StartsWith(Lines("Zurück", "Musterdorf"), Screen.Show()));
                AsSoonAsShown(() => Screen.Tap("Zurück"));
                AsSoonAsShown(() =>
                {
                    // back in the menu, with the menu's bottom bar
                    string menu = Screen.Show();
                    Assert.StartsWith("AKTUELLES", menu);
                    Assert.Contains("Startseite anzeigen", menu);
                    Assert.Contains("Erinnerungen anzeigen", menu);
                    Assert.DoesNotContain("Suche anzeigen", menu);
                });
            }
            AsSoonAsShown(() => Screen.Tap("Zurück"));

            AsSoonAsShown(() =>
            {
                string shortcuts = StartPageShortcuts();
                int fundamt = shortcuts.IndexOf("Fundamt"), glossar = shortcuts.IndexOf("Glossar"), nachrichten = shortcuts.IndexOf("Nachrichten");
                Assert.True(fundamt >= 0 && fundamt < glossar && glossar < nachrichten, shortcuts);
            });
            Assert.Equal(2, UsedCounter("Fundamt"));
            Assert.Equal(1, UsedCounter("Glossar"));
        }
    }
}
