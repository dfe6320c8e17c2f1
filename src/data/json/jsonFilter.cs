namespace gem2go.data.json
{
    /// <summary>
    /// One entry of a server-given filter list: the value to match and its display text. An
    /// empty value stands for "all".
    /// </summary>
    public class jsonFilter : jsonDataItem
    {
        public string value { get; set; }
    }
}
