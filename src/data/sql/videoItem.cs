using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A video: list row (title, date, preview picture) and detail page (player, description).
    /// </summary>
    public class videoItem : itemBase
    {
        private string _Bez;
        private string _Foto;
        private string _Datum;

        /// <summary>
        /// Address of the video file.
        /// </summary>
        public string videourl { get; set; }

        /// <summary>
        /// Description (HTML).
        /// </summary>
        public string text { get; set; }

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            return _Datum;
        }

        protected override string getImage()
        {
            return _Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var video = source as jsonVideoItem;
            if (video == null)
                return false;
            _Bez = video.bez;
            _Foto = video.foto;
            _Datum = video.datum?.ToString("dd.MM.yyyy");
            if (!jsonIsList)
            {
                videourl = video.videourl;
                text = video.text;
            }
            return true;
        }
    }
}
