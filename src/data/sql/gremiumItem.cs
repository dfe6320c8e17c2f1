using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A committee: list row (name, picture) and detail page with text, officers and the
    /// member groups (members, substitutes, advisers) that are requested separately.
    /// </summary>
    public class gremiumItem : itemBase
    {
        public string text { get; set; }
        public string foto { get; set; }

        /// <summary>
        /// Chair, deputy chair and secretary; empty, never null.
        /// </summary>
        public List<personItem> obmann { get; set; } = new List<personItem>();
        public List<personItem> obmannStv { get; set; } = new List<personItem>();
        public List<personItem> schriftfuehrer { get; set; } = new List<personItem>();

        /// <summary>
        /// Headings of the member groups; null when the server names none.
        /// </summary>
        public string mitgliederbez { get; set; }
        public string mitgliederErsatzbez { get; set; }
        public string beratendemitgliederbez { get; set; }

        /// <summary>
        /// A member group is shown when the committee has a type id to request it with.
        /// </summary>
        public bool showMitglieder { get; set; }
        public bool showMitgliederErsatz { get; set; }
        public bool showMitgliederBeratung { get; set; }

        private string _Bez;

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var gremium = source as jsonGremiumItem;
            if (gremium == null)
                return false;

            _Bez = gremium.bez;
            foto = gremium.foto;
            if (jsonIsList)
                return true;

            text = gremium.text;
            obmann = Persons(gremium.obmann);
            obmannStv = Persons(gremium.obmannstv);
            schriftfuehrer = Persons(gremium.schriftfuehrer);
            mitgliederbez = NullIfEmpty(gremium.mitgliederbez);
            mitgliederErsatzbez = NullIfEmpty(gremium.mitgliederersatzbez);
            beratendemitgliederbez = NullIfEmpty(gremium.beratendemitgliederbez);
            showMitglieder = gremium.mitgliedertypid > 0;
            showMitgliederErsatz = gremium.ersatzmitgliedertypid > 0;
            showMitgliederBeratung = gremium.beratendemitgliedertypid > 0;
            return true;
        }

        private List<personItem> Persons(List<jsonPersonListItem> records)
        {
            var persons = new List<personItem>();
            if (records == null)
                return persons;
            foreach (var record in records)
            {
                var person = new personItem();
                if (person.loadFromJson(Gnr, true, record))
                    persons.Add(person);
            }
            return persons;
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
