using System.Collections.Generic;
using Newtonsoft.Json;

namespace gem2go.data.json
{
    /// <summary>
    /// A kiosk display as the server sends it (once_DetailKiosk, by the kiosk's number): how long
    /// the app waits idle before the kiosk starts (inactivityTime, in seconds), its playlists and
    /// the overlay picture it shows every overlayTimeout ticks (0: no overlay), full screen over
    /// the start picture and the municipality's name, or alone.
    /// </summary>
    public class jsonKiosk : jsonDataItem
    {
        private int? _nextOverlayTimeout;

        public int inactivityTime { get; set; }
        public List<jsonKioskPlaylist> playlist { get; set; }
        public int overlayTimeout { get; set; }
        public string overlayFoto { get; set; }
        public bool fullscreenOverlay { get; set; }

        /// <summary>
        /// The ticks left until the overlay shows; the kiosk view counts it down and sets it back
        /// to overlayTimeout after the overlay. Until then it is overlayTimeout, so that the first
        /// overlay comes after a full period.
        /// </summary>
        [JsonIgnore]
        public int nextOverlayTimeout
        {
            get { return _nextOverlayTimeout ?? overlayTimeout; }
            set { _nextOverlayTimeout = value; }
        }
    }
}
