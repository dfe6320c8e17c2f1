/*
 * Fetches one branch entry by detail number and number group. On the main thread it fills
 * BranchenItem from the first returned record, then passes that item's image and title to the base
 * page's header.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class branchenDetailView : MasterDetailView
    {
        public branchenItem BranchenItem
        {
            get;
            set;
        }

        /// <summary>
        /// BranchenItem starts as an empty item so it is never null before loading. loadDetailData
        /// fills this same instance rather than replacing it.
        /// </summary>
        public branchenDetailView()
        {
            this.BranchenItem = new branchenItem();
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            List<jsonBranchenListItem> branchenlist = connection.getDataList<jsonBranchenListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()), new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            // A null or empty reply leaves the page unchanged. Records after the first are
            // ignored.
            if (branchenlist != null && branchenlist.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    this.BranchenItem.loadFromJson(connection.Gnr, false, branchenlist[0]);

                    this.LoadStartElements(this.BranchenItem.Image, this.BranchenItem.Title);


                });
            }


        }

    }
}
