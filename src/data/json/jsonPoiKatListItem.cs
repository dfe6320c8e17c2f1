using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side POI category with its POIs; also the topic (Thema) entries a POI lists under
    /// themen.
    /// </summary>
    public class jsonPoiKatListItem : jsonDataItem
    {
        public string katid { get; set; }
        public string bez { get; set; }
        public string foto { get; set; }
        public string farbe { get; set; }
        public List<jsonPoiListItem> pois { get; set; }
    }
}
