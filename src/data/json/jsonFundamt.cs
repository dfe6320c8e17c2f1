using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server answer of the lost-and-found office (Fundamt) for one search radius: the found
    /// objects, the category tree they are filtered by, the radii on offer and a notice text.
    /// </summary>
    public class jsonFundamt : jsonDataItem
    {
        public List<jsonFundamtListItem> fundamt { get; set; }
        public List<jsonFundamtTyp> filter { get; set; }
        public List<jsonFundamtUmkreis> umkreis { get; set; }
        public string meldungstext { get; set; }
    }
}
