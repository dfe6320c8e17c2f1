using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A polling district of an election (WahlOnr): a row of the election's district list, whose
    /// tap opens the district's results.
    /// </summary>
    public class sprengelItem : itemBase
    {
        public string Bezeichnung { get; set; }
        public int WahlOnr { get; set; }

        protected override string getTitle()
        {
            return Bezeichnung;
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
            var json = source as jsonWahlListItem.jsonSprengel;
            if (json == null)
                return false;
            Bezeichnung = json.bez;
            return true;
        }
    }
}
