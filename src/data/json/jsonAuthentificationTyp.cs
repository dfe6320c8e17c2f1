namespace gem2go.data.json
{
    /// <summary>
    /// A visitor type or age group the visitor profile offers.
    /// </summary>
    public class jsonAuthentificationTyp : jsonDataItem
    {
        public int typid { get; set; }
    }
}
