namespace gem2go.data.json
{
    /// <summary>
    /// Server-side search radius of the lost-and-found search, sent back as "typ".
    /// </summary>
    public class jsonFundamtUmkreis : jsonDataItem
    {
        public int typid { get; set; }
    }
}
