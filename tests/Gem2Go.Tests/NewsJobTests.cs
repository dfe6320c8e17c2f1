/*
 * Drives the whole app against the stub server. Each test starts on Musterdorf's start page, gets
 * past the start questions and opens a tile from the Entdecken menu. It then checks the screen
 * text, or the addresses handed to the phone's launcher. OpenTile wraps App.GetUriLauncher on the
 * platform thread so that every address is recorded in opened before the original launcher runs,
 * and Opened compares that record with the expected addresses. FollowLinkInPage stands in for a
 * link tapped inside a web view: it finds the renderer showing the given address and calls its
 * navigation check, which either loads the link in the app or sends it to the launcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using gem2go.data;
using Gem2Go.Host;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// News and content pages of Musterdorf (tiles of getGemeindeDetail_99001.xml, content of
    /// stubs/server/data/NewsList.json, NewsView.json, Zusatzseite_*.json, Zeitung.json, …).
    /// </summary>
    public class NewsJobTests
    {
        // What the phone's launcher was asked to open.
        readonly List<string> opened = new List<string>();

        // Starts on Musterdorf's start page, past the start's questions, with the launcher watched,
        // and opens the tile from the menu.
        void OpenTile(string tile)
        {
            // The deep link selects municipality 99001, whose tiles and content come from the stub
            // data.
            Start("gem2go://home?gnr=99001");
            // This returns only once the start questions are answered and Entdecken is on screen.
            ShownAfterTheStartQuestions("Entdecken");
            // App state is changed through Platform.Run rather than directly from the test thread.
            Platform.Run(() =>
            {
                // The previous launcher is captured and still called, so the wrapper only adds a
                // record of each address.
                var launch = App.GetUriLauncher;
                // The list is written here and read in Opened under the same lock, because the
                // platform and test threads both touch it.
                App.GetUriLauncher = uri => { lock (opened) opened.Add(uri); launch(uri); };
            });
            AsSoonAsShown(() => Screen.Tap("Entdecken"));
            AsSoonAsShown(() => Screen.Tap(tile));
        }

        void Opened(params string[] uris)
        {
            AsSoonAsShown(() =>
            {
                // Assert.Equal compares the whole list in order, so an extra, missing or reordered
                // launch fails the check.
                lock (opened)
                    Assert.Equal(uris, opened);
            });
        }

        // The phone's web renderer following a link tapped inside the page that shows url.
        static void FollowLinkInPage(string url, string link)
        {
            Platform.Run(() =>
            {
                // Descendants lists parents before children, and Last takes the final renderer in
                // that order whose UrlWebViewSource has exactly this address.
                WebViewRender page = Descendants(Application.Current.MainPage).OfType<WebViewRender>()
                    .Last(w => (w.Source as UrlWebViewSource)?.Url == url);
                // CheckNavigation decides about the link. In these tests, a link on the page's own
                // host loads in the app and a link to another host goes to the launcher.
                page.CheckNavigation(new Uri(link));
            });
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            // Walks the logical tree depth first through IElementController.LogicalChildren,
            // yielding each child before that child's own descendants.
            foreach (Element child in ((IElementController)e).LogicalChildren)
            {
                yield return child;
                foreach (Element d in Descendants(child))
                    yield return d;
            }
        }

        [Fact]
        public void NewsListShowsTheNewestFirstAndANewsWithTextImageAndAttachment()
        {
            OpenTile("Nachrichten");

            // A list row shows its title and subtitle separated by " | ".
            string list = Shows("Neue Radwege im Ortszentrum | Veröffentlicht am 10.12.2026");
            int radwege = list.IndexOf("Neue Radwege"), amt = list.IndexOf("Gemeindeamt am 24."), foerderung = list.IndexOf("Förderaktion E-Bikes");
            // Newest first means the rows appear in this order of their positions in the screen
            // text.
            Assert.True(radwege < amt && amt < foerderung, list);

            AsSoonAsShown(() => Screen.Tap("Neue Radwege im Ortszentrum"));

            // The news page shows the image's spoken text, the web view text after "web: " and a
            // Datei button for the attachment.
            Shows("(Bild für Neue Radwege im Ortszentrum. Zum Öffnen tippen)",
                "web: Die neuen Radwege verbinden ab Jänner den Bahnhof mit dem Hauptplatz und der Schule.",
                "Datei");
        }

        [Fact]
        public void ExtraPageListOpensItsPage()
        {
            OpenTile("Gemeindeseiten");
            Shows("Ortschronik", "Partnergemeinde Beispielhausen");

            AsSoonAsShown(() => Screen.Tap("Ortschronik"));

            Shows("web: Musterdorf wurde im Jahr 1150 erstmals urkundlich erwähnt.");
        }

        [Fact]
        public void NewspaperListOpensAnIssueAlsoFromTheArchive()
        {
            OpenTile("Gemeindezeitung");
            Shows("Gemeindezeitung Dezember 2026 | 01.12.2026", "Gemeindezeitung Archiv 2025");

            AsSoonAsShown(() => Screen.Tap("Gemeindezeitung Oktober 2026"));
            Opened("https://musterdorf.example/zeitung/gemeindezeitung-2026-10.pdf");
            AsSoonAsShown(() => Screen.Tap("Gemeindezeitung Archiv 2025"));
            // The launches add up, so after the archive entry the list holds both addresses in the
            // order they were tapped.
            Opened("https://musterdorf.example/zeitung/gemeindezeitung-2026-10.pdf", "https://musterdorf.example/zeitung/archiv-2025.zip");
        }

        [Fact]
        public void PressReleaseListOpensAReleaseWithAttachment()
        {
            OpenTile("Presseinfos");
            Shows("Breitbandausbau startet im Frühjahr | 09.12.2026", "Neue Öffnungszeiten des Altstoffsammelzentrums");

            AsSoonAsShown(() => Screen.Tap("Breitbandausbau startet im Frühjahr"));
            Shows("web: Im Frühjahr beginnen die Grabungsarbeiten für das Glasfasernetz.", "Datei");
            AsSoonAsShown(() => Screen.Tap("Datei"));

            // Tapping the attachment opens a dialog that names the file, instead of opening the
            // file at once.
            Shows("dialog:", "Presseaussendung Breitband");
        }

        [Fact]
        public void TextPageShowsItsTextAndOpensItsLinks()
        {
            OpenTile("Leitbild");
            Shows("web: Musterdorf will eine lebenswerte Gemeinde für alle Generationen sein.");

            AsSoonAsShown(() => Screen.Tap("Das ganze Leitbild"));

            Opened("https://musterdorf.example/leitbild");
        }

        [Fact]
        public void HtmlPageOpensALinkOfItsSiteInTheAppAndOthersOutside()
        {
            OpenTile("Online-Formulare");
            Shows("web: https://formulare.musterdorf.example/uebersicht");

            // The link is on the same host as the page, so it loads in the app as a new web page.
            FollowLinkInPage("https://formulare.musterdorf.example/uebersicht", "https://formulare.musterdorf.example/antrag/hundeabgabe");
            Shows("web: https://formulare.musterdorf.example/antrag/hundeabgabe");

            // The link goes to another host, so it goes to the launcher instead.
            FollowLinkInPage("https://formulare.musterdorf.example/antrag/hundeabgabe", "https://land.example/formulare");
            Opened("https://land.example/formulare");
        }

        [Fact]
        public void PdfAttachmentOpensInThePdfPage()
        {
            OpenTile("Nachrichten");
            AsSoonAsShown(() => Screen.Tap("Neue Radwege im Ortszentrum"));
            AsSoonAsShown(() => Screen.Tap("Datei"));

            // Choosing Open shows the PDF inside the app. The attachment's relative path is
            // resolved against ServerUrl.
            AsSoonAsShown(() => Screen.Answer("Open"));

            Shows("pdf: " + Gem2GoHttpConnection.ServerUrl + "/files/radwegeplan.pdf");
        }

        [Fact]
        public void LinksListOpensTheWebAddress()
        {
            OpenTile("Links");

            AsSoonAsShown(() => Screen.Tap("Bezirkshauptmannschaft"));

            Opened("https://bezirk.example/");
        }

        [Fact]
        public void FilesListOpensTheFile()
        {
            OpenTile("Downloads");
            Shows("Müllfibel 2027 | PDF, 2,4 MB", "Antrag Hundeabgabe | DOCX, 28 KB", "https://musterdorf.example/downloads/ortsplan.jpg");

            AsSoonAsShown(() => Screen.Tap("Antrag Hundeabgabe"));

            Opened("https://musterdorf.example/downloads/antrag-hundeabgabe.docx");
        }

        [Fact]
        public void ArchiveListOpensAnEntry()
        {
            OpenTile("Archiv");
            Shows("Eröffnung des Kindergartens 2019 | 02.09.2019", "Hochwasser 2013");

            AsSoonAsShown(() => Screen.Tap("Eröffnung des Kindergartens 2019"));

            Shows("Datum: 02.09.2019", "web: Im September 2019 wurde der neue Kindergarten feierlich eröffnet.", "Datei");
        }

        [Fact]
        public void GlossaryShowsItsEntryWithItsLink()
        {
            OpenTile("Glossar");
            Shows("Glossar: Flächenwidmung", "legt fest, wie ein Grundstück genutzt werden darf.");

            AsSoonAsShown(() => Screen.Tap("Web"));

            Opened("https://musterdorf.example/glossar/flaechenwidmung");
        }

        [Fact]
        public void TransportConnectionPageShowsTheSearchAndOpensItsLinksOutside()
        {
            OpenTile("Vorlage");
            string url = "https://fahrplan.verkehrsverbund.example/suche?ziel=Musterdorf%20Hauptplatz";
            Shows("Verbindungssuche Öffis", "web: " + url);

            FollowLinkInPage(url, "https://fahrplan.verkehrsverbund.example/verbindung/17");

            Opened("https://fahrplan.verkehrsverbund.example/verbindung/17");
        }

        // Rule: a file attachment offers Open and Download for a PDF; any other file only Download.
        [Theory]
        [InlineData("Nachrichten", "Neue Radwege im Ortszentrum", "[Download] [Open] [CancelNo]", "Download", "/files/radwegeplan.pdf")]
        [InlineData("Brief der Bürgermeisterin", null, "[Yes] [No]", "Yes", "https://musterdorf.example/news/brief-dezember.docx")]
        public void AttachmentOffersOpenOnlyForPdf(string tile, string row, string buttons, string answer, string file)
        {
            OpenTile(tile);
            // A null row means the tile opens straight to the page that carries the attachment.
            if (row != null)
                AsSoonAsShown(() => Screen.Tap(row));
            AsSoonAsShown(() => Screen.Tap("Datei"));

            // The dialog's buttons appear in brackets. The PDF offers Download, Open and CancelNo,
            // while the docx file offers only Yes and No.
            Shows("dialog:", buttons);
            AsSoonAsShown(() => Screen.Answer(answer));

            // Paths that begin with "/" are relative to ServerUrl. Full addresses are compared
            // exactly as written.
            Opened(file.StartsWith("/") ? Gem2GoHttpConnection.ServerUrl + file : file);
        }

        // Error path: Open on a PDF that the server does not answer as a PDF shows an error.
        [Fact]
        public void PdfThatCannotBeHadShowsAnError()
        {
            OpenTile("Archiv");
            AsSoonAsShown(() => Screen.Tap("Hochwasser 2013"));
            AsSoonAsShown(() => Screen.Tap("Datei"));

            AsSoonAsShown(() => Screen.Answer("Open"));

            string screen = Shows("dialog:", "Datei kann nicht geöffnet werden");
            // Opening fails with an error dialog, and no PDF page is shown.
            Assert.DoesNotContain("pdf:", screen);
        }

        // Rule: a news with an external link opens the link when it has no preview text; with a
        // preview text it opens as a page with that text and the link.
        [Theory]
        [InlineData("Förderaktion E-Bikes beim Land", "https://land.example/foerderung/e-bike", null)]
        [InlineData("Winterdienst: Hinweise für Anrainer", null, "web: Bitte halten Sie die Gehsteige frei. Weitere Informationen öffnen")]
        public void NewsWithExternalLinkOpensItOnlyWithoutPreviewText(string news, string link, string page)
        {
            OpenTile("Nachrichten");

            AsSoonAsShown(() => Screen.Tap(news));

            // Without preview text, tapping the news goes straight to the launcher. With preview
            // text, a page shows the text and a button that opens the link.
            if (link != null)
                Opened(link);
            else
            {
                Shows(page);
                AsSoonAsShown(() => Screen.Tap("Weitere Informationen öffnen"));
                Opened("https://musterdorf.example/winterdienst");
            }
        }
    }
}
