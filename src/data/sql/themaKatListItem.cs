/*
 * Builds a topic tree from a jsonThemaKatListItem. Each node copies its id, name and picture. It
 * then makes one child themaKatListItem for each JSON child and loads it with the same Gnr and
 * jsonIsList, so a single call loads the whole subtree. The POIs and routes of each node come from
 * the poiItem and routesListListItem list loaders.
 */
using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A topic (Thema) node: list row of the topic overview; its items are the topic's nodes, each
    /// with the POIs and routes filed under it.
    /// </summary>
    public class themaKatListItem : itemBase
    {
        private string bez;
        private string foto;

        public string katid { get; set; }
        public List<themaKatListItem> items { get; set; }
        public List<poiItem> Pois { get; set; }
        public List<routesListListItem> Routes { get; set; }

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

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonThemaKatListItem;
            if (json == null)
                return false;
            katid = json.katid;
            bez = json.bez;
            foto = json.foto;
            // A new list replaces the children on every load, so after a successful load items is
            // empty rather than null when there are no children.
            items = new List<themaKatListItem>();
            if (json.items != null)
            {
                foreach (var node in json.items)
                {
                    var item = new themaKatListItem();
                    // The result of loadFromJson is not checked, so each JSON child adds one
                    // entry, in JSON order.
                    item.loadFromJson(Gnr, jsonIsList, node);
                    items.Add(item);
                }
            }
            Pois = poiItem.loadList(Gnr, json.pois);
            Routes = routesListListItem.loadList(Gnr, json.routes);
            return true;
        }
    }
}
