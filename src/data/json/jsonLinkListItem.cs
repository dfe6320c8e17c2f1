namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a web link: title, address and picture.
    /// </summary>
    public class jsonLinkListItem : jsonDataItem
    {
    }
}
