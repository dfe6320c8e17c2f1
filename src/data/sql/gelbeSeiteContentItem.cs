using gem2go.data.json;
using Newtonsoft.Json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A directory entry preloaded into the local database (SqlDatabase.loadAllContentItems),
    /// kept as the server sent it so the list can be shown before the server answers.
    /// </summary>
    public class gelbeSeiteContentItem : itemBase
    {
        public string Bez { get; set; }

        /// <summary>
        /// The jsonGelbeSeiteListItem record as JSON.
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
            var gelbeSeite = source as jsonGelbeSeiteListItem;
            if (gelbeSeite == null)
                return false;
            Bez = gelbeSeite.bez;
            JsonData = JsonConvert.SerializeObject(gelbeSeite);
            return true;
        }
    }
}
