/*
 * Turns one route json record into the detail item. Plain facts are copied as they come, and each
 * elevation value becomes one chart sample. The nested station and review lists become items
 * through poiItem.loadList and ratingItem.loadList, under this item's Gnr. RatingValue is worked
 * out from Ratings on every read, so it always matches the list currently set. MapIcon and
 * MapIconDesc raise change notifications, so bound views see a new icon when it is replaced.
 */
using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A route's detail page: facts, course, elevation profile, stations (POIs) and reviews.
    /// </summary>
    public class routeItem : itemBase
    {
        /// <summary>
        /// One sample of the elevation chart: the height in m and its position along the route
        /// (Resolution, set by the chart in m or km).
        /// </summary>
        public class elevationPoint
        {
            public double Elevation { get; set; }
            /// <summary>
            /// loadJsonData leaves this at 0 for every sample, because it fills only Elevation.
            /// </summary>
            public double Resolution { get; set; }
        }

        private string _MapIcon;
        private string _MapIconDesc;

        public string bez { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        /// <summary>
        /// These are NaN only until a load, since loadJsonData always assigns lat and lng. The NaN
        /// default keeps an unloaded item from reading as the real position 0,0.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
        public string startort { get; set; }
        public string destination { get; set; }
        public string strasse { get; set; }
        public string hnr { get; set; }
        public string plz { get; set; }
        public string ort { get; set; }
        public string length { get; set; }
        public string time { get; set; }
        public string highest { get; set; }
        public string lowest { get; set; }
        public int difficulttypid { get; set; }
        public int asphaltpahts { get; set; }
        public int garvalpaths { get; set; }
        public int wildpaths { get; set; }
        public bool beschilderung { get; set; }
        public bool familyfriendly { get; set; }
        public bool kinderwagentauglich { get; set; }
        public List<jsonRouteListItem.polygonPoint> polygon { get; set; }
        public List<elevationPoint> Elevations { get; set; }
        public List<poiItem> pois { get; set; }

        /// <summary>
        /// Reviews; null when the route can't be reviewed.
        /// </summary>
        public List<ratingItem> Ratings { get; set; }

        /// <summary>
        /// The map icon; the detail page keeps the icon of the list entry it came from.
        /// </summary>
        public string MapIcon
        {
            get { return _MapIcon; }
            set { _MapIcon = value; OnPropertyChanged(); }
        }

        public string MapIconDesc
        {
            get { return _MapIconDesc; }
            set { _MapIconDesc = value; OnPropertyChanged(); }
        }

        public string RatingValue
        {
            // This is computed on each read. For example, reviews of 3, 4 and 4 stars average
            // 3.666…, which the 0.0 format rounds to 3.7.
            get { return ratingItem.getRatingValue(Ratings); }
        }

        protected override string getTitle()
        {
            return bez;
        }

        protected override string getSubTitle()
        {
            return startort;
        }

        protected override string getImage()
        {
            return foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonRouteListItem;
            if (json == null)
                return false;
            bez = json.bez;
            text = json.text;
            foto = json.foto;
            // Assigned through the property, so a reload on a bound item raises PropertyChanged
            // for the icon.
            MapIcon = json.mapicon;
            MapIconDesc = json.mapicondesc;
            Latitude = json.lat;
            Longitude = json.lng;
            startort = json.startort;
            destination = json.destination;
            strasse = json.strasse;
            hnr = json.hnr;
            plz = json.plz;
            ort = json.ort;
            length = json.length;
            time = json.time;
            highest = json.highest;
            lowest = json.lowest;
            difficulttypid = json.difficulttypid;
            asphaltpahts = json.asphaltpahts;
            garvalpaths = json.garvalpaths;
            wildpaths = json.wildpaths;
            beschilderung = json.beschilderung;
            familyfriendly = json.familyfriendly;
            kinderwagentauglich = json.kinderwagentauglich;
            polygon = json.polygon;
            // Reset first, so a reload whose record has no elevations clears the earlier chart
            // instead of keeping it.
            Elevations = null;
            if (json.elevations != null)
            {
                Elevations = new List<elevationPoint>();
                // One sample per height, in the server's order. Heights 200, 210 and 205 give
                // three samples, each with Resolution 0.
                foreach (double elevation in json.elevations)
                    Elevations.Add(new elevationPoint { Elevation = elevation });
            }
            // The stations are loaded under this item's Gnr, so they belong to the same
            // municipality as the route.
            pois = poiItem.loadList(Gnr, json.pois);
            // This stays null when the record carries no review list. RatingValue then yields an
            // empty string, the same as for an empty list.
            Ratings = ratingItem.loadList(Gnr, json.ratings);
            return true;
        }
    }
}
