/*
 * Maps a jsonGlossar record onto a list and detail item: the term and picture feed the title and
 * image, while Text and Link are kept for the detail page.
 */
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A glossary entry: term, picture, explanation (HTML) and a web link.
    /// </summary>
    public class glossarItem : itemBase
    {
        private string _Bez;
        private string _Foto;

        public string Text { get; set; }
        public string Link { get; set; }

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

        /// <summary>
        /// Any other source type returns false; all four fields are copied whether or not
        /// jsonIsList is set.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var glossar = source as jsonGlossar;
            if (glossar == null)
                return false;
            _Bez = glossar.bez;
            _Foto = glossar.foto;
            Text = glossar.text;
            Link = glossar.link;
            return true;
        }
    }
}
