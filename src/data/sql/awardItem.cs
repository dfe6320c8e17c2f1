using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An award of a scavenger-hunt route (routesonr). The local database keeps the awards the
    /// user has seen reached (SqlDatabase.AwardList / AwardAdd), by Gnr, routesonr and onr.
    /// </summary>
    public class awardItem : itemBase
    {
        public int routesonr { get; set; }
        public bool reached { get; set; }

        protected override string getTitle()
        {
            return null;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return null;
        }

        /// <summary>
        /// Fills from jsonAwardItem, which is not written yet; until then nothing is loaded.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            return false;
        }
    }
}
