namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a department: name, contact, address, office building and room, text
    /// and map position.
    /// </summary>
    public class jsonAbteilungListItem : jsonDataItem
    {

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
