namespace gem2go.data.json
{
    /// <summary>
    /// Server record of the facts about one photo: its address, caption, alternative text and
    /// copyright holder.
    /// </summary>
    public class jsonFotoInfo : jsonDataItem
    {
        public string copyright { get; set; }
    }
}
