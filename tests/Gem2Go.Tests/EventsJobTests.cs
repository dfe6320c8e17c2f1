/*
 * Drives the app through AppDriver's Start, Screen, Shows and AsSoonAsShown to test the events,
 * calendar, waste-calendar, official-date and tender pages. Private filter and reminder-text
 * methods of the views are called by reflection and fed hand-built items. LaunchedActions wraps
 * the App launcher delegates to record what the phone is asked to do. ServerLog is an HTTP relay
 * that points Gem2GoHttpConnection.ServerUrl at itself, records POST bodies and fails chosen
 * functions with 500 until it is disposed. Shared static state is put back when a test ends:
 * App.IndependentGnr in a finally block and ServerUrl in ServerLog's Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Gem2Go.Host;
using Gem2Go.views;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// Events and calendars (stubs/server/data/Veranstaltung*.json, Kalender*.json,
    /// tourinfo_*.json, AmtlichesTermine_*.json, termineVorschlag*.json), and the date filters,
    /// reminder tags and date texts they rest on.
    /// </summary>
    public class EventsJobTests
    {
        // Starts on Musterdorf's start page, answers the location and push questions and opens
        // the tile menu.
        static void OpenMusterdorfsMenu()
        {
            StartAnew("gem2go://home?gnr=99001");
            ShownAfterTheStartQuestions("Entdecken");
            AsSoonAsShown(() => Screen.Tap("Entdecken"));
        }

        /// <summary>
        /// Starts the app as AppDriver.Start does, after sending the app of the test before to
        /// sleep, as a phone ends it before it starts the app again: its push tag sync (one for
        /// the process) ends, so that the new app's starts.
        /// </summary>
        internal static void StartAnew(string url)
        {
            // Application.Current is null until the first start in the process, so only an app
            // already running is sent to sleep before the new start.
            if (Xamarin.Forms.Application.Current != null)
                Platform.Run(() => Xamarin.Forms.Application.Current.SendSleep());
            Start(url);
        }

        // Goes back to the tile menu (through the start page where the menu is not kept).
        static void OpenMenu(string firstGroup = "AKTUELLES")
        {
            AsSoonAsShown(() =>
            {
                // One pass either taps Entdecken on the start page or steps back a single page
                // when the wanted group isn't shown; the closing assertion decides whether the
                // pass reached the menu.
                string screen = Screen.Show();
                if (screen.Contains("Entdecken"))
                    Screen.Tap("Entdecken");
                else if (!screen.Contains(firstGroup))
                    Screen.Back();
                Assert.Contains(firstGroup, Screen.Show());
            });
        }

        // What the phone was asked to open, dial, mail, save: the launchers the host sets, wrapped.
        internal static List<string> LaunchedActions()
        {
            var launched = new List<string>();
            Platform.Run(() =>
            {
                // Each launcher is replaced by a wrapper that first appends a line to the list and
                // then calls the delegate it replaced, so the phone action still runs.
                var call = App.GetPhoneDialer;
                App.GetPhoneDialer = (number, name) => { launched.Add("call " + number); call(number, name); };
                var mail = App.GetEmailLaucher;
                App.GetEmailLaucher = address => { launched.Add("mail " + address); mail(address); };
                var web = App.GetUriLauncher;
                App.GetUriLauncher = uri => { launched.Add("open " + uri); web(uri); };
                var contact = App.GetContactManager;
                App.GetContactManager = c => { launched.Add("contact " + c.getCombinedName() + ", " + c.Strasse + " " + c.Hausnummer); contact(c); };
                var calendar = App.GetCalendarManager;
                // Example: an entry with one date on 08.03.2030 at 19:30 and a reminder of -15
                // minutes gives "calendar Lesung in der Bücherei: 08.03.2030 19:30, -15"; several
                // dates are joined with "; ".
                App.GetCalendarManager = c => { launched.Add("calendar " + c.Titel + ": " + string.Join("; ", c.Daten.Select(d => d.dtVon.ToString("dd.MM.yyyy HH:mm"))) + ", " + c.RemindTimeMinutes); calendar(c); };
            });
            // The list is returned by reference and fills later, whenever the app calls a wrapped
            // launcher.
            return launched;
        }

        internal static void Launched(List<string> launched, string action)
        {
            // Checked inside AsSoonAsShown because the entry only appears once the app has called
            // the launcher after the tap.
            AsSoonAsShown(() => Assert.Contains(action, launched));
        }

        static pushTags[] StoredTags(int onr)
        {
            // Reads the push tags stored for Musterdorf and keeps those of one object number; the
            // array is empty when none is stored.
            return SqlDatabase.gemeindePushList(99001).Where(t => t.Onr == onr).ToArray();
        }

        [Fact]
        public void AReminderSwitchOfADateStoresItsTagAndSendsIt()
        {
            OpenMusterdorfsMenu();
            // Created after the menu is open, so only the requests from here on pass through the
            // relay; the using restores ServerUrl when the test ends.
            using var server = new ServerLog();
            AsSoonAsShown(() => Screen.Tap("Veranstaltungen"));
            AsSoonAsShown(() => Screen.Tap("Lesung in der Bücherei"));
            AsSoonAsShown(() => Screen.Tap("Kalender"));
            Shows("Erinnerung", "08.03.2030 19:30 - 21:00");

            // the reminder: two days before, at 18:30
            Screen.Tap("1 Tag vorher");
            AsSoonAsShown(() => Screen.Tap("2 Tage vorher"));
            AsSoonAsShown(() => Screen.Tap("Symbol für Stunde"));
            AsSoonAsShown(() => Screen.Tap("18"));
            AsSoonAsShown(() => Screen.Tap("Symbol für Minute"));
            AsSoonAsShown(() => Screen.Tap("30"));
            AsSoonAsShown(() => Screen.Tap("Benachrichtigung aktivieren"));

            // Example: the event starts 08.03.2030 at 19:30, and "2 Tage vorher" at 18:30 gives a
            // push on 06.03.2030 at 18:30. Both dates are stored in UTC, hence ToLocalTime.
            Shows("Erinnerung: 2 Tage vorher 18:30");
            pushTags tag = Assert.Single(StoredTags(613));
            Assert.Equal(new DateTime(2030, 3, 8, 19, 30, 0), tag.ObjektAktionsDatum.ToLocalTime());
            Assert.Equal(new DateTime(2030, 3, 6, 18, 30, 0), tag.PushDate.ToLocalTime());
            Assert.Equal("Lesung in der Bücherei", tag.Bez);
            // LastOrDefault, because the setPush write may not have been relayed yet when the
            // first attempt checks.
            AsSoonAsShown(() => Assert.Contains("\"Onr\":613", server.Posted("setPush").LastOrDefault()));

            AsSoonAsShown(() => Screen.Tap("Benachrichtigung deaktivieren"));
            AsSoonAsShown(() => Assert.Empty(StoredTags(613)));
            // The newest setPush body, sent after the switch was turned off, must no longer name
            // object 613.
            AsSoonAsShown(() => Assert.DoesNotContain("\"Onr\":613", server.Posted("setPush").Last()));
            Assert.DoesNotContain("Erinnerung:", Screen.Show());
        }

        [Fact]
        public void EventsListFiltersByPeriodAndTheDetailCallsMailsAndOpensTheAttachment()
        {
            OpenMusterdorfsMenu();
            var launched = LaunchedActions();
            AsSoonAsShown(() => Screen.Tap("Veranstaltungen"));
            // no event today or in the coming days: the list opens on all of them
            Shows("Dorffest am Hauptplatz | 12.07.2030 - 14.07.2030, Hauptplatz Musterdorf", "Lesung in der Bücherei | 08.03.2030 19:30 - 21:00",
                "Flohmarkt beim Feuerwehrhaus | 04.05.2030 08:00", "Ausstellung Dorfgeschichte | Gemeindeamt");

            // "Heute" narrows the list to today's events; the stub events all lie in 2030, so the
            // list shows its empty text.
            AsSoonAsShown(() => Screen.Tap("Heute"));
            AsSoonAsShown(() =>
            {
                string screen = Screen.Show();
                Assert.Contains("Keine Einträge vorhanden.", screen);
                Assert.DoesNotContain("Dorffest", screen);
            });
            AsSoonAsShown(() => Screen.Tap("Alle"));
            AsSoonAsShown(() => Screen.Tap("Dorffest am Hauptplatz"));
            Shows("Nächster Termin: Freitag 12.07.2030 ab 18:00 Uhr", "Musikverein Musterdorf", "Veranstaltungsort", "pin: Hauptplatz Musterdorf");

            Screen.Tap("Anrufen");
            // The number is dialled in its international form, with no spaces.
            Launched(launched, "call +4312345678");
            Screen.Tap("E-Mail: anna.berger@musikverein.example");
            Launched(launched, "mail anna.berger@musikverein.example");
            Screen.Tap("Datei");
            Shows("Möchten Sie die Datei „Programm“ (240 KB) öffnen oder herunterladen?");
            Screen.Answer("Download");
            Launched(launched, "open https://musterdorf.example/dateien/dorffest-programm.pdf");
        }

        [Fact]
        public void AShellFiltersItsEventsByMunicipalityAndKeepsTheChoice()
        {
            // App.IndependentGnr is app-wide static state; it is saved here and restored in
            // finally, so later tests see the old value even when an assertion fails.
            int independentGnr = App.IndependentGnr;
            try
            {
                App.IndependentGnr = 99002;
                Screen.Gps = null; // no position: the filter takes no nearest municipality
                StartAnew("gem2go://home?gnr=99002");
                ShownAfterTheStartQuestions("Entdecken");
                AsSoonAsShown(() => Screen.Tap("Entdecken"));
                AsSoonAsShown(() => Screen.Tap("Termine"));
                Shows("Gemeinde", "Adventmarkt am Rathausplatz", "Stadtfest Beispielstadt", "Dorffest am Hauptplatz");

                // the filter offers the region's municipalities (Beispielstadt has no neighbours);
                // today has no events, so that no row shows the municipality's name
                Screen.Tap("Heute");
                AsSoonAsShown(() => Screen.Tap("Symbol für Gemeinde"));
                AsSoonAsShown(() => Screen.Tap("Beispielstadt"));
                AsSoonAsShown(() => Screen.Tap("Alle"));
                AsSoonAsShown(() =>
                {
                    string screen = Screen.Show();
                    Assert.Contains("Gemeinde\nBeispielstadt", screen);
                    Assert.Contains("Stadtfest Beispielstadt", screen);
                    Assert.DoesNotContain("Dorffest", screen);
                });

                // Beispielstadt's menu begins with the STADTLEBEN group, so OpenMenu is told to
                // wait for that group rather than the default.
                OpenMenu("STADTLEBEN");
                AsSoonAsShown(() => Screen.Tap("Termine"));
                // Reopening the list shows Beispielstadt again in the filter and keeps
                // Musterdorf's event out, so the choice outlives the page.
                Shows("Gemeinde\nBeispielstadt", "Adventmarkt am Rathausplatz");
                Assert.DoesNotContain("Dorffest", Screen.Show());
            }
            finally
            {
                App.IndependentGnr = independentGnr;
            }
        }

        [Fact]
        public void EventDetailSavesTheContactAfterAskingAndAddsTheDateToTheCalendar()
        {
            OpenMusterdorfsMenu();
            var launched = LaunchedActions();
            AsSoonAsShown(() => Screen.Tap("Veranstaltungen"));
            AsSoonAsShown(() => Screen.Tap("Ausstellung Dorfgeschichte"));
            Shows("Dr. Josef Huber");
            Assert.DoesNotContain("Termin", Screen.Show()); // no dates: no date line, no calendar

            Screen.Tap("Kontakt speichern");
            Shows("Möchten Sie Josef Huber in Ihren Kontakten speichern?");
            Screen.Answer("No");
            Screen.Tap("Kontakt speichern");
            Screen.Answer("Yes");
            Launched(launched, "contact Dr. Josef Huber, Kirchweg 2");
            // Single proves that declining the first question launched nothing; only the confirmed
            // save was recorded.
            Assert.Single(launched);

            // Back returns whether there was a page to go back to.
            Assert.True(Screen.Back());
            AsSoonAsShown(() => Screen.Tap("Lesung in der Bücherei"));
            AsSoonAsShown(() => Screen.Tap("Kalender"));
            AsSoonAsShown(() => Screen.Tap("Termin speichern"));
            AsSoonAsShown(() => Screen.Tap("OK"));
            Launched(launched, "calendar Lesung in der Bücherei: 08.03.2030 19:30, -15");
        }
    
        [Fact]
        public void CalendarTypeListsItsCalendarsWhoseDetailHasAttachmentReminderAllDatesAndPartnerLink()
        {
            OpenMusterdorfsMenu();
            var launched = LaunchedActions();
            AsSoonAsShown(() => Screen.Tap("Kalenderarten"));
            Shows("Sitzungstermine", "Sammeltermine");
            AsSoonAsShown(() => Screen.Tap("Sammeltermine"));
            Shows("Sammeltermine des Abfallverbands.", "Sperrmüllsammlung | 01.04.2030 - 07.10.2030", "Problemstoffsammlung | 11.05.2030");
            AsSoonAsShown(() => Screen.Tap("Sperrmüllsammlung"));
            Shows("Nächster Termin: Montag 01.04.2030", "Höchstens 3 m³ je Haushalt.", "Sperrmüll bitte bis 7 Uhr",
                "Terminserie\nMontag 01.04.2030 - Mittwoch 03.04.2030 und weitere Termine", "Alle Termine anzeigen", "Ein Service von");

            Screen.Tap("Datei");
            Shows("Möchten Sie die Datei „Merkblatt Sperrmüll“ (120 KB) öffnen oder herunterladen?");
            Screen.Answer("Download");
            Launched(launched, "open https://musterdorf.example/dateien/sperrmuell-merkblatt.pdf");
            Screen.Tap("Ein Service von");
            Launched(launched, "open https://umweltprofis.example/musterdorf");

            AsSoonAsShown(() => Screen.Tap("Alle Termine anzeigen"));
            Shows("Terminserie", "Montag 01.04.2030 - Montag 07.10.2030", "02.04.2030 07:00 - 16:00", "07.10.2030 07:00 - 16:00");
        }

        [Fact]
        public void WasteCalendarShowsTheDatesOfTheChosenAddressAndKeepsTheChoice()
        {
            OpenMusterdorfsMenu();
            AsSoonAsShown(() => Screen.Tap("Müllkalender"));
            // the first street and house number until one is chosen
            Shows("Hauptstraße", "Restmüll | 08.01.2030 - 22.01.2030", "Biomüll | 10.01.2030");

            Screen.Tap("Hauptstraße");
            AsSoonAsShown(() => Screen.Tap("Bachgasse (Nord)"));
            AsSoonAsShown(() => Screen.Tap("5"));
            AsSoonAsShown(() => Screen.Tap("7a"));
            Shows("Altpapier | 15.01.2030");
            Assert.DoesNotContain("Biomüll", Screen.Show());
            // The chosen house number is kept as the currentHnr setting; the reopen below shows
            // the same street, number and dates again.
            Assert.Equal(9022, SqlDatabase.getSetting<int>(99001, userSetting.SettingType.currentHnr));

            Assert.True(Screen.Back());
            AsSoonAsShown(() => Screen.Tap("Müllkalender"));
            Shows("Bachgasse (Nord)", "7a", "Altpapier | 15.01.2030");

            // a date of the calendar opens its page
            AsSoonAsShown(() => Screen.Tap("Altpapier"));
            // The date page names the weekday of the tapped date.
            Shows("Termin: Dienstag 15.01.2030");
        }

        [Fact]
        public void OfficialDateAndTenderOpenFromTheirListsWithTheirAttachments()
        {
            OpenMusterdorfsMenu();
            var launched = LaunchedActions();
            AsSoonAsShown(() => Screen.Tap("Amtliche Termine"));
            Shows("Gemeinderatssitzung März | 12.03.2030 19:00 - 21:30, Sitzungssaal Gemeindeamt", "Bürgermeistersprechtag | 05.02.2030 - 05.03.2030, Gemeindeamt",
                "Auflage Flächenwidmungsplan");
            AsSoonAsShown(() => Screen.Tap("Gemeinderatssitzung März"));
            Shows("Dienstag 12.03.2030", "Ort: Sitzungssaal Gemeindeamt", "Tagesordnung: Budget");
            Screen.Tap("Datei");
            Screen.Answer("Download");
            Launched(launched, "open https://musterdorf.example/dateien/tagesordnung-maerz.pdf");
            AsSoonAsShown(() => Screen.Tap("Kalender"));
            Shows("12.03.2030 19:00 - 21:30");

            // Back to the menu's default group before opening the tenders.
            OpenMenu();
            AsSoonAsShown(() => Screen.Tap("Ausschreibungen"));
            Shows("Winterdienst 2030/31", "Reinigung Volksschule");
            AsSoonAsShown(() => Screen.Tap("Winterdienst 2030/31"));
            Shows("Datum: 15.05.2030", "Angebote bis 30. Juni 2030.");
            Screen.Tap("Datei");
            Shows("Ausschreibungsunterlagen");
            Screen.Answer("Download");
            Launched(launched, "open https://musterdorf.example/dateien/ausschreibung-winterdienst.pdf");
        }
        // The rules the jobs rest on.

        [Fact]
        public void ChangingTheReminderTimeMovesTheStoredSeriesReminder()
        {
            OpenMusterdorfsMenu();
            AsSoonAsShown(() => Screen.Tap("Veranstaltungen"));
            AsSoonAsShown(() => Screen.Tap("Dorffest am Hauptplatz"));
            AsSoonAsShown(() => Screen.Tap("Termine"));
            Shows("Terminserie", "12.07.2030 ab 18:00 Uhr", "13.07.2030 10:00 - 22:00", "14.07.2030 ganztägig");

            Screen.Tap("Symbol für Stunde");
            AsSoonAsShown(() => Screen.Tap("08"));
            // the first switch is the series': its reminder is kept relative to the day (2000-01-01)
            AsSoonAsShown(() => Screen.Tap("Benachrichtigung aktivieren"));
            pushTags series = null;
            // Assigned inside the lambda so the retried check leaves the one stored series tag for
            // the asserts that follow.
            AsSoonAsShown(() => series = Assert.Single(StoredTags(611)));
            Assert.Equal(DateTime.MinValue, series.ObjektAktionsDatum);
            // A series has no action date of its own (MinValue); its push lies one day before
            // 2000-01-01 at the chosen 08:00, i.e. 1999-12-31 08:00 local.
            Assert.Equal(new DateTime(1999, 12, 31, 8, 0, 0), series.PushDate.ToLocalTime());

            Screen.Tap("Symbol für Minute");
            AsSoonAsShown(() => Screen.Tap("45"));
            // Changing the minute replaces the stored tag: there is still a single tag for 611,
            // now at minute 45.
            AsSoonAsShown(() => Assert.Equal(45, Assert.Single(StoredTags(611)).PushDate.ToLocalTime().Minute));
            Shows("Erinnerung: 1 Tag vorher 08:45");
        }

        [Fact]
        public void WasteCalendarThatCantBeReadSaysSo()
        {
            OpenMusterdorfsMenu();
            using var server = new ServerLog();
            // Set before the page opens, so its first tourinfo_calendar read already gets a 500.
            server.Fail("tourinfo_calendar");
            AsSoonAsShown(() => Screen.Tap("Müllkalender"));

            Shows("Die Daten konnten nicht geladen werden.");
            Screen.Answer("Ok");
            Assert.DoesNotContain("Restmüll", Screen.Show());
        }

        /// <summary>
        /// The private static list filter of the events view, called with (events, gnr, period).
        /// </summary>
        static readonly MethodInfo filteredList = typeof(veranstaltungListView).GetMethod("FilteredList", BindingFlags.NonPublic | BindingFlags.Static);

        // The events (of Musterdorf, or held there for Beispielstadt) that a period filter and a
        // municipality (0: all) keep, named by their start: "+N" days from today at hh:mm.
        static string[] Kept(int period, int gnr, params string[] starts)
        {
            // Each start string becomes one event: "+2 23:00" starts today plus 2 days at 23:00
            // and lasts one hour. A trailing B sets the venue municipality vagnr to 99002 while
            // the publisher onrgnr stays 99001, and "none" gets no date. Example: "+1 11:00B" is
            // trimmed to "+1 11:00" and split, and int.Parse("+1") gives 1. The bez of each kept
            // event is returned in filter order.
            var events = starts.Select(start =>
            {
                var item = new jsonVeranstaltungListItem { bez = start, onrgnr = "99001", vagnr = start.EndsWith("B") ? 99002 : 99001, dates = new List<VeranstaltungDatum>() };
                if (start != "none")
                {
                    string[] dayTime = start.TrimEnd('B').Split(' ');
                    DateTime von = DateTime.Today.AddDays(int.Parse(dayTime[0])) + TimeSpan.Parse(dayTime[1]);
                    item.dates.Add(new VeranstaltungDatum { dtVon = von, dtBis = von.AddHours(1) });
                }
                return item;
            }).ToList();
            return ((IEnumerable<jsonVeranstaltungListItem>)filteredList.Invoke(null, new object[] { events, gnr, period })).Select(e => e.bez).ToArray();
        }

        [Fact]
        public void PeriodFiltersKeepTodayOrTheNextTwoDaysAndDropPastAndUndatedEvents()
        {
            // Period 0 keeps today only: yesterday 23:00, tomorrow 00:00 and the undated event
            // drop out.
            Assert.Equal(new[] { "+0 00:00", "+0 23:30" }, Kept(0, 0, "-1 23:00", "+0 00:00", "+0 23:30", "+1 00:00", "none"));
            // Period 1 keeps today through the end of the second day after it; +3 at 00:00 already
            // falls outside.
            Assert.Equal(new[] { "+0 10:00", "+2 23:00" }, Kept(1, 0, "-1 10:00", "+0 10:00", "+2 23:00", "+3 00:00", "none"));
            // all: undated and past events too
            Assert.Equal(new[] { "-1 10:00", "+40 10:00", "none" }, Kept(-1, 0, "-1 10:00", "+40 10:00", "none"));
        }

        [Fact]
        public void WeekendFilterKeepsFridayEveningToSundayOfThisWeekend()
        {
            // the days before this weekend's Sunday that are past (today a Saturday or Sunday) don't count
            int toSunday = (7 - (int)DateTime.Today.DayOfWeek) % 7;
            // The "+0;-0" format writes the sign, e.g. "+3" or "-2"; zero takes the positive
            // section and becomes "+0". Example on a Sunday: Day(-2, "18:00") is "-2 18:00".
            string Day(int fromSunday, string time) => (toSunday + fromSunday).ToString("+0;-0") + " " + time;
            string fridayEvening = Day(-2, "18:00"), saturday = Day(-1, "10:00"), sunday = Day(0, "20:00");

            // Expected days already past are dropped, as the filter drops them. Day(-2, "17:59")
            // checks the Friday 18:00 boundary; Day(-3) is Thursday and Day(6) next Saturday, and
            // both fall outside.
            Assert.Equal(new[] { fridayEvening, saturday, sunday }.Where(d => !d.StartsWith("-")),
                Kept(2, 0, Day(-3, "20:00"), Day(-2, "17:59"), fridayEvening, saturday, sunday, Day(6, "10:00"), "none"));
        }

        [Theory]
        [InlineData(0, new[] { "+1 10:00", "+1 11:00B" })]
        [InlineData(99001, new[] { "+1 10:00", "+1 11:00B" })] // published by Musterdorf
        [InlineData(99002, new[] { "+1 11:00B" })]            // held in Beispielstadt
        [InlineData(99003, new string[0])]
        public void MunicipalityFilterKeepsEventsPublishedOrHeldThere(int gnr, string[] kept)
        {
            // Period -1 keeps every date, so only the municipality decides: 0 keeps both, the
            // publisher 99001 keeps both, the venue 99002 keeps its own event, and 99003 keeps
            // none.
            Assert.Equal(kept, Kept(-1, gnr, "+1 10:00", "+1 11:00B"));
        }

        [Theory]
        // a date of an event: the reminder's day is counted from the date's day
        [InlineData("2030-03-08 19:30", "2030-03-08 07:15", "Erinnerung: Am selben Tag 07:15")]
        [InlineData("2030-03-08 19:30", "2030-03-07 18:00", "Erinnerung: 1 Tag vorher 18:00")]
        [InlineData("2030-03-08 19:30", "2030-03-01 09:45", "Erinnerung: 1 Woche vorher 09:45")]
        [InlineData("2030-03-08 19:30", "2030-03-05 09:00", "")] // 3 days: no such choice
        // a series (no date of its own): the reminder is kept relative to 2000-01-01
        [InlineData(null, "1999-12-27 08:30", "Erinnerung: 5 Tage vorher 08:30")]
        [InlineData(null, "1999-12-30 20:00", "Erinnerung: 2 Tage vorher 20:00")]
        public void ReminderTextNamesTheChosenDayAndTime(string date, string push, string text)
        {
            // Starts the app only when its MainPage isn't showing, so the theory rows reuse one
            // running app.
            if (!(Xamarin.Forms.Application.Current?.MainPage is MainPage))
                Start();
            // Dates are turned to UTC as stored tags hold them. The series row uses MinValue as
            // its action date, so the reminder is read relative to 2000-01-01.
            var tag = new pushTags
            {
                ObjektAktionsDatum = date == null ? DateTime.MinValue : DateTime.Parse(date).ToUniversalTime(),
                PushDate = DateTime.SpecifyKind(DateTime.Parse(push), DateTimeKind.Local).ToUniversalTime()
            };
            // GetRemindTime is declared on MasterDetailView and invoked on a new
            // veranstaltungDetailEventsView, which therefore derives from it.
            var getRemindTime = typeof(MasterDetailView).GetMethod("GetRemindTime", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal(text, Platform.Run(() => (string)getRemindTime.Invoke(new veranstaltungDetailEventsView(null), new object[] { tag })));
        }

        [Theory]
        [InlineData("2030-07-12 18:00", "2030-07-12 22:00", false, "12.07.2030 18:00 - 22:00")]
        [InlineData("2030-07-12 18:00", "2030-07-12 23:59:59", false, "12.07.2030 ab 18:00 Uhr")]
        [InlineData("2030-07-12 18:00", "2030-07-14 02:00", false, "12.07.2030 18:00 - 14.07.2030 02:00")]
        [InlineData("2030-07-12 00:00", "2030-07-12 23:59:59", true, "12.07.2030 ganztägig")]
        [InlineData("2030-07-12 00:00", "2030-07-13 23:59:59", true, "12.07.2030 - 13.07.2030 ganztägig")]
        public void DateRowShowsTimesFromTimeOrAllDay(string von, string bis, bool ganztaegig, string text)
        {
            // From the rows: an end at 23:59:59 on the start day uses UntilEndOfDayFormatString
            // ("12.07.2030 ab 18:00 Uhr"); the all-day flag uses AllDayLongFormatString and names
            // the end day only when it differs.
            var date = new VeranstaltungDatum
            {
                dtVon = DateTime.Parse(von),
                dtBis = DateTime.Parse(bis),
                isGanztaegig = ganztaegig,
                // as the dates page sets them
                UntilEndOfDayFormatString = " ab {0} Uhr",
                AllDayLongFormatString = " ganztägig"
            };

            Assert.Equal(text, date.ToString());
        }
    }

    /// <summary>
    /// What the server got: stands between the app and its content server (the app's ServerUrl
    /// points at it while it lives) and keeps the body of every write.
    /// </summary>
    sealed class ServerLog : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly HttpClient client = new HttpClient();
        /// <summary>
        /// The content server's address as it was before the relay took over; requests are
        /// forwarded there, and Dispose writes it back.
        /// </summary>
        readonly string server;
        /// <summary>
        /// Written by the Serve task and read by the test thread, hence the locks around both
        /// lists.
        /// </summary>
        readonly List<(string Funktion, string Body)> posts = new List<(string, string)>();
        readonly HashSet<string> failing = new HashSet<string>();

        public ServerLog()
        {
            server = Gem2GoHttpConnection.ServerUrl.TrimEnd('/');
            // Port 0 lets the system pick a free port; the probe is stopped at once so the
            // HttpListener can bind the same port.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Serve);
            // Switched only after the listener has started, so the app's first redirected request
            // finds it listening.
            Gem2GoHttpConnection.ServerUrl = "http://127.0.0.1:" + port;
        }

        // From now on requests of funktion fail (the server answers 500; the write is not kept).
        public void Fail(string funktion)
        {
            lock (failing)
                failing.Add(funktion);
        }

        // Requests of funktion reach the server again.
        public void Heal(string funktion)
        {
            lock (failing)
                failing.Remove(funktion);
        }

        // The bodies of the writes to funktion, oldest first.
        public string[] Posted(string funktion)
        {
            lock (posts)
                return posts.Where(p => p.Funktion == funktion).Select(p => p.Body).ToArray();
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose has closed the listener, which ends the
                // loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Requests are handled one at a time, each awaited before the next is taken; a GET
                // reads an empty body.
                string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                // The function is the path without its slashes: "/setPush?gnr=1" gives "setPush",
                // since the query is not part of AbsolutePath.
                string funktion = context.Request.Url.AbsolutePath.Trim('/');
                bool fail;
                lock (failing)
                    fail = failing.Contains(funktion);
                // A failing function gets a 500; it is neither recorded nor forwarded.
                if (fail)
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                    continue;
                }
                if (context.Request.HttpMethod == "POST")
                    lock (posts)
                        posts.Add((funktion, body));
                // Forwarded to the content server with the same method, path and query.
                var forward = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), server + context.Request.Url.PathAndQuery);
                if (context.Request.HttpMethod == "POST")
                    forward.Content = new StringContent(body, Encoding.UTF8, "application/json");
                using var answer = await client.SendAsync(forward);
                byte[] bytes = await answer.Content.ReadAsByteArrayAsync();
                // The server's status, content type and bytes are copied back unchanged.
                context.Response.StatusCode = (int)answer.StatusCode;
                context.Response.ContentType = answer.Content.Headers.ContentType?.ToString();
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // ServerUrl is restored before the listener closes, so later requests go straight to
            // the content server again.
            Gem2GoHttpConnection.ServerUrl = server;
            listener.Close();
        }
    }
}
