/*
 * Fetches the notruf list for one tile, sending tile Guid and position, and adds each converted
 * notrufItem to the inherited Items on the main thread. Rows have no subtitle, and a tap targets
 * the Notruf function.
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
	public class notrufListView : MasterListView
	{
		public notrufListView() : base(true)
		{
		}

		
		protected override bool ListHasSubtitle()
		{
			return false;
		}


		override protected gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
		{
			return gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.Notruf;
		}


		override protected void loadListData(gem2go.data.Gem2GoHttpConnection connection, MasterListView.ListLoadingData data)
		{
            var requestParams = new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), 
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())
            };
			// .Result blocks the calling thread until the response arrives.
			List<jsonNotrufListItem> notruflist = connection.getDataList<jsonNotrufListItem>(data.Funktion.ToString(), 
				requestParams
			).Result;

			// A null result leaves the list unchanged.
			if (notruflist != null)
			{
				Device.BeginInvokeOnMainThread (() => {

					foreach (jsonNotrufListItem notruf in notruflist)
					{
						notrufItem notrufItem = new notrufItem();
						notrufItem.loadFromJson(connection.Gnr, true, notruf);
						Items.Add(notrufItem);
					}

				});
			}

			
		}
	}
}
