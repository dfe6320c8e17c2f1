namespace gem2go.data.json
{
    /// <summary>
    /// Server-side category (typo) an object is filed under: the notice-board categories of a
    /// notice and the subjects an enquiry can be sent about (GETTYPO with katid).
    /// </summary>
    public class jsonTypoListItem : jsonDataItem
    {
    }
}
