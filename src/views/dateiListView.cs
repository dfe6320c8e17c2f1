/*
 * Fetches a file list for one tile from the server and turns each JSON entry into a dateiItem
 * added to the inherited Items collection; tapping an item requests the file menu function.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class dateiListView : MasterListView
    {
        public dateiListView() : base(true)
        {
        }
        
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.DateiMenuFunktionen;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // Blocks on Result until the request completes; typ falls back to "0" when TypoId is
            // zero or negative, so -2 sends "0" and 3 sends "3".
            List<jsonDateiListItem> dateilist = connection.getDataList<jsonDateiListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("typ", data.TypoId > 0 ? data.TypoId.ToString() : "0"),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())
                ).Result;

            // A null result leaves Items unchanged.
            if (dateilist != null)
            {
                // Items is filled on the main thread, not on the thread that ran the blocking
                // request.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonDateiListItem dateiitem in dateilist)
                    {
                        dateiItem item = new dateiItem();
                        item.loadFromJson(connection.Gnr, true, dateiitem);
                        Items.Add(item);
                    }
                });
            }
        }
    }
}
