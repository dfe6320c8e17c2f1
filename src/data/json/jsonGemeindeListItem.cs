using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// One municipality of the list the server sends (getGemeindeListe): number, name, postcode,
    /// federal state, position, the services it offers and its neighbours' numbers.
    /// </summary>
    public class jsonGemeindeListItem : jsonDataItem
    {
        public int blnr { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public bool hasapp { get; set; }
        public bool hasamtswege { get; set; }
        public bool hasmapfinder { get; set; }
        public string favimage { get; set; }
        public List<int> nachbarn { get; set; }
    }
}
