using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side POI category with its POIs; also the topic (Thema) entries a POI lists under
    /// themen.
    /// </summary>
    public class jsonPoiKatListItem : jsonDataItem
    {
        public List<jsonPoiListItem> pois { get; set; }
    }
}
