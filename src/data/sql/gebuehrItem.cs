using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A fee: list row (title, picture) and detail page (amounts without and with tax, text,
    /// file, persons in charge). A fee that only points to a responsibility (nurzustaendigkeit)
    /// opens that responsibility (zustaendigkeitOnr) instead.
    /// </summary>
    public class gebuehrItem : itemBase
    {
        private string _Bez;
        private string _Foto;

        /// <summary>
        /// Amount without tax as text with a decimal comma, e.g. "12" or "12,50".
        /// </summary>
        public string euroexclusive { get; set; }

        /// <summary>
        /// Heading above the amount without tax.
        /// </summary>
        public string euroexclusiveText { get; set; }

        /// <summary>
        /// Text after the amount without tax, e.g. "pro Jahr".
        /// </summary>
        public string zusatzeuroexcl { get; set; }

        public string euroinclusive { get; set; }
        public string euroinclusiveText { get; set; }
        public string zusatzeuroincl { get; set; }

        /// <summary>
        /// Whether an amount without decimals is shown with ",00".
        /// </summary>
        public bool shownachkomma { get; set; }

        /// <summary>
        /// Whether the fee only points to the responsibility zustaendigkeitOnr.
        /// </summary>
        public bool nurzustaendigkeit { get; set; }

        public int zustaendigkeitOnr { get; set; }

        public string text { get; set; }
        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateisize { get; set; }
        public string dateiExtension { get; set; }

        /// <summary>
        /// The persons in charge; never null.
        /// </summary>
        public List<personItem> personen { get; set; } = new List<personItem>();

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var gebuehr = source as jsonGebuehrListItem;
            if (gebuehr == null)
                return false;

            _Bez = gebuehr.bez;
            _Foto = gebuehr.foto;
            nurzustaendigkeit = gebuehr.nurzustaendigkeit ?? false;
            zustaendigkeitOnr = gebuehr.zustaendigkeitonr ?? 0;

            if (!jsonIsList)
            {
                euroexclusive = gebuehr.euroexclusive;
                euroexclusiveText = gebuehr.euroexclusivetext;
                zusatzeuroexcl = gebuehr.zusatzeuroexcl;
                euroinclusive = gebuehr.euroinclusive;
                euroinclusiveText = gebuehr.euroinclusivetext;
                zusatzeuroincl = gebuehr.zusatzeuroincl;
                shownachkomma = gebuehr.shownachkomma ?? false;
                text = gebuehr.text;
                datei = gebuehr.datei;
                dateibez = gebuehr.dateibez;
                dateisize = gebuehr.dateisize;
                dateiExtension = gebuehr.dateiextension;
                personen = (gebuehr.personen ?? new List<jsonPersonListItem>())
                    .Where(p => p != null)
                    .Select(p =>
                    {
                        var person = new personItem();
                        person.loadFromJson(Gnr, true, p);
                        return person;
                    })
                    .ToList();
            }
            return true;
        }
    }
}
