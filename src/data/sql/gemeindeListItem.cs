using System.Collections.Generic;
using SQLite;

namespace gem2go.data.sql
{
    /// <summary>
    /// A municipality of the list the app searches and picks favourites from (getGemeindeListe),
    /// kept in the local database.
    /// </summary>
    public class gemeindeListItem
    {
        [PrimaryKey]
        public int Gnr { get; set; }

        public string Name { get; set; }
        public string Plz { get; set; }

        /// <summary>
        /// The federal state's number (the text "txtBl" + Blnr names it).
        /// </summary>
        public int Blnr { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool HasApp { get; set; }
        public bool HasAmtswege { get; set; }
        public bool HasMapfinder { get; set; }
        public string FavImage { get; set; }

        /// <summary>
        /// The numbers of the neighbouring municipalities; empty for one that is a home of its own.
        /// </summary>
        [Ignore]
        public List<int> nachbarn { get; set; }

        /// <summary>
        /// The name as the search compares it: lower case, ß and umlauts written out, "sankt "
        /// as "st. " (the search text is changed the same way).
        /// </summary>
        public string searchModifiedOrtname
        {
            get
            {
                return (Name ?? "").ToLower()
                    .Replace("sankt ", "st. ")
                    .Replace("ß", "ss")
                    .Replace("ä", "ae")
                    .Replace("ü", "ue")
                    .Replace("ö", "oe");
            }
        }
    }
}
