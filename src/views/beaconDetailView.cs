/*
 * Shows a beacon's title and, if it has one, its external link as a web action. The view can be
 * reached in two ways. When the source item is an App.AppStartParameter, the tile's beacon list is
 * fetched and the entry with the same onr replaces the source item. The second block then handles
 * that case and a direct beaconItem the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class beaconDetailView : MasterDetailView
    {
        private beaconItem itemData { get; set; }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // For a launch parameter, the beacon list for the tile is loaded synchronously through
            // .Result.
            if (data != null && data.SourceItem is App.AppStartParameter)
            {
                List<jsonBeacon> loadedBeacons = connection.getDataList<jsonBeacon>("beaconlist",
                                                                                   new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                                                                                   new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

                // If no beacon has the requested onr, SourceItem stays an AppStartParameter, the
                // check below fails, and the view stays empty.
                if (loadedBeacons != null && loadedBeacons.Any((jsonBeacon a) => a.onr == data.SourceItem.onr))
                {
                    jsonBeacon j = loadedBeacons.FirstOrDefault((jsonBeacon a) => a.onr == data.SourceItem.onr);

                    beaconItem b = new beaconItem();
                    b.loadFromJson(connection.Gnr, false, j);

                    // Replacing SourceItem lets the following block treat a launch parameter like
                    // a beacon chosen from a list.
                    data.SourceItem = b;
                }
            }

            if (data != null && data.SourceItem is beaconItem)
            {
                itemData = data.SourceItem as beaconItem;

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!String.IsNullOrEmpty(itemData.ExternalLink))
                    {
                        // The web action is added before LoadStartElements, whose fourth argument
                        // depends on hasActionBarItems().
                        addActionBarItem(ActionType.Web, itemData.ExternalLink);
                    }

                    LoadStartElements(null,
                                      itemData.Title,
                                      null,
                                      !(hasActionBarItems()),
                                      false);

                    addActionsGrid();
                });
            }
        }
    }
}
