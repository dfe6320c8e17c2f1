/*
 * Turns one responsibility record from the server into this item. A list record fills only the
 * title and photo; a detail record also fills the text and file and replaces the four lists.
 * Nested records become items through Load, which keeps only those the target type accepts. Form
 * groups are taken as they come from the record, without null entries. A record of another type is
 * refused with false and changes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A responsibility (what the office handles): list row and detail page with text, file,
    /// funding programmes, staff in charge, further information and grouped forms.
    /// </summary>
    public class zustaendigkeitItem : itemBase
    {
        public string Text { get; set; }

        public string Datei { get; set; }
        public string DateiBez { get; set; }
        public string DateiSize { get; set; }
        public string DateiExtension { get; set; }

        /// <summary>
        /// Staff in charge, funding programmes and further information; empty, never null.
        /// </summary>
        public List<personItem> Personen { get; set; } = new List<personItem>();
        public List<zustaendigkeitObjectItem> Foerderungen { get; set; } = new List<zustaendigkeitObjectItem>();
        public List<zustaendigkeitObjectItem> Objekts { get; set; } = new List<zustaendigkeitObjectItem>();

        /// <summary>
        /// Form groups, each with its forms in formulare; empty, never null.
        /// </summary>
        public List<formularItem> Formulare { get; set; } = new List<formularItem>();

        private string _Bez;
        private string _Foto;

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
            var zustaendigkeit = source as jsonZustaendigkeitListItem;
            if (zustaendigkeit == null)
                return false;

            _Bez = zustaendigkeit.bez;
            _Foto = zustaendigkeit.foto;
            // A list record stops here, so the lists keep their empty initial value and the detail
            // fields stay unset.
            if (jsonIsList)
                return true;

            Text = zustaendigkeit.text;
            Datei = zustaendigkeit.datei;
            DateiBez = zustaendigkeit.dateibez;
            DateiSize = zustaendigkeit.dateisize;
            DateiExtension = zustaendigkeit.dateiextension;
            // Each nested record is loaded as a list record, so it fills only list-level fields. A
            // funding or information record that is not a jsonZustaendigkeitListItem is left out.
            Personen = Load<personItem>(zustaendigkeit.personen);
            Foerderungen = Load<zustaendigkeitObjectItem>(zustaendigkeit.foerderungen);
            Objekts = Load<zustaendigkeitObjectItem>(zustaendigkeit.objekts);
            // Form groups are already items and are copied as they are; a missing list gives an
            // empty one, so Formulare stays non-null.
            Formulare = zustaendigkeit.formulare == null
                ? new List<formularItem>()
                : zustaendigkeit.formulare.Where(f => f != null).ToList();
            return true;
        }

        /// <summary>
        /// Loads each record into a new T, passing on this item's Gnr. A null sequence gives an
        /// empty list.
        /// </summary>
        private List<T> Load<T>(IEnumerable<jsonDataItem> records) where T : itemBase, new()
        {
            var items = new List<T>();
            if (records == null)
                return items;
            foreach (var record in records)
            {
                var item = new T();
                // Only the records that loadFromJson accepts are added, in their original order; a
                // refused record is skipped and does not stop the loop.
                if (item.loadFromJson(Gnr, true, record))
                    items.Add(item);
            }
            return items;
        }
    }
}
