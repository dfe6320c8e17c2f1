namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a question and its answer. Both are format strings: {0} stands for the
    /// app title, {1} for the word for municipality or region.
    /// </summary>
    public class jsonFaqListItem : jsonDataItem
    {
    }
}
