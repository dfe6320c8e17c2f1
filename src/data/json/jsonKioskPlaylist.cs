using System.Collections.Generic;
using gem2go.data.sql;
using Xamarin.Forms;

namespace gem2go.data.json
{
    /// <summary>
    /// One playlist of a kiosk: its timelines, played one after the other, and the background
    /// picture the panes sit on (none: the panes are black), with the colour shown behind it.
    /// </summary>
    public class jsonKioskPlaylist : jsonDataItem
    {
        public List<jsonKioskTimeline> timeline { get; set; }
        public string hintergrundfoto { get; set; }

        /// <summary>
        /// The colour behind the background picture, as hex text; empty for none.
        /// </summary>
        public string hintergrundfarbe { get; set; }

        /// <summary>
        /// The colour of hintergrundfarbe; Transparent when it is not set.
        /// </summary>
        public Color getColor()
        {
            return gemeindeKonfig.colorFromHex(hintergrundfarbe);
        }
    }
}
