using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A file: list row (name, type and size) and what the PDF viewer and the file action open.
    /// Made from a server record or, for a file opened from a link, from its address alone.
    /// </summary>
    public class dateiItem : itemBase
    {
        private string _datei;
        private string _dateibez;
        private string _dateisize;
        private string _fileextenstion;

        /// <summary>
        /// Address of the file.
        /// </summary>
        public string datei
        {
            get { return _datei; }
            set { _datei = value; OnPropertyChanged(); OnPropertyChanged(nameof(Title)); }
        }

        public string dateibez
        {
            get { return _dateibez; }
            set { _dateibez = value; OnPropertyChanged(); OnPropertyChanged(nameof(Title)); }
        }

        /// <summary>
        /// Size as shown, e.g. "120 KB".
        /// </summary>
        public string dateisize
        {
            get { return _dateisize; }
            set { _dateisize = value; OnPropertyChanged(); OnPropertyChanged(nameof(SubTitle)); OnPropertyChanged(nameof(SubTitleVisible)); }
        }

        /// <summary>
        /// Extension with its dot, e.g. ".pdf".
        /// </summary>
        public string fileextenstion
        {
            get { return _fileextenstion; }
            set { _fileextenstion = value; OnPropertyChanged(); OnPropertyChanged(nameof(SubTitle)); OnPropertyChanged(nameof(SubTitleVisible)); }
        }

        /// <summary>
        /// The name, or the address where the file has no name.
        /// </summary>
        protected override string getTitle()
        {
            return !string.IsNullOrEmpty(dateibez) ? dateibez : datei;
        }

        /// <summary>
        /// Type and size, e.g. "PDF, 120 KB"; either part alone where the other is missing.
        /// </summary>
        protected override string getSubTitle()
        {
            string typ = string.IsNullOrEmpty(fileextenstion) ? null : fileextenstion.TrimStart('.').ToUpperInvariant();
            if (string.IsNullOrEmpty(typ))
                return string.IsNullOrEmpty(dateisize) ? null : dateisize;
            return string.IsNullOrEmpty(dateisize) ? typ : typ + ", " + dateisize;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var datei = source as jsonDateiListItem;
            if (datei == null)
                return false;
            this.datei = datei.datei;
            dateibez = datei.dateibez;
            dateisize = datei.dateisize;
            fileextenstion = datei.dateiextension;
            return true;
        }
    }
}
