namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a file: its address, name, size as shown ("120 KB") and extension
    /// (".pdf").
    /// </summary>
    public class jsonDateiListItem : jsonDataItem
    {
    }
}
