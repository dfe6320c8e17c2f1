using System;
using System.Globalization;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// Meeting minutes: list row (title, date or year) and detail page with text and file.
    /// </summary>
    public class sitzungsprotokollItem : itemBase
    {
        public string text { get; set; }

        /// <summary>
        /// Date of the meeting; DateTime.MinValue when only the year is known.
        /// </summary>
        public DateTime datum { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 1 January of the meeting's year: the year sent, else the year of datum;
        /// DateTime.MinValue when neither is known.
        /// </summary>
        public DateTime jahr { get; set; } = DateTime.MinValue;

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

        /// <summary>
        /// "dd.MM.yyyy" of the date, else "yyyy" of the year, else null.
        /// </summary>
        protected override string getSubTitle()
        {
            var ci = CultureInfo.InvariantCulture;
            if (datum != DateTime.MinValue)
                return datum.ToString("dd.MM.yyyy", ci);
            if (jahr != DateTime.MinValue)
                return jahr.ToString("yyyy", ci);
            return null;
        }

        protected override string getImage()
        {
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var protokoll = source as jsonSitzungsprotokollListItem;
            if (protokoll == null)
                return false;

            _Bez = protokoll.bez;
            _Foto = protokoll.foto;
            datum = protokoll.datum ?? DateTime.MinValue;
            if (protokoll.jahr.HasValue && protokoll.jahr.Value >= 1 && protokoll.jahr.Value <= 9999)
                jahr = new DateTime(protokoll.jahr.Value, 1, 1);
            else if (datum != DateTime.MinValue)
                jahr = new DateTime(datum.Year, 1, 1);
            else
                jahr = DateTime.MinValue;
            if (jsonIsList)
                return true;

            text = protokoll.text;
            datei = protokoll.datei;
            dateibez = protokoll.dateibez;
            dateisize = protokoll.dateisize;
            dateiExtension = protokoll.dateiextension;
            return true;
        }
    }
}
