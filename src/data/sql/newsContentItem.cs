using gem2go.data.json;
using Newtonsoft.Json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A news record preloaded into the local database (SqlDatabase.loadAllContentItems), kept
    /// as the server sent it so the list can be shown before the server answers.
    /// </summary>
    public class newsContentItem : itemBase
    {
        public string Bez { get; set; }

        /// <summary>
        /// The jsonNewsListItem record as JSON.
        /// </summary>
        public string JsonData { get; set; }

        protected override string getTitle()
        {
            return Bez;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var news = source as jsonNewsListItem;
            if (news == null)
                return false;
            Bez = news.bez;
            JsonData = JsonConvert.SerializeObject(news);
            return true;
        }
    }
}
