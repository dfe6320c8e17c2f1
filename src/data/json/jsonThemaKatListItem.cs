using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side topic (Thema) node: a category of the topic overview, whose items are the
    /// topic's nodes, each carrying the POIs and routes filed under it.
    /// </summary>
    public class jsonThemaKatListItem : jsonDataItem
    {
        public List<jsonThemaKatListItem> items { get; set; }
        public List<jsonPoiListItem> pois { get; set; }
        public List<jsonRoutesListListItem> routes { get; set; }
    }
}
