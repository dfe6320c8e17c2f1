namespace gem2go.data.json
{
    /// <summary>
    /// Server-side emergency number (Notruf): name, number, web address and description.
    /// </summary>
    public class jsonNotrufListItem : jsonDataItem
    {
        public string web { get; set; }
    }
}
