using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A council decision from the SOLNOREN document system: list row (title, date), filtered
    /// by committee (Abteilung) and year (within Datum), and detail page with number, dates,
    /// committee, file and attachments.
    /// </summary>
    public class BeschluesseSolnorenItem : itemBase
    {
        public string DokumentId { get; set; }
        public string Bezeichnung { get; set; }
        public int Nr { get; set; }

        /// <summary>
        /// Decision date as display text; empty, never null, as the year filter searches it.
        /// </summary>
        public string Datum { get; set; } = "";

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

        protected override string getSubTitle()
        {
            return Datum;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var doc = source as jsonBeschluesseSolnorenItem;
            if (doc == null)
                return false;

            DokumentId = doc.dokumentid;
            Bezeichnung = doc.bezeichnung;
            Nr = doc.nr;
            Datum = doc.datum ?? "";
            DatumVon = doc.datumvon;
            DatumBis = doc.datumbis;
            Abteilung = doc.abteilung;
            Datei = doc.datei;
            DateiTyp = doc.dateityp;
            Anhaenge = jsonIsList ? new List<SolnorenAnhaenge>() : AmtstafelSolnorenItem.WithFile(doc.anhaenge);
            return true;
        }
    }
}
