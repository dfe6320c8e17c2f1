namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a beacon: its name, picture and colour, the beacon's instance id and the
    /// distance (m) within which it counts as found, a web link and the app link of the object
    /// it opens.
    /// </summary>
    public class jsonBeacon : jsonDataItem
    {
        public string instanceid { get; set; }
        public double distance { get; set; }

        /// <summary>
        /// "detailview?category=Funktion&amp;onr=N…" of the object a found beacon opens.
        /// </summary>
        public string objektlinkurl { get; set; }
    }
}
