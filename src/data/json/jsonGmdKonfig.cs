namespace gem2go.data.json
{
    /// <summary>
    /// A municipality's configuration as the server sends it (getGmdKonfig): names, domain,
    /// start page, position, the services it has and its colours.
    /// </summary>
    public class jsonGmdKonfig : jsonDataItem
    {
        /// <summary>
        /// The content type of a kiosk timeline entry: funktiontypid is the server's function
        /// type id of the object the entry shows, getFunktion the read that lists that object's
        /// pictures (asked with isslideshow, detailonr, onrgnr).
        /// </summary>
        public class KachelGruppeItem
        {
            public int funktiontypid { get; set; }

            /// <summary>
            /// The read for funktiontypid; None for a type the kiosk cannot show. The pictures a
            /// kiosk shows (kioskItem: picture, alternative text, file) are those of notice boards
            /// (the board the kiosk opens, AmtsTafelView, read as a slideshow) and of photo
            /// galleries (FotogalerieView, a gallery's photos by its number). Gem2GoFunktion is no
            /// numbering of type ids, and the app names no type id of these two contents (the ids
            /// it names, 7106, 7165 and 7167, are push reminder types), so the ids 1 and 2 are
            /// this project's protocol: the content server's kiosk timelines use them.
            /// </summary>
            public Gem2GoHttpConnection.Gem2GoFunktion getFunktion
            {
                get
                {
                    switch (funktiontypid)
                    {
                        case 1:
                            return Gem2GoHttpConnection.Gem2GoFunktion.AmtsTafelView;
                        case 2:
                            return Gem2GoHttpConnection.Gem2GoFunktion.FotogalerieView;
                        default:
                            return Gem2GoHttpConnection.Gem2GoFunktion.None;
                    }
                }
            }
        }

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
