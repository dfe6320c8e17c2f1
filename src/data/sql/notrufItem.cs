/*
 * Turns an emergency-number record from the server into an item whose title is its name, whose
 * subtitle is its phone number and which has no image.
 */
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An emergency number (Notruf): list row and detail page.
    /// </summary>
    public class notrufItem : itemBase
    {
        private string bez;

        public string tel { get; set; }
        public string web { get; set; }
        public string text { get; set; }

        protected override string getTitle()
        {
            return bez;
        }

        protected override string getSubTitle()
        {
            return tel;
        }

        protected override string getImage()
        {
            return null;
        }

        /// <summary>
        /// Any other record type returns false and changes nothing; list rows and the detail page
        /// take the same four fields, since jsonIsList is not read.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonNotrufListItem;
            if (json == null)
                return false;
            bez = json.bez;
            tel = json.tel;
            web = json.web;
            text = json.text;
            return true;
        }
    }
}
