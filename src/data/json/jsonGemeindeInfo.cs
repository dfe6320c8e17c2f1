namespace gem2go.data.json
{
    /// <summary>
    /// Server record of the municipality's own office: names, contact data, address and
    /// position, opening hours (HTML, with their heading and whether the office is open now),
    /// office hours, notes and contact details (HTML).
    /// </summary>
    public class jsonGemeindeInfo : jsonDataItem
    {
        public string amtsbez { get; set; }

        public string tel1 { get; set; }
        public string tel2 { get; set; }
        public string zertifizierteemail { get; set; }

        public double? latitude { get; set; }
        public double? longitude { get; set; }

        public string kontaktdaten { get; set; }
    }
}
