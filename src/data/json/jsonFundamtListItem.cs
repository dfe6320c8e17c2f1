namespace gem2go.data.json
{
    /// <summary>
    /// Server-side found object with the lost-and-found office that keeps it.
    /// </summary>
    public class jsonFundamtListItem : jsonDataItem
    {
        /// <summary>
        /// The object's (sub)category, a typid of jsonFundamt.filter; null when it has none.
        /// </summary>
        public int? typid { get; set; }

        public string fundbuero { get; set; }
        public string fax { get; set; }
        public string providerlogourl { get; set; }
    }
}
