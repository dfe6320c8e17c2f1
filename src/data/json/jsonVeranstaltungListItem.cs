using System;
using System.Collections.Generic;
using System.Linq;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of an event: its dates, venue with address, organiser contact, file and
    /// map position. The list and the detail request answer the same shape.
    /// </summary>
    public class jsonVeranstaltungListItem : jsonDataItem
    {
        public string logo { get; set; }
        public List<VeranstaltungDatum> dates { get; set; }
        public bool? showtime { get; set; }

        /// <summary>
        /// Municipality where the event takes place (may differ from onrgnr, the one that
        /// published it).
        /// </summary>
        public int vagnr { get; set; }

        public string venue { get; set; }
        public string venuelink { get; set; }

        public string konveranstalter { get; set; }
        public string konanrede { get; set; }
        public string konstrasse { get; set; }
        public string konhnr { get; set; }
        public string konplz { get; set; }
        public string konort { get; set; }
        public string kontel2 { get; set; }
        public string konlink { get; set; }
        public string konlinkbez { get; set; }

        public double? latitude { get; set; }
        public double? longitude { get; set; }

        /// <summary>
        /// Start of the event's next date: the first date (by start) that ends today or later,
        /// else the first date; DateTime.MinValue when the event has no dates. The list's
        /// period filter (today, two days, weekend) compares it with today.
        /// </summary>
        public DateTime dtBeginnDate
        {
            get
            {
                if (dates == null || dates.Count == 0)
                    return DateTime.MinValue;
                var sorted = dates.Where(d => d != null).OrderBy(d => d.dtVon).ToList();
                if (sorted.Count == 0)
                    return DateTime.MinValue;
                var next = sorted.FirstOrDefault(d => (d.dtBis > d.dtVon ? d.dtBis : d.dtVon).Date >= DateTime.Today);
                return (next ?? sorted[0]).dtVon;
            }
        }
    }
}
