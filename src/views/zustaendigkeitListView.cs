/*
 * Lists the responsibilities for one tile. loadListData requests entries by tile guid and
 * position, then converts each JSON entry into a zustaendigkeitItem on the main thread and appends
 * it to the inherited Items collection. Tapped entries are reported to the base as
 * Zustaendigkeit_Detail.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class zustaendigkeitListView : MasterListView
    {
        #region Initialization

        
        public zustaendigkeitListView()
            : base(true)
        {
        }

        #endregion
        #region Base Overrides

        /// <summary>
        /// Tells the base that entries carry no subtitle.
        /// </summary>
        protected override bool ListHasSubtitle()
        {
            return false;
        }

        /// <summary>
        /// Tapping an entry opens that responsibility.
        /// </summary>
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.Zustaendigkeit_Detail;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, MasterListView.ListLoadingData data)
        {
            // Blocks on .Result until the request returns.
            List<jsonZustaendigkeitListItem> zustaendigkeitlist = connection.getDataList<jsonZustaendigkeitListItem>(data.Funktion.ToString(), new KeyValuePair<String, String>("kachelgid", data.KachelGuid.ToString()), new KeyValuePair<String, String>("position", data.KachelPosition.ToString())).Result;
            // A null result adds nothing. An empty list also adds nothing.
            if (zustaendigkeitlist != null)
            {
                // Items is changed on the main thread, since it feeds the visible list.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonZustaendigkeitListItem jsonzusie in zustaendigkeitlist)
                    {
                        zustaendigkeitItem zusie = new zustaendigkeitItem();
                        // Passes true as the second argument, where the detail view passes false.
                        zusie.loadFromJson(connection.Gnr, true, jsonzusie);
                        Items.Add(zusie);
                    }
                });
            }
        }

        #endregion
    }
}
