/*
 * Turns an archive record from the server into an item. loadJsonData takes the title, picture and
 * date from every record, and the text and file fields only from a detail record. The get
 * overrides then return the name, the date and the picture.
 */
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An archive entry: list row (title, date, picture) and detail page (text, file).
    /// </summary>
    public class archivItem : itemBase
    {
        private string _Bez;
        private string _Foto;

        /// <summary>
        /// Date as shown, "dd.MM.yyyy"; null when the server sends none.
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
            var archiv = source as jsonArchivListItem;
            // Any other record type is refused with false, and no field changes.
            if (archiv == null)
                return false;

            _Bez = archiv.bez;
            _Foto = archiv.foto;
            // A missing date stays null, so the row has no subtitle; 3 March 2021 gives
            // "03.03.2021".
            datum = archiv.datum?.ToString("dd.MM.yyyy");

            if (!jsonIsList)
            {
                text = archiv.text;
                datei = archiv.datei;
                dateibez = archiv.dateibez;
                dateisize = archiv.dateisize;
                dateiExtension = archiv.dateiextension;
            }
            return true;
        }
    }
}
