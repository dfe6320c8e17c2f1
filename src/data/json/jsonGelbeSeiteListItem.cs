namespace gem2go.data.json
{
    /// <summary>
    /// Server-side list item for a directory entry, adding the two flags that decide whether
    /// calendar dates and events are fetched.
    /// </summary>
    public class jsonGelbeSeiteListItem : jsonDataItem
    {
        public bool? showkalendar { get; set; }
        public bool? showva { get; set; }
    }
}
