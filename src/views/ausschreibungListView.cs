/*
 * Lists the tenders for one tile. The request uses the tile guid, type id and position, and waits
 * on .Result for the answer. Each JSON entry becomes an ausschreibungItem that is added to Items
 * on the main thread. A null result adds nothing.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    /// <summary>
    /// List of tenders for one tile; tapping an item opens termineVorschlagView.
    /// </summary>
    public class ausschreibungListView : MasterListView
    {
        /// <summary>
        /// true is passed to the MasterListView constructor; its meaning is defined there.
        /// </summary>
        public ausschreibungListView()
            : base(true)
        {
        }

        protected override bool ListHasSubtitle()
        {
            return false;
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.termineVorschlagView;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // Blocks on .Result until the list arrives.
            List<jsonAusschreibungListItem> ausschreibunglist = connection.getDataList<jsonAusschreibungListItem>(data.Funktion.ToString(),
                                                                                                           new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                                                                                                           new KeyValuePair<string, string>("typ", data.TypoId.ToString()),
                                                                                                           new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            if (ausschreibunglist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonAusschreibungListItem ks in ausschreibunglist)
                    {
                        ausschreibungItem itm = new ausschreibungItem();
                        // true marks these as list items; the detail view loads the same type with
                        // false.
                        itm.loadFromJson(connection.Gnr, true, ks);
                        Items.Add(itm);
                    }
                });
            }
        }
    }
}
