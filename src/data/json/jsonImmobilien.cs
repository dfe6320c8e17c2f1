using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server answer of the property market (Immobilien): the offers and the kinds (Art) and
    /// types (Typ) they are filtered by.
    /// </summary>
    public class jsonImmobilien : jsonDataItem
    {
        /// <summary>
        /// One property offer of an outside provider.
        /// </summary>
        public class immobilie : jsonDataItem
        {
            public string beschreibung { get; set; }
            public string bildurl { get; set; }
            public string detailurl { get; set; }
            public int arttypid { get; set; }
            public int typtypid { get; set; }
            public double anzahlzimmer { get; set; }
            public string flaeche { get; set; }
            public double kaufpreis { get; set; }
            public string kaufpreis_qm { get; set; }
            public string mietpreis { get; set; }
            public string objektart { get; set; }
            public string providername { get; set; }
            public string providerurl { get; set; }
            public string providerlogourl { get; set; }
        }

        /// <summary>
        /// A kind or type of offer: its id and name.
        /// </summary>
        public class typ
        {
            public int typid { get; set; }
            public string bez { get; set; }
        }

        public List<immobilie> immobilien { get; set; }
        public List<typ> filterart { get; set; }
        public List<typ> filtertyp { get; set; }
    }
}
