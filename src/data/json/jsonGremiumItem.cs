using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a committee: name, text, picture, its officers and, per member group
    /// (members, substitutes, advisers), the type id their list is requested with and the
    /// group's heading.
    /// </summary>
    public class jsonGremiumItem : jsonDataItem
    {
        public List<jsonPersonListItem> obmann { get; set; }
        public List<jsonPersonListItem> obmannstv { get; set; }
        public List<jsonPersonListItem> schriftfuehrer { get; set; }

        public int mitgliedertypid { get; set; }
        public int ersatzmitgliedertypid { get; set; }
        public int beratendemitgliedertypid { get; set; }

        public string mitgliederbez { get; set; }
        public string mitgliederersatzbez { get; set; }
        public string beratendemitgliederbez { get; set; }
    }
}
