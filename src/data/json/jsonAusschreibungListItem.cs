using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a tender: title, date, text, picture and file.
    /// </summary>
    public class jsonAusschreibungListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public DateTime? datum { get; set; }

        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateisize { get; set; }
        public string dateiextension { get; set; }
    }
}
