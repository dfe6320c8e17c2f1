using gem2go.data.json;
using Newtonsoft.Json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A calendar record preloaded into the local database (SqlDatabase.loadAllContentItems),
    /// kept as the server sent it so the list can be shown before the server answers.
    /// </summary>
    public class kalenderContentItem : itemBase
    {
        public string Bez { get; set; }

        /// <summary>
        /// The jsonKalenderListItem record as JSON.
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
            var kal = source as jsonKalenderListItem;
            if (kal == null)
                return false;
            Bez = kal.bez;
            JsonData = JsonConvert.SerializeObject(kal);
            return true;
        }
    }
}
