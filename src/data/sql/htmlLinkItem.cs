using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A web page the app shows inside itself: made from its address by the views that open a
    /// link in the app, or read from the server.
    /// </summary>
    public class htmlLinkItem : itemBase
    {
        public string Url { get; set; }

        protected override string getTitle()
        {
            return null;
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
            var link = source as jsonHtmlLink;
            if (link == null)
                return false;
            Url = link.url;
            return true;
        }
    }
}
