/*
 * Fills a life-situation item from its server record: the title comes from either form, the text
 * only from the detail form.
 */
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A life-situation guide (list row: title) or one of its pages (text, HTML).
    /// </summary>
    public class lebenlageItem : itemBase
    {
        private string _Bez;

        public string text { get; set; }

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
            var lebenslage = source as jsonLebenslageListItem;
            if (lebenslage == null)
                return false;
            _Bez = lebenslage.bez;
            // A list-form load leaves text untouched, so it stays null on an item never loaded in
            // the detail form.
            if (!jsonIsList)
                text = lebenslage.text;
            return true;
        }
    }
}
