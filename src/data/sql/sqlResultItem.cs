using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// One text record made ready for a text page (textDetailView's parser gives one for each
    /// jsonTextListItem): title and text (HTML).
    /// </summary>
    public class sqlResultItem : itemBase
    {
        private string _Bez;

        public string Text { get; set; }

        protected override string getTitle()
        {
            return _Bez;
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
            var text = source as jsonTextListItem;
            if (text == null)
                return false;
            _Bez = text.bez;
            Text = text.text;
            return true;
        }
    }
}
