using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side point of interest: list entry of a category, topic or route, and the POI detail
    /// record.
    /// </summary>
    public class jsonPoiListItem : jsonDataItem
    {
        public string mail { get; set; }
        public string web { get; set; }

        /// <summary>
        /// The object the POI stands for (e.g. a yellow-pages entry, querverweisobjekttyp
        /// "GELBESEITE") and its number.
        /// </summary>
        public int? querverweis { get; set; }
        public string querverweisobjekttyp { get; set; }

        public int themareihung { get; set; }

        /// <summary>
        /// How a scavenger-hunt station is unlocked (6901-6906).
        /// </summary>
        public int sicherheitsstufe { get; set; }
        /// <summary>
        /// How near (m) a scavenger-hunt station is found by GPS, its beacon's instance id and the
        /// beacon distance (m) within which it counts, and the quiz the station asks (quizonr 0:
        /// none).
        /// </summary>
        public double maxdistance { get; set; }
        public string instanceid { get; set; }
        public double beacondistance { get; set; }
        public bool isquiz { get; set; }
        public int quizonr { get; set; }

        public List<jsonPoiKatListItem> themen { get; set; }

        /// <summary>
        /// Reviews; null when the POI can't be reviewed.
        /// </summary>
        public List<jsonRating> ratings { get; set; }
    }
}
