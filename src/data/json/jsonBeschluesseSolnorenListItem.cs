using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server answer for the council decisions: all decisions with the two filter lists, by
    /// committee (art) and by year.
    /// </summary>
    public class jsonBeschluesseSolnorenListItem : jsonDataItem
    {
        public List<jsonBeschluesseSolnorenItem> beschluesse { get; set; }
        public List<jsonFilter> filterart { get; set; }
        public List<jsonFilter> filteryear { get; set; }
    }
}
