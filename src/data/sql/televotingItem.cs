using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A poll (televoting): list row (question, date) and the voting page with its answers,
    /// whether this device may vote, and the result.
    /// </summary>
    public class televotingItem : itemBase
    {
        private string titel;
        private string foto;

        public string text { get; set; }

        /// <summary>
        /// The poll's date, "dd.MM.yyyy"; null without one.
        /// </summary>
        public string datum { get; set; }

        /// <summary>
        /// 160: several answers may be chosen; else one.
        /// </summary>
        public int votingtyp { get; set; }

        /// <summary>
        /// 2 and 3: one vote per device, canvote tells whether this device may still vote.
        /// </summary>
        public int sicherheitsstufe { get; set; }
        public bool canvote { get; set; }
        public bool abgelaufen { get; set; }
        public bool showergebnis { get; set; }
        public string textvotesuccess { get; set; }
        public string textalreadyvoted { get; set; }

        /// <summary>
        /// The answers in the order they are offered; empty when there are none.
        /// </summary>
        public List<televotingItemWert> Werte { get; set; } = new List<televotingItemWert>();

        protected override string getTitle()
        {
            return titel;
        }

        protected override string getSubTitle()
        {
            return datum;
        }

        protected override string getImage()
        {
            return foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonTelevotingListItem;
            if (json == null)
                return false;
            titel = json.titel;
            foto = json.foto;
            datum = json.datum?.ToString("dd.MM.yyyy");
            if (jsonIsList)
                return true;
            text = json.text;
            votingtyp = json.votingtyp;
            sicherheitsstufe = json.sicherheitsstufe;
            canvote = json.canvote;
            abgelaufen = json.abgelaufen;
            showergebnis = json.showergebnis;
            textvotesuccess = json.textvotesuccess;
            textalreadyvoted = json.textalreadyvoted;
            Werte = new List<televotingItemWert>();
            if (json.werte != null)
            {
                foreach (var jsonWert in json.werte)
                {
                    if (jsonWert == null)
                        continue;
                    var wert = new televotingItemWert();
                    wert.loadFromJson(Gnr, false, jsonWert);
                    Werte.Add(wert);
                }
            }
            return true;
        }
    }
}
