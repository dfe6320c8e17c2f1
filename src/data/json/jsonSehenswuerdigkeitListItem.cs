namespace gem2go.data.json
{
    /// <summary>
    /// Server-side sight (Sehenswürdigkeit): list entry and detail record with the provider's
    /// address (adr…) and the contact address (kon…).
    /// </summary>
    public class jsonSehenswuerdigkeitListItem : jsonDataItem
    {
        public string kurztext { get; set; }

        public string adrfirma { get; set; }
        public string adrvorname { get; set; }
        public string adrnachname { get; set; }

        public string konstrasse { get; set; }
        public string konhnr { get; set; }
        public string konplz { get; set; }
        public string konstadt { get; set; }
    }
}
