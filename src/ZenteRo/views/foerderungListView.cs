/*
 * Fills the funding list: it requests the entries for a tile, identified by the tile's guid and
 * position, and waits for the result. Then, on the main thread, it turns each JSON entry into a
 * foerderungItem and appends it to Items. Tapping an entry opens FoPf, and rows show no subtitle.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class foerderungListView : MasterListView
    {
        public foerderungListView()
            : base(true) // brauchen den Pull2Refresh für Förderungen
        {
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.FoPf;
        }

        protected override bool ListHasSubtitle()
        {
            return false;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            List<jsonFoerderungListItem> foerderunglist = connection.getDataList<jsonFoerderungListItem>(data.Funktion.ToString(),
                                                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                                                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
            // A null result adds nothing; items are appended after whatever Items already holds.
            if (foerderunglist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var fml in foerderunglist)
                    {
                        foerderungItem fi = new foerderungItem();
                        fi.loadFromJson(connection.Gnr, true, fml);
                        this.Items.Add(fi);
                    }
                });
            }
        }
    }
}
