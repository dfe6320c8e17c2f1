using System;
using gem2go.data.json;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// A push message: a row of the message list (title, date, picture), its detail page (date
    /// and text; a web link opens instead) and a card of the message centre (the tile's header,
    /// icon and colours, the message, a button to what it opens and one to dismiss it). The
    /// message centre also shows notices made on the device: a tile's new content (DataRecordId,
    /// the stored tile) and an app update (a web link alone).
    /// </summary>
    public class notificationItem : itemBase
    {
        private string _Bez;
        private string _Foto;

        /// <summary>
        /// When the message was sent; MinValue when the server gives no date.
        /// </summary>
        public DateTime Datum { get; set; } = DateTime.MinValue;

        public string Text { get; set; }
        public string ExternalLink { get; set; }

        /// <summary>
        /// The server's id of the message (setPushGelesen, setPushGeloescht); Empty for a notice
        /// made on the device.
        /// </summary>
        public Guid MsgId { get; set; }

        public Guid Kachelgid { get; set; }

        /// <summary>
        /// What the message opens; None when the server names no known function.
        /// </summary>
        public Gem2GoHttpConnection.Gem2GoFunktion KachelFunktion { get; set; }

        /// <summary>
        /// The stored tile whose new content the notice tells of; 0 for a message.
        /// </summary>
        public int DataRecordId { get; set; }

        public string Header { get; set; }
        public string HeaderInfo { get; set; }
        public string MenuIcon { get; set; }
        public Color BackgroundColor { get; set; } = Color.Transparent;
        public Color BorderColor { get; set; } = Color.Transparent;

        /// <summary>
        /// The item itself, the parameter of the card's buttons.
        /// </summary>
        public notificationItem Item
        {
            get { return this; }
        }

        /// <summary>
        /// Whether the card's buttons show: for a message (it has its id), a tile's new content
        /// or an update notice (a link), not for an empty card.
        /// </summary>
        public bool IsVisible
        {
            get { return MsgId != Guid.Empty || DataRecordId > 0 || !string.IsNullOrEmpty(ExternalLink); }
        }

        public bool HeaderInfosVisible
        {
            get { return !string.IsNullOrEmpty(HeaderInfo); }
        }

        public bool BezeichnungVisible
        {
            get { return !string.IsNullOrEmpty(Title); }
        }

        public bool DatumVisible
        {
            get { return !string.IsNullOrEmpty(SubTitle); }
        }

        public bool DetailTextVisible
        {
            get { return !string.IsNullOrEmpty(Text); }
        }

        protected override string getTitle()
        {
            return _Bez;
        }

        /// <summary>
        /// The date, as the detail page shows it (05.03.2021); none without a date.
        /// </summary>
        protected override string getSubTitle()
        {
            return Datum == DateTime.MinValue ? null : Datum.ToString("dd.MM.yyyy");
        }

        protected override string getImage()
        {
            return _Foto;
        }

        /// <summary>
        /// The list and the detail read send the same record; both forms take all of it, as the
        /// message centre's cards show the text too.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var notification = source as jsonNotificationListItem;
            if (notification == null)
                return false;

            _Bez = notification.bez;
            _Foto = notification.foto;
            Datum = notification.datum ?? DateTime.MinValue;
            Text = notification.text;
            ExternalLink = string.IsNullOrEmpty(notification.externallink) ? null : notification.externallink;
            MsgId = notification.msgid ?? Guid.Empty;
            Kachelgid = notification.kachelgid ?? Guid.Empty;

            Gem2GoHttpConnection.Gem2GoFunktion funktion;
            KachelFunktion = Enum.TryParse(notification.kachelfunktion, out funktion) && Enum.IsDefined(typeof(Gem2GoHttpConnection.Gem2GoFunktion), funktion)
                ? funktion : Gem2GoHttpConnection.Gem2GoFunktion.None;

            Header = notification.header;
            HeaderInfo = notification.headerinfo;
            MenuIcon = notification.menuicon;
            BackgroundColor = gemeindeKonfig.colorFromHex(notification.backgroundcolor);
            BorderColor = gemeindeKonfig.colorFromHex(notification.bordercolor);
            return true;
        }
    }
}
