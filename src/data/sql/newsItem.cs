using System;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A news entry: list row (title, date line, picture) and detail page (picture, text or
    /// preview plus external link, RSS article link, file).
    /// </summary>
    public class newsItem : itemBase
    {
        private string _SubTitleFormat;
        private DateTime? _Datum;
        private string _Bez;

        /// <summary>
        /// Format of the list row's subtitle, {0} being the date (e.g. "Veröffentlicht am {0}");
        /// without one the subtitle is the date alone.
        /// </summary>
        public string SubTitleFormat
        {
            get { return _SubTitleFormat; }
            set
            {
                _SubTitleFormat = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SubTitle));
                OnPropertyChanged(nameof(SubTitleVisible));
            }
        }

        public string BildUrl { get; set; }
        public string VorschauText { get; set; }
        public string NewsText { get; set; }

        /// <summary>
        /// Web page the news stands for; with no preview text the news opens as that page.
        /// </summary>
        public string ExternalLink { get; set; }

        /// <summary>
        /// Full article of an RSS news.
        /// </summary>
        public string RssLink { get; set; }

        /// <summary>
        /// 1 when the news comes from an RSS feed.
        /// </summary>
        public int IsRss { get; set; }

        public string Datei { get; set; }
        public string DateiBez { get; set; }
        public string DateiSize { get; set; }
        public string DateiExtension { get; set; }

        protected override string getTitle()
        {
            return _Bez;
        }

        protected override string getSubTitle()
        {
            if (!_Datum.HasValue)
                return null;
            string datum = _Datum.Value.ToString("dd.MM.yyyy");
            return string.IsNullOrEmpty(SubTitleFormat) ? datum : string.Format(SubTitleFormat, datum);
        }

        protected override string getImage()
        {
            return BildUrl;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var news = source as jsonNewsListItem;
            if (news == null)
                return false;

            _Bez = news.bez;
            _Datum = news.datum;
            BildUrl = news.foto;
            VorschauText = news.vorschautext;
            ExternalLink = news.externallink;
            IsRss = news.isrss ?? 0;

            if (!jsonIsList)
            {
                NewsText = news.text;
                RssLink = news.rsslink;
                Datei = news.datei;
                DateiBez = news.dateibez;
                DateiSize = news.dateisize;
                DateiExtension = news.dateiextension;
            }
            return true;
        }
    }
}
