using System.Collections.Generic;
using gem2go.data.json;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// A point of interest: list row of a POI category, topic or route, the POI detail page and a
    /// scavenger-hunt station.
    /// </summary>
    public class poiItem : itemBase
    {
        private string _Distance;
        private int _userpunkte;
        private string _mapIcon;

        public string bez { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public string mapIconDesc { get; set; }
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
        public string ortname { get; set; }
        public string strasse { get; set; }
        public string hnr { get; set; }
        public string plz { get; set; }
        public string ort { get; set; }
        public string tel { get; set; }
        public string mail { get; set; }
        public string web { get; set; }
        public string Oeffnungszeiten { get; set; }
        public string Oeffnungszeitenue { get; set; }
        public Oeffnungsstatus Oeffnungsstatus { get; set; }
        public string VorHtml { get; set; }
        public int querverweis { get; set; }
        public string querverweisobjekttyp { get; set; }
        public int themaReihung { get; set; }
        public int punkte { get; set; }
        public List<jsonPoiKatListItem> themen { get; set; }

        /// <summary>
        /// How a scavenger-hunt station is unlocked: 6901 GPS, 6902 QR code, 6903 beacon, 6904 GPS
        /// or beacon, 6905 QR code or beacon, 6906 all three; else GPS or QR code.
        /// </summary>
        public int sicherheitsstufe { get; set; }

        /// <summary>
        /// The word after a station's points ("Punkt", "Punkte"); null without points.
        /// </summary>
        public string SubTitleFormat { get; set; }

        /// <summary>
        /// How the station is unlocked ("Freischalten per GPS", …), from sicherheitsstufe.
        /// </summary>
        public string QrGpsString { get; set; }

        /// <summary>
        /// Reviews; null when the POI can't be reviewed.
        /// </summary>
        public List<ratingItem> ratings { get; set; }

        /// <summary>
        /// The map icon; a detail page keeps the icon of the list entry it came from.
        /// </summary>
        public string mapIcon
        {
            get { return _mapIcon; }
            set { _mapIcon = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The circle colour of the list image: the POI's own, else its category's.
        /// </summary>
        public Color Farbe { get; set; } = Color.Transparent;

        /// <summary>
        /// "Entfernung ~3.4km", set by the list once the position is known.
        /// </summary>
        public string Distance
        {
            get { return _Distance; }
            set
            {
                _Distance = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SubVisible));
            }
        }

        /// <summary>
        /// The points earned at this scavenger-hunt station.
        /// </summary>
        public int userpunkte
        {
            get { return _userpunkte; }
            set { _userpunkte = value; OnPropertyChanged(); }
        }

        public bool HasRatings
        {
            get { return ratings != null && ratings.Count > 0; }
        }

        public string RatingValue
        {
            get { return ratingItem.getRatingValue(ratings); }
        }

        /// <summary>
        /// "Jetzt geöffnet" / "Jetzt geschlossen" for the list row, empty without a status.
        /// </summary>
        public string Oeffnungstext
        {
            get
            {
                switch (Oeffnungsstatus)
                {
                    case Oeffnungsstatus.Open:
                        return Gem2Go.AppResourceTexts.lblNowOpen;
                    case Oeffnungsstatus.Closed:
                        return Gem2Go.AppResourceTexts.lblNowClosed;
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Green while open, red while closed (as on the detail page).
        /// </summary>
        public Color OpenColor
        {
            get
            {
                switch (Oeffnungsstatus)
                {
                    case Oeffnungsstatus.Open:
                        return Color.Green;
                    case Oeffnungsstatus.Closed:
                        return Color.Red;
                    default:
                        return Color.Default;
                }
            }
        }

        /// <summary>
        /// The list row's second line (ratings, distance, open state) shows when it has any of
        /// them.
        /// </summary>
        public bool SubVisible
        {
            get { return HasRatings || !string.IsNullOrEmpty(Distance) || !string.IsNullOrEmpty(Oeffnungstext); }
        }

        protected override string getTitle()
        {
            return bez;
        }

        /// <summary>
        /// The place; a hunt's station (the hunt page sets its way to unlock) shows its points and
        /// how it is unlocked instead ("5/5 Punkte, Freischalten per GPS").
        /// </summary>
        protected override string getSubTitle()
        {
            return QrGpsString == null ? ortname : (SubTitleFormat == null ? "" : userpunkte + "/" + punkte + " " + SubTitleFormat + ", ") + QrGpsString;
        }

        protected override string getImage()
        {
            return foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonPoiListItem;
            if (json == null)
                return false;
            bez = json.bez;
            text = json.text;
            foto = json.foto;
            if (!string.IsNullOrEmpty(json.farbe))
                Farbe = Color.FromHex(json.farbe);
            mapIcon = json.mapicon;
            mapIconDesc = json.mapicondesc;
            Latitude = json.lat;
            Longitude = json.lng;
            ortname = json.ortname;
            strasse = json.strasse;
            hnr = json.hnr;
            plz = json.plz;
            ort = json.ort;
            tel = json.tel;
            mail = json.mail;
            web = json.web;
            Oeffnungszeiten = json.oeffnungszeiten;
            Oeffnungszeitenue = string.IsNullOrEmpty(json.oeffnungszeitenue) ? Gem2Go.AppResourceTexts.lblOpenTimes : json.oeffnungszeitenue;
            Oeffnungsstatus = json.geoeffnet.HasValue ? (json.geoeffnet.Value ? Oeffnungsstatus.Open : Oeffnungsstatus.Closed) : Oeffnungsstatus.NotSet;
            VorHtml = json.vorhtml;
            querverweis = json.querverweis ?? 0;
            querverweisobjekttyp = json.querverweisobjekttyp;
            themaReihung = json.themareihung;
            punkte = json.punkte;
            sicherheitsstufe = json.sicherheitsstufe;
            themen = json.themen;
            ratings = ratingItem.loadList(Gnr, json.ratings);
            return true;
        }

        /// <summary>
        /// The POIs of a category, topic or route as items; null stays null.
        /// </summary>
        internal static List<poiItem> loadList(int gnr, List<jsonPoiListItem> pois)
        {
            if (pois == null)
                return null;
            var list = new List<poiItem>();
            foreach (var json in pois)
            {
                var item = new poiItem();
                item.loadFromJson(gnr, true, json);
                list.Add(item);
            }
            return list;
        }
    }
}
