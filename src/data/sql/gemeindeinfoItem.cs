using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// The municipality's own office: header (picture, office and municipality name), call, mail
    /// and contact actions, opening hours with the open-now state, office hours, address block,
    /// notes, map and contact details.
    /// </summary>
    public class gemeindeinfoItem : itemBase
    {
        private string _Foto;

        /// <summary>
        /// Name of the office, e.g. "Musterdorf".
        /// </summary>
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Kind of office, e.g. "Gemeindeamt"; stands before Bezeichnung.
        /// </summary>
        public string AmtsBez { get; set; }

        /// <summary>
        /// Name of the place, the map pin's title where the office has no name.
        /// </summary>
        public string Ortname { get; set; }

        public string Tel1 { get; set; }
        public string Tel2 { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Certified mail address (PEC); preferred to Email where set.
        /// </summary>
        public string ZertifizierteEmail { get; set; }

        public string Url { get; set; }
        public string Strasse { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }

        /// <summary>
        /// Position; NaN where the server sends none.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;

        public double Longitude { get; set; } = double.NaN;

        public string MapIcon { get; set; }
        public string MapIconDesc { get; set; }

        /// <summary>
        /// Opening hours (HTML).
        /// </summary>
        public string Oeffnungszeiten { get; set; }

        /// <summary>
        /// Heading of the opening hours; the app's "Öffnungszeiten" where the server sends none.
        /// </summary>
        public string Oeffnungszeitenue { get; set; }

        /// <summary>
        /// Whether the office is open now: Open or Closed as the server reports it, NotSet where
        /// it reports nothing.
        /// </summary>
        public Oeffnungsstatus Oeffnungsstatus { get; set; } = Oeffnungsstatus.NotSet;

        /// <summary>
        /// Office hours (HTML).
        /// </summary>
        public string Zeiten { get; set; }

        /// <summary>
        /// Notes (HTML).
        /// </summary>
        public string VorHtml { get; set; }

        /// <summary>
        /// Contact details (HTML).
        /// </summary>
        public string KontaktDaten { get; set; }

        /// <summary>
        /// Kind and name of the office, e.g. "Gemeindeamt Musterdorf".
        /// </summary>
        protected override string getTitle()
        {
            return ((AmtsBez ?? "") + " " + (Bezeichnung ?? "")).Trim();
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var info = source as jsonGemeindeInfo;
            if (info == null)
                return false;

            Bezeichnung = info.bez;
            AmtsBez = info.amtsbez;
            Ortname = info.ortname;
            _Foto = info.foto;
            Tel1 = info.tel1;
            Tel2 = info.tel2;
            Email = info.email;
            ZertifizierteEmail = info.zertifizierteemail;
            Url = info.url;
            Strasse = info.strasse;
            Plz = info.plz;
            Ort = info.ort;
            Latitude = info.latitude ?? double.NaN;
            Longitude = info.longitude ?? double.NaN;
            MapIcon = info.mapicon;
            MapIconDesc = info.mapicondesc;
            Oeffnungszeiten = info.oeffnungszeiten;
            Oeffnungszeitenue = string.IsNullOrEmpty(info.oeffnungszeitenue) ? Gem2Go.AppResourceTexts.lblOpenTimes : info.oeffnungszeitenue;
            Oeffnungsstatus = !info.geoeffnet.HasValue ? Oeffnungsstatus.NotSet
                : info.geoeffnet.Value ? Oeffnungsstatus.Open : Oeffnungsstatus.Closed;
            Zeiten = info.zeiten;
            VorHtml = info.vorhtml;
            KontaktDaten = info.kontaktdaten;
            return true;
        }
    }
}
