using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using gem2go.data;
using gem2go.data.sql;
using Gem2Go.Host;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// Places, reviews, routes, topics, sights and the full-text search from Musterdorf's
    /// tiles; and the average rating and search filter rules they rest on.
    /// </summary>
    public class MapJobTests
    {
        /// <summary>
        /// Takes a single snapshot and does not retry, so a call that must wait for the screen to
        /// change is wrapped in AsSoonAsShown or Soon.
        /// </summary>
        static void ShowsNot(params string[] texts)
        {
            string screen = Screen.Show();
            foreach (string text in texts)
                Assert.DoesNotContain(text, screen);
        }

        static void Tap(string text)
        {
            // The tap is retried by AsSoonAsShown, so the text may appear only after a page loads.
            AsSoonAsShown(() => Screen.Tap(text));
        }

        // As AsSoonAsShown, for the search screen, whose 100 ms timer never lets the main thread
        // stand still: retries step for at most 30 seconds.
        static void Soon(Action step)
        {
            // The clock starts before the first try, so the 30 seconds cover every attempt
            // together, not each one.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    step();
                    return;
                }
                catch (Exception) when (clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        static IEnumerable<T> Find<T>(Element element) where T : Element
        {
            // The element is yielded before its children, so matches come out in depth-first
            // document order; the recursion is lazy and walks only as far as the caller
            // enumerates.
            if (element is T found)
                yield return found;
            foreach (Element child in ((IElementController)element).LogicalChildren)
                foreach (T inner in Find<T>(child))
                    yield return inner;
        }

        static T Shown<T>() where T : Element
        {
            // Last() takes the match that comes last in that order and throws when there is none,
            // which makes a surrounding retry try again until such an element exists.
            return Platform.Run(() => Find<T>(Application.Current.MainPage).Last());
        }

        // The reviews the server lists for a place.
        static string Reviews(int place)
        {
            // Returns the raw response body, so callers check it with string Contains; the
            // municipality and the language are fixed and only the place number varies.
            return new HttpClient().GetStringAsync(Gem2GoHttpConnection.ServerUrl + "/getpoireview?gnr=99001&lang=1&detailonr=" + place).Result;
        }

        [Fact]
        public void PlaceCategoriesListAndPlaceWithCallMailWebContactAndReviews()
        {
            // A fixed position makes the shown distances, such as "~0.8km" to the Badesee, the
            // same on every run.
            Screen.Gps = (47.2100, 15.3300);
            try
            {
                OpenTile(99001, "Ausflugsziele");
                var launched = new List<string>();
                // The launchers are replaced so each action is recorded in tap order instead of
                // leaving the app; the assertion below expects exactly these four entries in that
                // order.
                Platform.Run(() =>
                {
                    App.GetPhoneDialer = (number, name) => launched.Add("call: " + number);
                    App.GetEmailLaucher = mail => launched.Add("mail: " + mail);
                    App.GetUriLauncher = uri => launched.Add("web: " + uri);
                    App.GetContactManager = contact => launched.Add("contact: " + contact.getCombinedName());
                });
                Shows("Baden und Wandern", "Einkehren und Einkaufen");

                Tap("Baden und Wandern");
                Shows("Badesee | 4.5 | Entfernung ~0.8km | Jetzt geöffnet", "Aussichtswarte Kogel | Entfernung ~1.1km");
                Tap("Badesee");
                Shows("Naturbadesee mit Liegewiese.", "Juni bis August", "pin: Badesee");
                Tap("Anrufen");
                Tap("E-Mail: badesee@musterdorf.example");
                Tap("Web: https://badesee.musterdorf.example/");
                Tap("Kontakt speichern");
                // The contact entry appears in the list only after the save question is answered
                // with Yes.
                AsSoonAsShown(() => Screen.Answer("Yes"));
                AsSoonAsShown(() => Assert.Equal(new[]
                {
                    "call: +439990100050", "mail: badesee@musterdorf.example", "web: https://badesee.musterdorf.example/", "contact: Badesee"
                }, launched));

                Tap("4.5|Bewerten");
                Shows("Herrlich zum Schwimmen.", "Schön, aber voll.", "Danke, wir erweitern die Liegewiese.");
            }
            finally
            {
                Screen.Gps = null;
            }
        }

        [Fact]
        public void AReviewIsWrittenListedAveragedAndDeletedByItsAuthor()
        {
            OpenTile(99001, "Ausflugsziele");
            Tap("Baden und Wandern");
            Tap("Badesee");
            Tap("4.5|Bewerten");
            Shows("Herrlich zum Schwimmen.", "Senden");
            // Each setting is stored as "0;" followed by a value; the server later shows the three
            // values joined as "App;Erholung;Rad;", which the proTags check below relies on.
            Platform.Run(() =>
            {
                SqlDatabase.setSetting(0, userSetting.SettingType.settingPlattformObject, "0;App");
                SqlDatabase.setSetting(0, userSetting.SettingType.settingReasonObject, "0;Erholung");
                SqlDatabase.setSetting(0, userSetting.SettingType.settingTransportationTypeObject, "0;Rad");
                // The review text is set directly on the latest Editor in the tree rather than
                // typed in.
                Find<Editor>(Application.Current.MainPage).Last().Text = "Zu kalt zum Baden.";
            });
            AsSoonAsShown(() => Screen.Type("rating", "4"));
            Shows("[rating: 4 of 5 stars]");

            Tap("Senden");
            AsSoonAsShown(() => Screen.Answer("Yes"));
            AsSoonAsShown(() => Screen.Answer("Ok"));

            // listed with the day it was written
            Shows("Zu kalt zum Baden.", "(" + DateTime.Today.ToString("dd.MM.yyyy") + ")");
            // The same review is also checked on the server: its text, its four stars and the tags
            // taken from the settings.
            string reviews = Reviews(660);
            Assert.Contains("\"ratingtext\":\"Zu kalt zum Baden.\"", reviews);
            Assert.Contains("\"rating\":4", reviews);
            Assert.Contains("\"proTags\":\"App;Erholung;Rad;\"", reviews);

            // the place's average takes the review in: (5 + 4 + 4) / 3
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            Tap("Badesee");
            // (5 + 4 + 4) / 3 = 4.333…, which shows with one decimal as 4.3.
            Tap("4.3|Bewerten");

            // only the author's own review can be deleted
            Shows("Zu kalt zum Baden.");
            // For the author's own review, the action named "Textfeld leeren" is the one that
            // deletes it.
            Tap("Textfeld leeren");
            AsSoonAsShown(() => Screen.Answer("Yes"));
            AsSoonAsShown(() => Screen.Answer("Ok"));
            AsSoonAsShown(() => ShowsNot("Zu kalt zum Baden."));
            // Only the new review is gone from the server; the older one from another author is
            // still there.
            Assert.DoesNotContain("Zu kalt zum Baden.", Reviews(660));
            Assert.Contains("Herrlich zum Schwimmen.", Reviews(660));
        }

        [Fact]
        public void RouteCategoriesRouteWithStationsAndElevationChartAndAStation()
        {
            OpenTile(99001, "Wanderwege");
            Shows("Wanderungen", "Radtouren");

            Tap("Wanderungen");
            Shows("Kogelrunde", "Dorfrundgang");
            Tap("Dorfrundgang");
            Shows("4.2km", "1:15h", "Badesee", "Aussichtswarte Kogel");
            // The chart's first series holds routeItem.elevationPoint items; the eight elevations
            // are compared in order, from 470 up to 520 and back to 470.
            AsSoonAsShown(() => Assert.Equal(new[] { 470.0, 480, 495, 510, 520, 505, 490, 470 },
                Platform.Run(() => ((IEnumerable<routeItem.elevationPoint>)Shown<SfChart>().Series[0].ItemsSource).Select(p => p.Elevation).ToArray())));

            // the review behind the route's rating
            Tap("4.0|Bewerten");
            Shows("Schöne Runde, gut beschildert.");
            AsSoonAsShown(() => Assert.True(Screen.Back()));

            Tap("Aussichtswarte Kogel");
            Shows("Blick über das ganze Tal.");
        }

        [Fact]
        public void TopicMixesPlacesAndRoutesAndEachOpensItsScreen()
        {
            OpenTile(99001, "Themen");
            Tap("Familienausflüge");
            Shows("Badesee", "Dorfrundgang", "Bäckerei Sonnenkorn");

            Tap("Dorfrundgang");
            Shows("4.2km", "Hauptplatz");
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            Tap("Badesee");
            Shows("Naturbadesee mit Liegewiese.");
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            Tap("Bäckerei Sonnenkorn"); // a yellow-pages place opens its entry
            Shows("Jetzt geschlossen", "Maria Korn");
        }

        [Fact]
        public void SightsListWithMunicipalityFilterOpensASight()
        {
            App.IndependentGnr = 99001; // the region's app: its lists offer the municipality filter
            Screen.Gps = (47.2100, 15.3300);
            try
            {
                OpenTile(99001, "Sehenswürdigkeiten");
                // the nearest municipality is chosen first
                Shows("Pfarrkirche", "Alte Mühle", "Gemeinde");
                // Stadtturm lies in another municipality, so it may appear only after the filter
                // is set to "Alle".
                AsSoonAsShown(() => ShowsNot("Stadtturm"));

                Tap("Symbol für Gemeinde. Zum Auswählen tippen");
                Tap("Alle");
                Shows("Stadtturm", "Pfarrkirche");

                Tap("Pfarrkirche");
                Shows("Die Pfarrkirche wurde 1720 geweiht.", "Täglich 8:00–18:00");
            }
            finally
            {
                App.IndependentGnr = 0;
                Screen.Gps = null;
            }
        }

        [Fact]
        public void FullTextSearchHitOpensItsScreen()
        {
            OpenTile(99001, "Suche");
            // The typing is retried until the search field exists.
            Soon(() => Screen.Type("Suchen nach", "Badesee"));
            // a hit shows the tile it belongs to
            Soon(() => Assert.Contains("Dorfrundgang | Wanderwege", Screen.Show()));
            // Once one hit is shown, the second is checked on the same results without waiting
            // again.
            Assert.Contains("Badesee | Ausflugsziele", Screen.Show());

            Soon(() => Screen.Tap("Badesee"));
            Soon(() => Assert.Contains("Juni bis August 9:00–19:00", Screen.Show()));

            // a hit without a link opens its tile
            Soon(() => Assert.True(Screen.Back()));
            Soon(() => Screen.Type("Suchen nach", "kirche"));
            // The "kirche" hit opens the Sehenswürdigkeiten tile, whose list then shows Alte
            // Mühle.
            Soon(() => Screen.Tap("Sehenswürdigkeiten"));
            Soon(() => Assert.Contains("Alte Mühle", Screen.Show()));
        }

        // Rule: the search finds the text (any case; spaces and umlauts reach the server escaped
        // once) in the names and texts of the hits of the tiles it looks in (a switched filter
        // searches again).
        [Theory]
        [InlineData("Badesee", null, "Badesee | Ausflugsziele", "Sehenswürdigkeiten |")]
        [InlineData("BADESEE", "Ausflugsziele der Region Suchfilter", "Dorfrundgang | Wanderwege", "Sehenswürdigkeiten |")]
        [InlineData("alte MÜHLE", null, "Sehenswürdigkeiten | Sehenswürdigkeiten", "Badesee |")]
        public void SearchFindsTheTextInTheTilesLookedIn(string text, string filterOff, string found, string notFound)
        {
            OpenTile(99001, "Suche");
            if (filterOff != null)
            {
                // Tapping a filter entry switches it off; Back returns to the search with the new
                // filter. In the second case, BADESEE still finds Dorfrundgang under Wanderwege
                // with the Ausflugsziele filter off.
                Soon(() => Screen.Tap("Suchfilter"));
                Soon(() => Screen.Tap(filterOff));
                Soon(() => Assert.True(Screen.Back()));
            }
            Soon(() => Screen.Type("Suchen nach", text));

            Soon(() => Assert.Contains(found, Screen.Show()));
            // Checked once the expected hit is there, so the results have already arrived.
            ShowsNot(notFound);
        }

        // Rule: a place's rating is the average of its reviews, one decimal; without reviews the
        // action reads only "Bewerten".
        [Theory]
        [InlineData("Baden und Wandern", "Badesee", "4.5|Bewerten")]
        [InlineData("Einkehren und Einkaufen", "Bäckerei Sonnenkorn", "3.0|Bewerten")]
        [InlineData("Baden und Wandern", "Aussichtswarte Kogel", "Bewerten")]
        public void RatingIsTheAverageOfTheReviews(string category, string place, string action)
        {
            OpenTile(99001, "Ausflugsziele");
            Tap(category);
            Tap(place);

            // The newlines make the action match a whole line, so "\nBewerten\n" does not match a
            // line reading "4.5|Bewerten".
            AsSoonAsShown(() => Assert.Contains("\n" + action + "\n", Screen.Show()));
        }
    }
}
