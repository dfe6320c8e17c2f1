using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A search hit: row of the full-text search list and pin of the map search.
    /// </summary>
    public class sucheItem : itemBase
    {
        private string _SubTitle;

        public string Bez { get; set; }
        public string Text { get; set; }
        public string Foto { get; set; }
        public string MapIcon { get; set; }
        public string MapIconDesc { get; set; }
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;

        /// <summary>
        /// The app link the hit opens; empty when the hit stands for the tile KachelId.
        /// </summary>
        public string Link { get; set; }
        public int KachelId { get; set; }

        /// <summary>
        /// The row's second line: the hit's text, until the search list replaces it with the
        /// title of the tile the hit belongs to.
        /// </summary>
        public new string SubTitle
        {
            get { return getSubTitle(); }
            set
            {
                _SubTitle = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SubTitleVisible));
            }
        }

        protected override string getTitle()
        {
            return Bez;
        }

        protected override string getSubTitle()
        {
            return _SubTitle;
        }

        protected override string getImage()
        {
            return Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonSuche;
            if (json == null)
                return false;
            Bez = json.bez;
            Text = json.text;
            Foto = json.foto;
            MapIcon = json.mapicon;
            MapIconDesc = json.mapicondesc;
            Latitude = json.lat;
            Longitude = json.lng;
            Link = json.link;
            KachelId = json.kachelid;
            _SubTitle = json.text;
            return true;
        }
    }
}
