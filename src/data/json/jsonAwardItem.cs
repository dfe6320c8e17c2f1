namespace gem2go.data.json
{
    /// <summary>
    /// Server record of an award of a scavenger-hunt route: the points it needs, its picture,
    /// the text shown once it is reached and the info shown before.
    /// </summary>
    public class jsonAwardItem : jsonDataItem
    {
        public int routesonr { get; set; }
        public string info { get; set; }
    }
}
