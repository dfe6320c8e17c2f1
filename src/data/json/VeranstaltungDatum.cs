using System;

namespace gem2go.data.json
{
    /// <summary>
    /// One date of an event or appointment as the server sends it: start, end and whether it
    /// lasts all day. ToString gives the date's link title.
    /// </summary>
    public class VeranstaltungDatum
    {
        public DateTime dtVon { get; set; }
        public DateTime dtBis { get; set; }
        public bool isGanztaegig { get; set; }

        /// <summary>
        /// Appended when the date runs to the end of its day (dtBis 23:59:59); {0} is the start
        /// time, e.g. " ab {0} Uhr".
        /// </summary>
        public string UntilEndOfDayFormatString { get; set; } = " {0}";

        /// <summary>
        /// Appended to an all-day date, e.g. " ganztägig"; empty shows the date alone.
        /// </summary>
        public string AllDayLongFormatString { get; set; } = "";

        /// <summary>
        /// "dd.MM.yyyy" followed by: the all-day text for an all-day date; the until-end-of-day
        /// text with the start time when dtBis is 23:59:59; otherwise " HH:mm - HH:mm". An end
        /// on a later day adds its date: "01.05.2024 10:00 - 03.05.2024 18:00".
        /// </summary>
        public override string ToString()
        {
            string von = dtVon.ToString("dd.MM.yyyy");
            bool laterDay = dtBis.Date > dtVon.Date;
            if (isGanztaegig)
                return von + (laterDay ? " - " + dtBis.ToString("dd.MM.yyyy") : "") + AllDayLongFormatString;
            if (dtBis.Hour == 23 && dtBis.Minute == 59 && dtBis.Second == 59)
                return von + string.Format(UntilEndOfDayFormatString, dtVon.ToString("HH:mm")) + (laterDay ? " - " + dtBis.ToString("dd.MM.yyyy") : "");
            return von + " " + dtVon.ToString("HH:mm") + " - " + dtBis.ToString(laterDay ? "dd.MM.yyyy HH:mm" : "HH:mm");
        }
    }
}
