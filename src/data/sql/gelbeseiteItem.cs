/*
 * Turns either an office-hours record or a directory record from the server into a list row or
 * detail item. loadJsonData tries the office-hours type first and copies only its name, picture
 * and hours; otherwise it copies every directory field. The address subtitle is built with join,
 * which gemeindebetriebItem also uses. Distance is filled in later by the list and notifies its
 * bindings when it changes.
 */
using System;
using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A directory entry (yellow pages): list row of the business, sector and office-hours lists,
    /// and the detail page with address, contact persons, opening hours and map. A list row may
    /// stand for a sector (BranchenId), a municipal business (IsGmdbetrieb) or a sub-list (TypId,
    /// IMenuAsInt) instead of a business.
    /// </summary>
    public class gelbeseiteItem : itemBase
    {
        private string _Distance;

        public string Bez { get; set; }

        /// <summary>
        /// Entry type as the server writes it, "" when none.
        /// </summary>
        public string TypId { get; set; } = "";

        /// <summary>
        /// The yellow-pages type of the entry's sub-list; 0 when none.
        /// </summary>
        public int IMenuAsInt { get; set; }

        /// <summary>
        /// The sector the entry opens; Int32.MinValue for a business.
        /// </summary>
        public int BranchenId { get; set; } = Int32.MinValue;

        /// <summary>
        /// True only when the server sent true for gmdbetrieb; false and a missing value both read
        /// as false. ShowKalendar and ShowVa are read the same way.
        /// </summary>
        public bool IsGmdbetrieb { get; set; }
        public bool ShowKalendar { get; set; }
        public bool ShowVa { get; set; }

        public string Foto { get; set; }
        public string Logo { get; set; }
        public string MapIcon { get; set; }
        public string MapIconDesc { get; set; }
        /// <summary>
        /// NaN is kept only by an item loaded from an office-hours record, because the directory
        /// path assigns json.lat and json.lng unchanged.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;

        public string Text { get; set; }
        public string Branchen { get; set; }
        public string BranchenUe { get; set; }
        public string Produkte { get; set; }
        public string Oeffnungszeiten { get; set; }
        public string Oeffnungszeitenue { get; set; }
        public Oeffnungsstatus Oeffnungsstatus { get; set; }
        public string Zeiten { get; set; }
        public string VorHtml { get; set; }

        public string Datei { get; set; }
        public string DateiBez { get; set; }
        public string DateiExtension { get; set; }
        public string DateiSize { get; set; }

        public string AdrStrasse { get; set; }
        public string AdrHNr { get; set; }
        public string AdrPlz { get; set; }
        public string AdrOrt { get; set; }
        public string AdrTel1 { get; set; }
        public string AdrTel2 { get; set; }
        public string AdrEmail { get; set; }
        public string AdrLink { get; set; }
        public string AdrLinkBez { get; set; }

        public string KonTitel { get; set; }
        public string KonVorname { get; set; }
        public string KonNachname { get; set; }
        public string KonHTitel { get; set; }
        public string KonFunktion { get; set; }
        public string KonTel1 { get; set; }
        public string KonEmail { get; set; }
        public string KonAdress { get; set; }

        public string KonTitel2 { get; set; }
        public string KonVorname2 { get; set; }
        public string KonNachname2 { get; set; }
        public string KonHTitel2 { get; set; }
        public string KonFunktion2 { get; set; }
        public string KonTel2 { get; set; }
        public string KonEmail2 { get; set; }
        public string KonAdress2 { get; set; }

        public string VorTitel { get; set; }
        public string VorVorname { get; set; }
        public string VorNachname { get; set; }
        public string VorHTitel { get; set; }
        public string VorFunktion { get; set; }
        public string VorTel1 { get; set; }
        public string VorEmail { get; set; }
        public string VorAdress { get; set; }

        /// <summary>
        /// "Entfernung ~3.4km", set by the list once the position is known.
        /// </summary>
        public string Distance
        {
            get { return _Distance; }
            // Raises OnPropertyChanged so that a row already on screen shows a distance set after
            // loading; the other properties here raise nothing.
            set { _Distance = value; OnPropertyChanged(); }
        }

        protected override string getTitle()
        {
            return Bez;
        }

        /// <summary>
        /// The address: "Hauptplatz 1, 4020 Linz", each part only when set.
        /// </summary>
        protected override string getSubTitle()
        {
            // Example: "Hauptplatz", "1", "4020" and "Linz" give "Hauptplatz 1" and "4020 Linz",
            // joined to "Hauptplatz 1, 4020 Linz". With no street or house number the first part
            // is empty and dropped, leaving "4020 Linz". With nothing set the result is "", not
            // null.
            string strasse = join(" ", AdrStrasse, AdrHNr);
            string ort = join(" ", AdrPlz, AdrOrt);
            return join(", ", strasse, ort);
        }

        protected override string getImage()
        {
            return Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            // Checked before the directory type. On a match only Bez, Foto and Zeiten are set, and
            // every other property keeps its current value (on a new item: TypId "", BranchenId
            // Int32.MinValue, position NaN).
            var sprechzeiten = source as jsonsprechzeiten;
            if (sprechzeiten != null)
            {
                // An office-hours place listed as a directory row.
                Bez = sprechzeiten.bez;
                Foto = sprechzeiten.foto;
                Zeiten = sprechzeiten.zeiten;
                return true;
            }

            var json = source as jsonGelbeSeiteListItem;
            // Any other source type returns false before any property is assigned.
            if (json == null)
                return false;
            // Every field is copied whatever jsonIsList says, so a list row also carries whatever
            // detail fields the server sent with it.
            Bez = json.bez;
            // A missing type becomes "", so comparisons on TypId never see null.
            TypId = json.typid ?? "";
            int imenu;
            // "3" gives 3; a missing or non-numeric imenu such as null or "x" gives 0.
            IMenuAsInt = int.TryParse(json.imenu, out imenu) ? imenu : 0;
            // A missing sector id gives Int32.MinValue, the value BranchenId uses for a business.
            BranchenId = json.branchenid ?? Int32.MinValue;
            IsGmdbetrieb = json.gmdbetrieb == true;
            ShowKalendar = json.showkalendar == true;
            ShowVa = json.showva == true;
            Foto = json.foto;
            Logo = json.logo;
            MapIcon = json.mapicon;
            MapIconDesc = json.mapicondesc;
            Latitude = json.lat;
            Longitude = json.lng;
            Text = json.text;
            Branchen = json.branchen;
            BranchenUe = json.branchenue;
            Produkte = json.produkte;
            Oeffnungszeiten = json.oeffnungszeiten;
            // A null or empty heading falls back to the app's lblOpenTimes text.
            Oeffnungszeitenue = string.IsNullOrEmpty(json.oeffnungszeitenue) ? Gem2Go.AppResourceTexts.lblOpenTimes : json.oeffnungszeitenue;
            // geoeffnet true gives open, false gives closed, and a missing value gives
            // keinestatus.
            Oeffnungsstatus = json.geoeffnet.HasValue ? (json.geoeffnet.Value ? Oeffnungsstatus.open : Oeffnungsstatus.closed) : Oeffnungsstatus.keinestatus;
            Zeiten = json.zeiten;
            VorHtml = json.vorhtml;
            Datei = json.datei;
            DateiBez = json.dateibez;
            DateiExtension = json.dateiextension;
            DateiSize = json.dateisize;
            AdrStrasse = json.adrstrasse;
            AdrHNr = json.adrhnr;
            AdrPlz = json.adrplz;
            AdrOrt = json.adrort;
            AdrTel1 = json.adrtel1;
            AdrTel2 = json.adrtel2;
            AdrEmail = json.adremail;
            AdrLink = json.adrlink;
            AdrLinkBez = json.adrlinkbez;
            KonTitel = json.kontitel;
            KonVorname = json.konvorname;
            KonNachname = json.konnachname;
            KonHTitel = json.konhtitel;
            KonFunktion = json.konfunktion;
            KonTel1 = json.kontel1;
            KonEmail = json.konemail;
            KonAdress = json.konadress;
            KonTitel2 = json.kontitel2;
            KonVorname2 = json.konvorname2;
            KonNachname2 = json.konnachname2;
            KonHTitel2 = json.konhtitel2;
            KonFunktion2 = json.konfunktion2;
            KonTel2 = json.kontel2;
            KonEmail2 = json.konemail2;
            KonAdress2 = json.konadress2;
            VorTitel = json.vortitel;
            VorVorname = json.vorvorname;
            VorNachname = json.vornachname;
            VorHTitel = json.vorhtitel;
            VorFunktion = json.vorfunktion;
            VorTel1 = json.vortel1;
            VorEmail = json.voremail;
            VorAdress = json.voradress;
            return true;
        }

        /// <summary>
        /// The non-empty parts joined by the separator.
        /// </summary>
        internal static string join(string separator, params string[] parts)
        {
            var filled = new List<string>();
            // Null and whitespace-only parts are dropped and the kept parts are trimmed, so no
            // separator is doubled or left dangling: join(", ", "", " Linz ") gives "Linz".
            foreach (var part in parts)
            {
                if (!string.IsNullOrWhiteSpace(part))
                    filled.Add(part.Trim());
            }
            // With no kept parts string.Join returns "", never null.
            return string.Join(separator, filled);
        }
    }
}
