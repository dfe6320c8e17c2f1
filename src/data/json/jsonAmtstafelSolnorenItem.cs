using System.Collections.Generic;
using gem2go.data.sql;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a notice-board document from the SOLNOREN document system. Dates come
    /// as display text.
    /// </summary>
    public class jsonAmtstafelSolnorenItem : jsonDataItem
    {
        public string dokumentid { get; set; }
        public string bezeichnung { get; set; }
        public int nr { get; set; }
        public string datum { get; set; }
        public string datumvon { get; set; }
        public string datumbis { get; set; }
        public string abteilung { get; set; }
        public string dateityp { get; set; }
        public List<SolnorenAnhaenge> anhaenge { get; set; }
    }
}
