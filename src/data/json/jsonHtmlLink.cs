namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a web page the app shows inside itself.
    /// </summary>
    public class jsonHtmlLink : jsonDataItem
    {
    }
}
