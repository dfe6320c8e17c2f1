/*
 * Fetches the notdienst list for one tile from the server function named in data.Funktion, sending
 * typ, tile Guid, tile id and position. Each JSON entry is converted into a notdienstItem and
 * added to the inherited Items on the main thread. Tapping an entry targets NotdiensteView.
 */
using gem2go.data.json;
using gem2go.data.sql;
using Gem2Go.views;
using gem2go.data;
using Gem2Go.views;
using gem2go.data.json;
using gem2go.data.sql;
using Xamarin.Forms;
using System.Collections.Generic;

namespace Gem2Go.views
{
    public class notdienstListView:MasterListView
    {
        /// <summary>
        /// True when a nonzero type was requested, and then list rows show a subtitle.
        /// </summary>
        bool listWithTyp;

        public notdienstListView() : base(true)
        {

        }


        protected override bool ListHasSubtitle()
        {
            return listWithTyp;
        }

        override protected gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.NotdiensteView;
        }


        override protected void loadListData(gem2go.data.Gem2GoHttpConnection connection, MasterListView.ListLoadingData data)
        {
            // Recomputed on each load, so a later load with type 0 turns subtitles off again.
            this.listWithTyp = data.NotDienstTyp != 0;
            var requestParams = new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("typ", data.NotDienstTyp.ToString()), 
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), 
                new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()), 
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())
            };
            // .Result blocks the calling thread until the request completes.
            List<jsonNotdienstListItem> notdienstlist = connection.getDataList<jsonNotdienstListItem>(data.Funktion.ToString(),
				requestParams
			).Result;

            // A null result leaves Items unchanged.
            if (notdienstlist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    foreach (jsonNotdienstListItem notdienst in notdienstlist)
                    {
                        notdienstItem notdienstItem = new notdienstItem();
                        notdienstItem.loadFromJson(connection.Gnr, true, notdienst);
                        // Each item receives the same format texts the detail view sets.
                        notdienstItem.AllDayLongFormatString = AppResourceTexts.lblAllDay;
                        notdienstItem.UntilEndOfDayFormatString = AppResourceTexts.lblTimeFrom;
                        Items.Add(notdienstItem);
                    }

                });

            }

            
            
        }
    }
}
