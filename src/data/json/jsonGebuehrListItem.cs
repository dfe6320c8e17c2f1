using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a fee: title, text, picture, file, the amounts without and with tax
    /// (as text, decimal comma) with their headings and suffixes, the persons in charge, and the
    /// responsibility the fee stands for when it only points there (nurzustaendigkeit).
    /// </summary>
    public class jsonGebuehrListItem : jsonDataItem
    {
        public string euroexclusive { get; set; }
        public string euroexclusivetext { get; set; }
        public string zusatzeuroexcl { get; set; }
        public string euroinclusive { get; set; }
        public string euroinclusivetext { get; set; }
        public string zusatzeuroincl { get; set; }
        public bool? shownachkomma { get; set; }

        public bool? nurzustaendigkeit { get; set; }
        public int? zustaendigkeitonr { get; set; }
        public List<jsonPersonListItem> personen { get; set; }
    }
}
