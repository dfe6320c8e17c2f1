/*
 * Fetches the press releases for one tile, identified by its GUID and position, and adds each one
 * to the list on the main thread. Tapping an item opens the press release view.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;


namespace Gem2Go.views
{
    public class presseinfoListView : MasterListView
    {
        public presseinfoListView() : base(true) { }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            // Tapped items are opened through this function.
            return Gem2GoHttpConnection.Gem2GoFunktion.pressReleaseView;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // .Result blocks until the response arrives. A null response adds no items, and an
            // empty one adds none either.
            var presselist = connection.getDataList<jsonPresseinfoListItem>(data.Funktion.ToString(),
                                                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
            if (presselist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Items are converted and added in the order of the response, inside the
                    // main-thread callback.
                    foreach (var item in presselist)
                    {
                        presseinfoItem presse = new presseinfoItem();
                        presse.loadFromJson(connection.Gnr, true, item);

                        Items.Add(presse);
                    }
                });
            }
        }
    }
}
