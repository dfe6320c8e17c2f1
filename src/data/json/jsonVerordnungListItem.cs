using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a regulation: title, date, text, picture and file.
    /// </summary>
    public class jsonVerordnungListItem : jsonDataItem
    {
        public DateTime? datum { get; set; }
    }
}
