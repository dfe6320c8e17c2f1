using gem2go.data.json;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// An answer of a poll: its text, the votes it got and the colour of its result bar.
    /// </summary>
    public class televotingItemWert : itemBase
    {
        public string Bezeichnung { get; set; }
        public int Anzahl { get; set; }

        /// <summary>
        /// The result bar's colour as hex text ("#RRGGBB"); empty for the default colour.
        /// </summary>
        public string Farbe { get; set; }

        /// <summary>
        /// The colour of a hex text; gray where it is empty or no colour, so that the bar shows.
        /// </summary>
        public Color getColor(string hex)
        {
            Color color = gemeindeKonfig.colorFromHex(hex);
            return color == Color.Transparent ? Color.Gray : color;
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
            var json = source as jsonTelevotingListItem.jsonTelevotingWert;
            if (json == null)
                return false;
            Bezeichnung = json.text;
            Anzahl = json.anzahl;
            Farbe = json.farbe;
            return true;
        }
    }
}
