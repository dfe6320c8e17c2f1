using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A municipality's privacy notice as a list row (municipality name, a line of text). Made on
    /// the device from the favourites; the text page reads the notice itself, or shows the app
    /// provider's imprint where the municipality has no app of its own (HasApp false).
    /// </summary>
    public class datenschutzItem : itemBase
    {
        private string _Bezeichnung;
        private string _Text;

        public string Bezeichnung
        {
            get { return _Bezeichnung; }
            set { _Bezeichnung = value; OnPropertyChanged(); OnPropertyChanged(nameof(Title)); }
        }

        public string Text
        {
            get { return _Text; }
            set { _Text = value; OnPropertyChanged(); OnPropertyChanged(nameof(SubTitle)); OnPropertyChanged(nameof(SubTitleVisible)); }
        }

        public bool HasApp { get; set; }

        protected override string getTitle()
        {
            return Bezeichnung;
        }

        protected override string getSubTitle()
        {
            return Text;
        }

        protected override string getImage()
        {
            return null;
        }

        /// <summary>
        /// The server sends no record of this kind.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            return false;
        }
    }
}
