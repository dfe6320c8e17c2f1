using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of meeting minutes: title, date (or only the year), text, picture and
    /// file.
    /// </summary>
    public class jsonSitzungsprotokollListItem : jsonDataItem
    {
        public DateTime? datum { get; set; }
        public int? jahr { get; set; }
    }
}
