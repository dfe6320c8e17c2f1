namespace gem2go.data.json
{
    /// <summary>
    /// Server-side on-duty service (Notdienst): a service type of the overview (typ above 0) or a
    /// service on duty with its person or business, address and duty period.
    /// </summary>
    public class jsonNotdienstListItem : jsonDataItem
    {
        public string bez { get; set; }

        /// <summary>
        /// The service type whose list this entry opens; 0 for a service on duty.
        /// </summary>
        public int typ { get; set; }

        public string titel { get; set; }
        public string vorname { get; set; }
        public string name { get; set; }
        public string strasse { get; set; }
        public string hnr { get; set; }
        public string plz { get; set; }
        public string ort { get; set; }
        public string tel { get; set; }
        public string info { get; set; }
        public string zeiten { get; set; }
        public string vorhtml { get; set; }
        public double lat { get; set; } = double.NaN;
        public double lng { get; set; } = double.NaN;

        /// <summary>
        /// The duty period; null for a service type.
        /// </summary>
        public VeranstaltungDatum datum { get; set; }
    }
}
