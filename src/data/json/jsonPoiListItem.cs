using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side point of interest: list entry of a category, topic or route, and the POI detail
    /// record.
    /// </summary>
    public class jsonPoiListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public string farbe { get; set; }
        public string mapicon { get; set; }
        public string mapicondesc { get; set; }
        public double lat { get; set; } = double.NaN;
        public double lng { get; set; } = double.NaN;

        /// <summary>
        /// The municipality number and name of the POI's place (municipality filter of shells).
        /// </summary>
        public int gnr { get; set; }
        public string ortname { get; set; }

        public string strasse { get; set; }
        public string hnr { get; set; }
        public string plz { get; set; }
        public string ort { get; set; }
        public string tel { get; set; }
        public string mail { get; set; }
        public string web { get; set; }

        public string oeffnungszeiten { get; set; }
        public string oeffnungszeitenue { get; set; }

        /// <summary>
        /// Open right now (true), closed (false), or no status known (null).
        /// </summary>
        public bool? geoeffnet { get; set; }

        public string vorhtml { get; set; }

        /// <summary>
        /// The object the POI stands for (e.g. a yellow-pages entry, querverweisobjekttyp
        /// "GELBESEITE") and its number.
        /// </summary>
        public int? querverweis { get; set; }
        public string querverweisobjekttyp { get; set; }

        public int themareihung { get; set; }
        public int punkte { get; set; }
        public List<jsonPoiKatListItem> themen { get; set; }

        /// <summary>
        /// Reviews; null when the POI can't be reviewed.
        /// </summary>
        public List<jsonRating> ratings { get; set; }
    }
}
