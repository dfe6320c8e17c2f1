using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using gem2go.data;
using gem2go.data.sql;
using Gem2Go;
using Gem2Go.Host;
using Gem2Go.views;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// The scavenger hunt (list, stations, GPS/beacon/QR/quiz, stop, reset), nickname login,
    /// ranking, awards and beacons, on the hunts of stubs/server/data/Schnitzel.json.
    /// </summary>
    public class HuntJobTests
    {
        const string Station = "gem2go://detailview?category=PoiView&onrgnr=99001&gnr=99001&schnitzeljagd=true&onr=";

        // Starts on the municipality's start page and answers the location and push questions.
        static void StartAt(int gnr, string shown)
        {
            Start("gem2go://home?gnr=" + gnr);
            ShownAfterTheStartQuestions(shown);
        }

        static void OpenTile(string tile)
        {
            // from the start page; the menu when it shows already
            AsSoonAsShown(() =>
            {
                if (Screen.Show().Contains("Entdecken"))
                    Screen.Tap("Entdecken");
            });
            AsSoonAsShown(() => Screen.Tap(tile));
        }

        // The hunts list: it stores the stations of its hunts on the phone.
        static void OpenHunts(int gnr = 99001)
        {
            StartAt(gnr, gnr == 99001 ? "Neue Radwege im Ortszentrum" : "Adventmarkt am Rathausplatz");
            OpenTile("Schnitzeljagd");
            Shows("Gesamtpunkte");
        }

        static List<schnitzeljagdUserPunkteItem> Progress(int gnr = 99001)
        {
            return SqlDatabase.SchnitzelJagdList(gnr, "", "");
        }

        // Runs test with the phone at a place and near beacons, and the hunt and beacon tasks ended after.
        static void Outdoors(Action test, (double, double)? gps = null, params (string Id, double Distance)[] beacons)
        {
            var wasAt = Screen.Gps;
            var wereNear = new Dictionary<string, double>(Screen.Beacons);
            Screen.Gps = gps;
            foreach (var beacon in beacons)
                Screen.Beacons[beacon.Id] = beacon.Distance;
            try
            {
                test();
            }
            finally
            {
                Screen.Gps = wasAt;
                Screen.Beacons.Clear();
                foreach (var beacon in wereNear)
                    Screen.Beacons[beacon.Key] = beacon.Value;
                if (App.taskSchnitzelJagd != null)
                    Platform.Run(App.StopSchnitzelJagdTask);
                if (App.taskBeaconScanner != null)
                    Platform.Run(App.StopBeaconScannerTask);
            }
        }

        // The local notifications the phone would show while test runs.
        static List<string> Notifications(Action test)
        {
            var shown = new List<string>();
            App.SendLocalNotification send = null;
            Platform.Run(() =>
            {
                send = App.SendLocalNotificaton;
                App.SendLocalNotificaton = (message, link) => { lock (shown) shown.Add(message + " | " + link); send(message, link); };
            });
            try
            {
                test();
            }
            finally
            {
                Platform.Run(() => App.SendLocalNotificaton = send);
            }
            return shown;
        }

        static IEnumerable<Element> Tree(Element e)
        {
            yield return e;
            foreach (Element child in ((IElementController)e).LogicalChildren)
                foreach (Element d in Tree(child))
                    yield return d;
        }

        // Taps the tick box in the row of a quiz answer (the answer is the text beside it).
        static void TapAnswer(string answer)
        {
            Platform.Run(() =>
            {
                var text = Tree(Application.Current.MainPage).OfType<WebViewRender>().Last(w => (w.HtmlBodyContent ?? "").Contains(answer));
                Element row = text.Parent;
                while (!row.LogicalChildren.OfType<PushSwitch>().Any())
                    row = row.Parent;
                var tick = row.LogicalChildren.OfType<PushSwitch>().Single();
                tick.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(t => t.SendTapped(tick));
            });
        }

        // The hunts with their points, the help text, a hunt's stations and a station's place.
        [Fact]
        public void HuntsListShowsPointsHelpAndAHuntsStations()
        {
            OpenHunts();
            Shows("0/28", "Dorfrallye | 0/15 Punkte", "Rätselweg | 0/13 Punkte");

            AsSoonAsShown(() => Screen.Tap("Hilfe anzeigen"));
            Shows("Eine Station schalten Sie frei");
            Assert.True(Screen.Back());

            AsSoonAsShown(() => Screen.Tap("Dorfrallye"));
            Shows("Länge", "2,4km", "Starten", "Alte Linde");
            // a hunt shows the stations found so far and the next one
            Assert.DoesNotContain("Dorfbrunnen", Screen.Show());

            AsSoonAsShown(() => Screen.Tap("Alte Linde"));
            Shows("Die Linde am Anger ist über 300 Jahre alt.", "Angerweg 2", "pin: Alte Linde");
        }

        // The started hunt follows the GPS position, finds the station there; stop ends it.
        [Fact]
        public void StartedHuntFindsTheStationAtThePhonesPositionAndStopEndsIt()
        {
            Outdoors(() =>
            {
                OpenHunts();
                var shown = Notifications(() =>
                {
                    AsSoonAsShown(() => Screen.Tap("Starten"));
                    AsSoonAsShown(() => Assert.Contains("map at", Screen.Show()));
                    AsSoonAsShown(() => Assert.Equal(5, Progress().Single(p => p.poiOnr == 6701).userpunkte));
                });
                Assert.Equal("Sie haben einen Punkt der Schnitzeljagd erreicht! | detailview?category=PoiView&onr=6701&onrgnr=99001&gnr=99001&schnitzeljagd=true", shown.Single());

                Assert.True(Screen.Back());
                Shows("5/28", "Dorfrallye | 5/15 Punkte", "Beenden");
                AsSoonAsShown(() => Screen.Tap("Beenden"));
                Shows("Starten");
                Assert.Null(App.taskSchnitzelJagd);
            }, (47.2061, 15.3312));
        }

        // A found station's page awards its points and leads to the QR scanner, whose code
        // unlocks the next station.
        [Fact]
        public void FoundStationLeadsToTheQrScannerWhoseCodeUnlocksAStation()
        {
            OpenHunts();
            Screen.Execute("open " + Station + "6701");
            Shows("Gratulation!", "5 Punkte");

            AsSoonAsShown(() => Screen.Tap("Mehr anzeigen"));
            Shows("(camera)", "QR-Code scannen");
            Assert.True(Screen.Scan(Station + "6702"));

            Shows("Dorfbrunnen", "Den QR-Code finden Sie am Brunnenrand.", "Gratulation!", "5 Punkte");
            AsSoonAsShown(() => Assert.True(Progress().Where(p => p.poiOnr == 6701 || p.poiOnr == 6702).All(p => p.sent && p.userpunkte == 5)));

            // the hunts, opened again, and the hunt's page show the points stored
            Screen.Execute("open gem2go://home?gnr=99001");
            OpenTile("Schnitzeljagd");
            Shows("10/28", "Dorfrallye | 10/15 Punkte");
            AsSoonAsShown(() => Screen.Tap("Dorfrallye"));
            Shows("Alte Linde | 5/5 Punkte, Freischalten per GPS", "Dorfbrunnen | 5/5 Punkte, Freischalten per QR-Code");
        }

        // The quiz at a station: the hunt opens it there, a wrong answer is refused, the
        // right one unlocks the station.
        [Fact]
        public void QuizAtAStationIsCheckedAndTheRightAnswerUnlocksTheStation()
        {
            Outdoors(() =>
            {
                OpenHunts();
                AsSoonAsShown(() => Screen.Tap("Rätselweg"));
                AsSoonAsShown(() => Screen.Tap("Starten"));

                Shows("Quiz am Schulhaus", "Wann wurde das Schulhaus gebaut?", "1975");
                AsSoonAsShown(() => Screen.Tap("Weiter"));
                Shows("Die Antwort ist leider falsch.");
                AsSoonAsShown(() => Screen.Answer("Ok"));

                // the right answer ticked, and only it
                AsSoonAsShown(() => TapAnswer("1908"));
                Platform.Run(() => Assert.Single(Tree(Application.Current.MainPage).OfType<PushSwitch>(), p => p.IsSwitchOn == itemBase.SwitchStatus.Off));
                AsSoonAsShown(() => Screen.Tap("Weiter"));
                Shows("Das Schulhaus von Musterdorf.", "Gratulation!", "10 Punkte");
                AsSoonAsShown(() => Assert.True(Progress().Single(p => p.poiOnr == 6711).quizSolved));
            }, (47.2071, 15.3325));
        }

        // Reset (resetSchnitzeJagd) starts a finished hunt over: the server is told, the
        // points on the phone are gone, the hunt starts again.
        [Fact]
        public void ResetStartsAFinishedHuntOver()
        {
            OpenHunts(99002);
            Screen.Execute("open gem2go://detailview?category=PoiView&onrgnr=99002&gnr=99002&schnitzeljagd=true&onr=7711");
            Shows("Gratulation!", "1 Punkt");
            Screen.Execute("open gem2go://home?gnr=99002&category=ACO_DYNAMIC_VIEW&onr=771");

            AsSoonAsShown(() => Screen.Tap("Neu starten"));
            AsSoonAsShown(() => Screen.Answer("Yes"));

            Shows("Stadtrallye", "Stadttor", "Starten");
            Assert.DoesNotContain(Progress(99002), p => p.onrAsInt == 771 && p.userpunkte > 0);
        }

        // The nickname login of a hunt with a ranking, and the logout.
        [Fact]
        public void NicknameLoginAndLogout()
        {
            OpenHunts();
            AsSoonAsShown(() => Screen.Tap("Rätselweg"));
            AsSoonAsShown(() => Screen.Tap("Profil"));
            AsSoonAsShown(() => Screen.Type("Nickname*:", "Waldläufer"));
            Screen.Type("max@mustermann.at", "waldlaeufer@musterdorf.example");
            Screen.Tap("Anmelden");

            Shows("Gesamtpunkte", "Dorfrallye");
            Assert.Equal("Waldläufer", SqlDatabase.getSetting(0, userSetting.SettingType.LoggedInNickName, ""));
            AsSoonAsShown(() => Screen.Tap("Rätselweg"));
            AsSoonAsShown(() => Screen.Tap("Profil"));
            Shows("Angemeldet als Waldläufer");
            Assert.DoesNotContain("Nickname*:", Screen.Show());

            Screen.Tap("Abmelden");
            Shows("Gesamtpunkte");
            Assert.Equal("", SqlDatabase.getSetting(0, userSetting.SettingType.LoggedInNickName, "x"));
            Assert.Equal("", SqlDatabase.getSetting(0, userSetting.SettingType.LoggedInEmail, "x"));
        }

        // A hunt's ranking, best first, with the points; a logged-in player is ranked with
        // the points of the stations of this hunt they found.
        [Fact]
        public void RankingListsThePlayersBestFirst()
        {
            OpenHunts();
            AsSoonAsShown(() => Screen.Tap("Rätselweg"));
            AsSoonAsShown(() => Screen.Tap("Profil"));
            AsSoonAsShown(() => Screen.Type("Nickname*:", "Bachstelze"));
            Screen.Type("max@mustermann.at", "bachstelze@musterdorf.example");
            Screen.Tap("Anmelden");
            Shows("Gesamtpunkte");
            // a station of the Dorfrallye (5 points) and one of the Rätselweg (3)
            Screen.Execute("open " + Station + "6701");
            Shows("Alte Linde", "Gratulation!");
            Screen.Execute("open " + Station + "6712");
            Shows("Holzbrücke", "Gratulation!");
            Screen.Execute("open gem2go://home?gnr=99001&category=ACO_DYNAMIC_VIEW&onr=671");
            AsSoonAsShown(() => Screen.Tap("Bestenliste"));

            AsSoonAsShown(() =>
            {
                string screen = Screen.Show();
                Assert.Contains("- 1 | Waldläufer | 10 Punkte", screen);
                Assert.Contains("- 3 | Bachstelze | 3 Punkte", screen);
                Assert.Contains("- 4 | Dorfkind | 1 Punkt" + Environment.NewLine, screen);
                Assert.True(screen.IndexOf("Waldläufer") < screen.IndexOf("Rätselkönigin"));
            });
        }

        // The awards with their points and the points collected; an award reached pops up,
        // once.
        [Fact]
        public void AwardsShowThePointsAndPopUpWhenOneIsReached()
        {
            Outdoors(() =>
            {
                OpenHunts();
                AsSoonAsShown(() => Screen.Tap("Starten"));
                AsSoonAsShown(() => Assert.Contains("map at", Screen.Show()));
                AsSoonAsShown(() => Assert.Equal(5, Progress().Single(p => p.poiOnr == 6701).userpunkte));
                // from the map back to the hunts and the menu
                Assert.True(Screen.Back());
                AsSoonAsShown(() => Assert.True(Screen.Back()));
                OpenTile("Auszeichnungen");

                Shows("Entdecker", "Dorfkenner", "20 Punkte", "Gesammelte Punkte", "Gewonnen!");
                string popUp = Screen.Show().Substring(Screen.Show().IndexOf("Gewonnen!"));
                Assert.Contains("Entdecker", popUp);
                Assert.DoesNotContain("Dorfkenner", popUp);
            }, (47.2061, 15.3312));
        }

        // The beacons page starts and stops the scanner; a beacon not near enough opens
        // nothing.
        [Fact]
        public void BeaconsPageStartsAndStopsScanning()
        {
            Outdoors(() =>
            {
                StartAt(99001, "Neue Radwege im Ortszentrum");
                OpenTile("Beacons");
                Shows("Hier sehen Sie die Beacons", "Starten");

                AsSoonAsShown(() => Screen.Tap("Starten"));
                Shows("Beenden");
                Assert.NotNull(App.taskBeaconScanner);
                Thread.Sleep(500);
                Assert.Contains("Hier sehen Sie die Beacons", Screen.Show());

                Screen.Tap("Beenden");
                Shows("Starten");
                Assert.Null(App.taskBeaconScanner);
            }, null, ("beacon-rathaus", 8.0));
        }

        // A beacon reported near enough opens its linked screen.
        [Fact]
        public void NearBeaconOpensItsLinkedScreen()
        {
            Outdoors(() =>
            {
                StartAt(99001, "Neue Radwege im Ortszentrum");
                OpenTile("Beacons");
                AsSoonAsShown(() => Screen.Tap("Starten"));

                Shows("Die neuen Radwege verbinden ab Jänner den Bahnhof");
            }, null, ("beacon-rathaus", 2.0));
        }

        // While the app sleeps, a found beacon is a local notification.
        [Fact]
        public void BeaconFoundWhileAsleepIsANotification()
        {
            Outdoors(() =>
            {
                StartAt(99001, "Neue Radwege im Ortszentrum");
                OpenTile("Beacons");
                Shows("Starten");
                var shown = Notifications(() =>
                {
                    Screen.Execute("sleep");
                    AsSoonAsShown(() => Screen.Tap("Starten"));
                    AsSoonAsShown(() => Assert.NotEmpty(App.foundBeacons));
                    Thread.Sleep(300);
                });
                Screen.Execute("resume");

                Assert.Equal("Beacon am Spielplatz gefunden | detailview?category=ACO_BEACON_VIEW&onr=674&gnr=99001", shown.Single());
                Assert.Contains("Hier sehen Sie die Beacons", Screen.Show());
            }, null, ("beacon-spielplatz", 1.5));
        }

        // A beacon's page, opened by its link.
        [Fact]
        public void BeaconDetailShowsTheBeaconAndItsLink()
        {
            StartAt(99001, "Neue Radwege im Ortszentrum");
            Screen.Execute("open gem2go://home?gnr=99001&category=ACO_BEACON_VIEW&onr=673");

            Shows("Beacon am Rathaus");
            var opened = new List<string>();
            Platform.Run(() =>
            {
                var launch = App.GetUriLauncher;
                App.GetUriLauncher = uri => { opened.Add(uri); launch(uri); };
            });
            AsSoonAsShown(() => Screen.Tap("Web"));
            AsSoonAsShown(() => Assert.Equal(new[] { "https://musterdorf.example/rathaus" }, opened));
        }

        // Rule: points are summed per hunt (the hunts list, and the awards filtered by hunt); the
        // total is the sum over the hunts.
        [Theory]
        [InlineData("Alle Schnitzeljagden", "8 Punkte", "Entdecker")]
        [InlineData("Dorfrallye", "5 Punkte", "Rallye-Profi")]
        [InlineData("Rätselweg", "3 Punkte", "Rätselfuchs")]
        public void PointsAreSummedPerHunt(string hunt, string collected, string award)
        {
            // at the lime tree (Dorfrallye, 5 points) and near the bridge's beacon (Rätselweg, 3)
            Outdoors(() =>
            {
                OpenHunts();
                AsSoonAsShown(() => Screen.Tap("Starten"));
                AsSoonAsShown(() => Assert.Contains("map at", Screen.Show()));
                AsSoonAsShown(() => Assert.Equal(8, Progress().Sum(p => p.userpunkte)));
                Assert.True(Screen.Back());
                Shows("8/28", "Dorfrallye | 5/15 Punkte", "Rätselweg | 3/13 Punkte");
                AsSoonAsShown(() => Assert.True(Screen.Back()));
                OpenTile("Auszeichnungen");
                Shows("Gesammelte Punkte");
                if (hunt != "Alle Schnitzeljagden")
                {
                    AsSoonAsShown(() => Screen.Tap("Alle Schnitzeljagden"));
                    AsSoonAsShown(() => Screen.Tap(hunt));
                }

                Shows("Gesammelte Punkte" + Environment.NewLine + collected, award);
            }, (47.2061, 15.3312), ("beacon-bruecke", 1.0));
        }

        // Rule: a beacon station counts as found only within its beacon distance (4 m).
        [Theory]
        [InlineData(3.5, 3)]
        [InlineData(4.0, 3)]
        [InlineData(4.5, 0)]
        public void BeaconStationIsFoundOnlyWithinItsDistance(double distance, int points)
        {
            Outdoors(() =>
            {
                OpenHunts();
                AsSoonAsShown(() => Screen.Tap("Starten"));
                AsSoonAsShown(() => Assert.Contains("map at", Screen.Show()));
                // the hunt looks at once after its start
                Thread.Sleep(1000);

                AsSoonAsShown(() => Assert.Equal(points, Progress().Single(p => p.poiOnr == 6712).userpunkte));
            }, null, ("beacon-bruecke", distance));
        }

        // Rule: a fill-in quiz answer is right when each gap holds its word, trimmed, in any case.
        [Theory]
        [InlineData("42", true)]
        [InlineData(" 42 ", true)]
        [InlineData("24", false)]
        [InlineData("", false)]
        public void FillInQuizAnswerIsCheckedWordForWord(string answer, bool right)
        {
            Outdoors(() =>
            {
                OpenHunts(99002);
                AsSoonAsShown(() => Screen.Tap("Rätselweg"));
                AsSoonAsShown(() => Screen.Tap("Starten"));
                Shows("Quiz am Rathausturm", "Ergänzen Sie den Satz.");

                AsSoonAsShown(() => Screen.Type("ist", answer));
                Screen.Tap("Weiter");

                if (right)
                    Shows("Vom Turm sehen Sie die ganze Altstadt.");
                else
                    Shows("Die Antwort ist leider falsch.");
                Assert.Equal(right, Progress(99002).Single(p => p.poiOnr == 7721).quizSolved);
            }, (47.2618, 15.4133));
        }
    }
}
