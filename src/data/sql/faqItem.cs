using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A question (list row and page title) with its answer (HTML). The views fill the
    /// placeholders of both after loading.
    /// </summary>
    public class faqItem : itemBase
    {
        private string _Bezeichnung;

        /// <summary>
        /// The question; as sent a format string ({0} app title, {1} municipality or region),
        /// never null, since the views format it.
        /// </summary>
        public string Bezeichnung
        {
            get { return _Bezeichnung; }
            set { _Bezeichnung = value; OnPropertyChanged(); OnPropertyChanged(nameof(Title)); }
        }

        public string Text { get; set; }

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

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var faq = source as jsonFaqListItem;
            if (faq == null)
                return false;
            Bezeichnung = faq.bez ?? "";
            if (!jsonIsList)
                Text = faq.text;
            return true;
        }
    }
}
