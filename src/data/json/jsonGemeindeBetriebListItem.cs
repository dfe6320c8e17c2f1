using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side municipal business (Gemeindebetrieb): description, opening hours, address
    /// (adr…), contact person (kon…), the three persons in charge and the staff.
    /// </summary>
    public class jsonGemeindeBetriebListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string foto { get; set; }
        public string mapicon { get; set; }
        public string mapicondesc { get; set; }
        public double lat { get; set; } = double.NaN;
        public double lng { get; set; } = double.NaN;

        public string text { get; set; }
        public string oeffnungszeiten { get; set; }
        public string oeffnungszeitenue { get; set; }

        /// <summary>
        /// Open right now (true), closed (false), or no status known (null).
        /// </summary>
        public bool? geoeffnet { get; set; }

        public string zeiten { get; set; }
        public string vorhtml { get; set; }

        public string adrstrasse { get; set; }
        public string adrhnr { get; set; }
        public string adrplz { get; set; }
        public string adrort { get; set; }
        public string adrtel1 { get; set; }
        public string adrtel2 { get; set; }
        public string adremail { get; set; }
        public string adrlink { get; set; }
        public string adrlinkbez { get; set; }

        public string kontitel { get; set; }
        public string konvorname { get; set; }
        public string konnachname { get; set; }
        public string konhtitel { get; set; }
        public string kontel1 { get; set; }
        public string konemail { get; set; }
        public string konadress { get; set; }

        public jsonFuehrungsPersonListItem person1 { get; set; }
        public jsonFuehrungsPersonListItem person2 { get; set; }
        public jsonFuehrungsPersonListItem person3 { get; set; }
        public List<jsonFuehrungsPersonListItem> mitarbeiter { get; set; }
    }
}
