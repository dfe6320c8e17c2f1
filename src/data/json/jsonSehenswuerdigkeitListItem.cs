namespace gem2go.data.json
{
    /// <summary>
    /// Server-side sight (Sehenswürdigkeit): list entry and detail record with the provider's
    /// address (adr…) and the contact address (kon…).
    /// </summary>
    public class jsonSehenswuerdigkeitListItem : jsonDataItem
    {
        public string bez { get; set; }
        public string kurztext { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public string mapicon { get; set; }
        public string mapicondesc { get; set; }
        public double lat { get; set; } = double.NaN;
        public double lng { get; set; } = double.NaN;
        public string oeffnungszeiten { get; set; }
        public string vorhtml { get; set; }

        public string adrfirma { get; set; }
        public string adrvorname { get; set; }
        public string adrnachname { get; set; }
        public string adrstrasse { get; set; }
        public string adrhnr { get; set; }
        public string adrplz { get; set; }
        public string adrort { get; set; }
        public string adrtel1 { get; set; }
        public string adrtel2 { get; set; }
        public string adremail { get; set; }
        public string adrlink { get; set; }
        public string adrlinkbez { get; set; }

        public string konstrasse { get; set; }
        public string konhnr { get; set; }
        public string konplz { get; set; }
        public string konstadt { get; set; }
    }
}
