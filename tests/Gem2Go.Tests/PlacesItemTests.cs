/*
 * Builds place, directory, duty, offer, search, route and review items from hand-made or
 * deserialized server records and checks the display values the items compute from them. Every
 * test goes through Load, which creates an item and lets it read a record through loadFromJson;
 * some items then get a second record through loadTypen, which turns type ids into names. Tests
 * share no state apart from the current culture. The rating test changes it and puts it back in a
 * finally block.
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
    /// The rules the business, emergency, lost-and-found, map, POI, route, topic, search and
    /// review items compute from their server records.
    /// </summary>
    public class PlacesItemTests
    {
        /// <summary>
        /// Creates a T and has it read json, passing 1 and isList. List rows use the default true;
        /// detail records pass false.
        /// </summary>
        static T Load<T>(jsonDataItem json, bool isList = true) where T : itemBase, new()
        {
            var item = new T();
            item.loadFromJson(1, isList, json);
            return item;
        }

        /// <summary>
        /// A missing geoeffnet gives NotSet, true gives Open and false gives Closed, whether the
        /// record is a POI list row or a directory or municipal-business detail.
        /// </summary>
        [Theory]
        [InlineData(null, Oeffnungsstatus.NotSet)]
        [InlineData(true, Oeffnungsstatus.Open)]
        [InlineData(false, Oeffnungsstatus.Closed)]
        public void OpenStateComesFromGeoeffnetInBothSpellings(bool? geoeffnet, Oeffnungsstatus expected)
        {
            var poi = Load<poiItem>(new jsonPoiListItem { geoeffnet = geoeffnet });
            var gelbeSeite = Load<gelbeseiteItem>(new jsonGelbeSeiteListItem { geoeffnet = geoeffnet }, false);
            var betrieb = Load<gemeindebetriebItem>(new jsonGemeindeBetriebListItem { geoeffnet = geoeffnet }, false);

            Assert.Equal(expected, poi.Oeffnungsstatus);
            Assert.Equal(expected, gelbeSeite.Oeffnungsstatus);
            Assert.Equal(expected, betrieb.Oeffnungsstatus);
            // The lowercase members are the same values as Open and Closed, and keinestatus, NA
            // and NotSet are all one value, so code may use either spelling.
            Assert.Equal(Oeffnungsstatus.open, Oeffnungsstatus.Open);
            Assert.Equal(Oeffnungsstatus.closed, Oeffnungsstatus.Closed);
            Assert.Equal(Oeffnungsstatus.keinestatus, Oeffnungsstatus.NA);
            Assert.Equal(Oeffnungsstatus.NA, Oeffnungsstatus.NotSet);
        }

        [Fact]
        public void PoiRowShowsOpenStateRatingsAndDistanceLine()
        {
            var open = Load<poiItem>(new jsonPoiListItem { geoeffnet = true });
            var closed = Load<poiItem>(new jsonPoiListItem { geoeffnet = false });
            var none = Load<poiItem>(new jsonPoiListItem());
            var rated = Load<poiItem>(new jsonPoiListItem { ratings = new List<jsonRating> { new jsonRating { rating = 4 } } });

            Assert.Equal((AppResourceTexts.lblNowOpen, Color.Green, true), (open.Oeffnungstext, open.OpenColor, open.SubVisible));
            Assert.Equal((AppResourceTexts.lblNowClosed, Color.Red, true), (closed.Oeffnungstext, closed.OpenColor, closed.SubVisible));
            // With no open state and no ratings the row has no status text, and its second line is
            // hidden.
            Assert.Equal(("", false, false), (none.Oeffnungstext, none.HasRatings, none.SubVisible));
            Assert.True(rated.HasRatings && rated.SubVisible);

            // Setting Distance afterwards turns the second line on and raises PropertyChanged for
            // SubVisible as well as Distance, so a bound row updates its visibility.
            var changed = new List<string>();
            none.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            none.Distance = "Entfernung ~1.2km";
            Assert.True(none.SubVisible);
            Assert.Contains(nameof(poiItem.Distance), changed);
            Assert.Contains(nameof(poiItem.SubVisible), changed);
        }

        [Fact]
        public void RatingValueIsTheMeanWithOneDecimalAndEmptyWithoutRatings()
        {
            // de-AT writes decimals with a comma. The previous culture is restored so later tests
            // are not affected.
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-AT");
            try
            {
                // The mean of 5 and 4 is 4.5, which shows as "4,5" with one decimal.
                var ratings = new List<jsonRating> { new jsonRating { rating = 5 }, new jsonRating { rating = 4 } };
                var poi = Load<poiItem>(new jsonPoiListItem { ratings = ratings });
                var route = Load<routeItem>(new jsonRouteListItem { ratings = ratings }, false);
                var routeRow = Load<routesListListItem>(new jsonRoutesListListItem { ratings = ratings });
                // An empty rating list gives an empty value but keeps the list. A record with no
                // ratings field leaves Ratings null.
                var noReviews = Load<poiItem>(new jsonPoiListItem { ratings = new List<jsonRating>() });
                var notReviewable = Load<routeItem>(new jsonRouteListItem(), false);

                Assert.Equal("4,5", poi.RatingValue);
                Assert.Equal("4,5", route.RatingValue);
                Assert.Equal("4,5", routeRow.RatingValue);
                Assert.True(routeRow.HasRatings);
                Assert.Equal("", noReviews.RatingValue);
                Assert.NotNull(noReviews.ratings);
                Assert.Null(notReviewable.Ratings);
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void ReviewDateIsShownInLocalTimeAndALockedReviewStaysLocked()
        {
            // The server time comes without a kind. localDate must equal that clock time read as
            // UTC and turned into local time.
            var utc = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            var review = Load<ratingItem>(new jsonRating { datum = DateTime.SpecifyKind(utc, DateTimeKind.Unspecified), gesperrt = true });
            var open = Load<ratingItem>(new jsonRating());

            Assert.Equal(utc.ToLocalTime(), review.localDate);
            Assert.True(review.locked);
            Assert.False(open.locked);
            // A review record without a device id yields an empty string, not null.
            Assert.Equal("", open.deviceId);
        }

        [Fact]
        public void CategoriesPassTheirColourToEntriesWithoutOwnColour()
        {
            // The first POI has no colour of its own and takes the category's red, while the
            // second keeps its blue. The route category below behaves the same way.
            var kat = Load<poiKat>(new jsonPoiKatListItem
            {
                katid = "7",
                farbe = "#FF0000",
                pois = new List<jsonPoiListItem> { new jsonPoiListItem(), new jsonPoiListItem { farbe = "#0000FF" } }
            });
            var routes = Load<routesKatListItem>(new jsonRoutesKatListItem
            {
                farbe = "#00FF00",
                routes = new List<jsonRoutesListListItem> { new jsonRoutesListListItem(), new jsonRoutesListListItem { farbe = "#0000FF" } }
            });

            Assert.Equal(Color.FromHex("#FF0000"), kat.pois[0].Farbe);
            Assert.Equal(Color.FromHex("#0000FF"), kat.pois[1].Farbe);
            Assert.Equal(Color.FromHex("#00FF00"), routes.routes[0].Farbe);
            Assert.Equal(Color.FromHex("#0000FF"), routes.routes[1].Farbe);
        }

        [Fact]
        public void DirectoryEntryNormalisesIdsAndJoinsItsAddress()
        {
            var plain = Load<gelbeseiteItem>(new jsonGelbeSeiteListItem { bez = "Bäckerei", adrstrasse = "Hauptplatz", adrhnr = "1", adrplz = "4020", adrort = "Linz" });
            var sector = Load<gelbeseiteItem>(new jsonGelbeSeiteListItem { typid = "3", imenu = "12", branchenid = 5, oeffnungszeitenue = "Geschäftszeiten", showva = true });
            var betrieb = Load<gemeindebetriebItem>(new jsonGemeindeBetriebListItem { adrort = "Linz" });

            // Missing ids read as an empty TypId, 0 for IMenuAsInt and Int32.MinValue for
            // BranchenId.
            Assert.Equal(("", 0, Int32.MinValue), (plain.TypId, plain.IMenuAsInt, plain.BranchenId));
            Assert.Equal(("3", 12, 5), (sector.TypId, sector.IMenuAsInt, sector.BranchenId));
            // The address is joined as "street number, postcode place". With only a place, as for
            // the business, no separators are added.
            Assert.Equal("Hauptplatz 1, 4020 Linz", plain.SubTitle);
            Assert.Equal("Linz", betrieb.SubTitle);
            // A missing opening-hours heading falls back to the resource text.
            Assert.Equal(AppResourceTexts.lblOpenTimes, plain.Oeffnungszeitenue);
            Assert.Equal("Geschäftszeiten", sector.Oeffnungszeitenue);
            // showva sets ShowVa only, not ShowKalendar.
            Assert.True(sector.ShowVa && !sector.ShowKalendar && !plain.ShowVa);
            // A record without coordinates gives NaN latitude rather than 0.
            Assert.True(double.IsNaN(plain.Latitude));
        }

        [Fact]
        public void OfficeHoursPlaceIsListedAsDirectoryRow()
        {
            // An office-hours record is shown as a directory row: bez gives the title and foto the
            // image.
            var row = Load<gelbeseiteItem>(new jsonsprechzeiten { bez = "Bürgerservice", foto = "f.jpg" });

            Assert.Equal(("Bürgerservice", "f.jpg"), (row.Title, row.Image));
        }

        [Fact]
        public void OnDutyServiceShowsNameAndDutyPeriod()
        {
            var json = new jsonNotdienstListItem
            {
                bez = "Apotheken",
                titel = "Mag.",
                vorname = "Anna",
                name = "Berger",
                ort = "Linz",
                datum = new VeranstaltungDatum { dtVon = new DateTime(2024, 3, 1, 8, 0, 0), dtBis = new DateTime(2024, 3, 2, 8, 0, 0) }
            };
            var row = Load<notdienstItem>(json);
            var allDay = Load<notdienstItem>(new jsonNotdienstListItem { datum = new VeranstaltungDatum { dtVon = new DateTime(2024, 3, 1), dtBis = new DateTime(2024, 3, 1, 23, 59, 59), isGanztaegig = true } });
            var type = Load<notdienstItem>(new jsonNotdienstListItem { bez = "Apotheken", typ = 4 });

            // The title is titel, vorname and name joined with spaces. In list mode the subtitle
            // is the duty period followed by ", " and the place.
            Assert.Equal("Mag. Anna Berger", row.Title);
            Assert.Equal("01.03.2024 08:00 - 02.03.2024 08:00, Linz", row.SubTitle);
            // As a detail, the subtitle drops the place.
            row.IsList = false;
            Assert.Equal("01.03.2024 08:00 - 02.03.2024 08:00", row.SubTitle);
            // An all-day duty shows only its start date followed by AllDayLongFormatString.
            allDay.AllDayLongFormatString = " ganztägig";
            Assert.Equal("01.03.2024 ganztägig", allDay.SubTitle);
            // Without a person's name the title is bez. Without a date the subtitle is hidden.
            Assert.Equal(("Apotheken", 4), (type.Title, type.Typ));
            Assert.False(type.SubTitleVisible);
        }

        [Fact]
        public void OffersTakeTheirTypeNamesFromTheFilterLists()
        {
            var immo = Load<immobilieListItem>(new jsonImmobilien.immobilie { arttypid = 1, typtypid = 20, plz = "4020", ort = "Linz" });
            // loadTypen looks up arttypid 1 in filterart and typtypid 20 in filtertyp, giving
            // "Kauf" and "Wohnung". The subtitle then combines the type name with postcode and
            // place.
            immo.loadTypen(new jsonImmobilien
            {
                filterart = new List<jsonImmobilien.typ> { new jsonImmobilien.typ { typid = 1, bez = "Kauf" } },
                filtertyp = new List<jsonImmobilien.typ> { new jsonImmobilien.typ { typid = 20, bez = "Wohnung" } }
            });
            var job = Load<jobListItem>(new jsonJobs.job { datum = new DateTime(2024, 3, 1), ortname = "Linz", typids = new List<int> { 3, 9 } });
            // The job lists types 3 and 9, but only 3 has a filter entry, so JobTyps holds just
            // (3, "Handel").
            job.loadTypen(new jsonJobs { filter = new List<jsonJobs.typ> { new jsonJobs.typ { typid = 3, bez = "Handel" } } });
            var jobWithoutFields = Load<jobListItem>(new jsonJobs.job());

            Assert.Equal(("Kauf", "Wohnung"), (immo.FilterArtText, immo.FilterTypText));
            Assert.Equal("Wohnung, 4020 Linz", immo.SubTitle);
            Assert.Equal(new[] { new KeyValuePair<int, string>(3, "Handel") }, job.JobTyps);
            Assert.Equal("01.03.2024, Linz", job.SubTitle);
            // A job record with no typids still gives an empty TypIds list, not null.
            Assert.Empty(jobWithoutFields.TypIds);
        }

        [Fact]
        public void FoundObjectGetsItsCategoryPathFromTopToSub()
        {
            var filter = new jsonFundamt
            {
                filter = new List<jsonFundamtTyp>
                {
                    new jsonFundamtTyp { typid = 10, bez = "Elektronik" },
                    new jsonFundamtTyp { typid = 11, bez = "Mobiltelefon", vorgaengertypid = 10 }
                }
            };
            // Type 11 names 10 as its predecessor, so loadTypen builds the path from the top:
            // Elektronik, then Mobiltelefon.
            var handy = Load<fundamtItem>(new jsonFundamtListItem { typid = 11, fundbuero = "Fundamt Linz", ort = "Linz" });
            handy.loadTypen(filter);
            var unknown = Load<fundamtItem>(new jsonFundamtListItem());
            unknown.loadTypen(filter);

            Assert.Equal(new[] { "Elektronik", "Mobiltelefon" }, handy.FundamtTyps.ConvertAll(t => t.Bezeichnung));
            Assert.Equal("Fundamt Linz, Linz", handy.SubTitle);
            // Without typid the item reads int.MinValue and gets an empty path.
            Assert.Equal(int.MinValue, unknown.TypId);
            Assert.Empty(unknown.FundamtTyps);
            // A filter type with no vorgaengertypid in the JSON reads int.MinValue, which marks it
            // as top level.
            Assert.Equal(int.MinValue, JsonConvert.DeserializeObject<jsonFundamtTyp>("{\"typid\":10}").vorgaengertypid);
        }

        [Fact]
        public void SearchHitShowsItsTextUntilTheListNamesItsTile()
        {
            var hit = Load<sucheItem>(new jsonSuche { bez = "Rathaus", text = "Öffnungszeiten" });
            var changed = new List<string>();
            ((INotifyPropertyChanged)hit).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Until it is set, the subtitle is the hit's text.
            Assert.Equal("Öffnungszeiten", hit.SubTitle);
            // Setting SubTitle overrides the text, is seen through itemBase too, and raises
            // PropertyChanged for SubTitle.
            hit.SubTitle = "Bürgerservice";
            Assert.Equal("Bürgerservice", hit.SubTitle);
            Assert.Equal("Bürgerservice", ((itemBase)hit).SubTitle);
            Assert.Contains("SubTitle", changed);
            // A search record without lat deserializes to NaN.
            Assert.True(double.IsNaN(JsonConvert.DeserializeObject<jsonSuche>("{\"bez\":\"x\"}").lat));
        }

        [Fact]
        public void RouteReadsCourseAndElevationSamplesAndTopicsCarryTheirNodes()
        {
            // Raw JSON checks the field mapping: polygon points carry lat, lng and title,
            // elevations may be integers or decimals, and route POIs take their title from bez.
            var json = JsonConvert.DeserializeObject<jsonRouteListItem>(
                "{\"bez\":\"Runde\",\"polygon\":[{\"lat\":48.3,\"lng\":14.3,\"title\":\"Start\"}],\"elevations\":[400,420.5],\"pois\":[{\"bez\":\"Aussicht\"}]}");
            var route = Load<routeItem>(json, false);
            var thema = Load<themaKatListItem>(new jsonThemaKatListItem
            {
                katid = "3",
                items = new List<jsonThemaKatListItem>
                {
                    new jsonThemaKatListItem { pois = new List<jsonPoiListItem> { new jsonPoiListItem() }, routes = new List<jsonRoutesListListItem> { new jsonRoutesListListItem() } }
                }
            });

            Assert.Equal((48.3, 14.3, "Start"), (route.polygon[0].Latitude, route.polygon[0].Longitude, route.polygon[0].Title));
            Assert.Equal(new[] { 400, 420.5 }, route.Elevations.ConvertAll(e => e.Elevation));
            Assert.Equal("Aussicht", route.pois[0].Title);
            // Nested topic entries keep their own POIs and routes.
            Assert.Single(thema.items[0].Pois);
            Assert.Single(thema.items[0].Routes);
        }
    }
}
