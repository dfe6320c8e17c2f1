using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// The street (onr, StrBezeichnung) and house number (HnrOnr, HnrBezeichnung) chosen for a
    /// municipality's waste calendar and street pushes; one per municipality.
    /// </summary>
    public class pushStrassenSaveItem : itemBase
    {
        public string StrBezeichnung { get; set; }
        public string HnrOnr { get; set; }
        public string HnrBezeichnung { get; set; }

        protected override string getTitle()
        {
            return StrBezeichnung;
        }

        protected override string getSubTitle()
        {
            return HnrBezeichnung;
        }

        protected override string getImage()
        {
            return null;
        }

        /// <summary>
        /// Made from the picked street and house number, not from a json record.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            return false;
        }
    }
}
