using System.ComponentModel;
using System.Runtime.CompilerServices;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// Base of every item the views show: list rows, detail pages and navigation payloads.
    /// A subclass fills itself from its server record in loadJsonData and says what its list
    /// row shows through getTitle, getSubTitle and getImage.
    /// </summary>
    public abstract class itemBase : INotifyPropertyChanged
    {
        public enum SwitchStatus
        {
            On, Off, Locked, EnabledByDelayReminder, Disabled, RequestOn, Ok, NA
        }

        private string _GemeindeName;
        private SwitchStatus _PushSwitchStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        protected abstract string getTitle();
        protected abstract string getSubTitle();
        protected abstract string getImage();
        protected abstract bool loadJsonData(bool jsonIsList, jsonDataItem source);

        /// <summary>
        /// Fills the item from a server record: the list form (isList) or the detail form.
        /// </summary>
        public bool loadFromJson(int gnr, bool isList, jsonDataItem json)
        {
            if (json == null)
                return false;
            Gnr = gnr;
            onr = json.onr;
            onrgnr = json.onrgnr;
            bool loaded = loadJsonData(isList, json);
            OnPropertyChanged(null);
            return loaded;
        }

        public int Gnr { get; set; }

        public string gnr
        {
            get { return Gnr.ToString(); }
        }

        public string onr { get; set; }
        public string onrgnr { get; set; }

        public int onrAsInt
        {
            get { return parseNumber(onr); }
        }

        /// <summary>
        /// The object's municipality; a record without its own onrgnr belongs to the municipality
        /// it was read from (Gnr).
        /// </summary>
        public int onrGnrAsInt
        {
            get { return string.IsNullOrEmpty(onrgnr) ? Gnr : parseNumber(onrgnr); }
        }

        public string Title
        {
            get { return getTitle(); }
        }

        public string SubTitle
        {
            get { return getSubTitle(); }
        }

        public bool SubTitleVisible
        {
            get { return !string.IsNullOrEmpty(SubTitle); }
        }

        public string Image
        {
            get { return getImage(); }
        }

        public string GemeindeName
        {
            get { return _GemeindeName; }
            set
            {
                _GemeindeName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(GemeindeNameVisible));
            }
        }

        public bool GemeindeNameVisible
        {
            get { return !string.IsNullOrEmpty(GemeindeName); }
        }

        public SwitchStatus PushSwitchStatus
        {
            get { return _PushSwitchStatus; }
            set { _PushSwitchStatus = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The app link ("…category=Funktion&amp;onr=N…") of the object this item points to,
        /// null where the item opens itself.
        /// </summary>
        public virtual string getObjektlinkUrl()
        {
            return null;
        }

        /// <summary>
        /// The address of the image scaled by the server to width x height, cropped to fill it
        /// or scaled to fit.
        /// </summary>
        public string getResizedImageUrl(string url, int width, int height, bool crop)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            return url + (url.Contains("?") ? "&" : "?") + "width=" + width + "&height=" + height + "&crop=" + crop.ToString().ToLower();
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// An object number as int; Int32.MinValue where there is none.
        /// </summary>
        internal static int parseNumber(string value)
        {
            int number;
            return int.TryParse(value, out number) ? number : int.MinValue;
        }
    }
}
