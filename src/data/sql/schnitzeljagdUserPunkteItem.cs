using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// The user's progress at one station (poiOnr) of a scavenger hunt (onr): the station's
    /// points and how it is found (sicherheitsstufe, position and maxDistance in metres,
    /// beacon instanceId and beaconDistance), and whether it is active, solved and sent.
    /// Kept per municipality and user (user, key).
    /// </summary>
    public class schnitzeljagdUserPunkteItem : itemBase
    {
        /// <summary>
        /// Whose progress this is: the user name and key the hunt was played with.
        /// </summary>
        public string user { get; set; }
        public string key { get; set; }

        public int poiOnr { get; set; }
        public int reihung { get; set; }
        public int punkte { get; set; }
        public int userpunkte { get; set; }
        public bool aktiv { get; set; }
        public bool sent { get; set; }
        public bool isQuiz { get; set; }
        public int quizOnr { get; set; }
        public bool quizSolved { get; set; }
        public int sicherheitsstufe { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double maxDistance { get; set; }
        public string instanceId { get; set; }
        public double beaconDistance { get; set; }

        /// <summary>
        /// The record of a station not found yet: poi, the station at reihung of hunt onr.
        /// </summary>
        public static schnitzeljagdUserPunkteItem notFound(int gnr, string onr, jsonPoiListItem poi, int reihung)
        {
            return new schnitzeljagdUserPunkteItem { Gnr = gnr, onr = onr, poiOnr = poi.onrAsInt, reihung = reihung, punkte = poi.punkte, aktiv = true,
                sicherheitsstufe = poi.sicherheitsstufe, Latitude = poi.lat, Longitude = poi.lng, maxDistance = poi.maxdistance, instanceId = poi.instanceid, beaconDistance = poi.beacondistance, isQuiz = poi.isquiz, quizOnr = poi.quizonr };
        }

        /// <summary>
        /// A progress record has no text of its own.
        /// </summary>
        protected override string getTitle()
        {
            return null;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return null;
        }

        /// <summary>
        /// Progress is kept on the device; no json record fills it.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            return false;
        }
    }
}
