/*
 * Drives the app through its push settings, street subscription, test push, notification channel,
 * message centre and reminder bell, checking three places after each step: the screen text, the
 * push tags stored on the device (Tags) and what the stub server got or now returns (ServerLog
 * posts and MessageCentre). Most steps run inside AsSoonAsShown, including assertions on state
 * that only changes after a tap, such as tag rows. Each test first restarts the app on a
 * municipality's deep link, then taps towards the screen it checks. A ServerLog opened with using
 * var lasts to the end of its test, and its Fail and Heal let a test make setPush posts fail and
 * then succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using gem2go.data;
using gem2go.data.sql;
using Gem2Go.Host;
using Xunit;
using static Gem2Go.Tests.AppDriver;
using static Gem2Go.Tests.EventsJobTests;

namespace Gem2Go.Tests
{
    /// <summary>
    /// Push settings, notifications and the message centre (stubs/server/data/interessenlist.json,
    /// getgemeindepush.json, getStrassenRegister.json, getPushStreetsJson.json, the message centre's
    /// GET_ALL_USERNOTIFICATION_MESSAGES_NOTIFICATION_CENTER.json and the writes that feed it), and the
    /// tag sync and unread count they rest on.
    /// </summary>
    public class PushJobTests
    {
        static void OpenMenuOf(int gnr)
        {
            StartAnew("gem2go://home?gnr=" + gnr);
            ShownAfterTheStartQuestions("Entdecken");
            AsSoonAsShown(() => Screen.Tap("Entdecken"));
        }

        // Starts on the municipality's start page, its questions answered and its help closed.
        static void StartAt(int gnr)
        {
            StartAnew("gem2go://home?gnr=" + gnr);
            ShownAfterTheStartQuestions("Entdecken");
            AsSoonAsShown(() =>
            {
                // The overlay may or may not be up, so the tap is conditional, and the assertion
                // in the same callback fails as long as the hint still shows.
                if (Screen.Show().Contains("(Hinweis schließen)"))
                    Screen.Tap("Hinweis schließen");
                Assert.DoesNotContain("(Hinweis schließen)", Screen.Show());
            });
        }

        /// <summary>
        /// The device side of the tag sync, as rows in the local database; server.Posted("setPush")
        /// is the side that was sent.
        /// </summary>
        static List<pushTags> Tags(int gnr)
        {
            return SqlDatabase.gemeindePushList(gnr);
        }

        // The messages the message centre reads for this device.
        static string MessageCentre(int gnr)
        {
            // Blocks on .Result and returns the raw response body, so callers can only check it
            // for substrings such as message ids.
            return new HttpClient().GetStringAsync(Gem2GoHttpConnection.ServerUrl + "/GET_ALL_USERNOTIFICATION_MESSAGES_NOTIFICATION_CENTER?gnr="
                + gnr + "&lang=1&deviceId=" + Gem2GoHttpConnection.AppDeviceId).Result;
        }

        [Fact]
        public void PushSettingsSwitchesStoreAndSendTheirTags()
        {
            OpenMenuOf(99002);
            using var server = new ServerLog();
            AsSoonAsShown(() => Screen.Tap("Push-Nachrichten"));
            Shows("Allgemeine Benachrichtigungen", "Stadtinfo", "Info: Termine", "Info: Stadtnachrichten", "Kultur", "Verkehr", "Straße wählen");
            // Precondition: no tags exist before any switch is turned on, so the counts below are
            // counted from zero.
            Assert.Empty(Tags(99002));

            // the general messages, then the tile "Termine"
            Screen.Tap("Benachrichtigung aktivieren");
            AsSoonAsShown(() => Screen.Tap("Benachrichtigung aktivieren"));
            // Two switches on give two tag rows, one for the general messages and one for the
            // tile.
            AsSoonAsShown(() => Assert.Equal(2, Tags(99002).Count));
            // The tile's row is the one with a non-empty KachelGid; Single fails if both rows or
            // neither have one.
            pushTags tile = Tags(99002).Single(t => t.KachelGid != Guid.Empty);
            Assert.Equal(new Guid("99002000-0000-0000-0000-000000000202"), tile.KachelGid);
            Assert.Equal(7101, tile.FunktionTypId);
            // LastOrDefault is null until the first setPush post arrives, so the check fails until
            // then and then needs the latest body to carry the tile's id.
            AsSoonAsShown(() => Assert.Contains("99002000-0000-0000-0000-000000000202", server.Posted("setPush").LastOrDefault()));

            // the general messages off again
            AsSoonAsShown(() => Screen.Tap("Benachrichtigung deaktivieren"));
            // With the general messages off, only the tile's row may remain, identified by the
            // DataRecordId captured earlier.
            AsSoonAsShown(() => Assert.Equal(tile.DataRecordId, Assert.Single(Tags(99002)).DataRecordId));
        }
            [Fact]
        public void AStreetChosenInTheStreetSearchSubscribesItsHouseNumber()
        {
            OpenMenuOf(99002);
            AsSoonAsShown(() => Screen.Tap("Push-Nachrichten"));
            AsSoonAsShown(() => Screen.Tap("Straße wählen"));
            AsSoonAsShown(() => Screen.Type("Suchen nach", "Ring"));
            AsSoonAsShown(() => Screen.Tap("Ringstraße"));
            // the street's page: its house numbers, the first chosen and subscribed with the
            // street's topics
            Shows("Ringstraße", "Hausnummer", "10", "Allgemein", "Baustellen", "Müllabfuhr");
            // Picking the street alone already subscribes: every stored row carries the first
            // house number's HnrId.
            AsSoonAsShown(() => Assert.All(Tags(99002), t => Assert.Equal("9111", t.HnrId)));
            // One row for each of the street's three topics.
            Assert.Equal(3, Tags(99002).Count);

            // another house number takes the place of the first
            Screen.Tap("10");
            AsSoonAsShown(() => Screen.Tap("12"));
            // Three rows still after the change, so the old house number's rows were replaced
            // rather than added to; sorting puts the empty TypoOnr first.
            AsSoonAsShown(() => Assert.Equal(new[] { "", "981", "982" }, Tags(99002).Select(t => t.TypoOnr).OrderBy(t => t)));
            Assert.All(Tags(99002), t => Assert.Equal(("9112", "Ringstraße", "12"), (t.HnrId, t.StrassenName, t.Hausnummer)));
            // The saved street item follows the new house number as well as the tag rows.
            pushStrassenSaveItem street = SqlDatabase.gemeindeStrassenItemGet(99002);
            Assert.Equal(("911", "9112", "12"), (street.onr, street.HnrOnr, street.HnrBezeichnung));
        }

        [Fact]
        public void TestPushOffersTheBatteryHintAndItsMessageReachesTheMessageCentre()
        {
            OpenMenuOf(99001);
            var opened = new List<string>();
            // Replaces the redirect with a recorder, so the test sees whether answering the
            // battery hint calls it.
            Platform.Run(() => App.RedirectToBatteryOptimization = () => opened.Add("battery optimization"));
            AsSoonAsShown(() => Screen.Tap("Push-Nachrichten"));
            AsSoonAsShown(() => Screen.Tap("Benachrichtigung testen"));

            Shows("Damit Benachrichtigungen zuverlässig ankommen");
            Screen.Answer("Yes");
            // Answering "Yes" calls the hook exactly once, before the sent confirmation shows.
            Assert.Equal(new[] { "battery optimization" }, opened);
            Shows("Die Test-Benachrichtigung wurde gesendet.");
            Screen.Answer("Ok");

            // The server's list holds the test message before the message centre is opened on
            // screen.
            Assert.Contains("Testnachricht", MessageCentre(99001));
            Assert.True(Screen.Back());
            AsSoonAsShown(() => Screen.Tap("Nachrichtencenter"));
            // the carousel's last page, after the municipality's two messages
            Shows("Umfrage Spielplatz: Jetzt abstimmen");
            // Each "Entfernen" removes the shown message and the next one shows.
            Screen.Tap("Entfernen");
            Shows("Wasserleitung: Sperre in der Bachgasse");
            Screen.Tap("Entfernen");
            Shows("Testnachricht", "Push-Nachrichten kommen auf diesem Gerät an.");
        }
            [Fact]
        public void NotificationChannelListsItsMessagesAndOpensOne()
        {
            OpenMenuOf(99001);
            AsSoonAsShown(() => Screen.Tap("Mitteilungen"));
            // The channel lists the same two municipality messages that the message centre shows.
            Shows("Umfrage Spielplatz: Jetzt abstimmen", "Wasserleitung: Sperre in der Bachgasse");
            AsSoonAsShown(() => Screen.Tap("Wasserleitung: Sperre in der Bachgasse"));
            Shows("Am Dienstag, 10. Juni, ist die Wasserversorgung in der Bachgasse von 8 bis 12 Uhr unterbrochen.");
        }

        [Fact]
        public void MessageCentreMarksReadOpensDeletesAndCountsTheUnreadOnTheEnvelope()
        {
            StartAt(99001);
            using var server = new ServerLog();
            // The envelope's badge reads 2 here, then 1 once one message is read, then neither
            // after the other is removed.
            AsSoonAsShown(() => Assert.Contains("\n(Bild)\n2\n", Screen.Show()));
            AsSoonAsShown(() => Screen.Tap("Nachrichtencenter anzeigen"));
            Shows("Umfrage", "Gemeindeamt Musterdorf", "Umfrage Spielplatz: Jetzt abstimmen", "02.06.2025", "Mehr anzeigen",
                "Benachrichtigungen", "Interessen", "Archiv", "Benachrichtigung testen");

            // more: marked read, the message's screen opens
            Screen.Tap("Mehr anzeigen");
            Shows("Sagen Sie uns Ihre Meinung!", "Zur Umfrage");
            // SingleOrDefault needs exactly one setPushGelesen post since the log opened; a second
            // one fails the test.
            AsSoonAsShown(() => Assert.Contains("99001700-0000-0000-0000-000000007001", server.Posted("setPushGelesen").SingleOrDefault()));
            // After being read, the message no longer comes back from the server's list for this
            // device.
            Assert.DoesNotContain("000000007001", MessageCentre(99001));
            Assert.True(Screen.Back());

            // remove: marked deleted (the envelope's badge counts the unread)
            Shows("Wasserleitung: Sperre in der Bachgasse");
            AsSoonAsShown(() => Assert.Contains("\n(Bild)\n1\n", Screen.Show()));
            Screen.Tap("Entfernen");
            AsSoonAsShown(() => Assert.Contains("99001700-0000-0000-0000-000000007002", server.Posted("setPushGeloescht").SingleOrDefault()));
            Assert.DoesNotContain("000000007002", MessageCentre(99001));
            AsSoonAsShown(() => Assert.DoesNotContain("\n(Bild)\n1\n", Screen.Show()));
            // With one message read and one removed, the app's static notification list is empty.
            Assert.Empty(Gem2Go.views.MainPage.notifications);

            // the shortcuts
            AsSoonAsShown(() => Screen.Tap("Interessen"));
            Shows("Interessen", "Veranstaltungen", "Straßensperren");
            Assert.True(Screen.Back());
            AsSoonAsShown(() => Screen.Tap("Benachrichtigungen"));
            Shows("Info: Veranstaltungen", "Info: Nachrichten");
            Assert.True(Screen.Back());
            AsSoonAsShown(() => Screen.Tap("Archiv"));
            Shows("Umfrage Spielplatz: Jetzt abstimmen", "Wasserleitung: Sperre in der Bachgasse");
        }

        [Fact]
        public void BellListsTheRemindersAndOpensOne()
        {
            StartAt(99002);
            AsSoonAsShown(() => Screen.Tap("Menü anzeigen"));
            AsSoonAsShown(() => Screen.Tap("Erinnerungen anzeigen"));
            Shows("Müllabfuhr verschoben");
            AsSoonAsShown(() => Screen.Tap("Müllabfuhr verschoben"));
            Shows("Wegen des Feiertags wird der Restmüll in Beispielstadt erst am Freitag abgeholt.");
        }

        // Rule: a tag change the server did not take is sent again (every 5 seconds) until it does.
        [Fact]
        public void TagsTheServerDidNotTakeAreSentAgain()
        {
            OpenMenuOf(99001);
            using var server = new ServerLog();
            // From here on setPush posts fail, while the change is still stored on the device.
            server.Fail("setPush");
            AsSoonAsShown(() => Screen.Tap("Push-Nachrichten"));
            AsSoonAsShown(() => Screen.Tap("Benachrichtigung aktivieren"));
            AsSoonAsShown(() => Assert.Single(Tags(99001)));
            // After half a second no setPush post is in the log, so the failed one did not count
            // as posted.
            System.Threading.Thread.Sleep(500);
            Assert.Empty(server.Posted("setPush"));

            server.Heal("setPush");
            // After Heal, a later resend carries the stored tags, with "Gnr":99001 in its JSON
            // body.
            AsSoonAsShown(() => Assert.Contains("\"Gnr\":99001", server.Posted("setPush").LastOrDefault()));
        }
    }
}
