namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a glossary entry: term, explanation (HTML), picture and a web link.
    /// </summary>
    public class jsonGlossar : jsonDataItem
    {
        public string link { get; set; }
    }
}
