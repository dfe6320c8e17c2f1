/*
 * Fills an extra page from a server record: the title and picture always, and the HTML text only
 * when the record was loaded as a single page.
 */
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An extra page: list row (title) and page (picture, title, text).
    /// </summary>
    public class zusatzseiteItem : itemBase
    {
        private string _Bez;
        private string _Foto;

        /// <summary>
        /// The page's text (HTML).
        /// </summary>
        public string ZusatzseiteText { get; set; }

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
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var seite = source as jsonZusatzseiteListItem;
            // A record of another type gives false, and no field is changed.
            if (seite == null)
                return false;
            _Bez = seite.bez;
            _Foto = seite.foto;
            // List records carry no page text. On a list load ZusatzseiteText keeps its earlier
            // value.
            if (!jsonIsList)
                ZusatzseiteText = seite.text;
            return true;
        }
    }
}
