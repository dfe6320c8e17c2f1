using System;
using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of an election, of a polling district's result, or of the reference
    /// election they are compared with: turnout counts (null where not known), the parties'
    /// results, the reference election and the polling districts.
    /// </summary>
    public class jsonWahlListItem : jsonDataItem
    {
        /// <summary>
        /// A party's result: its votes and seats (null where not known).
        /// </summary>
        public class jsonErgebnis : jsonDataItem
        {
            public int? stimmen { get; set; }
            public int? mandate { get; set; }
        }

        /// <summary>
        /// A polling district of the election.
        /// </summary>
        public class jsonSprengel : jsonDataItem
        {
        }

        public DateTime? datum { get; set; }
        public int? berechtigt { get; set; }
        public int? abgegeben { get; set; }
        public int? gueltig { get; set; }
        public int? ungueltig { get; set; }
        public int? wahlkarten { get; set; }
        public int? fremdwahlkarten { get; set; }
        public List<jsonErgebnis> ergebniss { get; set; }
        public List<jsonWahlListItem> refwahl { get; set; }
        public List<jsonSprengel> sprengeln { get; set; }
    }
}
