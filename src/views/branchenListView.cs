/*
 * Fetches yellow-pages entries for a tile, identified by its guid and position. On the main
 * thread, each entry is converted to a gelbeseiteItem and added to the base list's Items. Entries
 * show without a subtitle.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class branchenListView : MasterListView
    {

        public branchenListView() : base(true)
        {
           
        }

        protected override bool ListHasSubtitle()
        {
            return false;
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            // A tap leads to GelbeseitenList rather than to a detail function, so choosing an
            // entry opens another list.
            return Gem2GoHttpConnection.Gem2GoFunktion.GelbeseitenList;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, MasterListView.ListLoadingData data)
        {
            // .Result waits for the request to finish before the reply is checked.
            List<jsonGelbeSeiteListItem> branchenlist = connection.getDataList<jsonGelbeSeiteListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            // A null reply adds nothing, and an empty list also adds nothing.
            if (branchenlist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonGelbeSeiteListItem item in branchenlist)
                    {
                        gelbeseiteItem appItem = new gelbeseiteItem();
                        appItem.loadFromJson(connection.Gnr, true, item);
                        Items.Add(appItem);
                    }
                });
            }

        }
    }
}
