/*
 * Drives the app through Musterdorf's business, job, property, on-duty, emergency and
 * lost-and-found tiles and checks what each screen shows and what the app hands to the phone.
 * StartAt opens a link and clears the start questions. Launched replaces the app's dial, mail,
 * contact and URI hooks with recorders. ListItems walks the logical element tree to read a list's
 * items directly. Tests that set the static App.IndependentGnr or Screen.Gps restore them in
 * finally blocks, so a failed assert does not leave them set for later tests. The theories at the
 * end each check one rule: open state, distance, filter results, and a link that must raise no
 * error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gem2Go.Host;
using Gem2Go.views;
using gem2go.data;
using gem2go.data.sql;
using Xamarin.Forms;
using Xunit;
using static Gem2Go.Tests.AppDriver;

namespace Gem2Go.Tests
{
    /// <summary>
    /// The yellow pages and trades, municipal businesses, property listings, job offers,
    /// on-duty services, emergency numbers and lost and found, from Musterdorf's tiles; and the
    /// open state, distance and filter rules they rest on.
    /// </summary>
    public class BusinessJobTests
    {
        /// <summary>
        /// Base link to the start page of municipality 99001. The theories append category and onr
        /// to it to open one screen directly.
        /// </summary>
        const string Home = "gem2go://home?gnr=99001";

        // Starts on Musterdorf's start page (or the screen the link names), answering the start's
        // questions (location, push) with no, until the screen shows text.
        static void StartAt(string url, string text)
        {
            Start(url);
            ShownAfterTheStartQuestions(text);
        }

        /// <summary>
        /// Unlike the waiting helpers, this takes one snapshot of the screen and checks every text
        /// against it, so an absent text passes at once. It is called after a Shows or inside
        /// AsSoonAsShown, so that the snapshot is of the expected screen.
        /// </summary>
        static void ShowsNot(params string[] texts)
        {
            string screen = Screen.Show();
            foreach (string text in texts)
                Assert.DoesNotContain(text, screen);
        }

        // What the app hands the phone to dial, mail, save as contact or open, as "call: …",
        // "mail: …", "contact: …", "web: …".
        static List<string> Launched()
        {
            // The list fills as the app calls the hooks, so asserts on it are wrapped in
            // AsSoonAsShown. Each entry is prefixed by its kind, and the entries keep call order.
            var launched = new List<string>();
            Platform.Run(() =>
            {
                App.GetPhoneDialer = (number, name) => launched.Add("call: " + number);
                App.GetEmailLaucher = mail => launched.Add("mail: " + mail);
                // A contact is recorded as its combined name, first phone number and e-mail, which
                // is the form the lost-and-found test compares against.
                App.GetContactManager = contact => launched.Add("contact: " + contact.getCombinedName() + ", " + contact.Telefon1 + ", " + contact.EMail);
                App.GetUriLauncher = uri => launched.Add("web: " + uri);
            });
            return launched;
        }

        // The items of the topmost list of type T on the screen.
        static List<itemBase> ListItems<T>() where T : MasterListView
        {
            // Last takes the final match in Find's depth-first order. The helper treats that match
            // as the topmost list. The items are copied into a new list inside Platform.Run.
            return Platform.Run(() => Find<T>(Application.Current.MainPage).Last().Items.ToList());
        }

        /// <summary>
        /// Lazily walks the tree depth-first, yielding a node before its descendants. It reads
        /// children through IElementController.LogicalChildren and keeps searching inside a match,
        /// so nested elements of type T are returned too.
        /// </summary>
        static IEnumerable<T> Find<T>(Element element) where T : Element
        {
            if (element is T found)
                yield return found;
            foreach (Element child in ((IElementController)element).LogicalChildren)
                foreach (T inner in Find<T>(child))
                    yield return inner;
        }

        [Fact]
        public void YellowPagesFilterByMunicipalityShowDistancesAndOpenAnEntryToCallAndMail()
        {
            App.IndependentGnr = 99001; // the region's app: its lists offer the municipality filter
            // Fixed position the distances are measured from; the municipality nearest to it is
            // preselected in the filter.
            Screen.Gps = (47.2100, 15.3300);
            // Both static settings are restored in finally, whether or not an assert fails.
            try
            {
                OpenTile(99001, "Betriebe");
                var launched = Launched();

                // the nearest municipality is chosen first
                Shows("Gemeinde", "Musterdorf", "Tischlerei Holzer", "Bäckerei Sonnenkorn");
                // This business is hidden by the preselected municipality filter and only appears
                // once Alle is chosen.
                ShowsNot("Elektro Blitz");
                // Single fails if the title is missing or appears twice. The cast gives access to
                // Distance, which the base item type does not expose here.
                var holzer = (gelbeseiteItem)ListItems<gelbeseiteListView>().Single(i => i.Title == "Tischlerei Holzer");
                // Commas become dots so the check holds for either decimal separator, e.g.
                // "~0,3km" and "~0.3km" both compare equal.
                Assert.Equal("Entfernung ~0.3km", holzer.Distance.Replace(',', '.'));
                // The row's screen text joins title and distance with " | ", so the distance must
                // also be visible on screen, not only set on the item.
                Assert.Contains("Tischlerei Holzer | Entfernung ~0.3km", Screen.Show().Replace(',', '.'));

                // the filter offers the region's municipalities (Musterdorf has no neighbours)
                AsSoonAsShown(() => Screen.Tap("Symbol für Gemeinde. Zum Auswählen tippen"));
                AsSoonAsShown(() => Screen.Tap("Alle"));
                Shows("Elektro Blitz", "Tischlerei Holzer");
                // Choosing Alle stores 0 as the last municipality filter. The default -1 is what
                // the lookup returns when nothing was stored, so this also proves a value was
                // written.
                Assert.Equal(0, SqlDatabase.getSetting<int>(99001, userSetting.SettingType.ListLastFilterGemeindeGnr, -1));

                AsSoonAsShown(() => Screen.Tap("Tischlerei Holzer"));
                // The detail page carries the open state, description, services, the business's
                // two events, a contact role heading and a map pin labelled with the name.
                Shows("Jetzt geöffnet", "Möbel nach Maß seit 1952.", "Küchen, Treppen, Fenster",
                    "Tag der offenen Werkstatt", "Drechselkurs für Kinder", "Inhaber", "pin: Tischlerei Holzer");
                // the business's own dates and events open their own pages
                AsSoonAsShown(() => Screen.Tap("Tag der offenen Werkstatt"));
                Shows("Termin: Samstag 06.09.2025 10:00 - 16:00", "Führungen zu jeder vollen Stunde.");
                // Back must succeed and return to the business page before the second event is
                // tapped.
                AsSoonAsShown(() => Assert.True(Screen.Back()));
                AsSoonAsShown(() => Screen.Tap("Drechselkurs für Kinder"));
                Shows("Termin: Samstag 11.10.2025 09:00 - 12:00", "drechseln ihren eigenen Kreisel");
                AsSoonAsShown(() => Assert.True(Screen.Back()));
                // Calling and mailing reach the recording hooks from Launched, and the assert
                // expects them in tap order.
                AsSoonAsShown(() => Screen.Tap("Anrufen"));
                AsSoonAsShown(() => Screen.Tap("E-Mail: office@tischlerei-holzer.example"));
                AsSoonAsShown(() => Assert.Equal(new[] { "call: +4399904711", "mail: office@tischlerei-holzer.example" }, launched));

                // the attachment: the app asks whether to download or open it
                AsSoonAsShown(() => Screen.Tap("Datei"));
                AsSoonAsShown(() => Assert.Contains("Katalog", Screen.Show()));
            }
            finally
            {
                App.IndependentGnr = 0;
                Screen.Gps = null;
            }
        }

        [Fact]
        public void TradesListOpensTheEntriesOfATradeAndTheirPages()
        {
            OpenTile(99001, "Branchen");
            // Tapping a trade narrows the list to that trade's entries.
            AsSoonAsShown(() => Screen.Tap("Handwerk"));

            Shows("Tischlerei Holzer", "Elektro Blitz");
            ShowsNot("Bäckerei Sonnenkorn");

            AsSoonAsShown(() => Screen.Tap("Elektro Blitz"));
            Shows("Störungsdienst rund um die Uhr", "Geschäftsführung", "Eva Blitz");
            ShowsNot("Nicht Gezeigt"); // an entry of type 2 has no contact persons
        }

        [Fact]
        public void YellowPagesRowsOpenTheirKindOfScreen()
        {
            OpenTile(99001, "Betriebe");

            // a municipal business opens its business page, a trade row its entries, a type row
            // the entries of that type
            AsSoonAsShown(() => Screen.Tap("Bauhof Musterdorf"));
            Shows("Karl Steiner", "Bauhofleiter");
            // Each Back must succeed so that the next row is tapped on the yellow-pages list
            // again.
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            AsSoonAsShown(() => Screen.Tap("Alle Handwerksbetriebe"));
            Shows("Tischlerei Holzer", "Elektro Blitz");
            ShowsNot("Bäckerei Sonnenkorn");
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            AsSoonAsShown(() => Screen.Tap("Direktvermarkter"));
            Shows("Hofladen Wiesinger", "Imkerei Summ");
            ShowsNot("Tischlerei Holzer");
            AsSoonAsShown(() => Screen.Tap("Hofladen Wiesinger"));
            Shows("Milch, Käse und Eier vom eigenen Hof.", "Wiesenweg 12");
        }

        [Fact]
        public void MunicipalBusinessShowsItsStaffAndMap()
        {
            OpenTile(99001, "Gemeindebetriebe");
            AsSoonAsShown(() => Screen.Tap("Bauhof Musterdorf"));

            // The business page lists its staff and service areas, plus a map centred on its
            // coordinates and a pin.
            Shows("Der Bauhof betreut Straßen", "Karl Steiner", "Petra Lang", "Josef Maier", "Lena Gruber",
                "Winterdienst", "map at 47.2031,15.3281", "pin: Bauhof Musterdorf");
            // Tapping a staff member opens that person's contact page, including the phone number.
            AsSoonAsShown(() => Screen.Tap("Josef Maier"));
            Shows("Kontakt", "Telefon: +43 664 1000330");
        }

        [Fact]
        public void PropertyListingsFilterByKindAndTypeAndOpenAListing()
        {
            OpenTile(99001, "Immobilien");
            // The counter reads shown against total listings. It stays "2 von 4" after switching
            // kind because each kind in the data holds two of the four.
            Shows("2 von 4 Immobilien", "Baugrund am Hang", "Einfamilienhaus mit Garten");

            AsSoonAsShown(() => Screen.Tap("Symbol für Art. Zum Auswählen tippen"));
            AsSoonAsShown(() => Screen.Tap("Miete"));
            Shows("2 von 4 Immobilien", "Wohnung am Dorfplatz", "Kleinwohnung");
            ShowsNot("Baugrund am Hang");

            AsSoonAsShown(() => Screen.Tap("Wohnung am Dorfplatz"));
            // The listing shows kind, type, area and price with their units, and a map pin.
            Shows("Miete", "Wohnung", "72m²", "690€", "pin: Wohnung am Dorfplatz");
        }

        [Fact]
        public void JobOffersFilterByFieldAndOpenAnOffer()
        {
            OpenTile(99001, "Jobs");
            Shows("Sachbearbeitung Bürgerservice", "Facharbeiter Bauhof", "Kinderbetreuung und Hausmeister");

            AsSoonAsShown(() => Screen.Tap("Symbol für Berufsfeld. Zum Auswählen tippen"));
            AsSoonAsShown(() => Screen.Tap("Soziales"));
            // Presence and absence are checked together in one step, against the same screen.
            AsSoonAsShown(() =>
            {
                Assert.Contains("Kinderbetreuung und Hausmeister", Screen.Show());
                ShowsNot("Facharbeiter Bauhof", "Sachbearbeitung Bürgerservice");
            });

            // Shows returns the screen text it matched. The next line scans it for DateTime's
            // default date, which is how an unset date would print.
            AsSoonAsShown(() => Screen.Tap("Kinderbetreuung und Hausmeister"));
            // an offer without a date shows none
            Assert.DoesNotContain("01.01.0001", Shows("Handwerk und Technik", "Soziales", "Musterdorf"));
        }

        [Fact]
        public void OnDutyServiceAndEmergencyNumberCanBeCalled()
        {
            OpenTile(99001, "Notdienste");
            // The hooks are installed after the tile opens. The recorded list grows across all
            // three sections, so each later assert lists every call made so far.
            var launched = Launched();
            AsSoonAsShown(() => Screen.Tap("Dr. Anna Berger"));
            Shows("14.06.2025 08:00 - 16.06.2025 08:00", "Samstag 8:00 bis Montag 8:00", "Lindenweg 4");
            AsSoonAsShown(() => Screen.Tap("Anrufen"));
            AsSoonAsShown(() => Assert.Equal(new[] { "call: +4399901234" }, launched));

            // Two Backs leave the service page and its list before the emergency-number section is
            // opened.
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            AsSoonAsShown(() => Screen.Tap("Notrufnummern"));
            AsSoonAsShown(() => Screen.Tap("Rettung"));
            Shows("Bei medizinischen Notfällen.");
            AsSoonAsShown(() => Screen.Tap("Anrufen"));
            AsSoonAsShown(() => Assert.Equal(new[] { "call: +4399901234", "call: 144" }, launched));

            AsSoonAsShown(() => Assert.True(Screen.Back()));
            AsSoonAsShown(() => Assert.True(Screen.Back()));
            AsSoonAsShown(() => Screen.Tap("Notdienst-Betriebe"));
            AsSoonAsShown(() => Screen.Tap("Schlüsseldienst Riegel"));
            Shows("Türöffnung im Notfall");
            AsSoonAsShown(() => Screen.Tap("Anrufen"));
            AsSoonAsShown(() => Assert.Equal(new[] { "call: +4399901234", "call: 144", "call: +4399905580" }, launched));
        }

        [Fact]
        public void LostAndFoundFiltersByRadiusCategoryAndSubcategoryAndAnItemCanBeContacted()
        {
            OpenTile(99001, "Fundamt");
            var launched = Launched();
            // first category by name: Bekleidung, all its subcategories
            Shows("Bezirk", "Rote Winterjacke", "Lederhandschuhe");
            // The jacket appears once the wider Bundesland radius is chosen; the phone stays
            // hidden throughout this test.
            ShowsNot("Regenjacke", "Schwarzes Mobiltelefon");

            AsSoonAsShown(() => Screen.Tap("Symbol für Umkreis. Zum Auswählen tippen"));
            AsSoonAsShown(() => Screen.Tap("Bundesland"));
            Shows("Regenjacke", "Rote Winterjacke");
            AsSoonAsShown(() => Screen.Tap("Symbol für Unterkategorie. Zum Auswählen tippen"));
            // Choosing a subcategory keeps only jackets, so the gloves drop out.
            AsSoonAsShown(() => Screen.Tap("Jacke"));
            AsSoonAsShown(() =>
            {
                Assert.Contains("Regenjacke", Screen.Show());
                ShowsNot("Lederhandschuhe");
            });

            AsSoonAsShown(() => Screen.Tap("Rote Winterjacke"));
            Shows("Fundamt Musterdorf", "Bekleidung", "Verlorenes melden Sie bitte beim Gemeindeamt.");
            AsSoonAsShown(() => Screen.Tap("E-Mail"));
            AsSoonAsShown(() => Screen.Tap("Kontakt speichern"));
            // Saving a contact asks for confirmation; the assert expects the contact hook to have
            // been called after Yes.
            AsSoonAsShown(() => Screen.Answer("Yes"));
            AsSoonAsShown(() => Assert.Equal(new[]
            {
                "mail: fundamt@musterdorf.example",
                "contact: Fundamt Musterdorf, +43 9990 1000 20, fundamt@musterdorf.example"
            }, launched));
            // The radius choice is persisted: the setting holds 4082 after Bundesland was chosen.
            // 0 is only the fallback when nothing is stored.
            Assert.Equal(4082, SqlDatabase.getSetting<int>(99001, userSetting.SettingType.SEARCH_UMKREIS, 0));
        }

        // Rule: an entry's open state comes from the server's "geoeffnet"; without one, the
        // entry's times stand instead.
        [Theory]
        [InlineData("WebDetail", 655, "Jetzt geöffnet", "Jetzt geschlossen")]
        [InlineData("WebDetail", 6552, "Jetzt geschlossen", "Jetzt geöffnet")]
        [InlineData("WebDetail", 756, "Störungsdienst rund um die Uhr", "Öffnungszeiten")]
        [InlineData("Betrieb_Detail", 656, "Jetzt geöffnet", "Jetzt geschlossen")]
        [InlineData("Betrieb_Detail", 6561, "Jetzt geschlossen", "Jetzt geöffnet")]
        public void OpenStateFollowsTheEntry(string screen, int onr, string shown, string notShown)
        {
            // The link opens the named screen for onr directly, and StartAt waits for the expected
            // text. For example, WebDetail with onr 655 must show "Jetzt geöffnet", and "Jetzt
            // geschlossen" must then be absent.
            StartAt(Home + "&category=" + screen + "&onr=" + onr, shown);

            ShowsNot(notShown);
        }

        // Rule: with a GPS position, entries with coordinates get their distance; entries without
        // coordinates, and every entry without a position, get none.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DistanceNeedsAPositionAndCoordinates(bool gps)
        {
            // null means no position at all, so no entry can get a distance.
            Screen.Gps = gps ? (47.2610, 15.4120) : null;
            try
            {
                OpenTile(99001, "Betriebe");
                Shows("Elektro Blitz");

                // ToDictionary fails on duplicate titles. Its values are null wherever no distance
                // was computed.
                var items = ListItems<gelbeseiteListView>().Cast<gelbeseiteItem>().ToDictionary(i => i.Title, i => i.Distance);
                // This entry has no coordinates, so it has no distance with or without a position.
                Assert.Null(items["Bäckerei Sonnenkorn"]);
                // The ?. operator keeps null when there is no position. With a position, the
                // nearby entry reads "Entfernung ~0.1km" after commas become dots.
                Assert.Equal(gps ? "Entfernung ~0.1km" : null, items["Elektro Blitz"]?.Replace(',', '.'));
                // For this entry, only whether a distance exists is checked, not its value.
                Assert.Equal(gps, items["Tischlerei Holzer"] != null);
            }
            finally
            {
                Screen.Gps = null;
            }
        }

        // Rule: the job filter "all fields" lists every offer, a field the offers of that field;
        // the property type filter "all" keeps every type of the chosen kind.
        [Theory]
        [InlineData("Jobs", "Berufsfeld", "Verwaltung", "Sachbearbeitung Bürgerservice", "Facharbeiter Bauhof")]
        [InlineData("Jobs", "Berufsfeld", "Handwerk und Technik", "Kinderbetreuung und Hausmeister", "Sachbearbeitung Bürgerservice")]
        [InlineData("Immobilien", "Typ", "Haus", "Einfamilienhaus mit Garten", "Baugrund am Hang")]
        [InlineData("Immobilien", "Typ", "Grundstück", "Baugrund am Hang", "Einfamilienhaus mit Garten")]
        public void ListFiltersKeepWhatMatches(string tile, string filter, string choice, string kept, string dropped)
        {
            OpenTile(99001, tile);
            // Both rows must show before filtering, so the later absence comes from the filter and
            // not from missing data.
            Shows(kept, dropped);

            // The picker is found by its accessibility text, which is built from the filter's
            // name.
            AsSoonAsShown(() => Screen.Tap("Symbol für " + filter + ". Zum Auswählen tippen"));
            AsSoonAsShown(() => Screen.Tap(choice));

            AsSoonAsShown(() =>
            {
                Assert.Contains(kept, Screen.Show());
                ShowsNot(dropped);
            });
        }

        // Error path: a link to an on-duty service has no service to show; the app stays where it
        // is instead of failing.
        [Fact]
        public void OnDutyServiceLinkOpensNothingAndThrowsNothing()
        {
            // The error count is read before the start, so only errors raised while handling this
            // link are counted.
            int errors = Platform.Errors.Count;

            // StartAt waits for the start page's Entdecken tile, which shows that the app stayed
            // on the start page.
            StartAt(Home + "&category=NotdiensteView&onr=6701", "Entdecken");

            Shows("Musterdorf");
            // Equal counts mean that no error was recorded while the link was handled.
            Assert.Equal(errors, Platform.Errors.Count);
        }
    }
}
