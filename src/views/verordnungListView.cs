/*
 * Fetches regulation records for a tile by its guid, type and position. Each record becomes a
 * verordnungItem, added to Items on the main thread.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;

namespace Gem2Go.views
{
    /// <summary>
    /// List of regulations for a tile; tapping an item opens verordnungDetail.
    /// </summary>
    public class verordnungListView : MasterListView
    {
        public verordnungListView() : base(true)
        {

        }
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.verordnungDetail;
        }
        /// <summary>
        /// Blocks on .Result for the request. A null or empty list adds nothing. Each record is
        /// loaded with the flag true, where the detail view passes false for a single entry.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            System.Collections.Generic.List<gem2go.data.json.jsonVerordnungListItem> verordnunglist
                    = connection.getDataList<gem2go.data.json.jsonVerordnungListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), new KeyValuePair<string, string>("typ", data.TypoId.ToString()), new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            if (verordnunglist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var verordnung in verordnunglist)
                    {
                        verordnungItem item = new verordnungItem();
                        item.loadFromJson(connection.Gnr, true, verordnung);
                        this.Items.Add(item);
                    }
                });
            }
        }   
    }
}
