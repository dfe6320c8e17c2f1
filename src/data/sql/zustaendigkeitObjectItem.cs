using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An entry a responsibility points to (funding programme, further information): its name
    /// and ObjektTyp, a web address or the type of the responsibility it opens.
    /// </summary>
    public class zustaendigkeitObjectItem : itemBase
    {
        public string Bezeichnung { get; set; }
        public string ObjektTyp { get; set; }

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
            var eintrag = source as jsonZustaendigkeitListItem;
            if (eintrag == null)
                return false;

            Bezeichnung = eintrag.bez;
            ObjektTyp = eintrag.objekttyp;
            return true;
        }
    }
}
