using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A found object (Fundamt): list row and detail page with the office that keeps it and its
    /// category path.
    /// </summary>
    public class fundamtItem : itemBase
    {
        /// <summary>
        /// One step of the object's category path.
        /// </summary>
        public class fundamtTyp
        {
            public string Bezeichnung { get; set; }
        }

        private string _Meldungstext;

        public string Bezeichnung { get; set; }

        /// <summary>
        /// The object's (sub)category; Int32.MinValue when it has none.
        /// </summary>
        public int TypId { get; set; } = int.MinValue;

        public string Fundbuero { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
        public string Tel { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Oeffnungszeiten { get; set; }
        public string ProviderLogoUrl { get; set; }

        /// <summary>
        /// The category path from the top-level category down to TypId ("Elektronik",
        /// "Mobiltelefon"), set by loadTypen; empty, never null.
        /// </summary>
        public List<fundamtTyp> FundamtTyps { get; private set; } = new List<fundamtTyp>();

        /// <summary>
        /// The office's notice, shown under the object.
        /// </summary>
        public string Meldungstext
        {
            get { return _Meldungstext; }
            set { _Meldungstext = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Builds the category path of TypId from the answer's category tree, following
        /// vorgaengertypid up to the top-level category.
        /// </summary>
        public void loadTypen(jsonFundamt fundamt)
        {
            var path = new List<fundamtTyp>();
            var filter = fundamt?.filter;
            if (filter != null)
            {
                var seen = new HashSet<int>();
                var typ = filter.FirstOrDefault(f => f.typid == TypId);
                while (typ != null && seen.Add(typ.typid))
                {
                    path.Insert(0, new fundamtTyp { Bezeichnung = typ.bez });
                    int parent = typ.vorgaengertypid;
                    typ = parent == int.MinValue ? null : filter.FirstOrDefault(f => f.typid == parent);
                }
            }
            FundamtTyps = path;
            OnPropertyChanged(nameof(FundamtTyps));
        }

        protected override string getTitle()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// The office and its place: "Fundamt Linz, Linz", each part only when set.
        /// </summary>
        protected override string getSubTitle()
        {
            return gelbeseiteItem.join(", ", Fundbuero, Ort);
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonFundamtListItem;
            if (json == null)
                return false;
            Bezeichnung = json.bez;
            TypId = json.typid ?? int.MinValue;
            Fundbuero = json.fundbuero;
            Strasse = json.strasse;
            Ort = json.ort;
            Tel = json.tel;
            Fax = json.fax;
            Email = json.email;
            Oeffnungszeiten = json.oeffnungszeiten;
            ProviderLogoUrl = json.providerlogourl;
            return true;
        }
    }
}
