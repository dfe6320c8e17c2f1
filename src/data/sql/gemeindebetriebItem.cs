/*
 * Builds a municipal business item from a jsonGemeindeBetriebListItem. loadJsonData copies the
 * fields and hands each person record to loadPerson. loadPerson wraps the record in a
 * fuehrungspersonItem under this item's Gnr and drops it when it holds no person. The address
 * subtitle reuses gelbeseiteItem.join, so both item types format addresses the same way.
 */
using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A municipal business (Gemeindebetrieb): list row and detail page with opening hours,
    /// address, contact person, the persons in charge and the staff.
    /// </summary>
    public class gemeindebetriebItem : itemBase
    {
        private string bez;

        public string Foto { get; set; }
        public string MapIcon { get; set; }
        public string MapIconDesc { get; set; }
        /// <summary>
        /// NaN only until loadJsonData, which assigns json.lat and json.lng unchanged.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;

        public string Text { get; set; }
        public string Oeffnungszeiten { get; set; }
        public string Oeffnungszeitenue { get; set; }
        public Oeffnungsstatus Oeffnungsstatus { get; set; }
        public string Zeiten { get; set; }
        public string VorHtml { get; set; }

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
        public string KonTel1 { get; set; }
        public string KonEmail { get; set; }
        public string KonAdress { get; set; }

        /// <summary>
        /// The persons in charge; null when not set.
        /// </summary>
        public fuehrungspersonItem Person1 { get; set; }
        /// <summary>
        /// Same rule as Person1: null when the record is missing or holds no person.
        /// </summary>
        public fuehrungspersonItem Person2 { get; set; }
        public fuehrungspersonItem Person3 { get; set; }

        /// <summary>
        /// The staff; null when the server sends none.
        /// </summary>
        public List<fuehrungspersonItem> Mitarbeiter { get; set; }

        protected override string getTitle()
        {
            return bez;
        }

        /// <summary>
        /// The address: "Hauptplatz 1, 4020 Linz", each part only when set.
        /// </summary>
        protected override string getSubTitle()
        {
            // Same composition as gelbeseiteItem.getSubTitle: street and number, then postcode and
            // place. Empty parts are dropped, and the result is "" when nothing is set.
            return gelbeseiteItem.join(", ", gelbeseiteItem.join(" ", AdrStrasse, AdrHNr), gelbeseiteItem.join(" ", AdrPlz, AdrOrt));
        }

        protected override string getImage()
        {
            return Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonGemeindeBetriebListItem;
            // Any other source type returns false with no property assigned. jsonIsList is not
            // consulted, so list rows get every field too.
            if (json == null)
                return false;
            bez = json.bez;
            Foto = json.foto;
            MapIcon = json.mapicon;
            MapIconDesc = json.mapicondesc;
            Latitude = json.lat;
            Longitude = json.lng;
            Text = json.text;
            Oeffnungszeiten = json.oeffnungszeiten;
            // A null or empty heading falls back to the app's lblOpenTimes text.
            Oeffnungszeitenue = string.IsNullOrEmpty(json.oeffnungszeitenue) ? Gem2Go.AppResourceTexts.lblOpenTimes : json.oeffnungszeitenue;
            // geoeffnet true gives Open, false gives Closed, and a missing value gives NotSet.
            Oeffnungsstatus = json.geoeffnet.HasValue ? (json.geoeffnet.Value ? Oeffnungsstatus.Open : Oeffnungsstatus.Closed) : Oeffnungsstatus.NotSet;
            Zeiten = json.zeiten;
            VorHtml = json.vorhtml;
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
            KonTel1 = json.kontel1;
            KonEmail = json.konemail;
            KonAdress = json.konadress;
            // The three persons are replaced on every load, so reloading from a record without a
            // person clears the old one.
            Person1 = loadPerson(json.person1);
            Person2 = loadPerson(json.person2);
            Person3 = loadPerson(json.person3);
            // Reset first so that an item reloaded without staff does not keep the old list. A
            // staff array that is present but empty, or that holds only empty persons, gives an
            // empty list rather than null.
            Mitarbeiter = null;
            if (json.mitarbeiter != null)
            {
                Mitarbeiter = new List<fuehrungspersonItem>();
                foreach (var mitarbeiter in json.mitarbeiter)
                {
                    var person = loadPerson(mitarbeiter);
                    // loadPerson returns null for a missing record or one with no person, so such
                    // entries are skipped.
                    if (person != null)
                        Mitarbeiter.Add(person);
                }
            }
            return true;
        }

        /// <summary>
        /// A person in charge as an item; null when the server sent none or it holds no person.
        /// </summary>
        private fuehrungspersonItem loadPerson(jsonFuehrungsPersonListItem json)
        {
            if (json == null)
                return null;
            // The child is loaded with this item's Gnr and true, the same call gebuehrItem and
            // gemeindefotoItem make for their children.
            var person = new fuehrungspersonItem();
            person.loadFromJson(Gnr, true, json);
            // Example: a record whose Person collection ends up with 0 entries yields null, which
            // leaves that PersonN null or skips that staff entry.
            return person.Person.Count > 0 ? person : null;
        }
    }
}
