using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A person: list row (name with titles, function, party line, photo) and detail page with
    /// contact, office building, room, hours and text.
    /// </summary>
    public class personItem : itemBase
    {
        /// <summary>
        /// What the list row's subtitle shows: Standard the function; BuechereimAmt (list type
        /// 210) where the person is found in the office, the room, else the office building.
        /// </summary>
        public enum SubTitleFormatTyp
        {
            Standard,
            BuechereimAmt
        }

        private string _Funktion;
        private string _ParteiBez;
        private SubTitleFormatTyp _SubTitleFormat = SubTitleFormatTyp.Standard;

        public string Titel { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string HTitel { get; set; }
        public string Foto { get; set; }

        public string Tel { get; set; }
        public string Mobil { get; set; }
        public string TelPrivat { get; set; }
        public string Email { get; set; }
        public string EmailPrivat { get; set; }
        public string Strasse { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }

        public string Amtsgebaeude { get; set; }

        /// <summary>
        /// Heading shown above Amtsgebaeude.
        /// </summary>
        public string AmtsgebaeudeUe { get; set; }

        public string Raum { get; set; }
        public string Zeiten { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// The person's function; a list of role holders sets it after loading.
        /// </summary>
        public string Funktion
        {
            get { return _Funktion; }
            set
            {
                _Funktion = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SubTitle));
                OnPropertyChanged(nameof(SubTitleVisible));
            }
        }

        public string ParteiBez
        {
            get { return _ParteiBez; }
            set
            {
                _ParteiBez = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ParteiBezVisible));
            }
        }

        /// <summary>
        /// Whether the list row shows the party line.
        /// </summary>
        public bool ParteiBezVisible
        {
            get { return !string.IsNullOrEmpty(ParteiBez); }
        }

        public SubTitleFormatTyp SubTitleFormat
        {
            get { return _SubTitleFormat; }
            set
            {
                _SubTitleFormat = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SubTitle));
                OnPropertyChanged(nameof(SubTitleVisible));
            }
        }

        /// <summary>
        /// "Titel Vorname Nachname, HTitel", leaving out what is empty.
        /// </summary>
        protected override string getTitle()
        {
            string name = string.Join(" ", new[] { Titel, Vorname, Nachname }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
            if (!string.IsNullOrWhiteSpace(HTitel))
                name = string.IsNullOrEmpty(name) ? HTitel.Trim() : name + ", " + HTitel.Trim();
            return name;
        }

        protected override string getSubTitle()
        {
            if (SubTitleFormat == SubTitleFormatTyp.BuechereimAmt)
            {
                string raum = PlainText(Raum);
                return !string.IsNullOrEmpty(raum) ? raum : PlainText(Amtsgebaeude);
            }
            return Funktion;
        }

        protected override string getImage()
        {
            return Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var person = source as jsonPersonListItem;
            if (person == null)
                return false;

            Titel = person.titel;
            Vorname = person.vorname;
            Nachname = person.nachname;
            HTitel = person.htitel;
            _Funktion = person.funktion;
            _ParteiBez = person.parteibez;
            Foto = person.foto;
            Amtsgebaeude = person.amtsgebaeude;
            AmtsgebaeudeUe = person.amtsgebaeudeue;
            Raum = person.raum;
            if (jsonIsList)
                return true;

            Tel = person.tel;
            Mobil = person.mobil;
            TelPrivat = person.telprivat;
            Email = person.email;
            EmailPrivat = person.emailprivat;
            Strasse = person.strasse;
            Plz = person.plz;
            Ort = person.ort;
            Zeiten = person.zeiten;
            Text = person.text;
            return true;
        }

        /// <summary>
        /// HTML as one line of plain text: tags removed, entities decoded, white space collapsed;
        /// null when nothing is left.
        /// </summary>
        internal static string PlainText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return null;
            string text = Regex.Replace(html, "<[^>]+>", " ");
            text = WebUtility.HtmlDecode(text);
            text = Regex.Replace(text, "\\s+", " ").Trim();
            return text.Length == 0 ? null : text;
        }
    }
}
