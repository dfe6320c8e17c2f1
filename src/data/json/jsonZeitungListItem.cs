using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a newspaper issue: title, cover picture, date and the file,
    /// which the app opens directly.
    /// </summary>
    public class jsonZeitungListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string foto { get; set; }
        public DateTime? datum { get; set; }
        public string datei { get; set; }
    }
}
