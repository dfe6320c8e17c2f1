/*
 * Lists calendar types for a tile. loadListData requests them by tile guid, position and tile id.
 * Inside the main thread callback it converts each entry into a kalenderItem and appends it to
 * Items. Rows are shown without a subtitle.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class kalenderTypListView : MasterListView
    {
        #region "constructor"

        public kalenderTypListView() : base(true) {
		}
		#endregion

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            // A tapped type opens the calendar list of that type.
            return Gem2GoHttpConnection.Gem2GoFunktion.KalenderKatList;
        }

        /// <summary>
        /// Rows in this list show only the title line.
        /// </summary>
        protected override bool ListHasSubtitle()
        {
            return false;
        }

        /// <summary>
        /// Blocks on Result until the answer arrives. A null answer leaves Items unchanged;
        /// otherwise entries are converted and appended inside the main thread callback, in the
        /// order received.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            var kalenderlist = connection.getDataList<jsonKalenderListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString()),
                new KeyValuePair<string, string>("kachelId", data.KachelId.ToString())).Result;

            if (kalenderlist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach(var jitem in kalenderlist)
                    {
                        var sqlItem = new kalenderItem();
                        sqlItem.loadFromJson(connection.Gnr, true, jitem);
                        this.Items.Add(sqlItem);
                    }
                });
            }
        }
    }

}
