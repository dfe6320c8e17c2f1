using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a press release: title, text, picture, date and file.
    /// </summary>
    public class jsonPresseinfoListItem : jsonDataItem
    {
        public DateTime? datum { get; set; }
    }
}
