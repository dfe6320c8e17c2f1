/*
 * Shows the wahl entries of one tile: it fetches them from the server and adds one wahlItem per
 * entry to the list. Tapping an entry opens the ACO_ELECTIONCHANCE function.
 */
using gem2go.data.json;
using gem2go.data.sql;
using Xamarin.Forms;
using gem2go.data;
using System.Collections.Generic;

namespace Gem2Go.views
{
    public class wahlListView : MasterListView
    {
        public wahlListView()
            : base(true)
        {
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.ACO_ELECTIONCHANCE;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // .Result blocks until the request completes. The items are then added on the main
            // thread through BeginInvokeOnMainThread.
            List<jsonWahlListItem> wahllist = connection.getDataList<jsonWahlListItem>(data.Funktion.ToString(),
                 new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                 new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            // A null response adds nothing, and Items is not cleared beforehand, so existing
            // entries stay in place.
            if (wahllist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonWahlListItem wahl in wahllist)
                    {
                        wahlItem item = new wahlItem();
                        item.loadFromJson(connection.Gnr, true, wahl);
                        Items.Add(item);
                    }
                });
            }
        }
    }
}
