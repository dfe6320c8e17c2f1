using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A notice-board category from the SOLNOREN document system: list row and the documents
    /// posted in it, which the next list shows.
    /// </summary>
    public class AmtstafelSolnorenListItem : itemBase
    {
        /// <summary>
        /// Type id of the category, sent with the document requests.
        /// </summary>
        public string TypId { get; set; }

        /// <summary>
        /// The category's documents in list form; empty, never null.
        /// </summary>
        public List<AmtstafelSolnorenItem> Amtstafeln { get; set; } = new List<AmtstafelSolnorenItem>();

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
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var kategorie = source as jsonAmtstafelSolnorenListItem;
            if (kategorie == null)
                return false;

            _Bez = kategorie.bez;
            TypId = kategorie.typid;
            Amtstafeln = new List<AmtstafelSolnorenItem>();
            if (kategorie.amtstafeln != null)
            {
                foreach (var doc in kategorie.amtstafeln)
                {
                    var item = new AmtstafelSolnorenItem();
                    if (item.loadFromJson(Gnr, true, doc))
                        Amtstafeln.Add(item);
                }
            }
            return true;
        }
    }
}
