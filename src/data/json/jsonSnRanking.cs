namespace gem2go.data.json
{
    /// <summary>
    /// Server record of one player of a scavenger-hunt ranking, in rank order: place, nickname,
    /// e-mail (to find the player's own row) and points.
    /// </summary>
    public class jsonSnRanking : jsonDataItem
    {
        public int rang { get; set; }
        public string nickname { get; set; }
    }
}
