using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of the visitor profile's choices: the visitor types and the age groups.
    /// </summary>
    public class jsonUserAuthentification : jsonDataItem
    {
        public List<jsonAuthentificationTyp> usertyps { get; set; }
        public List<jsonAuthentificationTyp> userages { get; set; } = new List<jsonAuthentificationTyp>();
    }
}
