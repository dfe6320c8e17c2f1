using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side route list entry (the routes of a route category or topic).
    /// </summary>
    public class jsonRoutesListListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string foto { get; set; }
        public string farbe { get; set; }
        public string mapicon { get; set; }
        public string mapicondesc { get; set; }
        public double lat { get; set; } = double.NaN;
        public double lng { get; set; } = double.NaN;

        /// <summary>
        /// The municipality number and name of the route's place (municipality filter of shells).
        /// </summary>
        public int gnr { get; set; }
        public string ortname { get; set; }

        public int themareihung { get; set; }
        public List<jsonRoutesKatListItem> themen { get; set; }
        public List<jsonRouteListItem.polygonPoint> polygon { get; set; }

        /// <summary>
        /// Reviews; null when the route can't be reviewed.
        /// </summary>
        public List<jsonRating> ratings { get; set; }
    }
}
