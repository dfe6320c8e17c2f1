using System;
using System.Collections.Generic;
using System.Net.Http;
using gem2go.data;
using Gem2Go.Host;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    // The bonus card (pcardDetailView, its login and the driver's rides), the prepaid card's
    // balance (shoppingcardView, through the balance service's route on the server stand-in) and the QR
    // scanner of the settings list. Accounts: stubs/server/data/Benutzerkonten.json, cards: pcardView.json,
    // prepaid cards: PayLifeBalanceInquiry.json.
    public class CardJobTests
    {
        const string AnnasCode = "gem2go://detailview?category=pcardView&gnr=99001&onr=12";

        static void StartAt(int gnr)
        {
            Start("gem2go://home?gnr=" + gnr);
            ShownAfterTheStartQuestions("Entdecken");
        }

        static void LogIn(string user, string password)
        {
            AsSoonAsShown(() => Screen.Type("Benutzername", user));
            Screen.Type("Passwort", password);
            Screen.Tap("Anmelden");
        }

        // The bonus card of Musterdorf, logged in as user.
        static void OpenBonusCard(string user, string password, int gnr = 99001)
        {
            OpenTile(gnr, "Bonuskarte");
            LogIn(user, password);
        }

        static void ShowsNot(string text)
        {
            Platform.WaitIdle();
            Assert.DoesNotContain(text, Screen.Show());
        }

        // The text of the QR code the screen shows, null if none.
        static string ShownQrCode()
        {
            return Platform.Run(() => Find<ZXingBarcodeImageView>(Application.Current.MainPage)?.BarcodeValue);
        }

        static T Find<T>(Element e) where T : Element
        {
            if (e is VisualElement v && !v.IsVisible)
                return null;
            if (e is T found)
                return found;
            foreach (Element child in ((IElementController)e).LogicalChildren)
                if (Find<T>(child) is T inner)
                    return inner;
            return null;
        }

        static gem2go.data.sql.transaktionen StoredRide(int gnr, int driver)
        {
            return Platform.Run(() => SqlDatabase.transaktionGet(gnr, driver));
        }

        // A card holder logs in and shows the QR code a driver scans.
        [Fact]
        public void CardHolderLogsInAndShowsHerQrCode()
        {
            OpenBonusCard("anna.berger", "Sonne123");

            Shows("Benutzer", "Anna Berger", "Ablaufdatum: 31.12.2030");
            AsSoonAsShown(() => Assert.Equal(AnnasCode, ShownQrCode()));
            Assert.Equal("anna.berger", Platform.Run(() => SqlDatabase.userLoginGet(99001)).UserName);
        }

        // A driver scans the passenger's code, chooses a bonus, starts the ride (kept on the
        // device under the number the server gave) and stops it, which leads back to the scanner.
        [Fact]
        public void DriverScansAPassengerAndStartsAndStopsARide()
        {
            OpenBonusCard("karl.huber", "Bus2024");
            AsSoonAsShown(() => Screen.Tap("QR-Code scannen"));
            AsSoonAsShown(() => Assert.True(Screen.Scan(AnnasCode)));

            // the passenger and the bonuses list (a free bonus shows no amount)
            Shows("Anna Berger", "Prämie auswählen", "- Kurzstrecke | 2.50 €", "- Langstrecke | 4.00 €", "- Freifahrt\n");
            ShowsNot("Abmelden");
            AsSoonAsShown(() => Screen.Tap("Kurzstrecke"));
            Screen.Tap("Starten");

            Shows("Startzeit", "Kategorie\nKurzstrecke", "[Beenden]", "[Abbrechen]");
            var ride = StoredRide(99001, 31);
            Assert.Equal((12, 41, "Kurzstrecke"), (ride.FahrgastOnr, ride.Praemie, ride.PraemieBez));
            Assert.True(int.Parse(ride.Transaktionsnummer) > 0);

            AsSoonAsShown(() => Screen.Tap("Beenden"));
            Shows("QR-Scanner", "(camera)");
            Assert.Null(StoredRide(99001, 31));
        }

        // Logout ends the session on the server and shows the login form again.
        [Fact]
        public void LogoutEndsTheSession()
        {
            OpenBonusCard("karl.huber", "Bus2024");
            Shows("QR-Code scannen");
            string session = Platform.Run(() => SqlDatabase.userLoginGet(99001)).SessionId;

            AsSoonAsShown(() => Screen.Tap("Abmelden"));

            Shows("Benutzername*:", "Passwort*:");
            Assert.Null(Platform.Run(() => SqlDatabase.userLoginGet(99001)));
            string card = new HttpClient().GetStringAsync(Gem2GoHttpConnection.ServerUrl + "/pcardView?gnr=99001&lang=1&sessionid=" + session).Result;
            Assert.Equal("[]", card);
        }

        // Card number and control number give the balance and the receipts; the numbers are
        // kept for the next check of the day.
        [Fact]
        public void PrepaidCardShowsItsBalanceAndReceipts()
        {
            OpenTile(99001, "Gutscheinkarte");
            AsSoonAsShown(() => Screen.Type("Kartennummer", "6900000000000001234"));
            Screen.Type("Kontrollnummer", "482913");
            Screen.Tap("Guthaben abfragen");

            Shows("€37,40", "Bäckerei Sonnenschein, Musterdorf", "-23,50");
            ShowsNot("Details");

            AsSoonAsShown(() => Assert.True(Screen.Back()));
            AsSoonAsShown(() => Screen.Tap("Gutscheinkarte"));
            Shows("Kartennummer\n[6900000000000001234]", "Kontrollnummer\n[482913]");
        }

        // A scanned barcode fills the numbers; a card without receipts shows the balance only.
        [Fact]
        public void ScannedBarcodeGivesTheBalance()
        {
            OpenTile(99001, "Gutscheinkarte");
            AsSoonAsShown(() => Screen.Tap("Barcode scannen"));
            AsSoonAsShown(() => Assert.True(Screen.Scan("6900000000000005678175320")));
            Shows("Kartennummer\n[6900000000000005678]", "Kontrollnummer\n[175320]");
            ShowsNot("(camera)");

            Screen.Tap("Guthaben abfragen");

            Shows("€3,80");
            ShowsNot("web:");
        }

        // Rule: both numbers must be digits, and the service refuses numbers of no card.
        [Theory]
        [InlineData("6900000000000001234", "482914", "Das Guthaben der Karte konnte nicht abgefragt werden.")]
        [InlineData("6900000000000009999", "482913", "Das Guthaben der Karte konnte nicht abgefragt werden.")]
        [InlineData("6900 0000 0000 1234", "482913", "Bitte überprüfen Sie Ihre Eingaben.")]
        [InlineData("6900000000000001234", "", "Bitte überprüfen Sie Ihre Eingaben.")]
        public void WrongCardNumbersAreRefused(string cardNr, string controlNr, string message)
        {
            OpenTile(99001, "Gutscheinkarte");
            AsSoonAsShown(() => Screen.Type("Kartennummer", cardNr));
            Screen.Type("Kontrollnummer", controlNr);
            Screen.Tap("Guthaben abfragen");

            Shows("dialog: Fehler\n  " + message);
            ShowsNot("€");
            Assert.Equal("", Platform.Run(() => SqlDatabase.getSetting(99001, gem2go.data.sql.userSetting.SettingType.CardNr, "")));
        }

        // Rule: the card's barcode holds 25 digits (19 card number, 6 control number), alone or as
        // the path of a link; any other code is refused.
        [Theory]
        [InlineData("6900000000000001234482913", true)]
        [InlineData("https://karte.example/6900000000000001234/482913", true)]
        [InlineData("690000000000000123448291", false)]
        [InlineData("69000000000000012344829130", false)]
        [InlineData("https://karte.example/6900000000000001234/", false)]
        public void TheCardScannerTakesTwentyFiveDigits(string code, bool taken)
        {
            OpenTile(99001, "Gutscheinkarte");
            AsSoonAsShown(() => Screen.Tap("Barcode scannen"));

            AsSoonAsShown(() => Assert.Equal(taken, Screen.Scan(code)));

            if (taken)
                Shows("Kartennummer\n[6900000000000001234]", "Kontrollnummer\n[482913]");
            else
                Shows("dialog: Hinweis\n  Der erkannte Code wird leider nicht unterstützt!", "Kartennummer\n[]");
        }

        // The settings list's scanner opens a scanned app link's screen and refuses other text.
        [Fact]
        public void SettingsScannerOpensAnAppLinkAndRefusesOtherText()
        {
            StartAt(99001);
            AsSoonAsShown(() => Screen.Tap("Menü anzeigen"));
            AsSoonAsShown(() => Screen.Tap("Einstellungen öffnen"));
            AsSoonAsShown(() => Screen.Tap("Bild für QR-Scanner"));

            AsSoonAsShown(() => Assert.False(Screen.Scan("Hallo Welt")));
            Shows("dialog: Hinweis\n  Der erkannte Code wird leider nicht unterstützt!", "(camera)");
            Screen.Answer("Ok");

            Assert.True(Screen.Scan("gem2go://home?gnr=99001&category=TelevotingDetail&onr=501"));
            Shows("Soll der Spielplatz am Dorfplatz erneuert werden?");
        }

        // Rule: the scanner takes app links with a screen (opened in the app), other app and web links
        // (opened as a tapped link is); any other text is refused.
        [Theory]
        [InlineData("gem2go://detailview?category=TelevotingDetail&onr=501", true, null)]
        [InlineData("https://musterdorf.example/buergerservice", true, "https://musterdorf.example/buergerservice")]
        [InlineData("GEM2GO://home?gnr=99002", true, "GEM2GO://home?gnr=99002")]
        [InlineData("mailto:amt@musterdorf.example", false, null)]
        [InlineData("99001", false, null)]
        public void WhatTheScannerTakes(string code, bool taken, string opened)
        {
            StartAt(99001);
            var launched = new List<string>();
            Platform.Run(() =>
            {
                var launch = App.GetUriLauncher;
                App.GetUriLauncher = uri => { launched.Add(uri); launch(uri); };
            });
            AsSoonAsShown(() => Screen.Tap("Entdecken"));
            AsSoonAsShown(() => Screen.Tap("QR-Scanner"));

            AsSoonAsShown(() => Assert.Equal(taken, Screen.Scan(code)));

            if (!taken)
                Shows("Der erkannte Code wird leider nicht unterstützt!");
            else if (opened == null)
                Shows("Soll der Spielplatz am Dorfplatz erneuert werden?");
            else
                AsSoonAsShown(() => Assert.Equal(new[] { opened }, launched));
        }

        // Rule: a ride starts only with a chosen bonus.
        [Fact]
        public void ARideNeedsAChosenBonus()
        {
            OpenBonusCard("karl.huber", "Bus2024");
            AsSoonAsShown(() => Screen.Tap("QR-Code scannen"));
            AsSoonAsShown(() => Screen.Scan(AnnasCode));
            AsSoonAsShown(() => Screen.Tap("Starten"));

            Shows("dialog: Fehler\n  Bitte wählen Sie eine Kategorie aus.");
            Assert.Null(StoredRide(99001, 31));
        }

        // Rule: a passenger whose card expired gets no ride.
        [Fact]
        public void AnExpiredCardGetsNoRide()
        {
            OpenBonusCard("karl.huber", "Bus2024");
            AsSoonAsShown(() => Screen.Tap("QR-Code scannen"));
            AsSoonAsShown(() => Screen.Scan("gem2go://detailview?category=pcardView&gnr=99001&onr=13"));

            Shows("Josef Gruber", "Ablaufdatum: abgelaufen");
            ShowsNot("Starten");
            ShowsNot("Kurzstrecke");
        }

        // Rule: the ride runs on when the driver leaves the card and comes back (it is kept on the
        // device); cancelling it ends it and the card is ready for the next passenger.
        [Fact]
        public void AStartedRideIsKeptUntilItIsCancelled()
        {
            OpenBonusCard("karl.huber", "Bus2024");
            AsSoonAsShown(() => Screen.Tap("QR-Code scannen"));
            AsSoonAsShown(() => Screen.Scan(AnnasCode));
            AsSoonAsShown(() => Screen.Tap("Langstrecke"));
            Screen.Tap("Starten");
            Shows("[Beenden]");

            // back through the scanner and the card as it was, to the menu
            AsSoonAsShown(() =>
            {
                if (!Screen.Show().StartsWith("AKTUELLES"))
                    Screen.Tap("Zurück");
                Assert.StartsWith("AKTUELLES", Screen.Show());
            });
            AsSoonAsShown(() => Screen.Tap("Bonuskarte"));
            Shows("Kategorie\nLangstrecke", "[Beenden]", "[Abbrechen]");
            ShowsNot("QR-Code scannen");

            AsSoonAsShown(() => Screen.Tap("Abbrechen"));
            Shows("QR-Code scannen", "Abmelden");
            ShowsNot("[Beenden]");
            Assert.Null(StoredRide(99001, 31));
        }

        // Rule: a ride the server still has open is taken over when the device keeps none.
        [Fact]
        public void TheServersOpenRideIsTakenOver()
        {
            OpenBonusCard("sabine.wolf", "Linie5", 99002);

            Shows("Kategorie\nStadtfahrt", "[Beenden]");
            Assert.Equal("T-2001", StoredRide(99002, 35).Transaktionsnummer);
        }

        // Rules: a wrong password is refused; an account without a card gets its text and logout.
        [Theory]
        [InlineData("karl.huber", "bus2024", "Die Anmeldung ist fehlgeschlagen. Bitte prüfen Sie Benutzername und Passwort.")]
        [InlineData("eva.koller", "Regen77", "Die Anmeldung ist fehlgeschlagen. Bitte prüfen Sie Benutzername und Passwort.")]
        [InlineData("lena.mayr", "Start1", "Ihre Bonuskarte ist noch nicht freigeschaltet.")]
        public void LoginIsCheckedPerMunicipality(string user, string password, string shown)
        {
            OpenBonusCard(user, password);

            Shows(shown);
            bool refused = shown.StartsWith("Die Anmeldung");
            Assert.Equal(refused, Platform.Run(() => SqlDatabase.userLoginGet(99001)) == null);
            if (refused)
                Shows("Benutzername*:");
            else
                Shows("Abmelden");
        }
    }
}
