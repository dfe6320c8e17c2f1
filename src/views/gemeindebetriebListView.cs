/*
 * Fills the list for one tile with business or service entries. loadListData requests this
 * function's data, filtered by the tile's GUID, type id and position. Then, on the main thread, it
 * turns each JSON record into a gemeindebetriebItem and appends it to Items.
 */
using gem2go.data;
using static gem2go.data.Gem2GoHttpConnection;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;

using Xamarin.Forms;
using Syncfusion.SfChart.XForms;

namespace Gem2Go.views
{
    /// <summary>
    /// List of businesses or services for one tile. Tapping a row opens Betrieb_Detail.
    /// </summary>
    public class gemeindebetriebListView : MasterListView
    {
        #region initialization

        public gemeindebetriebListView() : base(true) { }
        #endregion

        #region methoden

        /// <summary>
        /// Rows in this list show no subtitle.
        /// </summary>
        protected override bool ListHasSubtitle()
        {
            return false;
        }

        protected override Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoFunktion.Betrieb_Detail;
        }


        #endregion

        #region load

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            var gemeindebetrieblist = connection.getDataList<jsonGemeindeBetriebListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>[] {
                    new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                    new KeyValuePair<string, string>("typ", data.TypoId.ToString()),
                    new KeyValuePair<string, string>("position", data.KachelPosition.ToString())
                }).Result;

            // A null result leaves the list unchanged, and an empty one adds no rows.
            if (gemeindebetrieblist != null)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var itemData in gemeindebetrieblist)
                    {
                        var newItem = new gemeindebetriebItem();
                        // List items load with the true flag, unlike the detail view, which passes
                        // false for the same JSON type.
                        newItem.loadFromJson(connection.Gnr, true, itemData);

                        Items.Add(newItem);
                    }

                });
            }
        }

        #endregion
    }
}
