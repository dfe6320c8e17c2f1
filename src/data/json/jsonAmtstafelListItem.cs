using System;
using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a notice-board posting: title, short and full text, picture, file,
    /// posting period and the categories it belongs to.
    /// </summary>
    public class jsonAmtstafelListItem : jsonDataItem
    {
        public string kurztext { get; set; }
        public DateTime? aushangvon { get; set; }
        public DateTime? aushangbis { get; set; }
        public List<jsonTypoListItem> typolist { get; set; }
    }
}
