/*
 * Fetches one notruf entry by detail number and its gnr, then builds the page on the main thread
 * from the first result. The page holds an optional phone action, a header with the title, a
 * contact block, and the entry's text rendered as HTML.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Gem2Go.views;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Gem2Go.views;

using Xamarin.Forms;
using System.Collections.Generic;

namespace Gem2Go.views
{
	public class notrufDetailView : MasterDetailView
	{
		notrufItem itemData;

		public notrufDetailView() : base()
		{
			this.itemData = null;
		}

		override protected void loadDetailData(gem2go.data.Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
		{
		    var requestParams = new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()), 
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())
            };
			// .Result blocks the calling thread until the server answers.
			List<jsonNotrufListItem> notruflist = connection.getDataList<jsonNotrufListItem>(data.Funktion.ToString(), 
				requestParams
			).Result;

            // A null or empty answer builds nothing, and itemData stays null.
            if (notruflist != null && notruflist.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
               {

                   bool hadContent = false;

                   this.itemData = new notrufItem();
                   // Only the first element is used, even if the server returns more.
                   this.itemData.loadFromJson(connection.Gnr, false, notruflist[0]);


                   if (!string.IsNullOrEmpty(this.itemData.tel))
                   {
                       // Here the contact name is the entry's Title.
                       addActionBarItem(ActionType.Telefon, new ContactData { Telefon1 = this.itemData.tel, Nachname = this.itemData.Title });
                   }
                   LoadStartElements(null, this.itemData.Title, null, !this.hasActionBarItems(), false);
                   addActionsGrid();


                   StackLayout contactBlock = this.addContactBlock(AppResourceTexts.contactContact, new ContactBlockData
                   {
                       Nachname = this.itemData.Title,
                       Telefon1 = this.itemData.tel,
                       Web = this.itemData.web

                   });

                   if (contactBlock != null)
                   {
                       if (hadContent)
                       {
                           addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                       }
                       hadContent = true;

                       addContainer(ContainerType.Content, contactBlock, true, false);
                   }

                   // The HTML text gets a separator line only when a contact block was shown above
                   // it.
                   if (!string.IsNullOrEmpty(this.itemData.text))
                   {
                       var wv = new WebViewRender();
                       wv.HtmlBodyContent = this.itemData.text;
                       if (hadContent)
                       {
                           addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                       }
                       hadContent = true;
                       addContainer(ContainerType.FullWidth, wv);
                   }

               });
            }

            
        }
	}
}
