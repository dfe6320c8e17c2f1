using System;

namespace gem2go.data.json
{
    /// <summary>
    /// A push message the device got (NotificationListView and its detail read, the message
    /// centre): title, date, text, picture, web link, its message id (setPushGelesen and
    /// setPushGeloescht name it) and the tile it belongs to, with what the message centre's card
    /// shows of that tile (header, icon and colours as hex text) and the function it opens.
    /// </summary>
    public class jsonNotificationListItem : jsonDataItem
    {
        public DateTime? datum { get; set; }
        public Guid? msgid { get; set; }
        public Guid? kachelgid { get; set; }

        /// <summary>
        /// The name of the Gem2GoFunktion the message opens.
        /// </summary>
        public string kachelfunktion { get; set; }

        public string header { get; set; }
        public string headerinfo { get; set; }
        public string menuicon { get; set; }
        public string backgroundcolor { get; set; }
        public string bordercolor { get; set; }
    }
}
