using System;
using System.Collections.Generic;
using SQLite;

namespace gem2go.data.sql
{
    /// <summary>
    /// A municipality the user keeps in the favourites list; LastUsed orders the list (newest
    /// first). Gnr 0 is the "add municipality" row, which is never stored.
    /// </summary>
    public class gemeindeFavorite
    {
        [PrimaryKey]
        public int Gnr { get; set; }

        public string Name { get; set; }
        public bool HasApp { get; set; }
        public bool HasAmtswege { get; set; }
        public bool HasMapfinder { get; set; }
        public DateTime LastUsed { get; set; }
        public string FavImage { get; set; }

        [Ignore]
        public List<int> nachbarn { get; set; }

        /// <summary>
        /// How dark the shade over the row's picture is: light over a picture, so that it still
        /// shows, darker over the empty background.
        /// </summary>
        public double OpacityGet
        {
            get { return string.IsNullOrEmpty(FavImage) ? 0.8 : 0.5; }
        }
    }
}
