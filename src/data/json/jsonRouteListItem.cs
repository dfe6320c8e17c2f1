using System.Collections.Generic;
using Newtonsoft.Json;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side route detail record (route detail and scavenger-hunt detail, and the routes of
    /// a hunt list): route facts, course, elevation profile, stations and reviews.
    /// </summary>
    public class jsonRouteListItem : jsonDataItem
    {
        /// <summary>
        /// One point of a route's course; points with a title are shown as route pins.
        /// </summary>
        public class polygonPoint
        {
            [JsonProperty("lat")]
            public double Latitude { get; set; } = double.NaN;

            [JsonProperty("lng")]
            public double Longitude { get; set; } = double.NaN;

            public string Title { get; set; }
        }

        public string startort { get; set; }
        public string destination { get; set; }

        /// <summary>
        /// Length in km, duration in h, highest and lowest point in m, as the server writes them.
        /// </summary>
        public string length { get; set; }
        public string time { get; set; }
        public string highest { get; set; }
        public string lowest { get; set; }

        /// <summary>
        /// Difficulty type 722 (very easy) to 726 (very hard).
        /// </summary>
        public int difficulttypid { get; set; }

        /// <summary>
        /// Shares of asphalt, gravel and forest/meadow paths in percent.
        /// </summary>
        public int asphaltpahts { get; set; }
        public int garvalpaths { get; set; }
        public int wildpaths { get; set; }

        public bool beschilderung { get; set; }
        public bool familyfriendly { get; set; }
        public bool kinderwagentauglich { get; set; }

        public List<polygonPoint> polygon { get; set; }

        /// <summary>
        /// Elevation samples in m, evenly spaced along the route.
        /// </summary>
        public List<double> elevations { get; set; }

        public List<jsonPoiListItem> pois { get; set; }

        /// <summary>
        /// Reviews; null when the route can't be reviewed.
        /// </summary>
        public List<jsonRating> ratings { get; set; }

        /// <summary>
        /// The type of a scavenger hunt route (6991 to 6993 are scavenger hunts) and
        /// whether the user may start it over.
        /// </summary>
        public int schnitzeljagdtyp { get; set; }
        public bool schnitzeljagdneustarterlaubt { get; set; }
    }
}
