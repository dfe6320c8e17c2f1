namespace gem2go.data.json
{
    /// <summary>
    /// Server record of an extra page: title, text (HTML) and picture.
    /// </summary>
    public class jsonZusatzseiteListItem : jsonDataItem
    {
    }
}
