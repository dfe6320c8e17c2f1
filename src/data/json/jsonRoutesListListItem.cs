using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side route list entry (the routes of a route category or topic).
    /// </summary>
    public class jsonRoutesListListItem : jsonDataItem
    {
        public int themareihung { get; set; }
        public List<jsonRoutesKatListItem> themen { get; set; }
        public List<jsonRouteListItem.polygonPoint> polygon { get; set; }

        /// <summary>
        /// Reviews; null when the route can't be reviewed.
        /// </summary>
        public List<jsonRating> ratings { get; set; }
    }
}
