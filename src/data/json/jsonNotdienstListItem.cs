namespace gem2go.data.json
{
    /// <summary>
    /// Server-side on-duty service (Notdienst): a service type of the overview (typ above 0) or a
    /// service on duty with its person or business, address and duty period.
    /// </summary>
    public class jsonNotdienstListItem : jsonDataItem
    {
        /// <summary>
        /// The service type whose list this entry opens; 0 for a service on duty.
        /// </summary>
        public int typ { get; set; }

        public string info { get; set; }

        /// <summary>
        /// The duty period; null for a service type.
        /// </summary>
        public VeranstaltungDatum datum { get; set; }
    }
}
