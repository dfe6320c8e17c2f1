using System;
using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An election (or a polling district's result): list row with its date, and the detail page
    /// with turnout, the parties' results next to the reference election, and the polling
    /// districts. Counts are int.MinValue and Datum DateTime.MinValue where not known.
    /// </summary>
    public class wahlItem : itemBase
    {
        private string bez;

        public string Text { get; set; }
        public DateTime Datum { get; set; } = DateTime.MinValue;
        public int Berechtigt { get; set; } = int.MinValue;
        public int Abgegeben { get; set; } = int.MinValue;
        public int Gueltig { get; set; } = int.MinValue;
        public int Ungueltig { get; set; } = int.MinValue;
        public int Wahlkarten { get; set; } = int.MinValue;
        public int FremdWahlkarten { get; set; } = int.MinValue;

        /// <summary>
        /// The parties' results; null when there are none.
        /// </summary>
        public List<wahlErgebnissItem> Ergebniss { get; set; }

        /// <summary>
        /// The election compared with (the first one); null when there is none.
        /// </summary>
        public List<wahlItem> Refwahl { get; set; }

        /// <summary>
        /// The polling districts; null when there are none.
        /// </summary>
        public List<sprengelItem> Sprengeln { get; set; }

        /// <summary>
        /// The foreign voting cards column shows when the election has that count.
        /// </summary>
        public bool ShowFremdWahlkarten
        {
            get { return FremdWahlkarten != int.MinValue; }
        }

        protected override string getTitle()
        {
            return bez;
        }

        /// <summary>
        /// The election day, "dd.MM.yyyy".
        /// </summary>
        protected override string getSubTitle()
        {
            return Datum == DateTime.MinValue || Datum == DateTime.MaxValue ? null : Datum.ToString("dd.MM.yyyy");
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonWahlListItem;
            if (json == null)
                return false;
            bez = json.bez;
            Datum = json.datum ?? DateTime.MinValue;
            if (jsonIsList)
                return true;
            Text = json.text;
            Berechtigt = json.berechtigt ?? int.MinValue;
            Abgegeben = json.abgegeben ?? int.MinValue;
            Gueltig = json.gueltig ?? int.MinValue;
            Ungueltig = json.ungueltig ?? int.MinValue;
            Wahlkarten = json.wahlkarten ?? int.MinValue;
            FremdWahlkarten = json.fremdwahlkarten ?? int.MinValue;

            Refwahl = null;
            if (json.refwahl != null && json.refwahl.Count > 0)
            {
                Refwahl = new List<wahlItem>();
                foreach (var jsonRef in json.refwahl.Where(r => r != null))
                {
                    var refItem = new wahlItem();
                    refItem.loadFromJson(Gnr, false, jsonRef);
                    Refwahl.Add(refItem);
                }
            }

            Ergebniss = loadErgebniss(Gnr, json.ergebniss);
            if (Ergebniss != null)
            {
                // Shares are of the valid votes; where those aren't known, of the parties' votes
                // together. Each party is set against the party of the same name in the first
                // reference election.
                wahlItem refWahl = Refwahl != null ? Refwahl.FirstOrDefault() : null;
                int basis = stimmenBasis(this);
                int refBasis = refWahl != null ? stimmenBasis(refWahl) : int.MinValue;
                foreach (var ergebnis in Ergebniss)
                {
                    ergebnis.Basis = basis;
                    var refErgebnis = refWahl != null && refWahl.Ergebniss != null
                        ? refWahl.Ergebniss.FirstOrDefault(r => sameName(r.Bezeichnung, ergebnis.Bezeichnung))
                        : null;
                    if (refErgebnis != null)
                    {
                        ergebnis.RefStimmen = refErgebnis.Stimmen;
                        ergebnis.RefMandate = refErgebnis.Mandate;
                        ergebnis.RefBasis = refBasis;
                    }
                }
            }

            Sprengeln = null;
            if (json.sprengeln != null && json.sprengeln.Count > 0)
            {
                Sprengeln = new List<sprengelItem>();
                foreach (var jsonSprengel in json.sprengeln.Where(s => s != null))
                {
                    var sprengel = new sprengelItem { WahlOnr = onrAsInt };
                    sprengel.loadFromJson(Gnr, true, jsonSprengel);
                    Sprengeln.Add(sprengel);
                }
            }
            return true;
        }

        private static List<wahlErgebnissItem> loadErgebniss(int gnr, List<jsonWahlListItem.jsonErgebnis> list)
        {
            if (list == null || list.Count == 0)
                return null;
            var ergebniss = new List<wahlErgebnissItem>();
            foreach (var json in list.Where(e => e != null))
            {
                var ergebnis = new wahlErgebnissItem();
                ergebnis.loadFromJson(gnr, false, json);
                ergebniss.Add(ergebnis);
            }
            return ergebniss;
        }

        private static int stimmenBasis(wahlItem wahl)
        {
            if (wahl.Gueltig != int.MinValue && wahl.Gueltig > 0)
                return wahl.Gueltig;
            if (wahl.Ergebniss == null)
                return int.MinValue;
            int summe = wahl.Ergebniss.Where(e => e.Stimmen != int.MinValue && e.Stimmen > 0).Sum(e => e.Stimmen);
            return summe > 0 ? summe : int.MinValue;
        }

        private static bool sameName(string a, string b)
        {
            return a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
