using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a photo gallery (list: title, text, cover photo, date) or of one photo of
    /// a gallery (photo, thumbnail, alternative text, and the gallery's title and text).
    /// </summary>
    public class jsonFotogalerieListItem : jsonDataItem
    {
        public DateTime? datum { get; set; }

        public string thumbnail { get; set; }

        public string galeriebez { get; set; }
        public string galerietext { get; set; }
    }
}
