using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of meeting minutes: title, date (or only the year), text, picture and
    /// file.
    /// </summary>
    public class jsonSitzungsprotokollListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public DateTime? datum { get; set; }
        public int? jahr { get; set; }

        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateisize { get; set; }
        public string dateiextension { get; set; }
    }
}
