using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// A municipality's tiles with messages to subscribe to (getgemeindepush).
    /// </summary>
    public class jsonGemeindePushListItem : jsonDataItem
    {
        public List<jsonPushListItem> kacheldetail { get; set; }
    }
}
