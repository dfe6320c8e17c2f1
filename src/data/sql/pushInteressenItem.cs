using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A topic push messages can be subscribed to, a row of the push settings (Title, its
    /// name). The standard topic (IsStandard) is the municipality's general messages; its tag
    /// has no topic number (TypoOnr null), every other topic's tag has the topic's onr.
    /// </summary>
    public class pushInteressenItem : itemBase
    {
        public string Bezeichnung { get; set; }
        public bool IsStandard { get; set; }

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
            var interesse = source as jsonInteressenItem;
            if (interesse == null)
                return false;

            Bezeichnung = interesse.bez;
            IsStandard = interesse.isstandard;
            return true;
        }
    }
}
