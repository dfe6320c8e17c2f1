namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a person: name with titles, function, party, contact, office building,
    /// room, hours and text.
    /// </summary>
    public class jsonPersonListItem : jsonDataItem
    {
        public string nachname { get; set; }
        public string htitel { get; set; }
        public string funktion { get; set; }
        public string parteibez { get; set; }

        public string mobil { get; set; }
        public string telprivat { get; set; }
        public string emailprivat { get; set; }

        public string amtsgebaeude { get; set; }

        /// <summary>
        /// Heading shown above amtsgebaeude.
        /// </summary>
        public string amtsgebaeudeue { get; set; }

        public string raum { get; set; }
    }
}
