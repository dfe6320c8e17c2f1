using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a notice-board category from the SOLNOREN document system, with the
    /// documents posted in it.
    /// </summary>
    public class jsonAmtstafelSolnorenListItem : jsonDataItem
    {
        public string typid { get; set; }
        public List<jsonAmtstafelSolnorenItem> amtstafeln { get; set; }
    }
}
