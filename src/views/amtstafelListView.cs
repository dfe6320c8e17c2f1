/*
 * Loads the notice-board list for a tile and, when the notices span at least two categories, puts
 * a category filter row above the list. The notices are fetched through the given connection, and
 * a filter list is collected from each notice's typolist, with duplicate ids removed. The layout
 * is then built on the UI thread. With a filter, choosing an entry clears and refills Items.
 * Without one, every notice is added directly. The back button first closes an open filter list
 * before normal back handling.
 */
using System;
using System.Linq;
using gem2go.data;
using System.Collections.Generic;
using gem2go.data.json;
using gem2go.data.sql;
using Xamarin.Forms;

namespace Gem2Go.views
{

	#region Amtstafel ListView

	public class amtstafelListView : MasterListView
	{
		/// <summary>
		/// Set by ListBoxHelper.getListBox only when the filter row is built; otherwise it stays
		/// null, which is why OnBackButtonPressed checks for null.
		/// </summary>
		ListView lvAmtstafelFilter;


		public amtstafelListView () : base(true)
		{
		}

		/// <summary>
		/// Die Items sollen immer einen Subtitle anzeigen
		/// </summary>
		/// <returns><c>true</c>, if has subtitle was listed, <c>false</c> otherwise.</returns>
		protected override bool ListHasSubtitle ()
		{
			return true;
		}

		// return true beim BackButton, damit der Event konsumiert wird
		//    https://forums.xamarin.com/discussion/19585/consume-back-button-on-android
		public override bool OnBackButtonPressed()
		{
			// While the filter list is open, back only hides it and returns true so the event is
			// consumed and the page stays.
			if (lvAmtstafelFilter != null && lvAmtstafelFilter.IsVisible) {
				lvAmtstafelFilter.IsVisible = false;
				return true;
			}
			else 
				return base.OnBackButtonPressed();
		}			

		#region Amtstafelliste

		protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction ()
		{
			// Tapping a notice in this list opens it with the AmtstafelWithoutList function.
			return Gem2GoHttpConnection.Gem2GoFunktion.AmtstafelWithoutList;
		}

		protected override void loadListData (Gem2GoHttpConnection connection, ListLoadingData data)
		{
			// Waits on the request through Result, passing the tile guid and tile position as
			// query values.
			var amtstafellist = connection.getDataList<jsonAmtstafelListItem> (data.Funktion.ToString (), 
				new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString ()),
				new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
			// A null result adds nothing, so the list stays as it was.
			if (amtstafellist != null) {
				var filterList = new List<ListBoxHelper.ListBoxEntry> ();
				foreach (var amtstafel in amtstafellist) {
					if (amtstafel.typolist != null)
						foreach (var typo in amtstafel.typolist) {
							// ID darf nur einmal in der Liste aufscheinen
							var filterEntry = new ListBoxHelper.ListBoxEntry { Text = typo.bez, Value = typo.onrAsInt };
							// Entries are matched by onrAsInt, so for a repeated id the first bez
							// seen is kept as the label.
							if (!filterList.Any (a => a.Value.Equals (typo.onrAsInt))) {
								filterList.Add (filterEntry);
							}
						}
				}

				// Example: with categories A and B, the count is 2, "all" is inserted and it
				// becomes 3, so the filter row appears. With only A, the count stays 1, no "all"
				// is added, and the unfiltered branch runs.
				if (filterList.Count > 1) {
					// Value 0 is reserved for "all"; the selection handler treats 0 as no filter.
					filterList.Insert (0, new ListBoxHelper.ListBoxEntry { Value = 0, Text = AppResourceTexts.lblAlle });					
				}

				// Items im UI Thread laden
				Device.BeginInvokeOnMainThread (() => 
				{
					// Wenn Filter vorhanden ist, eine Filterzeile hinzufügen
					if (filterList != null && filterList.Count > 2) {
						var grid = new Grid {
							BackgroundColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.BackgroundAction),
							Padding = new Thickness (LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingLeft),
								LayoutSettings.getLayoutHeight (LayoutSettings.LayoutHeight.DetailSpacingTop),
								LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingRight),
								LayoutSettings.getLayoutHeight (LayoutSettings.LayoutHeight.DetailSpacingBot)
							)
						};
						grid.ColumnDefinitions.Add (new ColumnDefinition{ Width = GridLength.Auto }); // Label-Spalte
						grid.ColumnDefinitions.Add (new ColumnDefinition());

						var generalStack = new StackLayout {
							BackgroundColor = Color.White,
							Padding = new Thickness (0, 0, 0, LayoutSettings.getLayoutHeight (LayoutSettings.LayoutHeight.DetailSpacingBot))
						};
						generalStack.Children.Add (grid);


						View itemsElement;
						// Label erstellen
						var kategorieLabel = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelFilterActionLarger); 
						kategorieLabel.VerticalOptions = LayoutOptions.Center;
						kategorieLabel.Text = AppResourceTexts.lblKategorie;
						grid.Children.Add (kategorieLabel, 0, 0);

						// Returns both the visible element for column 1 and the list view, which
						// is added to the root layout as an overlay and shown or hidden
						// separately.
						ListBoxHelper.getListBox (-1, filterList, out itemsElement, out lvAmtstafelFilter, false, kategorieLabel.Text, false,
							LayoutSettings.LabelLayout.LabelFilterActionLarger);
						grid.Children.Add (itemsElement, 1, 0);

						// Filterliste zu Root-Layout hinzufügen
						alRootLayout.Children.Add (lvAmtstafelFilter);
						addViewBeforeList (generalStack);
						grid.MinimumHeightRequest = kategorieLabel.CustomFontSize;

						lvAmtstafelFilter.ItemSelected += (s, e) => 
						{
							// Value holds the category id as an int, or 0 for "all".
							var selTypoOnr = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;

							Items.Clear ();
							// Notices without a category list are shown only when "all"
							// is chosen, as in the unfiltered branch.
							foreach (var amtstafel in amtstafellist.Where (w => selTypoOnr == 0 || (w.typolist != null && w.typolist.Any (a => a.onrAsInt.Equals (selTypoOnr)))))
							{
								var listItem = new amtstafelItem ();
								listItem.SubTitleFormat = AppResourceTexts.lblAmtstafelAushangVom;
								listItem.loadFromJson (connection.Gnr, true, amtstafel);
								Items.Add (listItem);
							}
						};
						// The handler is attached first, so setting SelectedItem raises
						// ItemSelected and fills the initial list through the same path.
						lvAmtstafelFilter.SelectedItem = ((List<ListBoxHelper.ListBoxEntry>)lvAmtstafelFilter.ItemsSource).FirstOrDefault ();

					}
					else {
						// With zero or one category, every notice is listed without filtering.
						foreach (var amtstafel in amtstafellist)
						{
							var listItem = new amtstafelItem ();
							listItem.SubTitleFormat = AppResourceTexts.lblAmtstafelAushangVom;
							listItem.loadFromJson (connection.Gnr, true, amtstafel);
							Items.Add (listItem);
						}
					}									
				});

			}
		}		
		#endregion
	}
	#endregion
}
