using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A text page: title and text (HTML). Read from the server, or made by a view with only the
    /// text (help, descriptions, terms).
    /// </summary>
    public class textItem : itemBase
    {
        private string _Bez;

        /// <summary>
        /// Where the record of the textItem function is read (relative to the server address).
        /// </summary>
        public static string jsonContentUrl
        {
            get { return Gem2GoHttpConnection.Gem2GoFunktion.textItem.ToString(); }
        }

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
