/*
 * Loads hand-built server records into the app's item classes through loadFromJson and checks the
 * display values and rules those items derive from them. Most records are built as objects. The
 * poll and enquiry records are parsed from JSON strings, so the server's field names are checked
 * too. Two helpers support the tests: Changes records property-change notifications raised after
 * it is called, and InvariantCulture pins number formatting while a test runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using gem2go.data.json;
using gem2go.data.sql;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace Gem2Go.Tests
{
    /// <summary>
    /// The rules the scavenger-hunt, election, poll, bonus-card and enquiry items compute from
    /// their server records.
    /// </summary>
    public class HuntVoteCardItemTests
    {
        /// <summary>
        /// The returned list stays live: each PropertyChanged raised after this subscription is
        /// appended. Notifications raised earlier, such as those during loadFromJson, are not in
        /// it.
        /// </summary>
        static List<string> Changes(itemBase item)
        {
            var names = new List<string>();
            item.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        /// <summary>
        /// Percentages and amounts are formatted with the current culture. Under the invariant
        /// culture they use a point as the decimal separator, so "55.00%" and "3.50 €" compare
        /// exactly. The finally block restores the previous culture even when an assertion throws.
        /// </summary>
        static void InvariantCulture(Action test)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                test();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HuntRowShowsThePointsLabelAsSubTitleAndUpdatesIt()
        {
            // The title comes from bez. The points label is set only afterwards, once Changes has
            // subscribed.
            var hunt = new schnitzeljagdItem();
            hunt.loadFromJson(1, true, new jsonRouteListItem { bez = "Altstadt", punkte = 5, pois = new List<jsonPoiListItem> { new jsonPoiListItem { onr = "7", punkte = 3 } } });
            var changes = Changes(hunt);

            // Because the subscription already exists, the SubTitle notification checked below
            // must come from this assignment.
            hunt.punkteBez = "3/5 Punkte";

            Assert.Equal("Altstadt", hunt.Title);
            Assert.Equal("3/5 Punkte", hunt.SubTitle);
            Assert.Contains(nameof(hunt.SubTitle), changes);
            Assert.Single(hunt.pois);
        }

        [Fact]
        public void PartySharesAreOfTheValidVotesAndComparedWithTheSamePartyOfTheReferenceElection()
        {
            InvariantCulture(() =>
            {
                var wahl = new wahlItem();
                // Worked shares: Liste A has 110 of 200 valid votes, which is 55.00%. In the
                // reference election it has 60 of 60+40, which is 60.00%. The change is 55 - 60,
                // shown as -5.00%. Liste B has 90/200 = 45.00% against 40.00%, shown as +5.00%; a
                // rise carries an explicit plus sign.
                wahl.loadFromJson(1, false, new jsonWahlListItem
                {
                    onr = "20",
                    gueltig = 200,
                    ergebniss = new List<jsonWahlListItem.jsonErgebnis>
                    {
                        new jsonWahlListItem.jsonErgebnis { bez = "Liste A", stimmen = 110, mandate = 5 },
                        new jsonWahlListItem.jsonErgebnis { bez = "Liste B", stimmen = 90 },
                        new jsonWahlListItem.jsonErgebnis { bez = "Neu", stimmen = 0 }
                    },
                    // No valid votes given: the parties' votes together (100) are the base.
                    refwahl = new List<jsonWahlListItem>
                    {
                        new jsonWahlListItem
                        {
                            // The first reference name differs from "Liste A" only in spaces and
                            // case. The assertions below still expect it to match, so the
                            // comparison must ignore both.
                            ergebniss = new List<jsonWahlListItem.jsonErgebnis>
                            {
                                new jsonWahlListItem.jsonErgebnis { bez = " liste a ", stimmen = 60, mandate = 4 },
                                new jsonWahlListItem.jsonErgebnis { bez = "Liste B", stimmen = 40 }
                            }
                        }
                    }
                });

                wahlErgebnissItem a = wahl.Ergebniss[0], b = wahl.Ergebniss[1], neu = wahl.Ergebniss[2];
                Assert.Equal(new[] { "55.00%", "60.00%", "-5.00%" }, new[] { a.sProzent, a.sRefProzent, a.sDiffProzent });
                Assert.Equal(new[] { "45.00%", "40.00%", "+5.00%" }, new[] { b.sProzent, b.sRefProzent, b.sDiffProzent });
                // The reference mandates come from the matched reference row. Liste B sends no
                // mandate count, and int.MinValue marks it as unknown.
                Assert.Equal(4, a.RefMandate);
                Assert.Equal(int.MinValue, b.Mandate);
                // A party the reference election lacks has no reference share and no change.
                Assert.Equal(new[] { "0.00%", "-", "-" }, new[] { neu.sProzent, neu.sRefProzent, neu.sDiffProzent });
                // With no matching reference row, the reference vote count is also left at the
                // unknown marker.
                Assert.Equal(int.MinValue, neu.RefStimmen);
            });
        }

        [Fact]
        public void ElectionMarksUnknownCountsShowsForeignCardsOnlyWhenKnownAndTiesDistrictsToIt()
        {
            // The date becomes the subtitle as dd.MM.yyyy. The district takes the election's onr
            // "20" as its WahlOnr.
            var wahl = new wahlItem();
            wahl.loadFromJson(1, false, new jsonWahlListItem
            {
                onr = "20",
                bez = "Gemeinderatswahl",
                datum = new DateTime(2025, 1, 26),
                berechtigt = 1000,
                sprengeln = new List<jsonWahlListItem.jsonSprengel> { new jsonWahlListItem.jsonSprengel { onr = "3", bez = "Sprengel 1" } }
            });
            // A foreign-card count of 0 still counts as sent, so this election shows the field.
            // The first election, which leaves the count unset, does not.
            var mitFremd = new wahlItem();
            mitFremd.loadFromJson(1, false, new jsonWahlListItem { fremdwahlkarten = 0 });
            var leer = new wahlItem();
            // With no date, Datum stays DateTime.MinValue and there is no subtitle.
            leer.loadFromJson(1, true, new jsonWahlListItem { bez = "Wahl" });

            Assert.Equal("26.01.2025", wahl.SubTitle);
            Assert.Equal(1000, wahl.Berechtigt);
            // Abgegeben is not in the record, so it holds the unknown marker. Ergebniss and
            // Refwahl stay null rather than empty.
            Assert.Equal(int.MinValue, wahl.Abgegeben);
            Assert.False(wahl.ShowFremdWahlkarten);
            Assert.True(mitFremd.ShowFremdWahlkarten);
            Assert.Null(wahl.Ergebniss);
            Assert.Null(wahl.Refwahl);
            Assert.Equal(20, wahl.Sprengeln[0].WahlOnr);
            Assert.Equal("Sprengel 1", wahl.Sprengeln[0].Title);
            Assert.Equal(DateTime.MinValue, leer.Datum);
            Assert.Null(leer.SubTitle);
        }

        [Fact]
        public void PollReadsTheServerRecordFormatsItsDateAndDrawsUncolouredBarsGray()
        {
            // The second answer has no farbe, which exercises the fallback colour below.
            var json = JsonConvert.DeserializeObject<List<jsonTelevotingListItem>>(
                "[{\"onr\":501,\"titel\":\"Spielplatz?\",\"datum\":\"2025-05-01\",\"votingtyp\":1,\"canvote\":true,\"showergebnis\":true," +
                "\"werte\":[{\"onr\":5011,\"text\":\"Ja\",\"anzahl\":3,\"farbe\":\"#FF0000\"},{\"onr\":5012,\"text\":\"Nein\",\"anzahl\":1}]}]");
            var poll = new televotingItem();
            poll.loadFromJson(1, false, json[0]);
            var row = new televotingItem();
            row.loadFromJson(1, true, new jsonTelevotingListItem { titel = "Ohne Datum" });

            Assert.Equal("Spielplatz?", poll.Title);
            // The ISO date from the server is shown as dd.MM.yyyy.
            Assert.Equal("01.05.2025", poll.datum);
            Assert.Equal(new[] { 5011, 5012 }, poll.Werte.ConvertAll(w => w.onrAsInt));
            Assert.Equal(3, poll.Werte[0].Anzahl);
            Assert.Equal(Color.FromHex("#FF0000"), poll.Werte[0].getColor(poll.Werte[0].Farbe));
            // getColor turns a hex string into a Color. A missing colour gives Gray.
            Assert.Equal(Color.Gray, poll.Werte[1].getColor(poll.Werte[1].Farbe));
            // A record without a date or answers gives a null date but an empty, non-null Werte
            // list.
            Assert.Null(row.datum);
            Assert.Empty(row.Werte);
        }

        /// <summary>
        /// Only 1 and 2 map to a user kind. Both 0 and any other value, here 7, give noUser.
        /// </summary>
        [Theory]
        [InlineData(0, pcardItem.PCardUser.noUser)]
        [InlineData(1, pcardItem.PCardUser.isUser)]
        [InlineData(2, pcardItem.PCardUser.isFahrer)]
        [InlineData(7, pcardItem.PCardUser.noUser)]
        public void CardUserTypeComesFromTheRecord(int usertyp, pcardItem.PCardUser expected)
        {
            var card = new pcardItem();
            card.loadFromJson(1, false, new jsonPcardListItem { usertyp = usertyp });

            Assert.Equal(expected, card.eUser);
        }

        [Fact]
        public void CardExpiresBeforeTodayAndHasNoPassengerWhenNoneIsSent()
        {
            // Expiry is compared against the current UTC time: two days past counts as expired,
            // thirty days ahead does not. An empty passenger list yields null Fahrgast.
            var expired = new pcardItem();
            expired.loadFromJson(1, false, new jsonPcardListItem { ablaufdatum = DateTime.UtcNow.AddDays(-2), fahrgast = new List<jsonPcardListItem>() });
            var valid = new pcardItem();
            valid.loadFromJson(1, false, new jsonPcardListItem { ablaufdatum = DateTime.UtcNow.AddDays(30), fahrgast = new List<jsonPcardListItem> { new jsonPcardListItem { onr = "8", vorname = "Eva", nachname = "Berger" } } });
            var open = new pcardItem();
            // Without an expiry date the card is not expired. Rewards and transactions that were
            // not sent stay null.
            open.loadFromJson(1, false, new jsonPcardListItem());

            Assert.True(expired.Abgelaufen);
            Assert.Null(expired.Fahrgast);
            Assert.False(valid.Abgelaufen);
            Assert.Equal("Eva Berger", valid.Fahrgast[0].Title);
            Assert.False(open.Abgelaufen);
            Assert.Null(open.Praemien);
            Assert.Null(open.Transaktion);
        }

        [Fact]
        public void OpenRideIsKeptUnderTheDriver()
        {
            var card = new pcardItem();
            // The gnr passed to loadFromJson becomes each ride's Gnr. The card's onr "12" becomes
            // its UserOnr.
            card.loadFromJson(99001, false, new jsonPcardListItem
            {
                onr = "12",
                usertyp = 2,
                transaktion = new List<jsonPcardListItem.jsonTransaktion>
                {
                    new jsonPcardListItem.jsonTransaktion { transaktionsnummer = "T-1", fahrgastonr = 8, praemie = 4, praemiebez = "Kurzstrecke", transaktionstarted = new DateTime(2025, 3, 1, 8, 0, 0) },
                    new jsonPcardListItem.jsonTransaktion { transaktionsnummer = "" }
                }
            });

            // The second transaction has an empty transaction number, and Assert.Single proves it
            // is dropped.
            transaktionen ride = Assert.Single(card.Transaktion);
            Assert.Equal(new object[] { "T-1", 99001, 12, 8, 4, "Kurzstrecke" }, new object[] { ride.Transaktionsnummer, ride.Gnr, ride.UserOnr, ride.FahrgastOnr, ride.Praemie, ride.PraemieBez });
        }

        [Fact]
        public void RewardShowsItsAmountAndRepaintsWhenChosen()
        {
            InvariantCulture(() =>
            {
                var card = new pcardItem();
                // betrag 3.5 is formatted as "3.50 €". A reward without betrag has a null, hidden
                // subtitle.
                card.loadFromJson(1, false, new jsonPcardListItem
                {
                    praemien = new List<jsonPcardListItem.jsonPraemie>
                    {
                        new jsonPcardListItem.jsonPraemie { onr = "4", bez = "Kurzstrecke", betrag = 3.5 },
                        new jsonPcardListItem.jsonPraemie { onr = "5", bez = "Gratisfahrt" }
                    }
                });
                praemienItem kurz = card.Praemien[0];
                var changes = Changes(kurz);

                // Colour starts as White. Assigning it raises a change notification, which lets a
                // chosen reward repaint.
                kurz.Color = Color.LightGray;

                Assert.Equal("3.50 €", kurz.SubTitle);
                Assert.Null(card.Praemien[1].SubTitle);
                Assert.False(card.Praemien[1].SubTitleVisible);
                Assert.Equal(Color.White, card.Praemien[1].Color);
                Assert.Contains(nameof(kurz.Color), changes);
            });
        }

        [Fact]
        public void EnquiryReadsWhatSetAnfrageStoresAndShowsDateAndCategory()
        {
            // The fields as setAnfrage sends them; the server lists the stored enquiry with them.
            var json = JsonConvert.DeserializeObject<jsonAnfrageListItem>(
                "{\"onr\":1001,\"name\":\"Eva\",\"email\":\"eva@example.org\",\"tel\":\"123\",\"betreff\":\"Laterne\",\"anfrage\":\"defekt\"," +
                "\"latitude\":null,\"longitude\":null,\"typoOnr\":7}");
            // JSON nulls for latitude and longitude become NaN. typoOnr 7 and onr 1001 map to
            // typoonr and onrAsInt.
            var stored = new anfrageItem();
            stored.loadFromJson(1, false, json);
            var row = new anfrageItem();
            // The row subtitle joins the date as "dd.MM.yyyy HH:mm" and the category, separated by
            // a comma.
            row.loadFromJson(1, true, new jsonAnfrageListItem { betreff = "Laterne", datum = new DateTime(2025, 2, 3, 9, 15, 0), typobez = "Beleuchtung" });
            var answered = new anfrageItem();
            answered.loadFromJson(1, false, new jsonAnfrageListItem
            {
                antworten = new List<jsonAnfrageListItem.jsonAnfrageAntwort> { new jsonAnfrageListItem.jsonAnfrageAntwort { onr = "9", text = "Erledigt" } }
            });

            Assert.Equal(new object[] { "Laterne", "defekt", "Eva", "eva@example.org", "123", 7, 1001 }, new object[] { stored.Title, stored.text, stored.absender, stored.email, stored.tel, stored.typoonr, stored.onrAsInt });
            Assert.True(double.IsNaN(stored.latitude) && double.IsNaN(stored.longitude));
            // The stored enquiry has no date or category, so it has no subtitle. Replies that were
            // not sent stay null.
            Assert.Null(stored.SubTitle);
            Assert.Null(stored.antworten);
            Assert.Equal("03.02.2025 09:15, Beleuchtung", row.SubTitle);
            Assert.Equal(9, answered.antworten[0].onrAsInt);
        }

        [Fact]
        public void BeaconOpensItsObjectLinkAndTakesItsColour()
        {
            var beacon = new beaconItem();
            // getObjektlinkUrl returns the link as stored, and farbe is parsed as hex.
            beacon.loadFromJson(1, true, new jsonBeacon { bez = "Rathaus", instanceid = "abc", distance = 5, farbe = "#00FF00", objektlinkurl = "detailview?category=poi&onr=12" });
            var plain = new beaconItem();
            // An empty link string gives null, and a missing colour gives Transparent.
            plain.loadFromJson(1, true, new jsonBeacon { objektlinkurl = "" });

            Assert.Equal("detailview?category=poi&onr=12", beacon.getObjektlinkUrl());
            Assert.Equal(Color.FromHex("#00FF00"), beacon.Farbe);
            Assert.Null(plain.getObjektlinkUrl());
            Assert.Equal(Color.Transparent, plain.Farbe);
        }

        [Theory]
        [InlineData(1, 1, "1")]
        [InlineData(12, 40, "12")]
        [InlineData(0, 0, null)]
        public void RankingRowShowsThePlaceAndThePoints(int rang, int punkte, string image)
        {
            // The rank is shown as the row's image text, and rank 0 gives no image. The subtitle
            // uses the singular label only for exactly 1 point.
            var row = new snRankingItem();
            row.loadFromJson(1, true, new jsonSnRanking { rang = rang, nickname = "Eva", punkte = punkte });

            Assert.Equal("Eva", row.Title);
            Assert.Equal(image, row.Image);
            Assert.Equal(punkte + " " + (punkte == 1 ? Gem2Go.AppResourceTexts.lblPunkt : Gem2Go.AppResourceTexts.lblPunkte), row.SubTitle);
        }

        [Fact]
        public void QuizKeepsItsQuestionsInOrderWithAnswerTextsNeverNull()
        {
            var quiz = new quizItem();
            // Questions keep the server's order. An answer without text gets "" rather than null.
            quiz.loadFromJson(1, false, new jsonQuiz
            {
                bez = "Quiz",
                fragen = new List<jsonQuiz.jsonQuizFrage>
                {
                    new jsonQuiz.jsonQuizFrage { bez = "Eins", typid = 6950, antworten = new List<jsonQuiz.jsonQuizAntwort> { new jsonQuiz.jsonQuizAntwort { antwort = "Ja", correct = true }, new jsonQuiz.jsonQuizAntwort() } },
                    new jsonQuiz.jsonQuizFrage { bez = "Zwei", typid = 6952 }
                }
            });
            var empty = new quizItem();
            // A question without answers and a quiz without questions both get empty lists, not
            // null.
            empty.loadFromJson(1, false, new jsonQuiz());

            Assert.Equal(new[] { "Eins", "Zwei" }, quiz.Fragen.ConvertAll(f => f.Bez));
            Assert.Equal(new[] { "Ja", "" }, quiz.Fragen[0].Antworten.ConvertAll(a => a.Antwort));
            Assert.True(quiz.Fragen[0].Antworten[0].Correct);
            Assert.Empty(quiz.Fragen[1].Antworten);
            Assert.Empty(empty.Fragen);
        }
    }
}
