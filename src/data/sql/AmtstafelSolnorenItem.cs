using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A notice-board document from the SOLNOREN document system: list row (title, posting
    /// period) and detail page with number, dates, department, file and attachments.
    /// </summary>
    public class AmtstafelSolnorenItem : itemBase
    {
        public string DokumentId { get; set; }
        public string Bezeichnung { get; set; }
        public int Nr { get; set; }
        public string Datum { get; set; }
        public string DatumVon { get; set; }
        public string DatumBis { get; set; }
        public string Abteilung { get; set; }
        public string Datei { get; set; }
        public string DateiTyp { get; set; }

        /// <summary>
        /// The attachments that have a file; empty, never null.
        /// </summary>
        public List<SolnorenAnhaenge> Anhaenge { get; set; } = new List<SolnorenAnhaenge>();

        protected override string getTitle()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// The posting period "DatumVon - DatumBis" when both are given, else Datum.
        /// </summary>
        protected override string getSubTitle()
        {
            if (!string.IsNullOrEmpty(DatumVon) && !string.IsNullOrEmpty(DatumBis))
                return DatumVon + " - " + DatumBis;
            return Datum;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var doc = source as jsonAmtstafelSolnorenItem;
            if (doc == null)
                return false;

            DokumentId = doc.dokumentid;
            Bezeichnung = doc.bezeichnung;
            Nr = doc.nr;
            Datum = doc.datum;
            DatumVon = doc.datumvon;
            DatumBis = doc.datumbis;
            Abteilung = doc.abteilung;
            Datei = doc.datei;
            DateiTyp = doc.dateityp;
            Anhaenge = jsonIsList ? new List<SolnorenAnhaenge>() : WithFile(doc.anhaenge);
            return true;
        }

        /// <summary>
        /// The attachments that have a file address (the detail page opens each by it); an
        /// empty list for none.
        /// </summary>
        internal static List<SolnorenAnhaenge> WithFile(List<SolnorenAnhaenge> anhaenge)
        {
            if (anhaenge == null)
                return new List<SolnorenAnhaenge>();
            return anhaenge.Where(a => a != null && !string.IsNullOrEmpty(a.Datei)).ToList();
        }
    }
}
