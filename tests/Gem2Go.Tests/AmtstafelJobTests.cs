using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Gem2Go.Host;
using Gem2Go.views;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    // The notice board (list with its category filter, picture grid), the SOLNOREN notice
    // board and council decisions, session minutes, regulations and committees, opened from the
    // tiles of stubs/server/data/getGemeindeDetail_99001.xml / _99002.xml.
    public class AmtstafelJobTests
    {
        // The screen once it shows text.
        static string ShownWith(string text)
        {
            string screen = null;
            AsSoonAsShown(() => Assert.Contains(text, screen = Screen.Show()));
            return screen;
        }

        // The phone's back button, then waits until the screen below shows text.
        static void BackTo(string text)
        {
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            Shows(text);
        }

        // Picks entry in the drop-down list that shows selected (the filter's current entry).
        static void Pick(string selected, string entry)
        {
            // a tap while the list still reloads is lost: open the choice again
            AsSoonAsShown(() =>
            {
                Screen.Tap(selected);
                Platform.WaitIdle();
                Screen.Tap(entry);
            });
        }

        // The addresses the phone is asked to open from now on.
        static List<string> OpenedUris()
        {
            var opened = new List<string>();
            Platform.Run(() =>
            {
                var launch = App.GetUriLauncher;
                App.GetUriLauncher = uri => { opened.Add(uri); launch(uri); };
            });
            return opened;
        }

        // Runs job with the app run as the SOLNOREN edition.
        static void AsSolnoren(Action job)
        {
            var runAs = App.ApplicationRunAs;
            try
            {
                App.ApplicationRunAs = App.AppRunAs.Gem2GoSOLNOREN;
                job();
            }
            finally
            {
                App.ApplicationRunAs = runAs;
            }
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            foreach (Element child in ((IElementController)e).LogicalChildren)
            {
                yield return child;
                foreach (Element d in Descendants(child))
                    yield return d;
            }
        }

        // The picture grid's tiles (main thread).
        static List<CachedImage> GridTiles()
        {
            return Descendants(Descendants(Application.Current.MainPage).OfType<amtstafelDetailView>().Last()).OfType<CachedImage>().Where(i => i.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).ToList();
        }

        // The notice board list, its category filter and a notice with its file.
        [Fact]
        public void NoticeBoardListFiltersByCategoryAndOpensANoticeWithItsFile()
        {
            OpenTile(99001, "Amtstafel");
            Shows("Kategorie", "Kundmachung: Sitzung des Gemeinderates am 18. Dezember", "Aushang vom 01.12.2026", "Bauverhandlung Lindenweg 4");

            Pick("Alle", "Bauverfahren");
            AsSoonAsShown(() =>
            {
                string screen = Screen.Show();
                Assert.Contains("Bauverhandlung Lindenweg 4", screen);
                Assert.DoesNotContain("Sitzung des Gemeinderates", screen);
            });
            Pick("Bauverfahren", "Kundmachungen");
            Shows("Verordnung über die Hundehaltung");
            AsSoonAsShown(() => Screen.Tap("Kundmachung: Sitzung des Gemeinderates am 18. Dezember"));

            Shows("Die Sitzung des Gemeinderates findet am 18. Dezember", "Tagesordnung: 1. Budget 2027", "Aushängezeitraum", "01.12.2026 - 18.12.2026");
            List<string> opened = OpenedUris();
            AsSoonAsShown(() => Screen.Tap("Datei"));
            Assert.Contains("„Kundmachung Gemeinderat“ (84 KB) öffnen oder herunterladen?", ShownWith("dialog: Datei"));
            AsSoonAsShown(() => Screen.Answer("Download"));
            AsSoonAsShown(() => Assert.Equal(new[] { "https://musterdorf.example/amtstafel/kundmachung-gr-1218.pdf" }, opened));
        }

        // The picture-grid board (Beispielstadt's tile has list image type 8500) opens a
        // notice from its picture.
        [Fact]
        public void PictureGridBoardOpensTheNoticeOfAPicture()
        {
            OpenTile(99002, "Amtstafel");
            Shows("Kategorie", "(Kundmachung Budget 2027)", "(Stelle: Mitarbeiter/in Bauhof)");
            Assert.DoesNotContain("Kundmachung ohne Aushangbild", Screen.Show());

            AsSoonAsShown(() => Screen.Tap("Stelle: Mitarbeiter/in Bauhof"));

            Shows("Stelle: Mitarbeiter/in Bauhof.", "Aushängezeitraum", "02.12.2026");

            // the tile without list (Kundmachungen) shows the picture grid too
            BackTo("(Kundmachung Budget 2027)");
            BackTo("Kundmachungen");
            AsSoonAsShown(() => Screen.Tap("Kundmachungen"));
            Shows("(Kundmachung Budget 2027)", "(Stelle: Mitarbeiter/in Bauhof)");
        }

        // With SOLNOREN, the notice board by categories, a category's documents and a
        // document with its attachments.
        [Fact]
        public void SolnorenNoticeBoardOpensACategorysDocumentWithItsAttachments()
        {
            AsSolnoren(() =>
            {
                OpenTile(99001, "Anschlagtafel");
                Shows("Kundmachungen", "Bauwesen und Verkehr", "Fundsachen");
                AsSoonAsShown(() => Screen.Tap("Kundmachungen"));
                Shows("Kundmachung Gemeinderatssitzung Dezember", "01.12.2026 - 18.12.2026", "Voranschlag 2027: Auflage zur Einsicht", "25.11.2026 - 09.12.2026");

                AsSoonAsShown(() => Screen.Tap("Kundmachung Gemeinderatssitzung Dezember"));

                string screen = ShownWith("Anlagen");
                foreach (string text in new[] { "Nummer", "411", "Aushängedatum", "Kommission", "Gemeindeamt", "Tagesordnung", "Lageplan" })
                    Assert.Contains(text, screen);
                Assert.DoesNotContain("Entwurf (zurückgezogen)", screen); // an attachment without a file
                List<string> opened = OpenedUris();
                AsSoonAsShown(() => Screen.Tap("Tagesordnung"));
                Assert.Contains("„DOK-2026-0411-tagesordnung.pdf“ (unbekannt)", ShownWith("dialog: Datei"));
                AsSoonAsShown(() => Screen.Answer("Download"));
                AsSoonAsShown(() => Assert.Equal(new[] { "https://musterdorf.example/solnoren/DOK-2026-0411-tagesordnung.pdf" }, opened));
            });
        }

        // With SOLNOREN, council decisions with the department and year filters, and a
        // decision.
        [Fact]
        public void SolnorenDecisionsFilterByDepartmentAndYearAndOpenADecision()
        {
            AsSolnoren(() =>
            {
                OpenTile(99001, "Beschlüsse");
                // the first year with a value is preselected
                Shows("Art", "Alle Gremien", "Jahr", "Beschluss Voranschlag 2027", "Sanierung Volksschule: Vergabe");
                Assert.DoesNotContain("Ankauf Feuerwehrfahrzeug", Screen.Show());

                Pick("Alle Gremien", "Bauausschuss");
                Pick("2026", "2025");
                AsSoonAsShown(() =>
                {
                    string screen = Screen.Show();
                    Assert.Contains("Radweg Ortszentrum: Planung", screen);
                    Assert.DoesNotContain("Sanierung Volksschule", screen);
                    Assert.DoesNotContain("Ankauf Feuerwehrfahrzeug", screen);
                });
                AsSoonAsShown(() => Screen.Tap("Radweg Ortszentrum: Planung"));

                Shows("Nummer", "37", "23.09.2025", "Kommission", "Bauausschuss");
            });
        }

        // Session minutes, regulations, committees and a member's person page.
        [Fact]
        public void MinutesRegulationsAndACommitteesMemberOpenTheirPages()
        {
            OpenTile(99001, "Sitzungsprotokolle");
            Shows("Protokoll der Gemeinderatssitzung vom 9. Oktober", "09.10.2026", "Protokoll der Gründungssitzung");
            AsSoonAsShown(() => Screen.Tap("Protokoll der Gemeinderatssitzung vom 9. Oktober"));
            Shows("Datum: 09.10.2026", "Datei", "Beschlossen wurde die Sanierung des Gehsteigs");
            BackTo("Protokoll der Gründungssitzung");
            BackTo("AKTUELLES");

            AsSoonAsShown(() => Screen.Tap("Verordnungen"));
            Shows("Hundehaltungsverordnung", "12.03.2026", "Friedhofsordnung");
            AsSoonAsShown(() => Screen.Tap("Friedhofsordnung"));
            Shows("Der Friedhof ist von 7 bis 20 Uhr geöffnet.");
            BackTo("Hundehaltungsverordnung");
            BackTo("AKTUELLES");

            AsSoonAsShown(() => Screen.Tap("Gemeinderat"));
            Shows("Bauausschuss");
            AsSoonAsShown(() => Screen.Tap("Gemeinderat"));
            Shows("Der Gemeinderat besteht aus 15 Mitgliedern", "Vorsitzende", "Gemeinderätinnen und Gemeinderäte", "Karl Steiner", "Ersatzmitglieder", "Ing. Thomas Wagner");
            AsSoonAsShown(() => Screen.Tap("Maria Gruber, BEd"));

            Shows("Liste Musterdorf", "maria.gruber@musterdorf.example");
        }

        // Rule: the category filter shows with two categories or more ("Alle" first), and "Alle"
        // lists every notice, those without a category too; with one category the list shows every
        // notice.
        [Theory]
        [InlineData("Amtstafel", true, "Ausschreibung Schneeräumung Gemeindestraßen", null)]
        [InlineData("Amtstafel der Region", false, "Regionalverband: Sitzungstermine 2027", null)]
        public void CategoryFilterShowsWithSeveralCategories(string tile, bool filter, string shown, string notShown)
        {
            OpenTile(99001, tile);

            string screen = ShownWith(shown);
            Assert.Equal(filter, screen.Contains("Kategorie"));
            if (notShown != null)
                Assert.DoesNotContain(notShown, screen);
        }

        // Rule: the department must match, the year must stand in the decision's date; an empty
        // value matches all.
        [Theory]
        [InlineData("Alle Gremien", "Alle Jahre", "Beschluss Voranschlag 2027|Sanierung Volksschule: Vergabe|Kanalgebühren ab 2027|Ankauf Feuerwehrfahrzeug|Radweg Ortszentrum: Planung")]
        [InlineData("Gemeinderat", "2025", "Ankauf Feuerwehrfahrzeug")]
        [InlineData("Bauausschuss", "Alle Jahre", "Sanierung Volksschule: Vergabe|Radweg Ortszentrum: Planung")]
        public void DecisionsShowThoseOfTheChosenDepartmentAndYear(string department, string year, string shown)
        {
            AsSolnoren(() =>
            {
                OpenTile(99001, "Beschlüsse");
                Shows("Beschluss Voranschlag 2027");
                if (department != "Alle Gremien")
                    Pick("Alle Gremien", department);
                Pick("2026", year);

                AsSoonAsShown(() =>
                {
                    // a row: "Bild für TITLE | TITLE | DATE"
                    // a row shows "Bild für TITLE | TITLE | DATE"
                    string[] rows = Screen.Show().Split('\n').Where(l => l.StartsWith("- ")).Select(l => l.Substring(2).Split(" | ")[1]).ToArray();
                    Assert.Equal(shown.Split('|'), rows);
                });
            });
        }

        // Rule: the grid loads the pictures of about a screen of rows (here the first four rows);
        // scrolling loads those that come into view. A category shows only its pictures.
        [Fact]
        public void PictureGridLoadsMorePicturesAsItScrolls()
        {
            OpenTile(99002, "Amtstafel");
            Shows("(Kundmachung Budget 2027)");

            Assert.Equal(10, Platform.Run(() => GridTiles().Count));
            Assert.Equal(8, Platform.Run(() => GridTiles().Count(i => !string.IsNullOrEmpty(i.UrlSource))));

            Platform.Run(() =>
            {
                Element scroll = GridTiles()[0];
                while (!(scroll is ScrollView))
                    scroll = scroll.Parent;
                ((IScrollViewController)scroll).SetScrolledPosition(0, 400);
            });
            Assert.Equal(10, Platform.Run(() => GridTiles().Count(i => !string.IsNullOrEmpty(i.UrlSource))));

            Pick("Alle", "Stellenausschreibungen");
            AsSoonAsShown(() => Assert.Equal(4, Platform.Run(() => GridTiles().Count)));
        }

        // Error path: a SOLNOREN category without documents shows that there are none.
        [Fact]
        public void SolnorenCategoryWithoutDocumentsShowsNoEntries()
        {
            AsSolnoren(() =>
            {
                OpenTile(99001, "Anschlagtafel");
                AsSoonAsShown(() => Screen.Tap("Fundsachen"));

                Shows("Zurück", "Keine Einträge vorhanden.");
            });
        }
    }
}
