/*
 * Fetches glossary entries for a detail id and provider, and shows only the first one as a detail
 * page. The onrgnr value comes from an AppStartParameter source item when present, otherwise it is
 * an empty string. The layout is built on the UI thread in a fixed order: a web action for the
 * link, the image and title, the actions grid, then the HTML text in a web view.
 */
using System.Collections.Generic;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Xamarin.Forms;
using static Gem2Go.App;
namespace Gem2Go.views
{

	#region GlossarDetailView
	public class glossarDetailView : MasterDetailView
	{
		/// <summary>
		/// Holds the parsed entry and is replaced on each load.
		/// </summary>
		glossarItem itemData { get; set; }

		#region Data Detail Loading

		protected override void loadDetailData (Gem2GoHttpConnection connection, DetailLoadingData data)
		{
			var glossarlist = connection.getDataList<jsonGlossar> (data.Funktion.ToString (), 
				new KeyValuePair<string,string>("detailonr", data.DetailOnr.ToString()),
				new KeyValuePair<string, string>("onrgnr", data.SourceItem != null && data.SourceItem is AppStartParameter ? ((AppStartParameter)data.SourceItem).OnrGnr.ToString() : ""),
				new KeyValuePair<string, string>("providerId", data.ProviderId.ToString())
			).Result;
			// A null or empty result leaves the page unchanged.
			if (glossarlist != null && glossarlist.Count > 0) {
				Device.BeginInvokeOnMainThread (() => 
				{
					bool actionUsed = false;
					// Glossar-Daten in Glossar umwandeln
					itemData = new glossarItem ();
					itemData.loadFromJson (connection.Gnr, false, glossarlist [0]);

					// Action den ActionsBereich zuweisen
					if (!string.IsNullOrEmpty (itemData.Link)) {
						// This must come before LoadStartElements, because that call reads
						// hasActionBarItems() to decide how the start elements are laid out.
						addActionBarItem (ActionType.Web, itemData.Link);
					}

					// Bild und Titel am Anfang hinzufügen
					LoadStartElements (itemData.Image, itemData.Title, null, !hasActionBarItems(), false);
					// ActionsBereich mit Icons hinzufügen
					addActionsGrid ();

					// Text hinzufügen
					if (!string.IsNullOrEmpty (itemData.Text)) {
						// Linie hinzufügen, wenn bereits ein Element vorhanden ist
						if (actionUsed)
							addContainer (ContainerType.Line, LayoutSettings.getLayoutLine ());

						actionUsed = true;
						// The entry text is rendered as HTML body content rather than as a plain
						// label.
						var webView = new WebViewRender ();
						webView.HtmlBodyContent = itemData.Text;						
						addContainer (ContainerType.FullWidth, webView);
					}					
				});							
			}
		}
		#endregion
	}
	#endregion
}
