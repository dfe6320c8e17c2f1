namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a glossary entry: term, explanation (HTML), picture and a web link.
    /// </summary>
    public class jsonGlossar : jsonDataItem
    {
        public string bez { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public string link { get; set; }
    }
}
