using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a tender: title, date, text, picture and file.
    /// </summary>
    public class jsonAusschreibungListItem : jsonDataItem
    {
        public DateTime? datum { get; set; }
    }
}
