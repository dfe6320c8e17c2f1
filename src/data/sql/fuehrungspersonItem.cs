using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A role held by a person (executive, committee member): list row (the person's name and
    /// photo, the function) and the person records holding the role.
    /// </summary>
    public class fuehrungspersonItem : itemBase
    {
        public string Funktion { get; set; }

        /// <summary>
        /// The persons holding the role; a person without a function of its own takes the
        /// role's. Empty, never null.
        /// </summary>
        public List<personItem> Person { get; set; } = new List<personItem>();

        protected override string getTitle()
        {
            var first = Person.FirstOrDefault();
            return first != null ? first.Title : null;
        }

        protected override string getSubTitle()
        {
            return Funktion;
        }

        protected override string getImage()
        {
            var first = Person.FirstOrDefault();
            return first != null ? first.Foto : null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var rolle = source as jsonFuehrungsPersonListItem;
            if (rolle == null)
                return false;

            Funktion = rolle.funktion;
            Person = new List<personItem>();
            if (rolle.person != null)
            {
                foreach (var p in rolle.person)
                {
                    var item = new personItem();
                    if (!item.loadFromJson(Gnr, jsonIsList, p))
                        continue;
                    if (string.IsNullOrEmpty(item.Funktion))
                        item.Funktion = Funktion;
                    Person.Add(item);
                }
            }
            return true;
        }
    }
}
