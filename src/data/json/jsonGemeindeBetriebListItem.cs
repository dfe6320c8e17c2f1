using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side municipal business (Gemeindebetrieb): description, opening hours, address
    /// (adr…), contact person (kon…), the three persons in charge and the staff.
    /// </summary>
    public class jsonGemeindeBetriebListItem : jsonDataItem
    {
        public string konadress { get; set; }

        public jsonFuehrungsPersonListItem person1 { get; set; }
        public jsonFuehrungsPersonListItem person2 { get; set; }
        public jsonFuehrungsPersonListItem person3 { get; set; }
        public List<jsonFuehrungsPersonListItem> mitarbeiter { get; set; }
    }
}
