using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using gem2go.data;
using gem2go.data.sql;
using Gem2Go.Host;
using Gem2Go.views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// Kiosk mode (the kiosk link, the idle slideshow, documents in the in-app PDF viewer)
    /// and the rules it rests on. The player licence is always refused (setKioskPlayer answers
    /// status 0), so every test runs as an unlicensed kiosk: the kiosk playlist stays behind it.
    /// </summary>
    public class KioskJobTests
    {
        const string KioskLink = "gem2go://home?kioskgnr=99001&playerId=Foyer-01&bez=Foyer%20Rathaus";

        static readonly FieldInfo guardEvent = typeof(MainPage).GetField("areKioskGuard", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo guard = typeof(MainPage).GetField("taskGuard", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo kioskRecord = typeof(MainPage).GetField("kiosk", BindingFlags.NonPublic | BindingFlags.Instance);

        // Runs a kiosk test; after it the app sleeps (which ends its idle loop and the kiosk guard) and
        // the statics are as a normal start finds them.
        static void InKiosk(Action test)
        {
            int idleTimeout = MainPage.idleTimeout;
            try
            {
                test();
            }
            finally
            {
                Sleep();
                // what the ended loops left for the finalizer is reported now, not in a later test
                Thread.Sleep(200);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                App.KioskGnr = 0;
                MainPage.idleTimeout = idleTimeout;
            }
        }

        // The app goes to sleep (App.OnSleep ends the idle loop, the kiosk guard and the push sync),
        // as before a later start; the guard is woken for its last check, in which it may restart the
        // tasks once more, which a second sleep ends, so that no loop of this app runs on.
        static void Sleep()
        {
            if (!(Application.Current?.MainPage is MainPage page))
                return;
            var guardWakeUp = guardEvent.GetValue(page) as AutoResetEvent;
            Screen.Execute("sleep");
            guardWakeUp?.Set();
            (guard.GetValue(page) as System.Threading.Tasks.Task)?.Wait(5000);
            Screen.Execute("sleep");
        }

        static void Taps(params string[] texts)
        {
            foreach (string text in texts)
                AsSoonAsShown(() => Screen.Tap(text));
        }

        // The kiosk players (id: name) the server stand-in was asked to license for the municipality.
        static List<string> Registrations(int gnr)
        {
            string answer = new HttpClient().GetStringAsync(Gem2GoHttpConnection.ServerUrl + "/setKioskPlayer?gnr=" + gnr).Result;
            return JArray.Parse(answer).Select(r => r["playerId"] + ": " + r["bez"]).ToList();
        }

        static int Setting(userSetting.SettingType setting)
        {
            return SqlDatabase.getSetting(0, setting, 0);
        }

        [Fact]
        public void KioskLinkKeepsKioskModeAndAsksThePlayerLicenceWhichIsRefused()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            InKiosk(() =>
            {
                Program.Boot(null, data, KioskLink);
                ShownAfterTheStartQuestions("Neue Radwege im Ortszentrum");

                AsSoonAsShown(() => Assert.Equal(new[] { "Foyer-01: Foyer Rathaus" }, Registrations(99001)));
                Platform.WaitIdle(); // the answer is in
                Assert.Equal(99001, Setting(userSetting.SettingType.KioskMode));
                Assert.Equal(0, Setting(userSetting.SettingType.LicensedOnrForLicensedVersion));

                // A later start without the link is a kiosk of Musterdorf from the first screen on:
                // its bar has no message centre, its logo leads home, its settings lack what a
                // kiosk's visitors may not change.
                Sleep();
                Program.Boot(null, data, null);
                string screen = ShownAfterTheStartQuestions("Neue Radwege im Ortszentrum");
                Assert.Contains("Musterdorf", screen);
                Assert.Contains("(Startseite anzeigen)", screen);
                Assert.DoesNotContain("Favoriten anzeigen", screen);
                Assert.DoesNotContain("Nachrichtencenter", screen);

                Taps("Menü anzeigen", "Einstellungen öffnen");
                screen = Shows("Bild für App-Einstellungen", "Bild für Über die App", "Bild für Datenschutz", "Bild für Häufige Fragen");
                Assert.Contains("(Feuerwehr)", screen); // the menu keeps the emergency-number tile
                foreach (string entry in new[] { "Gemeinden verwalten", "Benachrichtigungen verwalten", "Meine Einstellungen", "QR-Scanner", "Bewerten", "iRiS/Intro", "Facebook" })
                    Assert.DoesNotContain("Bild für " + entry, screen);
            });
        }

        [Fact]
        public void WhenIdleThePhotoSlideshowRunsAndATapEndsIt()
        {
            InKiosk(() =>
            {
                Start(KioskLink);
                ShownAfterTheStartQuestions("Neue Radwege im Ortszentrum");

                MainPage.idleTimeout = 2; // the last two of the idle time's seconds

                // the first photo (with a thumbnail) of the municipality's first gallery
                Shows("Kinder springen in den Badeteich");

                Taps("Kinder springen in den Badeteich");

                AsSoonAsShown(() =>
                {
                    string screen = Screen.Show();
                    Assert.Contains("Neue Radwege im Ortszentrum", screen);
                    Assert.DoesNotContain("Kinder springen in den Badeteich", screen);
                    Assert.True(MainPage.idleTimeout > 250, "idle time left: " + MainPage.idleTimeout);
                });
            });
        }

        [Fact]
        public void InKioskModeADocumentOpensInTheInAppPdfViewer()
        {
            InKiosk(() =>
            {
                Start(KioskLink);
                ShownAfterTheStartQuestions("Neue Radwege im Ortszentrum");
                var opened = new List<string>();
                Platform.Run(() =>
                {
                    var launch = App.GetUriLauncher;
                    App.GetUriLauncher = uri => { lock (opened) opened.Add(uri); launch(uri); };
                });

                Taps("Neue Radwege im Ortszentrum", "Datei");

                string screen = Shows("pdf: " + Gem2GoHttpConnection.ServerUrl + "/files/radwegeplan.pdf");
                Assert.DoesNotContain("dialog:", screen); // no open-or-download question

                // a notice of the picture board opens its file there too
                AsSoonAsShown(() => Assert.True(Screen.Back()));
                AsSoonAsShown(() => Assert.True(Screen.Back()));
                Taps("Entdecken", "Amtstafel", "Kundmachung: Sitzung des Gemeinderates am 18. Dezember");
                Shows("pdf: " + Gem2GoHttpConnection.ServerUrl + "/files/kundmachung-gr-1218.pdf");
                lock (opened)
                    Assert.Empty(opened);
            });
        }

        // Error paths of the kiosk's PDF viewer: an address that answers no PDF (the file is gone),
        // and a request that fails (an address without a server).
        [Theory]
        [InlineData(99001, "Entdecken|Archiv|Hochwasser 2013", "Link kann im Kioskmodus nicht geöffnet werden")]
        [InlineData(99002, "Entdecken|Archivbeitrag", "Die Daten konnten nicht geladen werden.")]
        public void KioskDocumentThatCannotBeShownShowsTheErrorDialog(int kioskGnr, string taps, string error)
        {
            InKiosk(() =>
            {
                Start("gem2go://home?kioskgnr=" + kioskGnr);
                ShownAfterTheStartQuestions("Entdecken");
                Taps(taps.Split('|'));
                Taps("Datei");

                string screen = Shows("dialog: Fehler", error);
                Assert.DoesNotContain("pdf:", screen);
            });
        }

        // Kiosk link parsing: only a link that starts with kioskgnr=N (after gem2go and up to four
        // word characters, an optional slash) makes a kiosk; the player id and name are decoded
        // and sent to the server only when there is a player id.
        [Theory]
        [InlineData("gem2go://home?kioskgnr=99002&playerId=Stele%2003&bez=Bahnhof%20S%C3%BCd", 99002, "Stele 03", "Bahnhof Süd")]
        [InlineData("gem2gotest://home/?kioskgnr=99001&bez=Foyer", 99001, null, null)]
        [InlineData("gem2go://home?gnr=99001&kioskgnr=99002&playerId=P1", 0, null, null)]
        [InlineData("gem2go://home?kioskgnr=Musterdorf&playerId=P1", 0, null, null)]
        [InlineData("https://musterdorf.example/home?kioskgnr=99001&playerId=P1", 0, null, null)]
        public void OnlyALinkThatStartsWithKioskgnrMakesAKiosk(string url, int kioskGnr, string playerId, string bez)
        {
            InKiosk(() =>
            {
                Start(url);

                Assert.Equal(kioskGnr, App.KioskGnr);
                Assert.Equal(kioskGnr, Setting(userSetting.SettingType.KioskMode));
                if (playerId != null)
                    AsSoonAsShown(() => Assert.Equal(new[] { playerId + ": " + bez }, Registrations(kioskGnr)));
                else
                {
                    Platform.WaitIdle();
                    Assert.Empty(Registrations(kioskGnr > 0 ? kioskGnr : 99001));
                }
                Assert.Equal(0, Setting(userSetting.SettingType.LicensedOnrForLicensedVersion));
            });
        }

        // Every later start, and every link opened while running, is held to the kiosk municipality:
        // a link to another one (or none) shows the kiosk's start page, a link into the kiosk
        // municipality opens its screen.
        [Theory]
        [InlineData(null, "Neue Radwege im Ortszentrum")]
        [InlineData("gem2go://home?gnr=99002", "Neue Radwege im Ortszentrum")]
        [InlineData("gem2go://home?gnr=99001&category=TelevotingDetail&onr=501", "Soll der Spielplatz am Dorfplatz erneuert werden?")]
        public void EveryStartIsHeldToTheKioskMunicipality(string url, string shown)
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            InKiosk(() =>
            {
                Program.Boot(null, data, KioskLink);
                ShownAfterTheStartQuestions("Neue Radwege im Ortszentrum");

                Sleep();
                Program.Boot(null, data, url);
                Assert.DoesNotContain("Beispielstadt", ShownAfterTheStartQuestions(shown));

                Screen.Execute("open gem2go://home?gnr=99002");
                Platform.WaitIdle();
                Thread.Sleep(500);
                Assert.DoesNotContain("Beispielstadt", ShownAfterTheStartQuestions("Musterdorf"));
            });
        }

        // What the refused licence lets through: kiosk mode and the photo slideshow, with the
        // default idle time of 300 seconds; no kiosk record (playlist) is loaded.
        [Fact]
        public void RefusedLicenceLeavesTheSlideshowWithTheDefaultIdleTime()
        {
            InKiosk(() =>
            {
                Start(KioskLink);
                ShownAfterTheStartQuestions("Neue Radwege im Ortszentrum");
                AsSoonAsShown(() => Assert.NotEmpty(Registrations(99001)));
                Platform.WaitIdle(); // the answer is in

                Assert.Equal(0, Setting(userSetting.SettingType.LicensedOnrForLicensedVersion));
                Assert.Null(Platform.Run(() => kioskRecord.GetValue(Application.Current.MainPage)));
                Assert.InRange(MainPage.idleTimeout, 290, 300);
            });
        }

        // The idle timer: every navigation in kiosk mode starts the idle time again; outside kiosk
        // mode no idle timer counts down.
        [Fact]
        public void ANavigationStartsTheIdleTimeAgain()
        {
            InKiosk(() =>
            {
                Start(KioskLink);
                ShownAfterTheStartQuestions("Neue Radwege im Ortszentrum");
                MainPage.idleTimeout = 100;

                Taps("Entdecken");

                Shows("AKTUELLES");
                Assert.InRange(MainPage.idleTimeout, 290, 300);
            });
        }

        [Fact]
        public void OutsideKioskModeNoIdleTimerCountsDown()
        {
            InKiosk(() =>
            {
                Start("gem2go://home?gnr=99001");
                ShownAfterTheStartQuestions("Neue Radwege im Ortszentrum");
                MainPage.idleTimeout = 2;

                Thread.Sleep(3500);

                Assert.Equal(2, MainPage.idleTimeout);
                Assert.DoesNotContain("Kinder springen in den Badeteich", Screen.Show());
            });
        }
    }
}
