namespace gem2go.data.json
{
    /// <summary>
    /// A route the awards can be filtered by (routesonr 0: all routes).
    /// </summary>
    public class jsonAwardFilter : jsonDataItem
    {
        public int routesonr { get; set; }
    }
}
