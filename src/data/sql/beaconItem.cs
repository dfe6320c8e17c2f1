using gem2go.data.json;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// A beacon: list row of the beacon list, its detail page, and what the beacon scanner
    /// matches found beacons against (InstanceId, within Distance) and opens then.
    /// </summary>
    public class beaconItem : itemBase
    {
        private string _objektlinkurl;

        public string Bezeichnung { get; set; }
        public string foto { get; set; }
        public string InstanceId { get; set; }

        /// <summary>
        /// The distance (m) within which the beacon counts as found.
        /// </summary>
        public double Distance { get; set; }

        public string ExternalLink { get; set; }

        /// <summary>
        /// The circle colour of the list image; Transparent when the beacon has none.
        /// </summary>
        public Color Farbe { get; set; } = Color.Transparent;

        protected override string getTitle()
        {
            return Bezeichnung;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return foto;
        }

        /// <summary>
        /// The app link of the object a found beacon opens; null when it opens none.
        /// </summary>
        public override string getObjektlinkUrl()
        {
            return string.IsNullOrEmpty(_objektlinkurl) ? null : _objektlinkurl;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonBeacon;
            if (json == null)
                return false;
            // The scanner works on list rows, so both forms take every field.
            Bezeichnung = json.bez;
            foto = json.foto;
            Farbe = gemeindeKonfig.colorFromHex(json.farbe);
            InstanceId = json.instanceid;
            Distance = json.distance;
            ExternalLink = json.externallink;
            _objektlinkurl = json.objektlinkurl;
            return true;
        }
    }
}
