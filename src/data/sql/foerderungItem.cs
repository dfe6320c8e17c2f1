using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A funding programme: list row (title, picture) and detail page (text, file, persons in
    /// charge, form groups).
    /// </summary>
    public class foerderungItem : itemBase
    {
        private string _Bez;
        private string _Foto;

        public string text { get; set; }
        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateisize { get; set; }
        public string dateiExtension { get; set; }

        /// <summary>
        /// The persons in charge; empty, never null, after loading the detail.
        /// </summary>
        public List<personItem> personen { get; set; }

        /// <summary>
        /// The form groups, each with its forms; null when there are none.
        /// </summary>
        public List<formularItem> formulare { get; set; }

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
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var foerderung = source as jsonFoerderungListItem;
            if (foerderung == null)
                return false;

            _Bez = foerderung.bez;
            _Foto = foerderung.foto;

            if (!jsonIsList)
            {
                text = foerderung.text;
                datei = foerderung.datei;
                dateibez = foerderung.dateibez;
                dateisize = foerderung.dateisize;
                dateiExtension = foerderung.dateiextension;
                formulare = foerderung.formulare;
                personen = (foerderung.personen ?? new List<jsonPersonListItem>())
                    .Where(p => p != null)
                    .Select(p =>
                    {
                        var person = new personItem();
                        person.loadFromJson(Gnr, true, p);
                        return person;
                    })
                    .ToList();
            }
            return true;
        }
    }
}
