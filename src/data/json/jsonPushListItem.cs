using System;

namespace gem2go.data.json
{
    /// <summary>
    /// A tile whose messages can be subscribed to (an entry of
    /// jsonGemeindePushListItem.kacheldetail): the tile, its name and the server's function type
    /// id the subscription is kept under.
    /// </summary>
    public class jsonPushListItem : jsonDataItem
    {
        public Guid kachelgid { get; set; }
        public int funktiontypid { get; set; }
    }
}
