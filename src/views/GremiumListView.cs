/*
 * Lists the gremium items of a tile. loadListData requests them by tile guid and position,
 * converts each JSON entry into a gremiumItem and appends it to Items on the main thread. A tapped
 * item opens the mitgliedView function.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class gremiumListView : MasterListView
    {
    
        #region "constructor"

        public gremiumListView()
            : base(true) {
		}
        #endregion

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.mitgliedView;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            var gremiumlist = connection.getDataList<jsonGremiumItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            // A null answer adds nothing. Conversion and appending run together inside the main
            // thread callback, so Items is only changed on that thread, in the order the server
            // sent the entries.
            if (gremiumlist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var jitem in gremiumlist)
                    {
                        var sqlItem = new gremiumItem();
                        sqlItem.loadFromJson(connection.Gnr, true, jitem);
                        this.Items.Add(sqlItem);
                    }
                });
            }
        }




    }

   
}
