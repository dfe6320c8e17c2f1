using gem2go.data.json;
using Newtonsoft.Json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An event record preloaded into the local database (SqlDatabase.loadAllContentItems),
    /// kept as the server sent it so the list can be shown before the server answers.
    /// </summary>
    public class veranstaltungenContentItem : itemBase
    {
        public string Bez { get; set; }

        /// <summary>
        /// The jsonVeranstaltungListItem record as JSON.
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
            var va = source as jsonVeranstaltungListItem;
            if (va == null)
                return false;
            Bez = va.bez;
            JsonData = JsonConvert.SerializeObject(va);
            return true;
        }
    }
}
