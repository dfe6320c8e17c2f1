using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A house number of the street chosen for street pushes (its onr, and its text as Title).
    /// </summary>
    public class pushStrassenHnr : itemBase
    {
        public string Bezeichnung { get; set; }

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
            var hnr = source as jsonMuellkalenderStrassenHnr;
            if (hnr == null)
                return false;

            Bezeichnung = hnr.bez;
            return true;
        }
    }
}
