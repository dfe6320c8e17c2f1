namespace gem2go.data.json
{
    /// <summary>
    /// Server record of the facts about one photo: its address, caption, alternative text and
    /// copyright holder.
    /// </summary>
    public class jsonFotoInfo : jsonDataItem
    {
        public string foto { get; set; }
        public string bez { get; set; }
        public string altbez { get; set; }
        public string copyright { get; set; }
    }
}
