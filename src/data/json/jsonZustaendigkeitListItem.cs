using System.Collections.Generic;
using gem2go.data.sql;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a responsibility (what the office handles): text, file, the staff in
    /// charge, funding programmes, further objects and grouped forms. An entry of foerderungen
    /// or objekts is the same record with bez and objekttyp (a web address or the type of the
    /// object it opens).
    /// </summary>
    public class jsonZustaendigkeitListItem : jsonDataItem
    {
        public string objekttyp { get; set; }

        public List<jsonPersonListItem> personen { get; set; }
        public List<jsonZustaendigkeitListItem> foerderungen { get; set; }
        public List<jsonZustaendigkeitListItem> objekts { get; set; }

        /// <summary>
        /// Form groups, each with its forms in formulare.
        /// </summary>
        public List<formularItem> formulare { get; set; }
    }
}
