/*
 * Turns a server department record into a list row and detail page. loadJsonData always copies the
 * name, photo and phone, which feed the title, subtitle and image. Only a detail record also fills
 * in the text, contact, address, building, room and map position.
 */
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A department: list row (name, phone) and detail page with contact, address, office
    /// building, room, text and map position.
    /// </summary>
    public class abteilungItem : itemBase
    {
        public string Text { get; set; }
        public string VorHtml { get; set; }
        public string Foto { get; set; }

        public string Tel { get; set; }
        public string Email { get; set; }
        public string Strasse { get; set; }
        public string HNr { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }

        public string Amtsgebaeude { get; set; }

        /// <summary>
        /// Heading shown before Amtsgebaeude.
        /// </summary>
        public string AmtsgebaeudeUe { get; set; }

        public string Zimmer { get; set; }

        /// <summary>
        /// Map position; NaN when the department has none.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;

        private string _Bez;

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            // The phone is loaded for list and detail records alike, so the subtitle is filled in
            // both.
            return Tel;
        }

        protected override string getImage()
        {
            return Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var abteilung = source as jsonAbteilungListItem;
            // Any other record type makes the load return false and leaves this item unchanged.
            if (abteilung == null)
                return false;

            _Bez = abteilung.bez;
            Foto = abteilung.foto;
            Tel = abteilung.tel;
            // A list record stops here. The detail fields keep their earlier values: null, or NaN
            // for the coordinates of a new item.
            if (jsonIsList)
                return true;

            Text = abteilung.text;
            VorHtml = abteilung.vorhtml;
            Email = abteilung.email;
            Strasse = abteilung.strasse;
            HNr = abteilung.hnr;
            Plz = abteilung.plz;
            Ort = abteilung.ort;
            Amtsgebaeude = abteilung.amtsgebaeude;
            AmtsgebaeudeUe = abteilung.amtsgebaeudeue;
            Zimmer = abteilung.zimmer;
            // veranstaltungItem.Coordinate converts the server's nullable coordinates into these
            // doubles.
            Latitude = veranstaltungItem.Coordinate(abteilung.latitude);
            Longitude = veranstaltungItem.Coordinate(abteilung.longitude);
            return true;
        }
    }
}
