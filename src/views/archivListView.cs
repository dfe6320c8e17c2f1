/*
 * Fetches archive records for the tile identified by its guid, type and position. Each record
 * becomes an archivItem, added to Items on the main thread.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;

namespace Gem2Go.views
{
    /// <summary>
    /// List of archive entries for a tile; tapping an item opens ArchivDetail.
    /// </summary>
    public class archivListView : MasterListView
    {
        public archivListView() : base(true)
        {

        }
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.ArchivDetail;
        }
        /// <summary>
        /// Blocks on .Result for the request. A null or empty list adds nothing. Each record is
        /// loaded with the flag true, where the detail view passes false.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            System.Collections.Generic.List<gem2go.data.json.jsonArchivListItem> archivlist
                    = connection.getDataList<gem2go.data.json.jsonArchivListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), new KeyValuePair<string, string>("typ", data.TypoId.ToString()), new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            if (archivlist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var archiv in archivlist)
                    {
                        archivItem item = new archivItem();
                        item.loadFromJson(connection.Gnr, true, archiv);
                        this.Items.Add(item);
                    }
                });
            }
        }
    }
}
