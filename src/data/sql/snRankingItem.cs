using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A row of a scavenger-hunt ranking: the place in the picture column (the list's Ranking
    /// picture type), the nickname and the points.
    /// </summary>
    public class snRankingItem : itemBase
    {
        private int rang;
        private string nickname;
        private int punkte;

        protected override string getTitle()
        {
            return nickname;
        }

        /// <summary>
        /// "12 Punkte", "1 Punkt".
        /// </summary>
        protected override string getSubTitle()
        {
            return punkte + " " + (punkte != 1 ? Gem2Go.AppResourceTexts.lblPunkte : Gem2Go.AppResourceTexts.lblPunkt);
        }

        /// <summary>
        /// The place as text ("3"), shown where other lists show a picture; none without a place.
        /// </summary>
        protected override string getImage()
        {
            return rang > 0 ? rang.ToString() : null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonSnRanking;
            if (json == null)
                return false;
            rang = json.rang;
            nickname = json.nickname;
            punkte = json.punkte;
            return true;
        }
    }
}
