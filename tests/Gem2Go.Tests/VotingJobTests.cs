using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using gem2go.data;
using gem2go.data.sql;
using Gem2Go.Host;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// Election results, televoting and the prize draw, on the data of
    /// stubs/server/data (ACO_VALECTIONSLISTE, ACO_ELECTIONCHANCE, ACO_SPRENGELDETAIL, TelevotingList,
    /// TelevotingDetail).
    /// </summary>
    public class VotingJobTests
    {
        static string Detail(int onr)
        {
            return new HttpClient().GetStringAsync(Gem2GoHttpConnection.ServerUrl + "/TelevotingDetail?gnr=99001&lang=1&detailonr=" + onr).Result;
        }

        // The elections, an election's turnout and parties (set against the election
        // before), a polling district's results.
        [Fact]
        public void ElectionWithTurnoutAndPartiesAndADistrictsResults()
        {
            OpenTile(99001, "Wahlen");
            Shows("Gemeinderatswahl 2025 | 16.03.2025", "Gemeinderatswahl 2020 | 22.03.2020");

            AsSoonAsShown(() => Screen.Tap("Gemeinderatswahl 2025"));
            Shows("Wahlbeteiligung", "900 (75.00%)", "850 (72.03%)", "Liste Musterdorf", "462 (52.50%)", "-7.50%", "Sprengel Bachgasse");

            AsSoonAsShown(() => Screen.Tap("Sprengel Ortsmitte"));
            Shows("Sprengel Ortsmitte", "540 (77.14%)", "300 (56.60%)", "290 (60.42%)", "-3.81%");
        }

        // A vote (setTelevoting) is counted and the result shown; this poll takes a second
        // vote from the same phone.
        [Fact]
        public void VoteIsCountedAndASecondVoteIsTakenWhereThePollAllowsIt()
        {
            OpenTile(99001, "Umfragen");
            AsSoonAsShown(() => Screen.Tap("Welche Angebote"));
            AsSoonAsShown(() => Screen.Tap("Werkstatt"));
            Screen.Tap("Musikraum");
            Screen.Tap("Abstimmen");

            Shows("Danke für Ihre Stimme!", "Abgegebene Stimmen: 8", "63%", "38%");
            Assert.Contains("\"anzahl\":5", Detail(502));

            Assert.True(Screen.Back());
            AsSoonAsShown(() => Screen.Tap("Welche Angebote"));
            AsSoonAsShown(() => Screen.Tap("Lernecke"));
            Screen.Tap("Abstimmen");
            Shows("Abgegebene Stimmen: 9");
        }

        // A poll that takes one vote a phone refuses the second: it shows the result only.
        [Fact]
        public void PollAlreadyVotedOnShowsTheResultWithoutVoting()
        {
            OpenTile(99001, "Umfragen");
            AsSoonAsShown(() => Screen.Tap("Neuer Name für den Dorfplatz"));

            Shows("Sie haben bei dieser Umfrage schon abgestimmt.", "Lindenplatz", "58%", "Abgegebene Stimmen: 12");
            Assert.DoesNotContain("Abstimmen", Screen.Show());
        }

        // The prize draw takes the e-mail (setUniCornGewinnspiel) and thanks; an empty field
        // is refused; the terms page.
        [Fact]
        public void PrizeDrawTakesTheEMailRefusesAnEmptyFieldAndShowsTheTerms()
        {
            OpenTile(99001, "Gewinnspiel");
            AsSoonAsShown(() => Screen.Tap("Senden"));
            Thread.Sleep(300);
            Assert.DoesNotContain("Danke für deine Teilnahme", Screen.Show());
            Assert.False(SqlDatabase.getSetting(0, userSetting.SettingType.UniCornContestEnabled, false));

            AsSoonAsShown(() => Screen.Tap("Teilnahmebedingungen"));
            Shows("Teilnahmebedingungen:", "Teilnahmeschluss ist am 18.11.2018");
            Assert.True(Screen.Back());

            AsSoonAsShown(() => Screen.Type("max@mustermann.at", "lea.gruber@musterdorf.example"));
            Screen.Tap("Senden");
            Shows("Danke für deine Teilnahme.");
            Assert.True(SqlDatabase.getSetting(0, userSetting.SettingType.UniCornContestEnabled, false));
        }

        // Rule: each answer's share of the votes, with the vote just cast counted (none: the
        // result only, through "Ergebnis anzeigen").
        [Theory]
        [InlineData(null, "75%", "25%", 4)]
        [InlineData("Ja", "80%", "20%", 5)]
        [InlineData("Nein", "60%", "40%", 5)]
        public void ResultSharesCountTheVote(string vote, string ja, string nein, int total)
        {
            OpenTile(99001, "Umfrage Spielplatz");
            Shows("Soll der Spielplatz am Dorfplatz erneuert werden?", "Abstimmen");
            if (vote == null)
                Screen.Tap("Ergebnis anzeigen");
            else
            {
                Screen.Tap(vote);
                Screen.Tap("Abstimmen");
            }

            AsSoonAsShown(() =>
            {
                string screen = Screen.Show();
                string nl = Environment.NewLine;
                Assert.Contains("Ja" + nl + ja + nl, screen);
                Assert.Contains("Nein" + nl + nein + nl, screen);
                Assert.Contains("Abgegebene Stimmen: " + total, screen);
            });
        }
    }
}
