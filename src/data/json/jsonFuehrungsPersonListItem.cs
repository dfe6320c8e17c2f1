using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a role held by a person (executive, committee member): the function
    /// and the person records holding it.
    /// </summary>
    public class jsonFuehrungsPersonListItem : jsonDataItem
    {
        public string funktion { get; set; }
        public List<jsonPersonListItem> person { get; set; }
    }
}
