/*
 * Maps one sight record from the server onto a list row and a detail page. loadJsonData copies
 * every field of a jsonSehenswuerdigkeitListItem, and the title, subtitle and image overrides give
 * the row its name, short text and photo. jsonIsList is never read, so list loads and detail loads
 * fill the same full set of fields.
 */
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A sight (Sehenswürdigkeit): list row and detail page.
    /// </summary>
    public class sehenswuerdigkeitItem : itemBase
    {
        /// <summary>
        /// Kept private: the row reads the name only through getTitle.
        /// </summary>
        private string bez;

        public string kurztext { get; set; }
        public string text { get; set; }
        public string foto { get; set; }
        public string MapIcon { get; set; }
        public string MapIconDesc { get; set; }
        /// <summary>
        /// NaN stands for no position until a load. After that the value is copied from lat/lng
        /// unchanged, so a 0 sent by the server stays 0 here.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
        public string oeffnungszeiten { get; set; }
        public string VorHtml { get; set; }

        public string adrfirma { get; set; }
        public string adrvorname { get; set; }
        public string adrnachname { get; set; }
        public string adrstrasse { get; set; }
        public string adrhnr { get; set; }
        public string adrplz { get; set; }
        public string adrort { get; set; }
        public string adrtel1 { get; set; }
        public string adrtel2 { get; set; }
        public string adremail { get; set; }
        public string adrlink { get; set; }
        public string adrlinkbez { get; set; }

        public string konstrasse { get; set; }
        public string konhnr { get; set; }
        public string konplz { get; set; }
        public string konstadt { get; set; }

        protected override string getTitle()
        {
            return bez;
        }

        protected override string getSubTitle()
        {
            return kurztext;
        }

        protected override string getImage()
        {
            return foto;
        }

        /// <summary>
        /// The other overrides read the fields that this method fills, so title, subtitle and image
        /// stay null until a load succeeds.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonSehenswuerdigkeitListItem;
            // Any record of another type is refused with false, and every field keeps its earlier
            // value.
            if (json == null)
                return false;
            bez = json.bez;
            kurztext = json.kurztext;
            text = json.text;
            foto = json.foto;
            MapIcon = json.mapicon;
            MapIconDesc = json.mapicondesc;
            Latitude = json.lat;
            Longitude = json.lng;
            oeffnungszeiten = json.oeffnungszeiten;
            VorHtml = json.vorhtml;
            adrfirma = json.adrfirma;
            adrvorname = json.adrvorname;
            adrnachname = json.adrnachname;
            adrstrasse = json.adrstrasse;
            adrhnr = json.adrhnr;
            adrplz = json.adrplz;
            adrort = json.adrort;
            adrtel1 = json.adrtel1;
            adrtel2 = json.adrtel2;
            adremail = json.adremail;
            adrlink = json.adrlink;
            adrlinkbez = json.adrlinkbez;
            konstrasse = json.konstrasse;
            konhnr = json.konhnr;
            konplz = json.konplz;
            konstadt = json.konstadt;
            return true;
        }
    }
}
