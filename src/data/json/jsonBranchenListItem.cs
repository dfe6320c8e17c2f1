namespace gem2go.data.json
{
    /// <summary>
    /// Server-side business sector (Branche) record.
    /// </summary>
    public class jsonBranchenListItem : jsonDataItem
    {
    }
}
