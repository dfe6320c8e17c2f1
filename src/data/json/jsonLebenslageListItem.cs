namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a life-situation guide or one of its pages: title and text (HTML whose
    /// links "#category=lebenslage…" lead to further pages).
    /// </summary>
    public class jsonLebenslageListItem : jsonDataItem
    {
    }
}
