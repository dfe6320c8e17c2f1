using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of the photos one municipality (onrgnr) uses, for the photo credits.
    /// </summary>
    public class jsonGemeindeFotos : jsonDataItem
    {
        public List<jsonFotoInfo> fotos { get; set; }
    }
}
