using System.Collections.Generic;
using gem2go.data.json;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// A POI category: list row of the POI overview and the payload of the category's POI list.
    /// </summary>
    public class poiKat : itemBase
    {
        private string bez;
        private string foto;

        public string katid { get; set; }
        public Color Farbe { get; set; } = Color.Transparent;
        public List<poiItem> pois { get; set; }

        protected override string getTitle()
        {
            return bez;
        }

        protected override string getSubTitle()
        {
            return null;
        }

        protected override string getImage()
        {
            return foto;
        }

        /// <summary>
        /// Fills the category and its POIs; a POI without its own colour takes the category's.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonPoiKatListItem;
            if (json == null)
                return false;
            katid = json.katid;
            bez = json.bez;
            foto = json.foto;
            if (!string.IsNullOrEmpty(json.farbe))
                Farbe = Color.FromHex(json.farbe);
            pois = poiItem.loadList(Gnr, json.pois);
            if (pois != null)
            {
                for (int i = 0; i < pois.Count; i++)
                {
                    if (string.IsNullOrEmpty(json.pois[i].farbe))
                        pois[i].Farbe = Farbe;
                }
            }
            return true;
        }
    }
}
