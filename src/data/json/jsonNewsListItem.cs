using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a news entry: title, preview and full text, picture, date, an external
    /// link (the news opens as a web page) or an RSS link (the news comes from a feed), and a file.
    /// </summary>
    public class jsonNewsListItem : jsonDataItem
    {
        public string vorschautext { get; set; }
        public DateTime? datum { get; set; }
        public string rsslink { get; set; }

        /// <summary>
        /// 1 when the news comes from an RSS feed, so the detail is read with GetNewsDetail_RSS.
        /// </summary>
        public int? isrss { get; set; }
    }
}
