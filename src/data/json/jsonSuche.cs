namespace gem2go.data.json
{
    /// <summary>
    /// Server-side hit of the full-text search ("suche") and of the map search ("suchekarte").
    /// </summary>
    public class jsonSuche : jsonDataItem
    {
        /// <summary>
        /// The app link the hit opens; empty for a hit that stands for a whole tile (kachelid).
        /// </summary>
        public string link { get; set; }
        public int kachelid { get; set; }
    }
}
