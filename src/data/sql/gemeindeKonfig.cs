using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// A municipality's configuration (from getGmdKonfig), kept in the local database: names,
    /// domain, start page, position, the services it has and its colours (as hex text).
    /// The header binds to it (HeaderTitle), so that one tells when it changes.
    /// </summary>
    public class gemeindeKonfig : INotifyPropertyChanged
    {
        private string _HeaderTitle;

        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey]
        public int Gnr { get; set; }

        public string MobileName { get; set; }
        public int MobilePiwikId { get; set; }
        public string Domain { get; set; }
        public string Title { get; set; }

        public string HeaderTitle
        {
            get { return _HeaderTitle; }
            set { _HeaderTitle = value; OnPropertyChanged(); }
        }

        public string HeaderIcon { get; set; }
        public string StartImage { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool HasApp { get; set; }
        public bool HasBaseMap { get; set; }
        public bool HasWikitude { get; set; }
        public bool HasRole { get; set; }
        public bool HasStrassenPush { get; set; }
        public bool IsShell { get; set; }
        public bool HatBuergermeldung { get; set; }
        public bool AnfrageAdresseRequired { get; set; }
        public string MenuTextColor { get; set; }
        public string BackgroundColor { get; set; }
        public string BorderColor { get; set; }

        /// <summary>
        /// When the server last changed the configuration; MinValue makes the next load fetch it
        /// again.
        /// </summary>
        public DateTime LastModifyDate { get; set; }

        public Color GetBackgroundColor
        {
            get { return getColor(BackgroundColor); }
        }

        public Color GetBorderColor
        {
            get { return getColor(BorderColor); }
        }

        /// <summary>
        /// The colour of a hex text ("#RRGGBB", "#AARRGGBB", …); Transparent when it is empty or
        /// no colour, which the views read as "not set".
        /// </summary>
        public Color getColor(string hex)
        {
            return colorFromHex(hex);
        }

        internal static Color colorFromHex(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex))
                return Color.Transparent;
            Color color = Color.FromHex(hex.Trim());
            return color == Color.Default ? Color.Transparent : color;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
