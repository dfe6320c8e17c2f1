/*
 * Loads the requests stored for this device and shows them with subtitles. loadListData blocks on
 * the server call, then converts each JSON entry to an anfrageItem and adds it to Items on the UI
 * thread. A null reply adds nothing.
 */
using gem2go.data;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;
using System;
using gem2go.data.json;

namespace Gem2Go.views
{
    public class anfrageListView : MasterListView
    {

        public anfrageListView()
            : base(true)
        {
        }





        protected override bool ListHasSubtitle()
        {

            return true;
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.AnfrageFragen;
        }




        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // deviceId is AppUniqueDeviceId, or AppDeviceId when that is null, URL-escaped. ts is
            // the current local tick count, so repeated requests differ in that value.
            var anfragen = connection.getDataList<jsonAnfrageListItem>(data.Funktion.ToString(),new KeyValuePair<string, string>("deviceId", Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId)), new KeyValuePair<string, string>("ts", DateTime.Now.Ticks.ToString())).Result;
           

                if (anfragen != null)
                {


                    Device.BeginInvokeOnMainThread(() => {
                        foreach (jsonAnfrageListItem thisAnfrage in anfragen)
                        {
                            anfrageItem item = new anfrageItem();
                            item.loadFromJson(connection.Gnr, true, thisAnfrage);


                            Items.Add(item);
                        }
                    });
                }
            
        }



    }
}
