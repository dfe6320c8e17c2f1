namespace gem2go.data.json
{
    /// <summary>
    /// Server-side emergency number (Notruf): name, number, web address and description.
    /// </summary>
    public class jsonNotrufListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string tel { get; set; }
        public string web { get; set; }
        public string text { get; set; }
    }
}
