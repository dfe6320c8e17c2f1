using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An on-duty service (Notdienst): a service type of the overview (Typ above 0, opens the list
    /// of that type) or a service on duty, whose sub-title is its duty period.
    /// </summary>
    public class notdienstItem : itemBase
    {
        private string bez;
        private VeranstaltungDatum datum;
        private bool _IsList = true;
        private string _AllDayLongFormatString = "";
        private string _UntilEndOfDayFormatString = " {0}";

        public int Typ { get; set; }
        public string Titel { get; set; }
        public string Vorname { get; set; }
        public string Name { get; set; }
        public string Strasse { get; set; }
        public string HNr { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }
        public string Tel { get; set; }
        public string Info { get; set; }
        public string Zeiten { get; set; }
        public string VorHtml { get; set; }
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;

        /// <summary>
        /// Shown as a list row (true) or as the detail page (false): the row adds the place to
        /// the duty period.
        /// </summary>
        public bool IsList
        {
            get { return _IsList; }
            set { _IsList = value; OnPropertyChanged(nameof(SubTitle)); }
        }

        /// <summary>
        /// Appended to an all-day duty, e.g. " ganztägig".
        /// </summary>
        public string AllDayLongFormatString
        {
            get { return _AllDayLongFormatString; }
            set { _AllDayLongFormatString = value; OnPropertyChanged(nameof(SubTitle)); }
        }

        /// <summary>
        /// Appended to a duty running to the end of its day; {0} is the start time, e.g.
        /// " ab {0} Uhr".
        /// </summary>
        public string UntilEndOfDayFormatString
        {
            get { return _UntilEndOfDayFormatString; }
            set { _UntilEndOfDayFormatString = value; OnPropertyChanged(nameof(SubTitle)); }
        }

        /// <summary>
        /// The person or business ("Dr. Anna Berger"), else the entry's name.
        /// </summary>
        protected override string getTitle()
        {
            string name = gelbeseiteItem.join(" ", Titel, Vorname, Name);
            return string.IsNullOrEmpty(name) ? bez : name;
        }

        /// <summary>
        /// The duty period ("01.03.2024 08:00 - 02.03.2024 08:00"), in a list row followed by the
        /// place (", Linz"); empty for a service type.
        /// </summary>
        protected override string getSubTitle()
        {
            if (datum == null)
                return IsList ? Ort : null;
            string zeitraum = new VeranstaltungDatum
            {
                dtVon = datum.dtVon,
                dtBis = datum.dtBis,
                isGanztaegig = datum.isGanztaegig,
                AllDayLongFormatString = AllDayLongFormatString ?? "",
                UntilEndOfDayFormatString = UntilEndOfDayFormatString ?? " {0}"
            }.ToString();
            return IsList ? gelbeseiteItem.join(", ", zeitraum, Ort) : zeitraum;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonNotdienstListItem;
            if (json == null)
                return false;
            _IsList = jsonIsList;
            bez = json.bez;
            Typ = json.typ;
            Titel = json.titel;
            Vorname = json.vorname;
            Name = json.name;
            Strasse = json.strasse;
            HNr = json.hnr;
            Plz = json.plz;
            Ort = json.ort;
            Tel = json.tel;
            Info = json.info;
            Zeiten = json.zeiten;
            VorHtml = json.vorhtml;
            Latitude = json.lat;
            Longitude = json.lng;
            datum = json.datum;
            return true;
        }
    }
}
