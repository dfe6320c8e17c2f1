using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a newspaper issue: title, cover picture, date and the file,
    /// which the app opens directly.
    /// </summary>
    public class jsonZeitungListItem : jsonDataItem
    {
        public DateTime? datum { get; set; }
    }
}
