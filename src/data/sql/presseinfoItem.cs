/*
 * Turns a press-release json record into an item whose title, subtitle and image are the release's
 * name, formatted date and photo. A list load (jsonIsList true) fills only those three. A detail
 * load also copies the body text and the attached file's name, size and extension. After a list
 * load those detail fields keep their earlier values, which are null on a new item.
 */
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A press release: list row (title, date, picture) and detail page (text, file).
    /// </summary>
    public class presseinfoItem : itemBase
    {
        private string _Bez;
        private string _Foto;

        /// <summary>
        /// Release date as shown, "dd.MM.yyyy"; null when the server sends none.
        /// </summary>
        public string datum { get; private set; }

        public string text { get; set; }
        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateisize { get; set; }
        public string dateiExtension { get; set; }

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            return datum;
        }

        protected override string getImage()
        {
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var presse = source as jsonPresseinfoListItem;
            if (presse == null)
                return false;

            _Bez = presse.bez;
            _Foto = presse.foto;
            // The pattern is fixed, so the ninth day of the third month shows as 09.03. plus the
            // year, whatever the phone's culture.
            datum = presse.datum?.ToString("dd.MM.yyyy");

            // Detail fields are copied only here.
            if (!jsonIsList)
            {
                text = presse.text;
                datei = presse.datei;
                dateibez = presse.dateibez;
                dateisize = presse.dateisize;
                dateiExtension = presse.dateiextension;
            }
            return true;
        }
    }
}
