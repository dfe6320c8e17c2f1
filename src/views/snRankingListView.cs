/*
 * Loads the ranking of a Schnitzeljagd and lists its first ten places plus the row of the current
 * user. The POI numbers, the Schnitzeljagd type and the user's nickname and email are sent as
 * request parameters, and tapping a row opens nothing.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Gem2Go.views
{
	public class snRankingListView : MasterListView
	{
		public snRankingListView()
			: base(true)
		{
					
		}

		protected override eListImageTyp ListPicturesTyp()
		{
			return eListImageTyp.Ranking;
		}

		protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
		{
			return Gem2GoHttpConnection.Gem2GoFunktion.NONE;
		}

		protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
		{
			int typ = 0;
			string poiOnrs = "";
			List<int> poisList = new List<int>();
			// Without a schnitzeljagdItem that carries pois, the request is sent with an empty
			// pois value and type 0.
			if (data.ListItems != null && data.ListItems is schnitzeljagdItem && ((schnitzeljagdItem)data.ListItems).pois != null)
			{
				poisList = ((schnitzeljagdItem)data.ListItems).pois.Select(s => s.onrAsInt).ToList();
				poiOnrs = String.Join(",", poisList);
				typ = ((schnitzeljagdItem)data.ListItems).schnitzeljagdtyp;
			}

			string nickname = SqlDatabase.getSetting<string>(0, userSetting.SettingType.LoggedInNickName, "");
            
			string email = SqlDatabase.getSetting<string>(0, userSetting.SettingType.LoggedInEmail, ""); 
			
			// For type 6993 a missing nickname or email is replaced with an anonymous name built
			// from the first 8 characters of the escaped device id, the unique id being preferred;
			// the email gets a placeholder domain so it still has an address format.
			if(typ == 6993)
			{
                string anonymousUid = Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId);

                if (string.IsNullOrEmpty(nickname))
                { 
                    nickname = "Anonymous_" + (anonymousUid.Length < 8 ? anonymousUid : anonymousUid.Substring(0, 8));
                }

                if (string.IsNullOrEmpty(email))
				{
					//Email ist Pflichtfeld. Dummy-Adresse im richtigen Format erstellen.
					email = "Anonymous_" + (anonymousUid.Length < 8 ? anonymousUid : anonymousUid.Substring(0, 8)) + "@anonymous.at";
                }
			}

			var rankingTask = connection.getDataList<jsonSnRanking>(data.Funktion.ToString(),
				new KeyValuePair<string, string>("pois", poiOnrs),
				new KeyValuePair<string, string>("email", Uri.EscapeDataString(email)),
				new KeyValuePair<string, string>("nickname", Uri.EscapeDataString(nickname)),
				new KeyValuePair<string, string>("typ", typ.ToString())
			);

			var snrankinglist = rankingTask.Result;
	
			if (snrankinglist != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					int i = 1;
					foreach (var snRanking in snrankinglist)
					{
						// Keeps places 1 to 10 and any later row whose nickname and email both
						// match the current user, ignoring case; a user on place 15 gives 11 rows.
						if (i <= 10 || (snRanking.nickname.ToLower() == nickname.ToLower() && snRanking.email.ToLower() == email.ToLower()))
						{
							var snRankingItem = new snRankingItem();
							snRankingItem.loadFromJson(connection.Gnr, true, snRanking);
							Items.Add(snRankingItem);
						}
						i++;
					}
				});
			}
		}
	}
}
