using System.Collections.Generic;
using gem2go.data.sql;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a funding programme: title, text, picture, file, the persons in charge
    /// and the form groups (each a formularItem whose formulare are the forms).
    /// </summary>
    public class jsonFoerderungListItem : jsonDataItem
    {
        public List<jsonPersonListItem> personen { get; set; }
        public List<formularItem> formulare { get; set; }
    }
}
