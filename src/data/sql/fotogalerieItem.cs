using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A photo gallery as a list row (title, date, cover photo), or one photo: in a gallery
    /// (photo, thumbnail, alternative text, and the gallery's title and text for the page
    /// header), or made by a view from a photo's address to show it full screen.
    /// </summary>
    public class fotogalerieItem : itemBase
    {
        private string _Bez;
        private string _Datum;
        private string _GalleryText;

        /// <summary>
        /// Address of the photo.
        /// </summary>
        public string Foto { get; set; }

        /// <summary>
        /// Address of the small version of the photo.
        /// </summary>
        public string Thumbnail { get; set; }

        /// <summary>
        /// Alternative text of the photo.
        /// </summary>
        public string AltBez { get; set; }

        /// <summary>
        /// Title of the gallery the photo belongs to.
        /// </summary>
        public string GalleryBez { get; set; }

        /// <summary>
        /// Description of the gallery (HTML); "" where there is none, since the gallery page
        /// shortens it.
        /// </summary>
        public string GalleryText
        {
            get { return _GalleryText ?? ""; }
            set { _GalleryText = value; }
        }

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            return _Datum;
        }

        /// <summary>
        /// The thumbnail, or the photo where there is none.
        /// </summary>
        protected override string getImage()
        {
            return !string.IsNullOrEmpty(Thumbnail) ? Thumbnail : Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var foto = source as jsonFotogalerieListItem;
            if (foto == null)
                return false;

            _Bez = foto.bez;
            _Datum = foto.datum?.ToString("dd.MM.yyyy");
            Foto = foto.foto;
            Thumbnail = foto.thumbnail;

            if (!jsonIsList)
            {
                AltBez = foto.altbez;
                GalleryBez = foto.galeriebez;
                GalleryText = foto.galerietext;
            }
            return true;
        }
    }
}
