using System.Collections.Generic;
using gem2go.data.sql;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of office hours: the place, its hours with their heading, and the
    /// consultation days of the persons listed under sprechtageheader.
    /// </summary>
    public class jsonsprechzeiten : jsonDataItem
    {
        public string headerzeiten { get; set; }
        public string sprechtageheader { get; set; }
        public List<Personal> personen { get; set; }
    }
}
