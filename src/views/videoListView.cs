/*
 * Shows a list of video items with subtitles. loadListData requests the video list with the
 * kachelgid, typ, kachelid and position values from ListLoadingData and blocks on the result. On
 * the main thread it turns each entry into a videoItem and adds it to Items; a null response adds
 * nothing. Tapped items use the videoView function.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;

namespace Gem2Go.views
{
    public class videoListView : MasterListView
    {
        public videoListView() : base(true)
        {
        }

        protected override bool ListHasSubtitle()
        {
            return true;
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.videoView;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // Waits synchronously via .Result; the four query values are passed as their ToString
            // forms.
            var videolist = connection.getDataList<jsonVideoItem>(data.Funktion.ToString(),
                                                                   new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), 
                                                                   new KeyValuePair<string, string>("typ", data.TypoId.ToString()), 
                                                                   new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()), 
                                                                   new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
            if (videolist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonVideoItem listItem in videolist)
                    {
                        videoItem item = new videoItem();
                        // Each item is filled from its JSON entry together with the connection's
                        // Gnr.
                        item.loadFromJson(connection.Gnr, true, listItem);
                        Items.Add(item);
                    }
                });
            }
        }
    }
}
