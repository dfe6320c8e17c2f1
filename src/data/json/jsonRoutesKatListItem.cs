using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side route category with its routes; also the topic entries a route lists under
    /// themen.
    /// </summary>
    public class jsonRoutesKatListItem : jsonDataItem
    {
        public string katid { get; set; }
        public string bez { get; set; }
        public string foto { get; set; }
        public string farbe { get; set; }
        public List<jsonRoutesListListItem> routes { get; set; }
    }
}
