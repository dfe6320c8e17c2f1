namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a department: name, contact, address, office building and room, text
    /// and map position.
    /// </summary>
    public class jsonAbteilungListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string text { get; set; }
        public string vorhtml { get; set; }
        public string foto { get; set; }

        public string tel { get; set; }
        public string email { get; set; }
        public string strasse { get; set; }
        public string hnr { get; set; }
        public string plz { get; set; }
        public string ort { get; set; }

        public string amtsgebaeude { get; set; }

        /// <summary>
        /// Heading shown above amtsgebaeude.
        /// </summary>
        public string amtsgebaeudeue { get; set; }

        public string zimmer { get; set; }

        public double? latitude { get; set; }
        public double? longitude { get; set; }
    }
}
