using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A web link as a list row: title, address as subtitle, picture. A tap opens the address.
    /// </summary>
    public class linkItem : itemBase
    {
        private string _Bez;
        private string _Foto;

        public string Url { get; set; }

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            return Url;
        }

        protected override string getImage()
        {
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var link = source as jsonLinkListItem;
            if (link == null)
                return false;
            _Bez = link.bez;
            _Foto = link.foto;
            Url = link.url;
            return true;
        }
    }
}
