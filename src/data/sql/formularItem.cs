using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A form group or a form. A group has a name and its forms in formulare; a form has a name
    /// and the address of the form (a file where it contains getdocument.ashx, a web page
    /// otherwise) with size and extension. The server sends these as they are, nested in the
    /// records that list forms (fields bezeichnung, url, dateisize, dateiextension, formulare).
    /// </summary>
    public class formularItem : itemBase
    {
        public string Bezeichnung { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Size as shown, e.g. "120 KB".
        /// </summary>
        public string Dateisize { get; set; }

        /// <summary>
        /// Extension with its dot, e.g. ".pdf".
        /// </summary>
        public string Dateiextension { get; set; }

        /// <summary>
        /// The forms of a group; null for a form.
        /// </summary>
        public List<formularItem> formulare { get; set; }

        protected override string getTitle()
        {
            return Bezeichnung;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return null;
        }

        /// <summary>
        /// Forms come nested in other records, never as a record of their own.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            return false;
        }
    }
}
