using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of the awards of the scavenger hunts: every award, and the routes they can
    /// be filtered by (routesonr 0: all routes).
    /// </summary>
    public class jsonAward : jsonDataItem
    {
        public List<jsonAwardItem> awards { get; set; } = new List<jsonAwardItem>();
        public List<jsonAwardFilter> filter { get; set; } = new List<jsonAwardFilter>();
    }
}
