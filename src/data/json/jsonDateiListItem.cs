namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a file: its address, name, size as shown ("120 KB") and extension
    /// (".pdf").
    /// </summary>
    public class jsonDateiListItem : jsonDataItem
    {
        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateisize { get; set; }
        public string dateiextension { get; set; }
    }
}
