/*
 * Tests of link navigation. Each Fact starts the app with a start link or the plain start, then
 * drives the screen through the static AppDriver helpers. It checks the shown text, the URIs
 * handed to the launcher, the local push list or the stub server's unread messages. The second
 * half skips the screen and calls MainPage.loadAppParamFromUrl through Parse, checking each field
 * of the returned AppStartParameter. A Theory checks that malformed links yield null. All tests
 * share the app, its Platform thread and its local database through AppDriver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using gem2go.data;
using Gem2Go.Host;
using Gem2Go.views;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;
using Funktion = gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion;

namespace Gem2Go.Tests
{
    /// <summary>
    /// Links the phone passes in (the start link and open), links inside the app, back, the bottom
    /// bar; and the link parsing they rest on.
    /// </summary>
    public class LinkNavigationJobTests
    {
        /// <summary>
        /// Musterdorf's start link. Tests append further parameters with "&amp;", which works
        /// because the link already carries a query.
        /// </summary>
        const string Home = "gem2go://home?gnr=99001";
        /// <summary>
        /// Used both as the msgId of the opened push and as the Guid that Parse must yield. It must
        /// stay in Guid form, because a malformed msgId makes Parse return null.
        /// </summary>
        const string ReadMsgId = "99001700-0000-0000-0000-000000007002";

        [Fact]
        public void StartLinkOpensTheMunicipalitysStartPage()
        {
            Start(Home);

            string screen = ShownAfterTheStartQuestions("Entdecken");
            Assert.Contains("Musterdorf", screen);
        }

        [Fact]
        public void StartLinkWithCategoryAndOnrOpensThatScreen()
        {
            // category picks the screen and onr the object: TelevotingDetail with onr 501 is the
            // poll whose question must appear.
            Start(Home + "&category=TelevotingDetail&onr=501");

            ShownAfterTheStartQuestions("Soll der Spielplatz am Dorfplatz erneuert werden?");
        }

        [Fact]
        public void OpenedLinkSwitchesToTheNamedMunicipality()
        {
            Start(Home);
            ShownAfterTheStartQuestions("Entdecken");

            // Unlike Start, this hands the link to the app that is already running, as the phone
            // does with an opened link.
            Screen.Execute("open gem2go://home?gnr=99002");

            ShownAfterTheStartQuestions("Beispielstadt");
            // a link without content asks for no push
            Assert.Empty(SqlDatabase.gemeindePushList(99002));
        }

        [Fact]
        public void OpenedLinkSwitchesToAMunicipalityWhoseSettingsCannotBeLoaded()
        {
            Start(Home);
            ShownAfterTheStartQuestions("Entdecken");
            // The using disposes the server log when the test ends. Fail makes getGmdKonfig fail
            // until Heal is called below.
            using var server = new ServerLog();
            server.Fail("getGmdKonfig");

            Screen.Execute("open gem2go://home?gnr=99002");

            Shows("dialog: Fehler\n  Die Daten konnten nicht geladen werden.");
            Screen.Answer("Ok");
            // After Heal, the same link opened again must succeed, so the failed attempt left
            // nothing that blocks the switch.
            server.Heal("getGmdKonfig");
            Screen.Execute("open gem2go://home?gnr=99002");
            ShownAfterTheStartQuestions("Beispielstadt");
        }

        [Fact]
        public void LinkToAnUnknownMunicipalitySaysItCouldNotLoad()
        {
            Start(Home);
            ShownAfterTheStartQuestions("Entdecken");

            Screen.Execute("open gem2go://home?gnr=12345");

            Shows("dialog: Fehler\n  Die Daten konnten nicht geladen werden.");
            Screen.Answer("Ok");
            // The favourites screen must appear without the waiting text, so an unknown gnr does
            // not leave a spinner behind.
            AsSoonAsShown(() => Assert.DoesNotContain("Bitte warten", Shows("Gemeinde hinzufügen")));
        }

        [Fact]
        public void ArchiveLinkOpensItsNewspaper()
        {
            Start(Home);
            ShownAfterTheStartQuestions("Entdecken");
            var opened = new List<string>();
            Platform.Run(() =>
            {
                // The launcher is wrapped inside Platform.Run. Each URI is recorded and still
                // passed to the launcher that was set before.
                var launch = App.GetUriLauncher;
                App.GetUriLauncher = uri => { opened.Add(uri); launch(uri); };
            });

            Screen.Execute("open " + Home + "&category=ZeitungArchiv&onr=633");

            // ZeitungArchiv with onr 633 launches exactly one URI, the archive file, rather than
            // opening a screen of its own.
            AsSoonAsShown(() => Assert.Equal(new[] { "https://musterdorf.example/zeitung/archiv-2025.zip" }, opened));
        }

        [Fact]
        public void PushLinkOpensThePushAndMarksItRead()
        {
            // startType=Push together with msgId marks the start as coming from a push, which lets
            // the app mark that message read.
            Start(Home + "&category=NotificationDetailView&onr=7002&startType=Push&msgId=" + ReadMsgId);

            ShownAfterTheStartQuestions("Wasserversorgung in der Bachgasse");
            // The message centre reads the device's unread messages: the read one is gone.
            AsSoonAsShown(() =>
            {
                // Asks the stub server directly with the app's device id. The opened message must
                // be gone while 7001 stays, so only the opened one was marked read.
                string unread = new HttpClient().GetStringAsync(Gem2GoHttpConnection.ServerUrl
                    + "/GET_ALL_USERNOTIFICATION_MESSAGES_NOTIFICATION_CENTER?gnr=99001&lang=1&deviceId=" + Gem2GoHttpConnection.AppDeviceId).Result;
                Assert.DoesNotContain(ReadMsgId, unread);
                Assert.Contains("99001700-0000-0000-0000-000000007001", unread);
            });
        }

        [Fact]
        public void LinkWithoutGnrIsRejected()
        {
            Start(Home);
            ShownAfterTheStartQuestions("Entdecken");

            // Without gnr, Parse yields null (see WrongLinkIsRejected), so the app must stay on
            // the start page.
            Screen.Execute("open gem2go://home?category=TelevotingDetail&onr=501");

            // No new screen is expected, so there is nothing to wait for. WaitIdle and a fixed
            // one-second pause give a wrongly accepted link time to show its screen before the
            // check.
            Platform.WaitIdle();
            Thread.Sleep(1000);
            string screen = Screen.Show();
            Assert.Contains("Entdecken", screen);
            Assert.DoesNotContain("Spielplatz am Dorfplatz erneuert", screen);
        }

        [Fact]
        public void LinkInAPageOpensItsTarget()
        {
            Start(Home + "&category=NotificationDetailView&onr=7001");
            ShownAfterTheStartQuestions("Sagen Sie uns Ihre Meinung");

            // The notification's page holds a link to the poll; tapping it must open the poll.
            AsSoonAsShown(() => Screen.Tap("Zur Umfrage"));

            Shows("Soll der Spielplatz am Dorfplatz erneuert werden?");
        }

        [Fact]
        public void BackGoesDownTheViewStack()
        {
            Start(Home);
            ShownAfterTheStartQuestions("Entdecken");
            AsSoonAsShown(() => Screen.Tap("Nachrichtencenter anzeigen"));
            Shows("Umfrage Spielplatz: Jetzt abstimmen");

            // Screen.Back returns whether a page was popped; here one must be.
            Assert.True(Screen.Back());

            AsSoonAsShown(() =>
            {
                string screen = Screen.Show();
                Assert.Contains("Entdecken", screen);
                Assert.DoesNotContain("Jetzt abstimmen", screen);
            });
        }

        [Fact]
        public void BottomBarMenuHomeAndLogoOpenTheirScreens()
        {
            Start(Home);
            ShownAfterTheStartQuestions("Entdecken");

            AsSoonAsShown(() => Screen.Tap("Menü anzeigen"));
            Shows("Menü schließen", "AKTUELLES");

            AsSoonAsShown(() => Screen.Tap("Startseite anzeigen"));
            // Tapping home must close the menu as well as show the start page.
            Assert.DoesNotContain("Menü schließen", ShownAfterTheStartQuestions("(Gemeindewappen)"));

            AsSoonAsShown(() => Screen.Tap("Favoriten anzeigen"));
            Shows("Gemeinde hinzufügen");
        }

        [Fact]
        public void BottomBarMapAndSearchOpenTheirScreens()
        {
            Start(Home);
            ShownAfterTheStartQuestions("Entdecken");

            AsSoonAsShown(() => Screen.Tap("Karte anzeigen"));
            Assert.Contains("Karte schließen", ShownAfterTheStartQuestions("map at"));
            // Closing the map must be taken as a back step. WaitIdle then lets its page go before
            // the search tap.
            Assert.True(Screen.Back());
            Platform.WaitIdle();

            AsSoonAsShown(() => Screen.Tap("Suche anzeigen"));
            Shows("Suchen nach");
        }

        [Fact]
        public void BottomBarBellAndEnvelopeOpenTheMessages()
        {
            Start(Home);
            ShownAfterTheStartQuestions("Entdecken");

            AsSoonAsShown(() => Screen.Tap("Nachrichtencenter anzeigen"));
            Shows("Umfrage Spielplatz: Jetzt abstimmen");
            Assert.True(Screen.Back());

            // A tap while the page still slides away is not taken.
            AsSoonAsShown(() =>
            {
                // Tap and check share one AsSoonAsShown block, so a tap that was not taken is made
                // again with its check.
                Screen.Tap("Menü anzeigen");
                Assert.Contains("Menü schließen", Screen.Show());
            });
            AsSoonAsShown(() => Screen.Tap("Erinnerungen anzeigen"));
            // The reminders list shows both messages. Tapping one opens that notification's page.
            Shows("Wasserleitung: Sperre in der Bachgasse", "Umfrage Spielplatz: Jetzt abstimmen");
            AsSoonAsShown(() => Screen.Tap("Wasserleitung: Sperre in der Bachgasse"));
            Shows("Wasserversorgung in der Bachgasse");
        }

        // The link parsing rules (MainPage.loadAppParamFromUrl).

        static App.AppStartParameter Parse(string url)
        {
            // The app is started only if no MainPage is shown yet, so parser tests can run on
            // their own or after another test.
            if (!(Application.Current?.MainPage is MainPage))
                Start();
            // The parser runs on the Platform thread, and its result is handed back to the test.
            return Platform.Run(() => ((MainPage)Application.Current.MainPage).loadAppParamFromUrl(url));
        }

        [Fact]
        public void LinkNamesTheMunicipalityTheScreenAndTheObject()
        {
            // The header's %20 is decoded. Without onrgnr, OnrGnr takes gnr (99001), and without
            // startType the link is no push.
            var p = Parse("gem2go://home?gnr=99001&category=NewsView&onr=42&typ=3&header=Neues%20aus%20dem%20Ort");

            Assert.Equal(99001, p.Gnr);
            Assert.Equal(Funktion.NewsView, p.Funktion);
            Assert.Equal(42, p.Onr);
            Assert.Equal(99001, p.OnrGnr);
            Assert.Equal(3, p.Typ);
            Assert.Equal("Neues aus dem Ort", p.Header);
            Assert.False(p.isPush);

            // A slash after home is also accepted. Without category, Funktion is None, and onrgnr
            // 99002 overrides gnr for the object.
            p = Parse("gem2go://home/?gnr=99001&onrgnr=99002&onr=7");
            Assert.Equal(Funktion.None, p.Funktion);
            Assert.Equal(99002, p.OnrGnr);
        }

        [Fact]
        public void PushLinkCarriesItsMessageId()
        {
            // hasAllPushes=true sets PushSwitchStatus to RequestOn.
            var p = Parse("gem2go://home?gnr=99001&category=NotificationDetailView&onr=7002&startType=Push&msgId=" + ReadMsgId + "&hasAllPushes=true");

            Assert.True(p.isPush);
            Assert.Equal(Guid.Parse(ReadMsgId), p.MsgId);
            Assert.Equal(gem2go.data.sql.itemBase.SwitchStatus.RequestOn, p.PushSwitchStatus);

            // The flags count only after another parameter.
            Assert.False(Parse("gem2go://home?startType=Push&gnr=99001").isPush);
        }

        [Fact]
        public void LinkCarriesTileAndPageParameters()
        {
            // No onr is given, so Onr stays 0. kachelgid must be a Guid and schnitzeljagd a bool.
            var p = Parse("gem2go://home?gnr=99001&menukachelid=104&kachelgid=99001000-0000-0000-0000-000000000104&contentid=c1&instanceid=i1&lk=L7&providerId=5&senderonr=9&schnitzeljagd=true");

            Assert.Equal(104, p.MenuKachelId);
            Assert.Equal(Guid.Parse("99001000-0000-0000-0000-000000000104"), p.KachelGid);
            Assert.Equal("c1", p.ContentId);
            Assert.Equal("i1", p.InstanceId);
            Assert.Equal("L7", p.Lk);
            Assert.Equal(5, p.ProviderId);
            Assert.Equal(9, p.SenderOnr);
            Assert.Equal(0, p.Onr);
            Assert.True(p.Schnitzeljagd);
        }

        [Fact]
        public void LinkWithSeveralObjectsOpensTheWasteCalendar()
        {
            // onrs stays the raw comma-separated string, and its presence turns the function into
            // Abfall even though category says NewsList.
            var p = Parse("gem2go://home?gnr=99001&category=NewsList&onrs=12,34,56");

            Assert.Equal("12,34,56", p.Onrs);
            Assert.Equal(Funktion.Abfall, p.Funktion);
        }

        /// <summary>
        /// Each link is grouped under the reason it must be rejected.
        /// </summary>
        [Theory]
        // no municipality
        [InlineData("gem2go://home?category=NewsList&onr=5")]
        [InlineData("gem2go://home?onrgnr=99001")]
        // no link
        [InlineData(null)]
        [InlineData("gnr=99001")]
        [InlineData("https://musterdorf.example/?gnr=99001")]
        // a screen name the app does not know, or not as the server writes it
        [InlineData("gem2go://home?gnr=99001&category=Zeitungsständer")]
        [InlineData("gem2go://home?gnr=99001&category=newslist")]
        // a malformed id
        [InlineData("gem2go://home?gnr=99001&msgId=7002")]
        [InlineData("gem2go://home?gnr=99001&kachelgid=104")]
        [InlineData("gem2go://home?gnr=99001&schnitzeljagd=ja")]
        public void WrongLinkIsRejected(string url)
        {
            // Parse returns null for each of these rather than throwing.
            Assert.Null(Parse(url));
        }
    }
}
