/*
 * List view whose data request is filtered by the tile's kachelgid and position. Each returned
 * record becomes an abteilungItem that is added to Items on the main thread. A tapped item opens
 * the Abteilung_Detail function.
 */
using Gem2Go.views;
using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;
using Xamarin.Forms;
using System.Collections.Generic;

namespace Gem2Go.views
{
    public class abteilungListView : MasterListView
    {
        public abteilungListView()
            : base(true)
        {
            // ** nothing to do **
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.Abteilung_Detail;
        }

        /// <summary>
        /// The request blocks with .Result; a null result adds nothing, while an empty list simply
        /// adds no items.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            var abteilunglist = connection.getDataList<jsonAbteilungListItem>(data.Funktion.ToString(),
                        new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                        new KeyValuePair<string, string>("position", data.KachelPosition.ToString())
                        ).Result;

            if ( abteilunglist != null)
            {
                // Items is changed only on the main thread, because it feeds the visible list.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonAbteilungListItem item in abteilunglist)
                    {
                        abteilungItem element = new abteilungItem();
                        element.loadFromJson(connection.Gnr, true, item);
                        this.Items.Add(element);
                    }
                });
            }
        }


    }

}
