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
        public string bez { get; set; }
        public string kurztext { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public DateTime? aushangvon { get; set; }
        public DateTime? aushangbis { get; set; }
        public List<jsonTypoListItem> typolist { get; set; }

        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateisize { get; set; }
        public string dateiextension { get; set; }
    }
}
