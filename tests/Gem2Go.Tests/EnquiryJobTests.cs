using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using gem2go.data;
using Gem2Go.Host;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    // The enquiry form (anfrageDetailView; Musterdorf has the extended form with categories,
    // photos and map, Beispielstadt the plain one with the address required), my enquiries with their
    // answers and the reply, and the citizen login (loginDetailView). Content:
    // stubs/server/data/AnfrageList.json, ANFRAGE.json, GETTYPO.json, Benutzerkonten.json.
    public class EnquiryJobTests
    {
        static void ShowsNot(string text)
        {
            Platform.WaitIdle();
            Assert.DoesNotContain(text, Screen.Show());
        }

        // Fills the form's required fields (name, e-mail, subject, text) with valid values.
        static void FillForm(string subject, string text)
        {
            AsSoonAsShown(() => Screen.Type("Max Mustermann", "Maria Beispiel"));
            Screen.Type("max@mustermann.at", "maria@beispiel.example");
            Screen.Type("Ihr Anliegen", subject);
            Screen.Type("Anfrage*:", text);
        }

        // A photo file for the photo command.
        static string PhotoFile(string name)
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
            return path;
        }

        // The enquiries the server lists for this device (those of the data files and those sent).
        static List<JObject> MyEnquiries(int gnr)
        {
            string json = new HttpClient().GetStringAsync(Gem2GoHttpConnection.ServerUrl + "/AnfrageList?gnr=" + gnr
                + "&lang=1&deviceId=" + Gem2GoHttpConnection.AppDeviceId).Result;
            return JArray.Parse(json).Cast<JObject>().ToList();
        }

        static JObject Sent(int gnr, string subject)
        {
            return MyEnquiries(gnr).SingleOrDefault(e => (string)e["betreff"] == subject);
        }

        // The fields the form marks red, by their placeholder ("" for the text).
        static List<string> RedFields()
        {
            return Platform.Run(() => Inputs(Application.Current.MainPage)
                .Where(i => i.BackgroundColor == Color.Red).Select(i => i.Placeholder ?? "").ToList());
        }

        static IEnumerable<InputView> Inputs(Element e)
        {
            if (e is VisualElement v && !v.IsVisible)
                yield break;
            if (e is InputView input)
                yield return input;
            foreach (Element child in ((IElementController)e).LogicalChildren)
                foreach (InputView inner in Inputs(child))
                    yield return inner;
        }

        // The extended form with category, photo and GPS position is sent; the answer push is
        // subscribed; the enquiry then stands in my enquiries and opens there.
        [Fact]
        public void EnquiryWithCategoryPhotoAndPositionIsSentAndListed()
        {
            OpenTile(99001, "Anfrage stellen");
            FillForm("Laterne defekt", "Die Laterne vor Hausnummer 5 brennt nicht.");
            Screen.Tap("Zum Auswählen tippen");
            AsSoonAsShown(() => Screen.Tap("Straßenbeleuchtung"));
            Screen.Execute("photo " + PhotoFile("laterne.jpg"));
            Screen.Execute("gps 48.2005,16.3701");
            Screen.Tap("Foto auswählen");
            Screen.Tap("Meine Position");
            Shows("(Bild für laterne.jpg. Zum Vergrößern tippen)", "map at 48.2005,16.3701");

            Screen.Tap("Senden");
            Shows("Ihre Anfrage wurde gesendet. Möchten Sie benachrichtigt werden, sobald eine Antwort vorliegt?");
            Screen.Answer("Yes");

            JObject sent = Sent(99001, "Laterne defekt");
            Assert.Equal(("Maria Beispiel", "maria@beispiel.example", 72, 48.2005, 16.3701), ((string)sent["name"], (string)sent["email"], (int)sent["typoOnr"], (double)sent["latitude"], (double)sent["longitude"]));
            Assert.Equal(new[] { "laterne.jpg" }, sent["fileNames"].Values<string>());
            Assert.Equal(new[] { Convert.ToBase64String(File.ReadAllBytes(Screen.PhotoPath)) }, sent["files"].Values<string>());
            AsSoonAsShown(() =>
            {
                var push = Assert.Single(Platform.Run(() => SqlDatabase.gemeindePushList(99001)), p => p.FunktionTypId == 7167);
                Assert.Equal(("Anfrage:Laterne defekt", (int)sent["onr"]), (push.Bez, push.Onr));
            });
            // the text and the photo are cleared, the sender is kept for the next enquiry
            Shows("[Max Mustermann: Maria Beispiel]", "Anfrage*:\n[]");
            ShowsNot("laterne.jpg");

            // listed and shown with the day it was sent, its category and its photo
            Screen.Tap("Meine Anfragen");
            AsSoonAsShown(() => Assert.Matches(@"Laterne defekt \| " + DateTime.Today.ToString("dd.MM.yyyy") + @" \d\d:\d\d, Straßenbeleuchtung", Screen.Show()));
            AsSoonAsShown(() => Screen.Tap("Laterne defekt"));
            Shows("Die Laterne vor Hausnummer 5 brennt nicht.", "pin: Laterne defekt (48.2005,16.3701)", "Kategorie\nStraßenbeleuchtung", "- laterne.jpg");
        }

        // The plain form (no categories, photos or map) is sent with its thanks.
        [Fact]
        public void PlainEnquiryIsSent()
        {
            OpenTile(99002, "Anfrage stellen");
            FillForm("Streugut am Gehweg", "Bitte Streugut in der Parkstraße.");
            Screen.Type("Musterstrasse 1, A-1234 Muster", "Parkstraße 3, 8010 Beispielstadt");
            ShowsNot("Foto auswählen");
            ShowsNot("Kategorie");
            ShowsNot("map at");

            Screen.Tap("Senden");

            Shows("dialog: Hinweis\n  Ihre Anfrage wurde gesendet. Vielen Dank!");
            JObject sent = Sent(99002, "Streugut am Gehweg");
            Assert.Equal(("Parkstraße 3, 8010 Beispielstadt", 0, JTokenType.Null), ((string)sent["anschrift"], (int)sent["typoOnr"], sent["latitude"].Type));
        }

        // My enquiries → an enquiry with its category, text, place, file and answers → reply to
        // an answer (the form prefilled), which the server gets for that enquiry and answer.
        [Fact]
        public void MyEnquiryShowsItsAnswersAndTakesAReply()
        {
            OpenTile(99001, "Anliegen melden");
            Shows("Schlagloch in der Bachgasse | 20.11.2026 09:15, Straßenschaden", "Frage zur Sperrmüllabholung | 02.12.2026 17:40");
            AsSoonAsShown(() => Screen.Tap("Schlagloch in der Bachgasse"));

            Shows("Kategorie\nStraßenschaden", "Vor dem Haus Bachgasse 12 ist ein tiefes Schlagloch",
                "pin: Schlagloch in der Bachgasse (48.2101,16.3702)", "- Foto des Schlaglochs",
                "21.11.2026 08:30\nweb: Danke für Ihre Meldung", "25.11.2026 14:05\nweb: Das Schlagloch wurde heute ausgebessert.");
            AsSoonAsShown(() => Screen.Tap("Antworten"));

            Shows("[Max Mustermann: Maria Beispiel]", "[max@mustermann.at: maria@beispiel.example]",
                "[Ihr Anliegen: AW: Schlagloch in der Bachgasse]", "Kategorie:\nStraßenschaden");
            Screen.Type("Anfrage*:", "Danke, es passt jetzt.");
            Screen.Tap("Senden");
            AsSoonAsShown(() => Screen.Answer("No"));

            JObject reply = Sent(99001, "AW: Schlagloch in der Bachgasse");
            Assert.Equal((801, 8011, 71, "Danke, es passt jetzt."), ((int)reply["anfrageOnr"], (int)reply["antwortOnr"], (int)reply["typoOnr"], (string)reply["anfrage"]));
        }

        // An enquiry without category, place, files or answers shows its text only.
        [Fact]
        public void AnEnquiryWithoutAnswersShowsItsText()
        {
            OpenTile(99001, "Anliegen melden");
            AsSoonAsShown(() => Screen.Tap("Frage zur Sperrmüllabholung"));

            Shows("02.12.2026 17:40", "web: Wann ist die nächste Sperrmüllabholung?");
            ShowsNot("Kategorie");
            ShowsNot("Antworten");
            ShowsNot("map at");
        }

        // The citizen logs in, is shown as logged in (also when the login is opened again, and
        // the bonus card takes the session), and logs out, which ends the session on the server.
        [Fact]
        public void CitizenLogsInAndOut()
        {
            OpenTile(99001, "Anmelden");
            AsSoonAsShown(() => Screen.Type("Benutzername", "karl.huber"));
            Screen.Type("Passwort", "Bus2024");
            Screen.Tap("Anmelden");
            Shows("Angemeldet als karl.huber", "[Abmelden]");
            ShowsNot("Passwort");
            string session = Platform.Run(() => SqlDatabase.userLoginGet(99001)).SessionId;

            AsSoonAsShown(() => Screen.Tap("Zurück"));
            AsSoonAsShown(() => Screen.Tap("Bonuskarte"));
            Shows("QR-Code scannen");
            AsSoonAsShown(() => Screen.Tap("Zurück"));
            AsSoonAsShown(() => Screen.Tap("Anmelden"));
            Shows("Angemeldet als karl.huber");

            AsSoonAsShown(() => Screen.Tap("Abmelden"));

            Shows("Benutzername*:", "Passwort*:", "[Anmelden]");
            AsSoonAsShown(() => Assert.DoesNotContain("Bitte warten", Screen.Show())); // the reload ends
            Assert.Null(Platform.Run(() => SqlDatabase.userLoginGet(99001)));
            Assert.Equal("[]", new HttpClient().GetStringAsync(Gem2GoHttpConnection.ServerUrl + "/pcardView?gnr=99001&lang=1&sessionid=" + session).Result);
        }

        // Rule: a login is refused unless name and password are those of an account of this
        // municipality.
        [Theory]
        [InlineData("karl.huber", "bus2024")]
        [InlineData("eva.koller", "Regen77")]
        [InlineData("", "")]
        public void WrongLoginIsRefused(string user, string password)
        {
            OpenTile(99001, "Anmelden");
            AsSoonAsShown(() => Screen.Type("Benutzername", user));
            Screen.Type("Passwort", password);
            Screen.Tap("Anmelden");

            Shows("dialog: Fehler\n  Die Anmeldung ist fehlgeschlagen. Bitte prüfen Sie Benutzername und Passwort.", "[Anmelden]");
            ShowsNot("Angemeldet als");
            Assert.Null(Platform.Run(() => SqlDatabase.userLoginGet(99001)));
        }

        // Rule: name, e-mail (as an address), subject and text are required, the phone when given must
        // be a number, the address where the municipality asks for it; a refused form is marked and
        // not sent.
        [Theory]
        [InlineData(99001, "Max Mustermann", "", "Max Mustermann")]
        [InlineData(99001, "max@mustermann.at", "maria(at)beispiel", "max@mustermann.at")]
        [InlineData(99001, "Ihr Anliegen", " ", "Ihr Anliegen")]
        [InlineData(99001, "Anfrage*:", "", "")]
        [InlineData(99001, "+43 1234 56789-0", "abends", "+43 1234 56789-0")]
        [InlineData(99002, "Musterstrasse 1, A-1234 Muster", "", "Musterstrasse 1, A-1234 Muster")]
        public void AFormWithoutItsRequiredFieldsIsNotSent(int gnr, string field, string value, string marked)
        {
            OpenTile(gnr, "Anfrage stellen");
            FillForm("Gehweg vereist", "Bitte streuen.");
            if (gnr == 99002)
                Shows("Anschrift*:");
            Screen.Type(field, value);

            Screen.Tap("Senden");

            AsSoonAsShown(() => Assert.Equal(new[] { marked }, RedFields()));
            ShowsNot("dialog:");
            Assert.Null(Sent(gnr, "Gehweg vereist"));
        }

        // Rule: at most four photos; the same photo counts once, and a tapped photo is taken off.
        [Fact]
        public void AtMostFourPhotosGoWithAnEnquiry()
        {
            OpenTile(99001, "Anfrage stellen");
            foreach (string name in new[] { "1.jpg", "2.jpg", "2.jpg", "3.jpg", "4.jpg", "5.jpg" })
            {
                Screen.Execute("photo " + PhotoFile(name));
                AsSoonAsShown(() => Screen.Tap("Foto auswählen"));
            }

            Shows("dialog: Hinweis\n  Sie können höchstens 4 Fotos anhängen.");
            Screen.Answer("Ok");
            ShowsNot("5.jpg");
            AsSoonAsShown(() => Screen.Tap("Bild für 2.jpg"));
            AsSoonAsShown(() => Assert.Equal(3, Screen.Show().Split('\n').Count(l => l.StartsWith("(Bild für ") && l.Contains(".jpg"))));

            FillForm("Fotos vom Spielplatz", "Siehe Fotos.");
            Screen.Tap("Senden");
            AsSoonAsShown(() => Screen.Answer("No"));
            Assert.Equal(new[] { "1.jpg", "3.jpg", "4.jpg" }, Sent(99001, "Fotos vom Spielplatz")["fileNames"].Values<string>());
        }
    }
}
