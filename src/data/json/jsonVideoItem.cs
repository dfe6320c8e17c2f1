using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a video: title, description (HTML), preview picture, date and the
    /// address of the video file.
    /// </summary>
    public class jsonVideoItem : jsonDataItem
    {
        public DateTime? datum { get; set; }
        public string videourl { get; set; }
    }
}
