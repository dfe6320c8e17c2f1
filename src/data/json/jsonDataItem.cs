namespace gem2go.data.json
{
    /// <summary>
    /// Base of every record the content server sends: the object number and the object's
    /// municipality number, as strings the way they travel in links and request parameters.
    /// </summary>
    public class jsonDataItem
    {
        public string onr { get; set; }
        public string onrgnr { get; set; }

        public int onrAsInt
        {
            get { return sql.itemBase.parseNumber(onr); }
        }

        public int onrGnrAsInt
        {
            get { return sql.itemBase.parseNumber(onrgnr); }
        }
    }
}
