namespace gem2go.data.json
{
    /// <summary>
    /// Server record of an official procedure: title, its category (typoonr, typobez), the link
    /// to its online form, and the logo and address of the service provider.
    /// </summary>
    public class jsonAmtswegeListItem : jsonDataItem
    {
        public int typoonr { get; set; }
        public string typobez { get; set; }
        public string providerlogo { get; set; }
        public string providerurl { get; set; }
    }
}
