/*
 * Holds one property offer read from a server record. loadJsonData copies every field of the
 * record, in the list form and the detail form alike. loadTypen later turns the kind and type ids
 * into names taken from the same answer's filter lists. loadTypen must run after loadJsonData,
 * because it matches on ArtTypId and TypTypId.
 */
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A property offer (Immobilie) of an outside provider: list row and detail page.
    /// </summary>
    public class immobilieListItem : itemBase
    {
        private string bez;

        public string Beschreibung { get; set; }
        public string BildUrl { get; set; }
        public string DetailUrl { get; set; }
        public int ArtTypId { get; set; }
        public int TypTypId { get; set; }

        /// <summary>
        /// The names of ArtTypId and TypTypId, set by loadTypen.
        /// </summary>
        public string FilterArtText { get; private set; }
        public string FilterTypText { get; private set; }

        public double AnzahlZimmer { get; set; }
        public string Flaeche { get; set; }
        public double KaufPreis { get; set; }
        public string Kaufpreis_qm { get; set; }
        public string MietPreis { get; set; }
        public string ObjektArt { get; set; }
        public string Strasse { get; set; }
        public string Hnr { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }
        /// <summary>
        /// NaN stands for no position until loadJsonData copies the record's coordinates.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
        public string ProviderName { get; set; }
        public string ProviderUrl { get; set; }
        public string ProviderLogoUrl { get; set; }

        /// <summary>
        /// Takes the names of the offer's kind and type from the answer's filter lists; an id
        /// the lists don't know gives null.
        /// </summary>
        public void loadTypen(jsonImmobilien immobilien)
        {
            // A null answer, a missing filter list or an id not in the list all end in null rather
            // than throwing; for example, ArtTypId 7 with filterart holding only ids 1 and 2 gives
            // null.
            FilterArtText = immobilien?.filterart?.FirstOrDefault(f => f.typid == ArtTypId)?.bez;
            FilterTypText = immobilien?.filtertyp?.FirstOrDefault(f => f.typid == TypTypId)?.bez;
            OnPropertyChanged(nameof(FilterArtText));
            OnPropertyChanged(nameof(FilterTypText));
            // SubTitle is built from FilterTypText, so bound list rows must be told that it
            // changed too.
            OnPropertyChanged(nameof(SubTitle));
        }

        protected override string getTitle()
        {
            return bez;
        }

        /// <summary>
        /// The type and place: "Wohnung, 4020 Linz", each part only when set.
        /// </summary>
        protected override string getSubTitle()
        {
            // The place is joined first, so "4020 Linz" counts as one part after the type; with no
            // FilterTypText the subtitle is the place alone.
            return gelbeseiteItem.join(", ", FilterTypText, gelbeseiteItem.join(" ", Plz, Ort));
        }

        protected override string getImage()
        {
            return BildUrl;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonImmobilien.immobilie;
            // Any other record type returns false and leaves the item's own fields as they were.
            if (json == null)
                return false;
            // jsonIsList is not read here: both forms take every field.
            bez = json.bez;
            Beschreibung = json.beschreibung;
            BildUrl = json.bildurl;
            DetailUrl = json.detailurl;
            ArtTypId = json.arttypid;
            TypTypId = json.typtypid;
            AnzahlZimmer = json.anzahlzimmer;
            Flaeche = json.flaeche;
            KaufPreis = json.kaufpreis;
            Kaufpreis_qm = json.kaufpreis_qm;
            MietPreis = json.mietpreis;
            ObjektArt = json.objektart;
            Strasse = json.strasse;
            Hnr = json.hnr;
            Plz = json.plz;
            Ort = json.ort;
            Latitude = json.lat;
            Longitude = json.lng;
            ProviderName = json.providername;
            ProviderUrl = json.providerurl;
            ProviderLogoUrl = json.providerlogourl;
            return true;
        }
    }
}
