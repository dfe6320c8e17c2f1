namespace gem2go.data.json
{
    /// <summary>
    /// Server-side category of found objects; a sub-category names its parent in
    /// vorgaengertypid, a top-level category has Int32.MinValue there.
    /// </summary>
    public class jsonFundamtTyp : jsonDataItem
    {
        public int typid { get; set; }
        public int vorgaengertypid { get; set; } = int.MinValue;
    }
}
