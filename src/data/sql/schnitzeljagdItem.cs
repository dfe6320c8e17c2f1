using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A scavenger-hunt route: list row of the hunt list (title and points label) and the hunt's
    /// detail page (route facts, course, stations).
    /// </summary>
    public class schnitzeljagdItem : itemBase
    {
        private string _punkteBez;
        private string _MapIcon;

        public string bez { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public string MapIconDesc { get; set; }
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
        public string startort { get; set; }
        public string destination { get; set; }
        public string strasse { get; set; }
        public string hnr { get; set; }
        public string plz { get; set; }
        public string ort { get; set; }
        public string length { get; set; }
        public string time { get; set; }
        public string highest { get; set; }
        public string lowest { get; set; }
        public int asphaltpahts { get; set; }
        public int garvalpaths { get; set; }
        public int wildpaths { get; set; }
        public bool beschilderung { get; set; }
        public bool familyfriendly { get; set; }
        public bool kinderwagentauglich { get; set; }
        public List<jsonRouteListItem.polygonPoint> polygon { get; set; }

        /// <summary>
        /// The stations, in the order they are to be found; null when the route has none.
        /// </summary>
        public List<poiItem> pois { get; set; }

        /// <summary>
        /// Points the route is worth.
        /// </summary>
        public int punkte { get; set; }

        /// <summary>
        /// 6991 to 6993 are scavenger hunts (6992 needs a profile, 6992 and 6993 have a ranking).
        /// </summary>
        public int schnitzeljagdtyp { get; set; }
        public bool schnitzeljagdNeustartErlaubt { get; set; }

        /// <summary>
        /// The map icon; the detail page keeps the icon of the list entry it came from.
        /// </summary>
        public string MapIcon
        {
            get { return _MapIcon; }
            set { _MapIcon = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// "earned/total Punkte", set by the hunt list and updated when a station is found; it is
        /// the list row's second line.
        /// </summary>
        public string punkteBez
        {
            get { return _punkteBez; }
            set
            {
                _punkteBez = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SubTitle));
                OnPropertyChanged(nameof(SubTitleVisible));
            }
        }

        protected override string getTitle()
        {
            return bez;
        }

        protected override string getSubTitle()
        {
            return punkteBez;
        }

        protected override string getImage()
        {
            return foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonRouteListItem;
            if (json == null)
                return false;
            // The list needs the stations too: their points make the row's points label.
            bez = json.bez;
            foto = json.foto;
            punkte = json.punkte;
            schnitzeljagdtyp = json.schnitzeljagdtyp;
            schnitzeljagdNeustartErlaubt = json.schnitzeljagdneustarterlaubt;
            MapIcon = json.mapicon;
            MapIconDesc = json.mapicondesc;
            Latitude = json.lat;
            Longitude = json.lng;
            pois = poiItem.loadList(Gnr, json.pois);
            if (jsonIsList)
                return true;
            text = json.text;
            startort = json.startort;
            destination = json.destination;
            strasse = json.strasse;
            hnr = json.hnr;
            plz = json.plz;
            ort = json.ort;
            length = json.length;
            time = json.time;
            highest = json.highest;
            lowest = json.lowest;
            asphaltpahts = json.asphaltpahts;
            garvalpaths = json.garvalpaths;
            wildpaths = json.wildpaths;
            beschilderung = json.beschilderung;
            familyfriendly = json.familyfriendly;
            kinderwagentauglich = json.kinderwagentauglich;
            polygon = json.polygon;
            return true;
        }
    }
}
