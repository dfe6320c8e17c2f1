using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a scavenger-hunt tile: its help text and the hunt routes it offers.
    /// </summary>
    public class jsonSchnitzeljagd : jsonDataItem
    {
        public string helptext { get; set; }
        public List<jsonRouteListItem> routes { get; set; } = new List<jsonRouteListItem>();
    }
}
