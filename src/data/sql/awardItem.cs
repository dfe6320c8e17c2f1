using gem2go.data.json;
using SQLite;

namespace gem2go.data.sql
{
    /// <summary>
    /// An award of a scavenger-hunt route (routesonr), reached with punkte points: its picture,
    /// the text shown once it is reached and the info shown before. The local database keeps
    /// the awards the user has seen reached (SqlDatabase.AwardList / AwardAdd), by Gnr,
    /// routesonr and onr; the texts are not stored.
    /// </summary>
    public class awardItem : itemBase
    {
        public int routesonr { get; set; }

        /// <summary>
        /// Set by the award page: the points collected on the route reach punkte.
        /// </summary>
        public bool reached { get; set; }

        [Ignore]
        public int punkte { get; set; }

        [Ignore]
        public string bez { get; set; }

        [Ignore]
        public string foto { get; set; }

        [Ignore]
        public string text { get; set; }

        [Ignore]
        public string info { get; set; }

        protected override string getTitle()
        {
            return bez;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonAwardItem;
            if (json == null)
                return false;
            routesonr = json.routesonr;
            punkte = json.punkte;
            bez = json.bez;
            foto = json.foto;
            text = json.text;
            info = json.info;
            return true;
        }
    }
}
