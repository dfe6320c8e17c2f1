using System.Globalization;
using gem2go.data.json;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// A reward of the bonus card a driver can choose for a ride: a row with its name and amount,
    /// whose background (Color) the list sets to mark the chosen one.
    /// </summary>
    public class praemienItem : itemBase
    {
        private Color _Color = Color.White;

        public string Bezeichnung { get; set; }
        public double Betrag { get; set; }

        public Color Color
        {
            get { return _Color; }
            set { _Color = value; OnPropertyChanged(); }
        }

        protected override string getTitle()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// The amount, "3.50 €" (in the current culture); none for a reward that costs nothing.
        /// </summary>
        protected override string getSubTitle()
        {
            return Betrag > 0 ? Betrag.ToString("0.00", CultureInfo.CurrentCulture) + " €" : null;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonPcardListItem.jsonPraemie;
            if (json == null)
                return false;
            Bezeichnung = json.bez;
            Betrag = json.betrag;
            return true;
        }
    }
}
