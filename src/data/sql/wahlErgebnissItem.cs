using System.Globalization;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A party's result in an election or polling district, next to its result in the reference
    /// election: votes, seats (int.MinValue where not known) and the vote shares as shown
    /// ("38.52%", the difference "+2.10%"; "-" where a share can't be worked out).
    /// </summary>
    public class wahlErgebnissItem : itemBase
    {
        public string Bezeichnung { get; set; }
        public int Stimmen { get; set; } = int.MinValue;
        public int Mandate { get; set; } = int.MinValue;
        public int RefStimmen { get; set; } = int.MinValue;
        public int RefMandate { get; set; } = int.MinValue;

        /// <summary>
        /// The votes the shares are of: the valid votes of the election and of the reference
        /// election (set by wahlItem).
        /// </summary>
        internal int Basis { get; set; } = int.MinValue;
        internal int RefBasis { get; set; } = int.MinValue;

        public string sProzent
        {
            get { return formatProzent(prozent(Stimmen, Basis)); }
        }

        public string sRefProzent
        {
            get { return formatProzent(prozent(RefStimmen, RefBasis)); }
        }

        /// <summary>
        /// The change of the share against the reference election in percentage points, with
        /// its sign.
        /// </summary>
        public string sDiffProzent
        {
            get
            {
                double? now = prozent(Stimmen, Basis);
                double? before = prozent(RefStimmen, RefBasis);
                if (now == null || before == null)
                    return "-";
                return (now.Value - before.Value).ToString("+0.00;-0.00;0.00", CultureInfo.CurrentCulture) + "%";
            }
        }

        private static double? prozent(int stimmen, int basis)
        {
            if (stimmen == int.MinValue || basis == int.MinValue || basis <= 0)
                return null;
            return stimmen * 100.0 / basis;
        }

        private static string formatProzent(double? value)
        {
            return value == null ? "-" : value.Value.ToString("0.00", CultureInfo.CurrentCulture) + "%";
        }

        protected override string getTitle()
        {
            return Bezeichnung;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonWahlListItem.jsonErgebnis;
            if (json == null)
                return false;
            Bezeichnung = json.bez;
            Stimmen = json.stimmen ?? int.MinValue;
            Mandate = json.mandate ?? int.MinValue;
            return true;
        }
    }
}
