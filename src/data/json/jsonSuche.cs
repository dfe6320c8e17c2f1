namespace gem2go.data.json
{
    /// <summary>
    /// Server-side hit of the full-text search ("suche") and of the map search ("suchekarte").
    /// </summary>
    public class jsonSuche : jsonDataItem
    {
        public string bez { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public string mapicon { get; set; }
        public string mapicondesc { get; set; }

        /// <summary>
        /// Position of the hit; NaN when it has none.
        /// </summary>
        public double lat { get; set; } = double.NaN;
        public double lng { get; set; } = double.NaN;

        /// <summary>
        /// The app link the hit opens; empty for a hit that stands for a whole tile (kachelid).
        /// </summary>
        public string link { get; set; }
        public int kachelid { get; set; }
    }
}
