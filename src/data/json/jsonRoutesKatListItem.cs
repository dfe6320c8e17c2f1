using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side route category with its routes; also the topic entries a route lists under
    /// themen.
    /// </summary>
    public class jsonRoutesKatListItem : jsonDataItem
    {
        public List<jsonRoutesListListItem> routes { get; set; }
    }
}
