/*
 * Checks how each event, calendar, notice, minutes, person and committee item turns an in-memory
 * server record into the values its views show. Every test fills a JSON record class, passes it to
 * loadFromJson with a municipality number and a flag, and then reads the item's properties. The
 * tests pass true for a list row and false for a detail view. Nothing here reaches a server or
 * database; Newtonsoft only reads back the JSON that the content items store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using gem2go.data.json;
using gem2go.data.sql;
using Newtonsoft.Json;
using Xunit;

namespace Gem2Go.Tests
{
	/// <summary>
	/// The rules the event, calendar, notice-board, council and people items compute from their
	/// server records.
	/// </summary>
	public class EventsPeopleItemTests
	{
		/// <summary>
		/// Builds one date entry from two parseable time strings; the all-day flag defaults to
		/// false, so only the all-day subtitle case sets it.
		/// </summary>
		static VeranstaltungDatum Datum(string von, string bis, bool ganztaegig = false)
		{
			return new VeranstaltungDatum { dtVon = DateTime.Parse(von), dtBis = DateTime.Parse(bis), isGanztaegig = ganztaegig };
		}

		[Fact]
		public void DatesAreOrderedByStartAndNeverNull()
		{
			var va = new veranstaltungItem();
			va.loadFromJson(1, true, new jsonVeranstaltungListItem
			{
				dates = new List<VeranstaltungDatum> { Datum("2024-05-03 10:00", "2024-05-03 12:00"), null, Datum("2024-05-01 10:00", "2024-05-01 12:00") }
			});
			var kal = new kalenderItem();
			kal.loadFromJson(1, true, new jsonKalenderListItem());
			var termin = new amtlicherTerminItem();
			termin.loadFromJson(1, false, new jsonAmtlicherTermin());

			// The null entry is dropped and the two dates are sorted by start, so the start days
			// read 1 then 3 although day 3 was sent first.
			Assert.Equal(new[] { 1, 3 }, va.Dates.ConvertAll(d => d.dtVon.Day));
			// Records without any dates still give empty lists rather than null, for the
			// calendar's dates and entries and for the official appointment alike.
			Assert.Empty(kal.dates);
			Assert.Empty(kal.kalenderitems);
			Assert.Empty(termin.Dates);
		}

		[Theory]
		[InlineData(false, false, "2024-05-01 18:00", "2024-05-01 20:00", null, "01.05.2024")]
		[InlineData(true, false, "2024-05-01 18:00", "2024-05-01 20:00", null, "01.05.2024 18:00 - 20:00")]
		[InlineData(true, false, "2024-05-01 18:00", "2024-05-01 23:59:59", null, "01.05.2024 18:00")]
		[InlineData(true, true, "2024-05-01 00:00", "2024-05-01 23:59:59", "Festsaal", "01.05.2024, Festsaal")]
		[InlineData(true, false, "2024-05-01 18:00", "2024-05-03 20:00", "Festsaal", "01.05.2024 - 03.05.2024, Festsaal")]
		public void EventSubTitleIsTheDateLineAndTheVenue(bool showTime, bool ganztaegig, string von, string bis, string venue, string expected)
		{
			// The cases in order: without showtime only the date is shown; with it a same-day date
			// gets "from - to"; an end of 23:59:59 counts as no end, so only the start time is
			// shown; an all-day date shows no time, only the venue after a comma; a date spanning
			// days shows the day range without times.
			var va = new veranstaltungItem();
			va.loadFromJson(1, true, new jsonVeranstaltungListItem
			{
				bez = "Fest",
				showtime = showTime,
				venue = venue,
				dates = new List<VeranstaltungDatum> { Datum(von, bis, ganztaegig) }
			});

			Assert.Equal(expected, va.SubTitle);
			// All-day dates are labelled exactly when times are shown.
			Assert.Equal(showTime, va.GanztaegigAnzeigen);
		}

		[Fact]
		public void SeriesEndingOnALaterDayShowsTheRange()
		{
			// The calendar dates arrive out of order, and the subtitle runs from the earliest
			// start (day 1) to the latest day (day 8), with no times even though showtime is set.
			var kal = new kalenderItem();
			kal.loadFromJson(1, true, new jsonKalenderListItem
			{
				showtime = true,
				dates = new List<VeranstaltungDatum> { Datum("2024-05-08 07:00", "2024-05-08 08:00"), Datum("2024-05-01 07:00", "2024-05-01 08:00") }
			});
			var termin = new amtlicherTerminItem();
			termin.loadFromJson(1, true, new jsonAmtlicherTermin { ort = "Rathaus", dates = new List<VeranstaltungDatum> { Datum("2024-05-01 09:00", "2024-05-01 10:00") } });

			Assert.Equal("01.05.2024 - 08.05.2024", kal.SubTitle);
			// The appointment's ort fills the venue's place after the comma, following the same
			// time range as an event.
			Assert.Equal("01.05.2024 09:00 - 10:00, Rathaus", termin.SubTitle);
		}

		[Theory]
		[InlineData(null, double.NaN)]
		[InlineData(0.0, double.NaN)]
		[InlineData(47.5, 47.5)]
		public void MissingOrZeroCoordinateIsNaN(double? server, double expected)
		{
			// Both a missing value and 0.0 become NaN, while 47.5 passes through; the same number
			// is set for latitude and longitude.
			var va = new veranstaltungItem();
			va.loadFromJson(1, true, new jsonVeranstaltungListItem { latitude = server, longitude = server });
			var abteilung = new abteilungItem();
			abteilung.loadFromJson(1, false, new jsonAbteilungListItem { latitude = server, longitude = server });

			Assert.Equal(expected, va.Latitude);
			Assert.Equal(expected, va.Longitude);
			Assert.Equal(expected, abteilung.Latitude);
		}

		[Fact]
		public void BeginnDateIsTheNextDateNotYetOver()
		{
			var today = DateTime.Today;
			var record = new jsonVeranstaltungListItem
			{
				dates = new List<VeranstaltungDatum>
				{
					new VeranstaltungDatum { dtVon = today.AddDays(3).AddHours(19), dtBis = today.AddDays(3).AddHours(21) },
					new VeranstaltungDatum { dtVon = today.AddDays(-2).AddHours(19), dtBis = today.AddDays(-2).AddHours(21) },
					new VeranstaltungDatum { dtVon = today.AddDays(-1).AddHours(10), dtBis = today.AddHours(12) }
				}
			};

			// dtBeginnDate is computed on the record itself: the entry that ended two days ago is
			// skipped, and the one that began yesterday and ends today wins over the one in three
			// days. The test expects this whatever the clock time, although that entry ends at
			// noon.
			Assert.Equal(today.AddDays(-1).AddHours(10), record.dtBeginnDate);
			// A record with no dates gives DateTime.MinValue rather than failing.
			Assert.Equal(DateTime.MinValue, new jsonVeranstaltungListItem().dtBeginnDate);
		}

		[Fact]
		public void CalendarGroupLoadsItsEntriesAndLinksItsObject()
		{
			var group = new kalenderItem();
			// The group is loaded with municipality number 7, and every entry it builds carries
			// that number, too.
			group.loadFromJson(7, true, new jsonKalenderListItem
			{
				bez = "Restmüll",
				kalenderitems = new List<jsonKalenderListItem> { new jsonKalenderListItem { onr = "11", bez = "Abholung", objektlink = 42, objektlinkurl = "gem2go://x?category=Veranstaltung&onr=42" } }
			});
			var entry = group.kalenderitems[0];

			Assert.Equal("Abholung", entry.Title);
			Assert.Equal(7, entry.Gnr);
			// The string onr "11" is offered as the number 11.
			Assert.Equal(11, entry.onrAsInt);
			Assert.Equal(7, entry.onrGnrAsInt); // no onrgnr of its own: the municipality it was read from
			// The entry hands back its objektlinkurl as sent; the group sets none, so it gives
			// null.
			Assert.Equal("gem2go://x?category=Veranstaltung&onr=42", entry.getObjektlinkUrl());
			Assert.Null(group.getObjektlinkUrl());
		}

		[Fact]
		public void NoticeSubTitleIsTheFormattedPostingDateOrThePeriod()
		{
			var record = new jsonAmtstafelListItem { aushangvon = new DateTime(2024, 5, 1), aushangbis = new DateTime(2024, 5, 15) };
			var row = new amtstafelItem { SubTitleFormat = "Aushang vom {0}" };
			// The list row puts the posting start into its SubTitleFormat as dd.MM.yyyy, while the
			// detail without a format shows start and end joined by " - ".
			row.loadFromJson(1, true, record);
			var detail = new amtstafelItem();
			detail.loadFromJson(1, false, record);
			var noDate = new amtstafelItem();
			noDate.loadFromJson(1, false, new jsonAmtstafelListItem());

			Assert.Equal("Aushang vom 01.05.2024", row.SubTitle);
			Assert.Equal("01.05.2024 - 15.05.2024", detail.SubTitle);
			// With no posting dates the subtitle stays null, but Bezeichnung becomes an empty
			// string, not null.
			Assert.Null(noDate.SubTitle);
			Assert.Equal("", noDate.Bezeichnung);
		}

		[Fact]
		public void SolnorenDocumentsKeepAttachmentsWithAFileOnlyInDetail()
		{
			var record = new jsonBeschluesseSolnorenItem
			{
				bezeichnung = "Beschluss",
				anhaenge = new List<SolnorenAnhaenge> { new SolnorenAnhaenge { Bezeichnung = "Plan", Datei = "d/plan.pdf" }, new SolnorenAnhaenge { Bezeichnung = "leer" }, null }
			};
			var detail = new BeschluesseSolnorenItem();
			// Of three attachments (one with a file, one without, one null) the detail keeps only
			// the one with a file; the list row keeps none.
			detail.loadFromJson(1, false, record);
			var row = new BeschluesseSolnorenItem();
			row.loadFromJson(1, true, record);

			Assert.Equal("Plan", Assert.Single(detail.Anhaenge).Bezeichnung);
			Assert.Empty(row.Anhaenge);
			// Without a date in the record, Datum is an empty string.
			Assert.Equal("", row.Datum);
		}

		[Fact]
		public void SolnorenCategoryHoldsItsDocumentsShowingThePostingPeriod()
		{
			var kategorie = new AmtstafelSolnorenListItem();
			kategorie.loadFromJson(1, false, new jsonAmtstafelSolnorenListItem
			{
				bez = "Kundmachungen",
				typid = "5",
				amtstafeln = new List<jsonAmtstafelSolnorenItem>
				{
					new jsonAmtstafelSolnorenItem { dokumentid = "d1", datum = "01.05.2024", datumvon = "02.05.2024", datumbis = "16.05.2024" },
					new jsonAmtstafelSolnorenItem { dokumentid = "d2", datum = "03.05.2024", datumvon = "04.05.2024" }
				}
			});

			// Documents keep the order in which the category lists them.
			Assert.Equal(new[] { "d1", "d2" }, kategorie.Amtstafeln.ConvertAll(a => a.DokumentId));
			Assert.Equal("02.05.2024 - 16.05.2024", kategorie.Amtstafeln[0].SubTitle);
			// With no end date the subtitle falls back to datum (day 3), not to the start datumvon
			// (day 4).
			Assert.Equal("03.05.2024", kategorie.Amtstafeln[1].SubTitle);
		}

		[Theory]
		[InlineData("2023-06-12", null, "12.06.2023", 2023)]
		[InlineData(null, 2021, "2021", 2021)]
		[InlineData("2023-06-12", 2022, "12.06.2023", 2022)]
		public void MinutesShowTheDateElseTheYear(string datum, int? jahr, string subTitle, int year)
		{
			var protokoll = new sitzungsprotokollItem();
			// The cases: a date alone gives dd.MM.yyyy and its year; a year alone shows only the
			// year; when both are given, jahr wins for the year (2022), but the date is still
			// shown.
			protokoll.loadFromJson(1, true, new jsonSitzungsprotokollListItem { datum = datum == null ? null : DateTime.Parse(datum), jahr = jahr });

			Assert.Equal(subTitle, protokoll.SubTitle);
			Assert.Equal(year, protokoll.jahr.Year);
			// A missing date leaves datum at DateTime.MinValue.
			Assert.Equal(datum == null, protokoll.datum == DateTime.MinValue);
		}

		[Fact]
		public void TenderAndRegulationDatesAreDayMonthYear()
		{
			var aus = new ausschreibungItem();
			aus.loadFromJson(1, true, new jsonAusschreibungListItem { datum = new DateTime(2024, 3, 5) });
			var verordnung = new verordnungItem();
			verordnung.loadFromJson(1, false, new jsonVerordnungListItem());

			// The tender's datum is already the dd.MM.yyyy string and doubles as its subtitle.
			Assert.Equal("05.03.2024", aus.datum);
			Assert.Equal("05.03.2024", aus.SubTitle);
			// A regulation without a date keeps datum null, unlike the empty string on the
			// solnoren row.
			Assert.Null(verordnung.datum);
		}

		[Fact]
		public void PersonTitleJoinsNameAndTitles()
		{
			var person = new personItem();
			person.loadFromJson(1, true, new jsonPersonListItem { titel = "Dr.", vorname = "Anna", nachname = "Berger", htitel = "MSc" });
			var plain = new personItem();
			plain.loadFromJson(1, true, new jsonPersonListItem { nachname = "Huber", parteibez = "" });

			// Academic title, first name and surname are joined with spaces, and the post-nominal
			// title follows after a comma; missing parts add no extra spaces or comma.
			Assert.Equal("Dr. Anna Berger, MSc", person.Title);
			Assert.Equal("Huber", plain.Title);
			// An empty party name hides the party line.
			Assert.False(plain.ParteiBezVisible);
		}

		[Fact]
		public void PersonSubTitleFollowsTheFormat()
		{
			var person = new personItem();
			person.loadFromJson(1, true, new jsonPersonListItem { funktion = "Bibliothekarin", raum = "<p>Raum&nbsp;3, <b>EG</b></p>", amtsgebaeude = "Rathaus" });
			var changed = new List<string>();
			((INotifyPropertyChanged)person).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

			Assert.Equal("Bibliothekarin", person.SubTitle);
			person.SubTitleFormat = personItem.SubTitleFormatTyp.BuechereimAmt;
			// In this format the room is shown with its HTML tags removed and the non-breaking
			// space turned into a plain space.
			Assert.Equal("Raum 3, EG", person.SubTitle);
			Assert.Contains("SubTitle", changed);

			person.Raum = null;
			// Without a room, the subtitle falls back to the office building.
			Assert.Equal("Rathaus", person.SubTitle);
		}

		[Fact]
		public void RoleHoldersTakeTheRolesFunctionWhenTheyHaveNone()
		{
			var rolle = new fuehrungspersonItem();
			rolle.loadFromJson(1, true, new jsonFuehrungsPersonListItem
			{
				funktion = "Mitglied",
				person = new List<jsonPersonListItem> { new jsonPersonListItem { vorname = "Eva", nachname = "Graf", foto = "eva.jpg" }, new jsonPersonListItem { nachname = "Moser", funktion = "Kassier" } }
			});

			// The first person has no function, so it takes the role's "Mitglied", while the
			// second keeps its own "Kassier".
			Assert.Equal(new[] { "Mitglied", "Kassier" }, rolle.Person.ConvertAll(p => p.Funktion));
			// The role's title and image come from its first person; its subtitle is the role's
			// function.
			Assert.Equal("Eva Graf", rolle.Title);
			Assert.Equal("eva.jpg", rolle.Image);
			Assert.Equal("Mitglied", rolle.SubTitle);
		}

		[Fact]
		public void CommitteeShowsAMemberGroupWhenItHasATypeId()
		{
			var gremium = new gremiumItem();
			gremium.loadFromJson(1, false, new jsonGremiumItem
			{
				mitgliedertypid = 301,
				ersatzmitgliedertypid = 0,
				beratendemitgliedertypid = 303,
				mitgliederbez = "",
				beratendemitgliederbez = "Experten",
				obmann = new List<jsonPersonListItem> { new jsonPersonListItem { nachname = "Obfrau" } }
			});

			// Each member group is shown only when its type id is not zero: 301 and 303 show, 0
			// does not.
			Assert.True(gremium.showMitglieder);
			Assert.False(gremium.showMitgliederErsatz);
			Assert.True(gremium.showMitgliederBeratung);
			// An empty group name becomes null, while a real one is kept.
			Assert.Null(gremium.mitgliederbez);
			Assert.Equal("Experten", gremium.beratendemitgliederbez);
			Assert.Equal("Obfrau", Assert.Single(gremium.obmann).Title);
			// A deputy list the record does not send is empty rather than null.
			Assert.Empty(gremium.obmannStv);
		}

		[Fact]
		public void OfficeHoursListOnlyPersonsWithNameOrHours()
		{
			var sprechzeiten = new sprechzeitenItem();
			sprechzeiten.loadFromJson(1, false, new jsonsprechzeiten
			{
				personen = new List<Personal> { new Personal { name = "Bauamt", zeiten = "Mo 8-12" }, new Personal { tel = "123" }, null, new Personal { zeiten = "Di 14-16" } }
			});

			// Of four entries, the one with only a phone and the null one are dropped; a name
			// alone or hours alone is enough to keep an entry, which gives two.
			Assert.Equal(2, sprechzeiten.personen.Count);
		}

		[Fact]
		public void ResponsibilityLoadsItsStaffAndEntries()
		{
			var zust = new zustaendigkeitItem();
			zust.loadFromJson(3, false, new jsonZustaendigkeitListItem
			{
				personen = new List<jsonPersonListItem> { new jsonPersonListItem { onr = "8", nachname = "Lang" } },
				objekts = new List<jsonZustaendigkeitListItem> { new jsonZustaendigkeitListItem { bez = "Website", objekttyp = "https://example.org" } }
			});

			// The staff take the municipality number 3 given to loadFromJson.
			Assert.Equal("Lang", Assert.Single(zust.Personen).Title);
			Assert.Equal(3, zust.Personen[0].Gnr);
			var objekt = Assert.Single(zust.Objekts);
			Assert.Equal("Website", objekt.Bezeichnung);
			Assert.Equal("https://example.org", objekt.ObjektTyp);
			// Lists the record does not send are empty rather than null.
			Assert.Empty(zust.Foerderungen);
			Assert.Empty(zust.Formulare);
		}

		[Fact]
		public void ContentItemsKeepTheRecordAsSent()
		{
			var va = new veranstaltungenContentItem();
			va.loadFromJson(1, true, new jsonVeranstaltungListItem { onr = "5", bez = "Fest", vagnr = 99001 });
			var kal = new kalenderContentItem();
			kal.loadFromJson(1, true, new jsonKalenderListItem { bez = "Sitzung", typid = 4 });

			Assert.Equal("Fest", va.Title);
			// The whole record is kept in JsonData, so fields the item does not map, such as vagnr
			// and typid, survive a round trip.
			Assert.Equal(99001, JsonConvert.DeserializeObject<jsonVeranstaltungListItem>(va.JsonData).vagnr);
			Assert.Equal(4, JsonConvert.DeserializeObject<jsonKalenderListItem>(kal.JsonData).typid);
		}
	}
}
