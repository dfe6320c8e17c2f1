using System;

namespace gem2go.data.json
{
    /// <summary>
    /// A municipality's configuration as the server sends it (getGmdKonfig): names, domain,
    /// start page, position, the services it has and its colours.
    /// </summary>
    public class jsonGmdKonfig : jsonDataItem
    {
        /// <summary>
        /// A group of tiles by its function type id; the id is the number of the tile's
        /// Gem2GoFunktion.
        /// </summary>
        public class KachelGruppeItem
        {
            public int funktiontypid { get; set; }

            /// <summary>
            /// The function of funktiontypid, None for an unknown id.
            /// </summary>
            public Gem2GoHttpConnection.Gem2GoFunktion getFunktion
            {
                get
                {
                    return Enum.IsDefined(typeof(Gem2GoHttpConnection.Gem2GoFunktion), funktiontypid)
                        ? (Gem2GoHttpConnection.Gem2GoFunktion)funktiontypid
                        : Gem2GoHttpConnection.Gem2GoFunktion.None;
                }
            }
        }

        public int gnr { get; set; }
        public string mobilename { get; set; }
        public int mobilepiwikid { get; set; }
        public string domain { get; set; }
        public string title { get; set; }
        public string headertitle { get; set; }
        public string headericon { get; set; }
        public string startimage { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public bool hasapp { get; set; }
        public bool hasbasemap { get; set; }
        public bool haswikitude { get; set; }
        public bool hasrole { get; set; }
        public bool hasstrassenpush { get; set; }
        public bool isshell { get; set; }
        public bool hatbuergermeldung { get; set; }
        public bool anfrageadresserequired { get; set; }
        public string menutextcolor { get; set; }
        public string backgroundcolor { get; set; }
        public string bordercolor { get; set; }
    }
}
