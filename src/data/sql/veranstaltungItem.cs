using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An event: list row (title, date line with venue, picture), detail page, map pin and
    /// reminder source.
    /// </summary>
    public class veranstaltungItem : itemBase
    {
        public string Text { get; set; }
        public string Foto { get; set; }
        public string Logo { get; set; }
        public string VorHtml { get; set; }

        /// <summary>
        /// The event's dates in order of their start; empty, never null.
        /// </summary>
        public List<VeranstaltungDatum> Dates { get; set; } = new List<VeranstaltungDatum>();

        /// <summary>
        /// Whether the times of the dates are shown, not only the days.
        /// </summary>
        public bool ShowTime { get; set; }

        /// <summary>
        /// Whether an all-day date is labelled as such in the date rows: the same as ShowTime,
        /// as the header does it.
        /// </summary>
        public bool GanztaegigAnzeigen
        {
            get { return ShowTime; }
        }

        public string Venue { get; set; }
        public string VenueLink { get; set; }
        public string AdrStrasse { get; set; }
        public string AdrhNr { get; set; }
        public string AdrPlz { get; set; }
        public string AdrOrt { get; set; }
        public string AdrTel1 { get; set; }
        public string AdrTel2 { get; set; }
        public string AdrEmail { get; set; }
        public string AdrLink { get; set; }
        public string AdrLinkBez { get; set; }

        public string KonVeranstalter { get; set; }
        public string KonAnrede { get; set; }
        public string KonTitel { get; set; }
        public string KonVorname { get; set; }
        public string KonNachname { get; set; }
        public string KonhTitel { get; set; }
        public string KonStrasse { get; set; }
        public string KonhNr { get; set; }
        public string KonPlz { get; set; }
        public string KonOrt { get; set; }
        public string KonTel1 { get; set; }
        public string KonTel2 { get; set; }
        public string KonEmail { get; set; }
        public string KonLink { get; set; }
        public string KonLinkBez { get; set; }

        public string Datei { get; set; }
        public string DateiBez { get; set; }
        public string DateiSize { get; set; }
        public string DateiExtension { get; set; }

        /// <summary>
        /// Map position; NaN when the event has none.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
        public string mapIcon { get; set; }
        public string mapIconDesc { get; set; }

        private string _Bez;

        protected override string getTitle()
        {
            return _Bez;
        }

        /// <summary>
        /// The date line (see DatesText) followed by ", " and the venue.
        /// </summary>
        protected override string getSubTitle()
        {
            string dates = DatesText(Dates, ShowTime);
            if (string.IsNullOrEmpty(Venue))
                return dates;
            return string.IsNullOrEmpty(dates) ? Venue : dates + ", " + Venue;
        }

        protected override string getImage()
        {
            return Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var va = source as jsonVeranstaltungListItem;
            if (va == null)
                return false;

            // The list rows feed the map, the reminder page and the calendar action directly,
            // so both forms take every field.
            _Bez = va.bez;
            Text = va.text;
            Foto = va.foto;
            Logo = va.logo;
            VorHtml = va.vorhtml;
            Dates = SortedDates(va.dates);
            ShowTime = va.showtime == true;

            Venue = va.venue;
            VenueLink = va.venuelink;
            AdrStrasse = va.adrstrasse;
            AdrhNr = va.adrhnr;
            AdrPlz = va.adrplz;
            AdrOrt = va.adrort;
            AdrTel1 = va.adrtel1;
            AdrTel2 = va.adrtel2;
            AdrEmail = va.adremail;
            AdrLink = va.adrlink;
            AdrLinkBez = va.adrlinkbez;

            KonVeranstalter = va.konveranstalter;
            KonAnrede = va.konanrede;
            KonTitel = va.kontitel;
            KonVorname = va.konvorname;
            KonNachname = va.konnachname;
            KonhTitel = va.konhtitel;
            KonStrasse = va.konstrasse;
            KonhNr = va.konhnr;
            KonPlz = va.konplz;
            KonOrt = va.konort;
            KonTel1 = va.kontel1;
            KonTel2 = va.kontel2;
            KonEmail = va.konemail;
            KonLink = va.konlink;
            KonLinkBez = va.konlinkbez;

            Datei = va.datei;
            DateiBez = va.dateibez;
            DateiSize = va.dateisize;
            DateiExtension = va.dateiextension;

            Latitude = Coordinate(va.latitude);
            Longitude = Coordinate(va.longitude);
            mapIcon = va.mapicon;
            mapIconDesc = va.mapicondesc;
            return true;
        }

        /// <summary>
        /// The dates ordered by start, without null entries; an empty list for none. The
        /// detail pages take the first entry as the next date and first to last as the series.
        /// </summary>
        internal static List<VeranstaltungDatum> SortedDates(List<VeranstaltungDatum> dates)
        {
            if (dates == null)
                return new List<VeranstaltungDatum>();
            return dates.Where(d => d != null).OrderBy(d => d.dtVon).ToList();
        }

        /// <summary>
        /// A server coordinate as the views test it: NaN when missing or 0.
        /// </summary>
        internal static double Coordinate(double? value)
        {
            if (!value.HasValue || value.Value == 0 || double.IsInfinity(value.Value))
                return double.NaN;
            return value.Value;
        }

        /// <summary>
        /// List-row date line of a date series: "dd.MM.yyyy" of the first start; " - dd.MM.yyyy"
        /// of the last end when the series ends on a later day; otherwise, with showTime and a
        /// date that is not all day, " HH:mm" of the start and " - HH:mm" of the end unless it
        /// runs to the end of the day. Null without dates.
        /// </summary>
        internal static string DatesText(List<VeranstaltungDatum> dates, bool showTime)
        {
            if (dates == null || dates.Count == 0)
                return null;
            var first = dates[0];
            var last = dates[dates.Count - 1];
            var ci = CultureInfo.InvariantCulture;
            string text = first.dtVon.ToString("dd.MM.yyyy", ci);
            if (last.dtBis.Date > first.dtVon.Date)
                return text + " - " + last.dtBis.ToString("dd.MM.yyyy", ci);
            if (showTime && !first.isGanztaegig)
            {
                text += " " + first.dtVon.ToString("HH:mm", ci);
                bool untilEndOfDay = first.dtBis.Hour == 23 && first.dtBis.Minute == 59 && first.dtBis.Second == 59;
                if (first.dtBis > first.dtVon && !untilEndOfDay)
                    text += " - " + first.dtBis.ToString("HH:mm", ci);
            }
            return text;
        }
    }
}
