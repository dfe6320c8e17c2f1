namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a web link: title, address and picture.
    /// </summary>
    public class jsonLinkListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string url { get; set; }
        public string foto { get; set; }
    }
}
