namespace gem2go.data.json
{
    /// <summary>
    /// Server record of the municipality's own office: names, contact data, address and
    /// position, opening hours (HTML, with their heading and whether the office is open now),
    /// office hours, notes and contact details (HTML).
    /// </summary>
    public class jsonGemeindeInfo : jsonDataItem
    {
        public string bez { get; set; }
        public string amtsbez { get; set; }
        public string ortname { get; set; }
        public string foto { get; set; }

        public string tel1 { get; set; }
        public string tel2 { get; set; }
        public string email { get; set; }
        public string zertifizierteemail { get; set; }
        public string url { get; set; }

        public string strasse { get; set; }
        public string plz { get; set; }
        public string ort { get; set; }
        public double? latitude { get; set; }
        public double? longitude { get; set; }
        public string mapicon { get; set; }
        public string mapicondesc { get; set; }

        public string oeffnungszeiten { get; set; }
        public string oeffnungszeitenue { get; set; }

        /// <summary>
        /// Whether the office is open at the time of the request; null when the server does not
        /// know.
        /// </summary>
        public bool? geoeffnet { get; set; }

        public string zeiten { get; set; }
        public string vorhtml { get; set; }
        public string kontaktdaten { get; set; }
    }
}
