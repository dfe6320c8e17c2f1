/*
 * Shows the links for a tile and opens a tapped link as a web action. loadListData fetches entries
 * for the tile's id, type and position and appends them to Items on the main thread.
 * DoSwitchContent turns a tap on a linkItem into an ActionLoadEventArgs that carries the item's
 * Url.
 */
using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class linkListView : MasterListView
    {
        public linkListView() : base(true)
        {
        }

        /// <summary>
        /// Returns the Sitzungsprotokoll detail function. Taps on linkItem entries are handled
        /// separately in DoSwitchContent as web actions.
        /// </summary>
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.SitzungsprotokollDetail;
        }

        /// <summary>
        /// OnSwitchContent is raised only for item taps on linkItem entries. Any other event or
        /// item type is ignored and nothing switches.
        /// </summary>
        protected override void DoSwitchContent(object sender, EventArgs e)
        {
            if (e is ItemTappedEventArgs)
            {
                if (((ItemTappedEventArgs)e).Item is linkItem)
                {
                    string url = ((linkItem)((ItemTappedEventArgs)e).Item).Url;
                    MasterDetailView.ActionLoadEventArgs args = new MasterDetailView.ActionLoadEventArgs();
                    args.TypeOfAction = MasterDetailView.ActionType.Web;
                    args.ActionValue = url;
                    OnSwitchContent(this, args);
                }
            }
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            var linklist = connection.getDataList<jsonLinkListItem>(data.Funktion.ToString(),
                                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                                new KeyValuePair<string, string>("typ", data.TypoId.ToString()),
                                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
            // A null list leaves Items untouched. Entries are appended rather than replacing the
            // list, so items already present stay.
            if (linklist != null)
            {
                Device.BeginInvokeOnMainThread(() => {
                    foreach (jsonLinkListItem jitem in linklist)
                    {
                        linkItem item = new linkItem();
                        item.loadFromJson(connection.Gnr, true, jitem);
                        Items.Add(item);
                    }
                });
            }
        }

    }
}
