/*
 * Shows a search screen with a text entry, an overlay of on/off filters built from the menu
 * entries, and a result list. Typing at least three trimmed characters, or flipping a filter, sets
 * a countdown of 8. A timer ticking every 100 ms counts it down, and at zero starts a background
 * request to "suche" with the text and the active tile ids. Results are turned into list items on
 * the main thread. Choosing an item either raises LoadContentByUrl with its link or switches to
 * the menu entry with the same KachelId.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;
using ZXing.Net.Mobile.Forms;

namespace Gem2Go.views {
	public class textSearchListView: ViewContainer {

		private AbsoluteLayout alMainContainer;
		private ListView lvSearchResult;
		
		private AbsoluteLayout alLoading;
		private ActivityIndicator loading;

		private EntryRender entrySearch;
		/// <summary>
		/// Countdown in 100 ms timer ticks until the next search. 0 means idle, and int.MaxValue
		/// holds the countdown while a search runs or after one fails.
		/// </summary>
		private int textChangedTimeout;
		private Task taskSearch;

		public delegate void loadContentByUrlDelegate (string url) ;
		public event loadContentByUrlDelegate LoadContentByUrl;

		/// <summary>
		/// The sender is not passed on. Nothing happens when there are no subscribers.
		/// </summary>
		protected void OnLoadContentByUrl (object sender, string url) {
			if (LoadContentByUrl != null)
				LoadContentByUrl (url);
		}

		private Grid gFilterView;
		/// <summary>
		/// Holds one entry per menu item, and each entry starts active. The switches change
		/// FilterAktiv, and the search sends the ids of the active entries.
		/// </summary>
		private List<SucheFilterSetting> lFilters;

		private Grid gSearchBoxAndResult;

#pragma warning disable CS0618 // Typ oder Element ist veraltet
		private Gem2GoHttpConnection connection;
#pragma warning restore CS0618 // Typ oder Element ist veraltet

		public textSearchListView (Gem2GoHttpConnection connection, List<menuItem> menu) {
			this.connection = connection;

			// Row 0 holds the search bar, row 1 the filter button, row 2 the loading indicator,
			// and the star-sized row 3 the results list.
			gSearchBoxAndResult = new Grid { RowSpacing = 0 ,
				RowDefinitions = { 
				new RowDefinition { Height = GridLength.Auto }, 
				new RowDefinition { Height = GridLength.Auto } ,
				new RowDefinition { Height = GridLength.Auto } ,
				new RowDefinition  { }}
			};
			AbsoluteLayout.SetLayoutBounds (gSearchBoxAndResult, new Rectangle (0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags (gSearchBoxAndResult, AbsoluteLayoutFlags.All);
			// getSearchBar also assigns entrySearch, so it must run before the focus and timer
			// lambdas below use that field.
			gSearchBoxAndResult.Children.Add (getSearchBar (),0,0);

			loading = new ActivityIndicator { IsRunning = false };
			alLoading = new AbsoluteLayout { IsVisible = false , HeightRequest = DeviceExtensions.OnPlatform(30,30,4) , HorizontalOptions = LayoutOptions.FillAndExpand};

			// With AbsoluteLayoutFlags.All the size values of 1 mean the full size of alLoading.
			// With PositionProportional only the centred position is relative, and the size of 30
			// is in units.
			AbsoluteLayout.SetLayoutBounds (loading, new Rectangle (0.5, 0.5, DeviceExtensions.OnPlatform(30,30,1), DeviceExtensions.OnPlatform(30,30,1)));
			DeviceExtensions.OnPlatform (
				null,
				null,
				() =>  {AbsoluteLayout.SetLayoutFlags (loading, AbsoluteLayoutFlags.All);},
				() => {AbsoluteLayout.SetLayoutFlags (loading, AbsoluteLayoutFlags.PositionProportional);}
			);
			alLoading.Children.Add (loading);


			// ResultListView

			gSearchBoxAndResult.Children.Add (alLoading,0,2);

			lvSearchResult = new ListView();
			lvSearchResult.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
			lvSearchResult.ItemTemplate = new DataTemplate(() => {

				Grid content = new Grid { Padding = new Thickness(0,0,0,0),
					ColumnDefinitions = { new ColumnDefinition () },
					RowDefinitions = { new RowDefinition (), new RowDefinition {Height = 1} }
				};

				StackLayout topContainer = new StackLayout
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};
				TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
				lblTitle.SetBinding(Label.TextProperty, "Title");
				topContainer.Children.Add(lblTitle);

				TextLabel subTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
				subTitle.SetBinding(Label.TextProperty, "SubTitle");
				topContainer.Children.Add(subTitle);

				content.Children.Add(topContainer, 0,0);
				content.Children.Add(new BoxView{ HeightRequest = 1, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Black}, 0, 1);

				return new ViewCell{ View = content };
			});

			// Clearing SelectedItem at the end lets the same row be chosen again. The resulting
			// second event carries null, which the type check ignores.
			lvSearchResult.ItemSelected += (s, e) => {
				if (e.SelectedItem is sucheItem) {
					if(!string.IsNullOrEmpty(((sucheItem)e.SelectedItem).Link)) {
						// ExternalLink öffnen
						this.OnLoadContentByUrl(s, ((sucheItem)e.SelectedItem).Link);

					} else {
						// Klick auf eine Übersicht
						menuItem selectedMenuItem = menu.Where(w => w.KachelId.Equals(((sucheItem)e.SelectedItem).KachelId)).FirstOrDefault();
						if (selectedMenuItem != null) {
							base.OnSwitchContent(s, new LoadContentEventArgs() {
								Target = LoadContentEventArgs.SwitchTarget.GenericView,
								TargetFunktion = selectedMenuItem.KachelFunktion,
								SourceItemData = selectedMenuItem
							});
						}

					}
				} 
				((ListView)s).SelectedItem = null;
			};
			StackLayout l = new StackLayout () { Padding = new Thickness (LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingRight), 0), Children = { lvSearchResult} };
			gSearchBoxAndResult.Children.Add (l,0,3);



			// Filtereinstellungen aus Menü erstellen

			lFilters = menu.Select(x=> new SucheFilterSetting() { FilterName = x.Text, FilterId = x.KachelId, FilterAktiv = true }).ToList();


			// Filterview
			gFilterView = new Grid { BackgroundColor = Color.White , Padding = new Thickness (LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingRight), 0),
				RowDefinitions = { 
					new RowDefinition { Height = GridLength.Auto }, 
					new RowDefinition  {  } 
				},
			IsVisible = false };

			// Proportional bounds of (0,0,1,1) make the filter overlay cover the whole main
			// container once it is added.
			AbsoluteLayout.SetLayoutBounds (gFilterView, new Rectangle (0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags (gFilterView, AbsoluteLayoutFlags.All);

			AbsoluteLayout fsv = new AbsoluteLayout { BackgroundColor = Color.White, Padding = new Thickness(0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListSpacingTop), 0, 0) };
			var lsv = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListHeader);
			lsv.Text = AppResourceTexts.lblSearchIn;
			fsv.Children.Add(lsv);
			gFilterView.Children.Add (fsv, 0, 0);

			var sv = new ScrollView () { Orientation = ScrollOrientation.Vertical };
			sv.IsClippedToBounds = false;
			gFilterView.Children.Add (sv, 0, 1);

			var filterGrid = new Grid { Padding = new Thickness (0, 0, 0, 0), RowSpacing = 0, ColumnSpacing = 0 , ColumnDefinitions = {new ColumnDefinition (), new ColumnDefinition { Width = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) } } };
			sv.Content = filterGrid;


			foreach (var item in lFilters) {

				// Each filter uses two rows, its item row and a 1-unit divider row, so Count - 1
				// addresses the row just added. For example, the third filter lands in rows 4 and
				// 5.
				filterGrid.RowDefinitions.Add (new RowDefinition { Height = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem) });

				// StackLayout für Table für handling wenn titleText zweizzeilig ist
				var topContainer = new StackLayout
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};
				var lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
				lblTitle.Text = item.FilterName;
				topContainer.Children.Add(lblTitle);
				filterGrid.Children.Add(topContainer, 0, filterGrid.RowDefinitions.Count - 1);

				// SwitchCell
				var pBtnSwitch = new PushSwitch (item.FilterName + " Suchfilter");
				// The Tag carries FilterId so the shared handler can find the matching filter. If
				// two menu entries share an id, only the first one changes.
				pBtnSwitch.Tag = item.FilterId;
				pBtnSwitch.IsSwitchOn = item.FilterAktiv ? itemBase.SwitchStatus.On : itemBase.SwitchStatus.Off;
				pBtnSwitch.OnSwitchStatusChanged += (s, e) => {
					lFilters.Where(x => x.FilterId == (int)((PushSwitch)s).Tag).FirstOrDefault().FilterAktiv = e.NewState;
					// Restarts the countdown so the results follow the new filter set, but only
					// when the text has at least three characters at zero.
					textChangedTimeout = 8;
				};
				filterGrid.Children.Add (pBtnSwitch, 1, filterGrid.RowDefinitions.Count - 1);

				// Horizontal line
				filterGrid.RowDefinitions.Add (new RowDefinition {Height = 1});
				var hline2 = new BoxView{ HeightRequest = 1, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Black};
				filterGrid.Children.Add (hline2, 0, filterGrid.RowDefinitions.Count - 1);
				Grid.SetColumnSpan (hline2, 2);
			}


			// Suchbuttonsvorlage
			AbsoluteLayout alSearchfilterButton = new AbsoluteLayout ();
			var boxFilterButton = new BoxView{ Opacity = 0.15, BackgroundColor = Color.Black};
			AbsoluteLayout.SetLayoutBounds (boxFilterButton, new Rectangle (0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags (boxFilterButton, AbsoluteLayoutFlags.All);
			alSearchfilterButton.Children.Add (boxFilterButton);
			var lblFilterButton = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
			AbsoluteLayout.SetLayoutBounds (lblFilterButton, new Rectangle (0 + LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), .5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (lblFilterButton, AbsoluteLayoutFlags.YProportional);
			lblFilterButton.Text = AppResourceTexts.lblToSearchFilter;
			lblFilterButton.AltText = lblFilterButton.Text;
			alSearchfilterButton.Children.Add (lblFilterButton);
			var tgrFilterButton = new TapGestureRecognizer ();
			// The overlay is not added in the constructor. The first tap adds it, and later taps
			// only make it visible again.
			tgrFilterButton.Tapped += (s, e) => {
				Device.BeginInvokeOnMainThread(() => {
					if(!alMainContainer.Children.Contains(gFilterView)) {
						alMainContainer.Children.Add (gFilterView);
					}
					gFilterView.IsVisible = true;
					gFilterView.ForceLayout();
				});
			};
			// The same recognizer is attached to the shaded box and to the label, so a tap on
			// either one opens the filters.
			boxFilterButton.GestureRecognizers.Add(tgrFilterButton);
			lblFilterButton.GestureRecognizers.Add(tgrFilterButton);

			gSearchBoxAndResult.Children.Add (alSearchfilterButton,0,1);




			alMainContainer = new AbsoluteLayout ();
			alMainContainer.Children.Add (gSearchBoxAndResult);

			this.Content = alMainContainer;
			OnBarButtons (MainPage.BarButtons.ButtonSearchActive, false);

			// Queued on the main thread so the focus happens after construction has finished.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
				entrySearch.Focus();
			});

			// 10000000/10 ticks is 1,000,000 ticks, which is 100 ms, so a countdown of 8 fires
			// about 800 ms after the last change.
			Device.StartTimer (new TimeSpan(10000000/10), () => {
				
				// Returning false ends the timer for good. This happens once the view or its
				// parent has no parent.
				if (this.Parent == null || this.Parent.Parent == null)
					return false;
				
				if (this.textChangedTimeout > 0) {
					this.textChangedTimeout--;

					// A null text counts as empty. If the countdown reaches zero with fewer than
					// three characters, it stays at 0 and nothing is sent.
					string search = (entrySearch.Text != null ? entrySearch.Text.Trim() : "");

					if(this.textChangedTimeout == 0 && search.Length >= 3){

						// Timeout anhalten bis neue Suche beendet
						this.textChangedTimeout = int.MaxValue;

						alLoading.IsVisible = true;
						loading.IsRunning = true;
						// Clearing the list shows the old results are gone while the new request
						// runs.
						lvSearchResult.ItemsSource = null;

						taskSearch = new Task(() => {
							try {
								List<jsonSuche> searchResult = null;
								// Result blocks this background task until the request finishes.
								// The text is escaped with Uri.EscapeDataString. The active ids
								// are joined with commas, so filters 3 and 7 give "3,7", and
								// having no active filters gives an empty string.
								searchResult = this.connection.getDataList<jsonSuche> ("suche", 
									new KeyValuePair<string,string> ("search", System.Uri.EscapeDataString (search)),
									new KeyValuePair<string,string> ("kachelids", string.Join(",", lFilters.Where(x=>x.FilterAktiv).Select(x=>x.FilterId)))
									).Result;

								// If the text changed while the request ran, the result is dropped
								// and the countdown restarts, so only results for the current text
								// are shown.
								if (search != entrySearch.Text.Trim()) {
									this.textChangedTimeout = 8;
								} else {

									// A failed request stops the loading indicator and leaves the
									// list empty. The countdown stays at int.MaxValue until the
									// text or a filter changes.
									if (searchResult == null) {
										Device.BeginInvokeOnMainThread( () => {
											this.alLoading.IsVisible = false;
											this.loading.IsRunning = false;
										});
									} else {

										// The items are built and assigned on the main thread
										// because ItemsSource and the indicator are UI state.
										Device.BeginInvokeOnMainThread( () => {
											var sucheItems = new List<sucheItem>();
											foreach(var js in searchResult) {
												var s = new sucheItem ();
												s.loadFromJson (this.connection.Gnr, true, js);

												// The subtitle is the title of the menu entry with
												// the same KachelId. With no match it stays unset.
												var mi = menu.Where(x=>x.KachelId == s.KachelId).FirstOrDefault();
												if( mi != null)
													s.SubTitle = mi.Title;

												sucheItems.Add(s);
											}

											this.lvSearchResult.ItemsSource = sucheItems;
											this.alLoading.IsVisible = false;
											this.loading.IsRunning = false;
										});
									}
								}
							} catch (Exception) {
								Device.BeginInvokeOnMainThread( () => {
									this.alLoading.IsVisible = false;
									this.loading.IsRunning = false;
								});
							}
						});
						taskSearch.Start();
					}
				}
				
				return true;
			});
		}

		/// <summary>
		/// Builds the entry and a clear icon side by side above a separator line, and stores the
		/// entry in entrySearch.
		/// </summary>
		protected StackLayout getSearchBar () {

			Grid gridBounds = new Grid { ColumnDefinitions = { new ColumnDefinition {}, 
					new ColumnDefinition {Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.BotTopButtonContainer)}, 
				}, RowSpacing = 3, ColumnSpacing = 0, 
				Padding = new Thickness (LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingLeft), 0 , LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingRight), 0) };

			entrySearch = new EntryRender () {TextColor=Color.Black};
            entrySearch.TextChanged += EntrySearch_TextChanged;
			entrySearch.Placeholder   = AppResourceTexts.suchenNach;
			AbsoluteLayout entryLayout = new AbsoluteLayout { 
				Padding = 0, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { entrySearch }
			};
			AbsoluteLayout.SetLayoutBounds (entrySearch, new Rectangle (0, 0, 1, -1));
			AbsoluteLayout.SetLayoutFlags (entrySearch, AbsoluteLayoutFlags.WidthProportional);
			gridBounds.Children.Add (entryLayout, 0, 0);

			FontAwesomeIconTextLabel lblCloseSearch = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge);
			lblCloseSearch.Text = FontAwesome.FATimesCircle;
			lblCloseSearch.AltText = AppResourceTexts.sprcleartextfield;
			AbsoluteLayout closeSearchLayout = new AbsoluteLayout { 
				Children = { lblCloseSearch }
			};
			AbsoluteLayout.SetLayoutBounds (lblCloseSearch, new Rectangle (1, 0.5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (lblCloseSearch, AbsoluteLayoutFlags.PositionProportional);
			gridBounds.Children.Add (closeSearchLayout, 1, 0);
            
			var tapGestureRecognizerCloseSearch = new TapGestureRecognizer ();
			tapGestureRecognizerCloseSearch.Tapped += (s, e) => {
                // The resulting TextChanged sees fewer than three characters and leaves the
                // countdown alone, so the current results stay listed. A countdown that is still
                // running reaches zero with empty text and sends nothing.
                entrySearch.Text = "";
				Device.BeginInvokeOnMainThread(() => {
					entrySearch.Focus ();
				});
			};
			closeSearchLayout.GestureRecognizers.Add (tapGestureRecognizerCloseSearch);

			return new StackLayout {
				BackgroundColor = Color.White,
				Children = {
					gridBounds,
					LayoutSettings.getLayoutLine ()
				}
			};
		}

        private void EntrySearch_TextChanged(object sender, TextChangedEventArgs e){

            // For example, "ab" changes nothing, while "abc" sets the countdown to 8, and each
            // further keystroke sets it back to 8.
            string search = e.NewTextValue.Trim();

            if (search.Length >= 3) {
                textChangedTimeout = 8;
            }
        }

        public override bool OnBackButtonPressed()
        {
            // Back first closes a visible filter overlay and consumes the press. Otherwise the
            // base class handles it.
            if(alMainContainer.Children.Contains(gFilterView) && gFilterView.IsVisible){

                gFilterView.IsVisible = false;
                return true;
            }
            return base.OnBackButtonPressed();
        }

	}
}
