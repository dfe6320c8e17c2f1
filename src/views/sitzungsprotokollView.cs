/*
 * Shows sitzungsprotokoll entries in two views. The list view turns each JSON entry fetched for a
 * tile into a sitzungsprotokollItem row. The detail view fetches one entry by its detailonr and
 * onrgnr and builds the page from it. Both views wait on the connection's task through Result and
 * then move every UI change onto the main thread with Device.BeginInvokeOnMainThread. The detail
 * page adds a file action when the entry has a file, then the start elements, the action grid and
 * the HTML text.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class sitzungsprotokollDetailView : MasterDetailView
    {
		/// <summary>
		/// Entry the detail page shows; each load replaces it with one built from the first element
		/// of the fetched list.
		/// </summary>
		gem2go.data.sql.sitzungsprotokollItem itemData{ get; set;}
        public sitzungsprotokollDetailView() : base()
        {
        }

		/// <summary>
		/// Calling Result blocks the calling thread until the request finishes; a null or empty
		/// list leaves the page unchanged.
		/// </summary>
		protected override void loadDetailData(gem2go.data.Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
		{
			List<jsonSitzungsprotokollListItem> sitzungsprotokolllist = connection.getDataList<jsonSitzungsprotokollListItem>(
				data.Funktion.ToString(),
				new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
				new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

			if (sitzungsprotokolllist != null && sitzungsprotokolllist.Count > 0)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Records whether a section has been added, so a separator line goes only
					// between sections and never above the first.
					bool bAddLine = false;

					itemData = new sitzungsprotokollItem();
					itemData.loadFromJson(connection.Gnr, false, sitzungsprotokolllist[0]);

					// The file action is added before LoadStartElements, so hasActionBarItems()
					// already counts it when the fourth argument is computed.
					if (!string.IsNullOrEmpty(itemData.datei))
					{
						addActionBarItem(
							MasterDetailView.ActionType.File, 
							new FileData(){FileUrl = itemData.datei, FileSize = itemData.dateisize, FileBez = itemData.dateibez, FileExtension = itemData.dateiExtension},
							AppResourceTexts.lblFile);
					}

					// When datum equals DateTime.MinValue, the subtitle shows lblYear and jahr as
					// four digits; otherwise it shows lblDatum and the date as dd.MM.yyyy. The
					// fourth argument is true only when no file action was added.
					LoadStartElements(
						itemData.Image,
						itemData.Title,
						((itemData.datum == DateTime.MinValue) ? AppResourceTexts.lblYear + ": " + itemData.jahr.ToString("yyyy") : AppResourceTexts.lblDatum + ": " + itemData.datum.ToString("dd.MM.yyyy")),
						!(hasActionBarItems()),
						false
					);

					addActionsGrid();

					if (!string.IsNullOrEmpty(itemData.text))
					{
						if (bAddLine)
						{
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						}
						bAddLine = true;
						WebViewRender wvrText = new WebViewRender()
						{
							HtmlBodyContent = itemData.text
						};
						addContainer(ContainerType.FullWidth, wvrText);
					}
				});
			}
		}
    }

	public class sitzungsprotokollListView : MasterListView
	{
		public sitzungsprotokollListView() : base(true)
		{
		}
		protected override gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
		{
			return gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.Sitzungsbuch_Detail;
		}

		/// <summary>
		/// Sends the tile's kachelgid and position. A null list adds nothing; otherwise each entry
		/// becomes one row in Items, loaded with true as the second argument where the detail view
		/// passes false.
		/// </summary>
		protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
		{
			List<jsonSitzungsprotokollListItem> presselist = connection.getDataList<jsonSitzungsprotokollListItem>(
				data.Funktion.ToString(),
				new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
				new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
			if (presselist != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					foreach (jsonSitzungsprotokollListItem item in presselist)
					{
						sitzungsprotokollItem lvitem = new sitzungsprotokollItem();
						lvitem.loadFromJson(connection.Gnr,true, item);
						Items.Add(lvitem);
					}
				});
			}
		}
	}
}
