using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An official appointment: list row (title, date line), detail page and reminder source.
    /// </summary>
    public class amtlicherTerminItem : itemBase
    {
        public string Text { get; set; }
        public string Ort { get; set; }

        /// <summary>
        /// The appointment's dates in order of their start; empty, never null.
        /// </summary>
        public List<VeranstaltungDatum> Dates { get; set; } = new List<VeranstaltungDatum>();

        public string Datei { get; set; }
        public string DateiBez { get; set; }
        public string DateiSize { get; set; }
        public string DateiExtension { get; set; }

        private string _Bez;

        protected override string getTitle()
        {
            return _Bez;
        }

        /// <summary>
        /// The date line with times (official appointments always show them), then ", " and
        /// the place.
        /// </summary>
        protected override string getSubTitle()
        {
            string dates = veranstaltungItem.DatesText(Dates, true);
            if (string.IsNullOrEmpty(Ort))
                return dates;
            return string.IsNullOrEmpty(dates) ? Ort : dates + ", " + Ort;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var termin = source as jsonAmtlicherTermin;
            if (termin == null)
                return false;

            _Bez = termin.bez;
            Ort = termin.ort;
            Dates = veranstaltungItem.SortedDates(termin.dates);
            if (jsonIsList)
                return true;

            Text = termin.text;
            Datei = termin.datei;
            DateiBez = termin.dateibez;
            DateiSize = termin.dateisize;
            DateiExtension = termin.dateiextension;
            return true;
        }
    }
}
