/*
 * Builds list-row items for routes from json. Each row gets its name, picture, colour, map icon,
 * position, place name, course and topics. The row keeps its review list privately and uses it
 * only for HasRatings and RatingValue. The static loadList converts a whole json list, loading
 * each entry as a list item under the given municipality number. routesKatListItem calls loadList
 * and then gives its colour to every route whose json has none.
 */
using System.Collections.Generic;
using gem2go.data.json;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// A route as a list row of a route category or topic; tapping it opens the route detail.
    /// </summary>
    public class routesListListItem : itemBase
    {
        private List<ratingItem> ratings;

        public string bez { get; set; }
        public string foto { get; set; }
        public string MapIcon { get; set; }
        public string MapIconDesc { get; set; }
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
        public string ortname { get; set; }
        public int themaReihung { get; set; }
        public List<routesKatListItem> Themen { get; set; }
        public List<jsonRouteListItem.polygonPoint> polygon { get; set; }

        /// <summary>
        /// The circle colour of the list image: the route's own, else its category's.
        /// </summary>
        public Color Farbe { get; set; } = Color.Transparent;

        public bool HasRatings
        {
            // Returns false both for a null list, where the route can't be reviewed, and for an
            // empty one.
            get { return ratings != null && ratings.Count > 0; }
        }

        public string RatingValue
        {
            get { return ratingItem.getRatingValue(ratings); }
        }

        protected override string getTitle()
        {
            return bez;
        }

        protected override string getSubTitle()
        {
            return ortname;
        }

        protected override string getImage()
        {
            return foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonRoutesListListItem;
            if (json == null)
                return false;
            bez = json.bez;
            foto = json.foto;
            // Only a non-empty colour string replaces the Transparent default. That leaves Farbe
            // open for the category to fill in afterwards.
            if (!string.IsNullOrEmpty(json.farbe))
                Farbe = Color.FromHex(json.farbe);
            MapIcon = json.mapicon;
            MapIconDesc = json.mapicondesc;
            Latitude = json.lat;
            Longitude = json.lng;
            ortname = json.ortname;
            themaReihung = json.themareihung;
            polygon = json.polygon;
            ratings = ratingItem.loadList(Gnr, json.ratings);
            // Reset first, so a reload without topics leaves null instead of the previous list.
            Themen = null;
            if (json.themen != null)
            {
                Themen = new List<routesKatListItem>();
                foreach (var thema in json.themen)
                {
                    var item = new routesKatListItem();
                    // Each topic is loaded as a list entry through routesKatListItem, which
                    // converts any routes the topic's json carries through loadList.
                    item.loadFromJson(Gnr, true, thema);
                    Themen.Add(item);
                }
            }
            return true;
        }

        /// <summary>
        /// The routes of a category or topic as items; null stays null.
        /// </summary>
        internal static List<routesListListItem> loadList(int gnr, List<jsonRoutesListListItem> routes)
        {
            if (routes == null)
                return null;
            var list = new List<routesListListItem>();
            foreach (var json in routes)
            {
                var item = new routesListListItem();
                // No element is skipped, so the result has the same count and order as the input.
                // routesKatListItem depends on this when it pairs routes[i] with json.routes[i].
                item.loadFromJson(gnr, true, json);
                list.Add(item);
            }
            return list;
        }
    }
}
