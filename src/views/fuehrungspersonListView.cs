/*
 * Fetches the records for a tile, identified by its kachel guid and position, and adds one
 * fuehrungspersonItem per record to Items on the main thread. Tapping a row opens
 * getFuehrungspersonDetail.
 */
using Gem2Go.views;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class fuehrungspersonListView : MasterListView
    {
        public fuehrungspersonListView()
            : base(true)
        {
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.getFuehrungspersonDetail;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // Result blocks until the response arrives. A null list adds no rows.
            var fuehrungspersonlist = connection.getDataList<jsonFuehrungsPersonListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString()))
            .Result;

            if (fuehrungspersonlist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonFuehrungsPersonListItem j in fuehrungspersonlist)
                    {
                        fuehrungspersonItem i = new fuehrungspersonItem();
                        i.loadFromJson(connection.Gnr, true, j);
                        // Skips records whose item has no Person entries. For example, from 4
                        // records where one has an empty person list, 3 rows are shown.
                        if (i != null && i.Person != null && i.Person.Count > 0)
                            this.Items.Add(i);
                    }
                });
            }
        }
    }
}
