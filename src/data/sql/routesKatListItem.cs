using System.Collections.Generic;
using gem2go.data.json;
using Xamarin.Forms;

namespace gem2go.data.sql
{
    /// <summary>
    /// A route category (list row of the route overview, carrying its routes) or a topic a route
    /// belongs to (routesListListItem.Themen).
    /// </summary>
    public class routesKatListItem : itemBase
    {
        private string foto;

        public string katid { get; set; }
        public string bez { get; set; }
        public Color Farbe { get; set; } = Color.Transparent;
        public List<routesListListItem> routes { get; set; }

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
        /// Fills the category and its routes; a route without its own colour takes the category's.
        /// </summary>
        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonRoutesKatListItem;
            if (json == null)
                return false;
            katid = json.katid;
            bez = json.bez;
            foto = json.foto;
            if (!string.IsNullOrEmpty(json.farbe))
                Farbe = Color.FromHex(json.farbe);
            routes = routesListListItem.loadList(Gnr, json.routes);
            if (routes != null)
            {
                for (int i = 0; i < routes.Count; i++)
                {
                    if (string.IsNullOrEmpty(json.routes[i].farbe))
                        routes[i].Farbe = Farbe;
                }
            }
            return true;
        }
    }
}
