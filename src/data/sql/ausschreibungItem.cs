/*
 * Turns a tender record into an item. loadJsonData sets name, picture and date for every record,
 * then returns early for a list record, so the text and file fields are filled only when a detail
 * record is loaded.
 */
using System.Globalization;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A tender: list row (title, date) and detail page with text and file.
    /// </summary>
    public class ausschreibungItem : itemBase
    {
        public string text { get; set; }

        /// <summary>
        /// The tender's date as "dd.MM.yyyy"; null when it has none.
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
            var aus = source as jsonAusschreibungListItem;
            // Other record types are refused with false before any field is touched.
            if (aus == null)
                return false;

            _Bez = aus.bez;
            _Foto = aus.foto;
            // The invariant culture keeps the format the same on every device; 5 July 2022 gives
            // "05.07.2022", and no date gives null.
            datum = aus.datum.HasValue ? aus.datum.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) : null;
            // List records stop here, so the text and file fields keep whatever an earlier load
            // left in them.
            if (jsonIsList)
                return true;

            text = aus.text;
            datei = aus.datei;
            dateibez = aus.dateibez;
            dateisize = aus.dateisize;
            dateiExtension = aus.dateiextension;
            return true;
        }
    }
}
