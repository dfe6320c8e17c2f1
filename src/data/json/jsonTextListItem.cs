namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a text page: title and text (HTML, or for the connection search of newer
    /// interface versions a page address).
    /// </summary>
    public class jsonTextListItem : jsonDataItem
    {
    }
}
