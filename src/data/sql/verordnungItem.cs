/*
 * Turns one regulation record from the server into this item. A list record fills only the title,
 * photo and date, which the itemBase getters return for the list row; a detail record also fills
 * the text and the attached file's fields. A record of another type is refused with false and
 * changes nothing.
 */
using System.Globalization;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A regulation: list row (title, date) and detail page with text and file.
    /// </summary>
    public class verordnungItem : itemBase
    {
        public string text { get; set; }

        /// <summary>
        /// The regulation's date as "dd.MM.yyyy"; null when it has none.
        /// </summary>
        public string datum { get; set; }

        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateisize { get; set; }
        public string dateiExtension { get; set; }

        private string _Bez;
        private string _Foto;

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
            var verordnung = source as jsonVerordnungListItem;
            if (verordnung == null)
                return false;

            _Bez = verordnung.bez;
            _Foto = verordnung.foto;
            // For example, a date of 5 March 2021 gives "05.03.2021"; without a date, datum stays
            // null and the row has no subtitle.
            datum = verordnung.datum.HasValue ? verordnung.datum.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) : null;
            // A list record stops here, so the detail fields keep whatever they held before.
            if (jsonIsList)
                return true;

            text = verordnung.text;
            datei = verordnung.datei;
            dateibez = verordnung.dateibez;
            dateisize = verordnung.dateisize;
            dateiExtension = verordnung.dateiextension;
            return true;
        }
    }
}
