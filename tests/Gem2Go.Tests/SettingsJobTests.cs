using System;
using System.Reflection;
using System.Threading.Tasks;
using gem2go.data;
using gem2go.data.sql;
using Gem2Go.Host;
using Gem2Go.views;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    // The settings list and its screens, sleep and resume, and the visitor
    // profile the app asks first for IndependentGnr 3091.
    public class SettingsJobTests
    {
        // A fresh start that adds Musterdorf from the server's list and answers the push question.
        static void StartWithMusterdorf(string pushAnswer = "No")
        {
            Start();
            AsSoonAsShown(() => Screen.Answer("Cancel"));
            if (App.ApplicationRunAs == App.AppRunAs.Gem2Go)
                AsSoonAsShown(() => Screen.Tap("Einführung schließen"));
            AsSoonAsShown(() => Screen.Tap("Gemeinde hinzufügen"));
            AsSoonAsShown(() => Screen.Tap("Musterdorf"));
            if (pushAnswer != null)
                AsSoonAsShown(() => Screen.Answer(pushAnswer));
            AsSoonAsShown(() => Assert.Contains("Neue Radwege im Ortszentrum", Screen.Show()));
        }

        // Taps the entry of the settings list (its row shows "Bild für ENTRY | ENTRY"), opening the
        // menu and the settings first where they are closed; each tap once no panel slides.
        static void OpenSetting(string entry)
        {
            AsSoonAsShown(() =>
            {
                string screen = Screen.Show();
                if (!screen.Contains("Einstellungen schließen"))
                {
                    if (!screen.Contains("Menü schließen"))
                        AsSoonAsShown(() => Screen.Tap("Menü anzeigen"));
                    AsSoonAsShown(() => Screen.Tap("Einstellungen öffnen"));
                }
                AsSoonAsShown(() => Screen.Tap("Bild für " + entry));
            });
        }

        // The phone's back button, once no panel slides.
        static void Back()
        {
            AsSoonAsShown(() => Assert.True(Screen.Back()));
        }

        // Closes the help overlay once it shows, a tap for each of its pages (SOLNOREN shows it again
        // at each start page).
        static void CloseHelpOverlay()
        {
            AsSoonAsShown(() => Screen.Tap("Hinweis schließen"));
            for (Platform.WaitIdle(); Screen.Show().Contains("(Hinweis schließen)"); Platform.WaitIdle())
                Screen.Tap("Hinweis schließen");
        }

        [Fact]
        public void EverySettingsEntryOpensItsScreen()
        {
            try
            {
                StartWithMusterdorf("Yes");
                CloseHelpOverlay();

                // app settings: font size (stored), cache switch (stored), version
                OpenSetting("App-Einstellungen");
                AsSoonAsShown(() =>
                {
                    string screen = Screen.Show();
                    Assert.Contains("Schriftgröße", screen);
                    Assert.Contains("Zwischenspeicher verwenden", screen);
                    Assert.Contains("3.1.4", screen);
                });
                Screen.Tap("Benachrichtigung deaktivieren"); // the cache switch, on at first: off
                AsSoonAsShown(() => Assert.False(SqlDatabase.getSetting(0, userSetting.SettingType.appCacheDisabled, true)));
                Assert.False(HttpRequest.EnableCaching);
                Screen.Tap("Zum Auswählen tippen");
                AsSoonAsShown(() => Screen.Tap("Groß"));
                AsSoonAsShown(() => Screen.Answer("No"));
                Assert.Equal(1.125, SqlDatabase.getSetting(0, userSetting.SettingType.mainFontSkaleFaktor, 1.0));
                AsSoonAsShown(() => Assert.Contains("Groß", Screen.Show()));
                Back();
                // reopened: the cache switch as it was left; five taps on the version show the device
                OpenSetting("App-Einstellungen");
                AsSoonAsShown(() => Assert.Contains("Benachrichtigung aktivieren", Screen.Show()));
                for (int i = 0; i < 5; i++)
                    Screen.Tap("Version");
                Shows("Gerät", Gem2GoHttpConnection.AppUniqueDeviceId);
                Back();

                // my settings: a street of the waste calendar offers its house numbers
                OpenSetting("Meine Einstellungen");
                AsSoonAsShown(() => Screen.Tap("Symbol für Strasse"));
                AsSoonAsShown(() => Screen.Tap("Bachgasse (Nord)"));
                AsSoonAsShown(() => Screen.Tap("Symbol für Hausnummer"));
                Shows("- 5", "- 7a");
                Screen.Tap("7a");
                Back();

                // imprint
                OpenSetting("Über die App");
                AsSoonAsShown(() => Assert.Contains("Gem2Go – die App für Ihre Gemeinde.", Screen.Show()));
                Back();

                // privacy: the municipalities, then the text of one
                OpenSetting("Datenschutz");
                AsSoonAsShown(() => Screen.Tap("Datenschutzerklärung dieser Gemeinde"));
                AsSoonAsShown(() => Assert.Contains("Verantwortlich: Gemeindeamt Musterdorf", Screen.Show()));
                Back();
                Back();

                // photo credits of the favourites
                OpenSetting("Bildnachweis");
                AsSoonAsShown(() => Assert.Contains("Badeteich | © Fotostudio Lindner", Screen.Show()));
                Back();

                // FAQ: the questions, then the answer of one
                OpenSetting("Häufige Fragen");
                AsSoonAsShown(() => Screen.Tap("Was ist Gem2Go?"));
                AsSoonAsShown(() => Assert.Contains("Gem2Go bringt die Neuigkeiten, Termine und Services Ihrer Gemeinde", Screen.Show()));
                Back();
                Back();

                // rating: the store page opens and the reminder is off
                OpenSetting("Bewerten");
                AsSoonAsShown(() => Assert.False(SqlDatabase.getSetting(0, userSetting.SettingType.rateReminderViewActive, true)));

                // help: the start page with the help overlay again (it was closed and push said yes)
                OpenSetting("Hilfe");
                AsSoonAsShown(() =>
                {
                    string screen = Screen.Show();
                    Assert.Contains("Hinweis schließen", screen);
                    Assert.Contains("Neue Radwege im Ortszentrum", screen);
                });
                CloseHelpOverlay();

                // intro
                OpenSetting("iRiS/Intro");
                AsSoonAsShown(() => Screen.Tap("Einführung schließen"));
                AsSoonAsShown(() => Assert.DoesNotContain("Einführung schließen", Screen.Show()));
            }
            finally
            {
                LayoutSettings.fontSkaleFaktor = 1.0;
                HttpRequest.EnableCaching = true;
            }
        }

        [Fact]
        public void LanguageListSwitchesTheServersLanguageForSolnoren()
        {
            App.ApplicationRunAs = App.AppRunAs.Gem2GoSOLNOREN;
            try
            {
                StartWithMusterdorf(null);
                CloseHelpOverlay();

                OpenSetting("Sprachen verwalten");
                AsSoonAsShown(() => Screen.Tap("Italiano"));
                AsSoonAsShown(() => Assert.Equal(App.Language.Italian, App.CurrentLanguage));
                AsSoonAsShown(() => Screen.Tap("Musterdorf"));
                CloseHelpOverlay();
                OpenSetting("Datenschutz");
                AsSoonAsShown(() => Screen.Tap("Musterdorf"));
                AsSoonAsShown(() => Assert.Contains("Il Comune di Musterdorf tratta i Suoi dati", Screen.Show()));

                Back();
                Back();
                OpenSetting("Sprachen verwalten");
                AsSoonAsShown(() => Screen.Tap("Deutsch"));
                AsSoonAsShown(() => Assert.Equal(App.Language.German, App.CurrentLanguage));
                AsSoonAsShown(() => Screen.Tap("Musterdorf"));
                CloseHelpOverlay();
                OpenSetting("Datenschutz");
                AsSoonAsShown(() => Screen.Tap("Musterdorf"));
                AsSoonAsShown(() => Assert.Contains("Die Gemeinde Musterdorf verarbeitet Ihre Daten", Screen.Show()));
            }
            finally
            {
                App.ApplicationRunAs = App.AppRunAs.Gem2Go;
                App.ChangeLanguage(App.Language.German);
            }
        }

        // The push tag sync, the task that runs while the app is in the foreground.
        static Task PushTagSync()
        {
            return Platform.Run(() => (Task)typeof(MainPage).GetField("taskPushTagSync", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Application.Current.MainPage));
        }

        [Fact]
        public void SleepStopsTheAppsTasksAndResumeStartsThemAgain()
        {
            StartWithMusterdorf();
            Task running = PushTagSync();
            Assert.False(running.IsCompleted);
            int starts = SqlDatabase.getSetting(0, userSetting.SettingType.AppStartCount, 0);

            Screen.Execute("sleep");
            Assert.True(running.IsCompleted);

            Screen.Execute("resume");
            Task resumed = PushTagSync();
            Assert.NotSame(running, resumed);
            Assert.False(resumed.IsCompleted);
            Assert.Equal(starts + 1, SqlDatabase.getSetting(0, userSetting.SettingType.AppStartCount, 0));

            // the app goes on as before
            AsSoonAsShown(() => Screen.Tap("Hinweis schließen"));
            AsSoonAsShown(() => Screen.Tap("Dorffest am Hauptplatz"));
            AsSoonAsShown(() => Assert.StartsWith("Zurück", Screen.Show()));
        }

        [Fact]
        public void VisitorProfileComesFirstForIndependentGnr3091AndTheStartGoesOnAfterIt()
        {
            App.IndependentGnr = 3091;
            try
            {
                Start();
                AsSoonAsShown(() => Assert.Contains("Erzählen Sie uns ein wenig über sich.", Screen.Show()));
                Assert.DoesNotContain("Einführung schließen", Screen.Show());

                Screen.Tap("Urlaubsgast");
                Screen.Tap("Weiblich");
                Screen.Tap("40 bis 64");
                Screen.Tap("Anmelden");

                AsSoonAsShown(() => Screen.Answer("Cancel"));
                AsSoonAsShown(() => Screen.Tap("Einführung schließen"));
                AsSoonAsShown(() => Screen.Tap("Gemeinde hinzufügen"));
                AsSoonAsShown(() => Assert.Contains("Musterdorf", Screen.Show()));
                Assert.DoesNotContain("Erzählen Sie uns ein wenig über sich.", Screen.Show());
                Assert.Equal("3;Urlaubsgast", SqlDatabase.getSetting(0, userSetting.SettingType.setUserAuthTypGast, ""));
                Assert.Equal("2;Weiblich", SqlDatabase.getSetting(0, userSetting.SettingType.setUserAuthGeschlecht, ""));
                Assert.Equal("3;40 bis 64", SqlDatabase.getSetting(0, userSetting.SettingType.setUserAuthAlter, ""));
            }
            finally
            {
                App.IndependentGnr = 0;
            }
        }
    }
}
