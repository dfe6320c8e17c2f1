using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A photo in the photo credits: caption, copyright line and the photo; a tap shows it full
    /// screen.
    /// </summary>
    public class fotoinfoItem : itemBase
    {
        private string _Bez;
        private string _Copyright;

        /// <summary>
        /// Address of the photo.
        /// </summary>
        public string foto { get; set; }

        /// <summary>
        /// The caption, or the alternative text where there is none.
        /// </summary>
        protected override string getTitle()
        {
            return _Bez;
        }

        /// <summary>
        /// The copyright holder behind "© ", unless the server's text already starts with ©.
        /// </summary>
        protected override string getSubTitle()
        {
            if (string.IsNullOrEmpty(_Copyright))
                return null;
            return (_Copyright.StartsWith("©") ? "" : "© ") + _Copyright;
        }

        protected override string getImage()
        {
            return foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var info = source as jsonFotoInfo;
            if (info == null)
                return false;
            foto = info.foto;
            _Bez = !string.IsNullOrEmpty(info.bez) ? info.bez : info.altbez;
            _Copyright = info.copyright;
            return true;
        }
    }
}
