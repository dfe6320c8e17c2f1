/*
 * Loads the list of additional pages for a tile and appends one zusatzseiteItem per server entry
 * to Items. The request sends the tile guid, position, type id and tile id. Tapped entries open
 * through Zusatzseite_View, and entries show no subtitle.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    /// <summary>
    ///   Zusatzseiten Liste
    /// </summary>
    public class zusatzseiteListView : MasterListView
    {
        /// <summary>
        /// Zusatzseitenliste aufrufen
        /// </summary>
        public zusatzseiteListView() : base(true)
        {
        }

        protected override bool ListHasSubtitle()
        {
            return false;
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.Zusatzseite_View;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // .Result blocks until the request completes. Unlike the news list, this request also
            // sends kachelid.
            var zusatzseitelist = connection.getDataList<jsonZusatzseiteListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString()),
                new KeyValuePair<string, string>("typ", data.TypoId.ToString()),
                new KeyValuePair<string, string>("kachelid", data.KachelId.ToString())).Result;

            // A null result leaves Items unchanged, and the items are added on the main thread
            // because they update the UI.
            if (zusatzseitelist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var listItem in zusatzseitelist)
                    {
                        var newItem = new zusatzseiteItem();
                        newItem.loadFromJson(connection.Gnr, true, listItem);
                        Items.Add(newItem);
                    }
                });
            }
        }
    }
}
