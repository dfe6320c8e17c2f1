namespace gem2go.data.json
{
    /// <summary>
    /// Server-side list item for a directory entry (yellow pages, sector, municipal business):
    /// its description, address (adr…), contact persons (kon…, kon…2) and representative (vor…)
    /// blocks, adding the two flags that decide whether calendar dates and events are fetched.
    /// </summary>
    public class jsonGelbeSeiteListItem : jsonDataItem
    {
        public bool? showkalendar { get; set; }
        public bool? showva { get; set; }

        /// <summary>
        /// Entry type; "2" has no contact persons, above 2 opens the search.
        /// </summary>
        public string typid { get; set; }

        /// <summary>
        /// The yellow-pages type (menu) the entry's sub-list is read with, as digits.
        /// </summary>
        public string imenu { get; set; }

        /// <summary>
        /// The sector a sector entry opens; null for a business.
        /// </summary>
        public int? branchenid { get; set; }

        /// <summary>
        /// The entry is a municipal business (opens its own detail page).
        /// </summary>
        public bool? gmdbetrieb { get; set; }

        public string logo { get; set; }

        public string branchen { get; set; }
        public string branchenue { get; set; }
        public string produkte { get; set; }

        public string konfunktion { get; set; }
        public string konadress { get; set; }

        public string kontitel2 { get; set; }
        public string konvorname2 { get; set; }
        public string konnachname2 { get; set; }
        public string konhtitel2 { get; set; }
        public string konfunktion2 { get; set; }
        public string kontel2 { get; set; }
        public string konemail2 { get; set; }
        public string konadress2 { get; set; }

        public string vortitel { get; set; }
        public string vorvorname { get; set; }
        public string vornachname { get; set; }
        public string vorhtitel { get; set; }
        public string vorfunktion { get; set; }
        public string vortel1 { get; set; }
        public string voremail { get; set; }
        public string voradress { get; set; }
    }
}
