using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of an archive entry: title, text, picture, date and file.
    /// </summary>
    public class jsonArchivListItem : jsonDataItem
    {
        public DateTime? datum { get; set; }
    }
}
