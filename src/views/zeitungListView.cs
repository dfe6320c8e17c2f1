/*
 * Shows a list of newspaper entries and, in shell apps, a municipality filter above it.
 * loadListData fetches the entries synchronously and builds filter entries from the favourite
 * municipalities that occur in the data, then posts all UI work to the main thread. There, the
 * filter's selection handler is what fills Items: selecting an entry populates the list. The
 * stored last choice is selected first, else the first entry, and the nearest municipality may
 * replace it later. Without a filter, every entry is added directly. The back button closes an
 * open filter list before normal navigation.
 */
using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;

namespace Gem2Go.views
{
    public class zeitungListView : MasterListView
    {
		/// <summary>
		/// Created only when the filter is built and stays null otherwise, which
		/// OnBackButtonPressed checks.
		/// </summary>
		ListView lvZeitungFilter;

        public zeitungListView() : base(true)
        {
        }

		/// <summary>
		/// Returning true consumes the back press, so it only hides the visible filter list.
		/// </summary>
		public override bool OnBackButtonPressed()
		{
			if (lvZeitungFilter != null && lvZeitungFilter.IsVisible)
			{
				lvZeitungFilter.IsVisible = false;
				return true;
			}

			return base.OnBackButtonPressed();
		}

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.GetZeitungDetail;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            var zeitunglist = connection.getDataList<jsonZeitungListItem>(data.Funktion.ToString(), 
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("typ", data.TypoId.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            if (zeitunglist != null)
            {
                List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
                int lastUsedGnr = 0;
                // The filter is offered only when the entries come from more than one municipality
                // (by onrGnrAsInt) and the favourite municipality list is loaded.
                if (App.IsShell(connection.Gnr) && zeitunglist != null && zeitunglist.Count > 0)
                {
                    var filterList = zeitunglist.GroupBy(x => new { x.onrGnrAsInt });
                    
                    if(FavoritenView.gemeinden != null && filterList != null && filterList.Count() > 1) { 
                        // Keeps only favourites that occur in the data, sorted by name.
                        // Municipalities in the data that are not favourites get no filter entry.
                        List<gemeindeListItem> gmdList = FavoritenView.gemeinden.Where(w => (filterList != null) && filterList.Any(a => a.Key.onrGnrAsInt.Equals(w.Gnr))).OrderBy(o => o.Name).ToList();
                        if (gmdList != null && gmdList.Any())
                        {
                            // -1 is the default when nothing was stored and later triggers the
                            // nearest-municipality lookup; 0 means the stored choice was All.
                            lastUsedGnr = SqlDatabase.getSetting<int>(connection.Gnr, gem2go.data.sql.userSetting.SettingType.lastGemeindeFilter, -1);
                            gmdFilter = new List<ListBoxHelper.ListBoxEntry>();
                            // Value 0 stands for All, and the selection handler treats 0 as
                            // matching every entry.
                            gmdFilter.Add(new ListBoxHelper.ListBoxEntry { Value = 0, Text = AppResourceTexts.lblAlle });
                            foreach (gemeindeListItem gemeinde in gmdList)
                            {
                                if (filterList.Any(a => a.Key.onrGnrAsInt.Equals(gemeinde.Gnr)))
                                {
                                    gmdFilter.Add(new ListBoxHelper.ListBoxEntry { Value = gemeinde.Gnr, Text = gemeinde.Name });
                                }
                            }
                        }
                    }
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (gmdFilter != null)
                    {
                        View vFilter;

                        var gl = new Grid();
                        gl.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
                        gl.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                            LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                            LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                            LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));

                        gl.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        gl.ColumnDefinitions.Add(new ColumnDefinition());

                        TextLabel gmdLabel;
                        gmdLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger, null);
                        gmdLabel.VerticalOptions = LayoutOptions.Center;
                        gmdLabel.Text = AppResourceTexts.lblGemeinde;
                        gl.Children.Add(gmdLabel, 0, 0);
                        ListBoxHelper.getListBox(-1, gmdFilter, out vFilter, out this.lvZeitungFilter, false, gmdLabel.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                        gl.Children.Add(vFilter, 1, 0);
                        // The dropdown list itself goes into the root layout, separate from the
                        // grid that holds its trigger view vFilter.
                        this.alRootLayout.Children.Add(this.lvZeitungFilter);

						var vMasterLayout = new StackLayout()
						{
							Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
						};
						vMasterLayout.Children.Add(gl);
                        this.addViewBeforeList(vMasterLayout);
                        gl.MinimumHeightRequest = gmdLabel.CustomFontSize;

						// Must be attached before SelectedItem is set below, since that selection
						// is what first fills the list. Each pick is stored as the new last filter
						// and rebuilds Items from the fetched data. For example, value 7 keeps
						// only entries with onrGnrAsInt 7, and value 0 keeps all.
						lvZeitungFilter.ItemSelected += (s, e) =>
						{
							var selGnr = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
							SqlDatabase.setSetting<int>(connection.Gnr, gem2go.data.sql.userSetting.SettingType.lastGemeindeFilter, selGnr);
							this.Items.Clear();
							foreach (jsonZeitungListItem itm in zeitunglist.Where(w => w.onrGnrAsInt == selGnr || selGnr == 0))
							{
								var got = new zeitungItem();
								got.loadFromJson(connection.Gnr, true, itm);
								this.SetGemeindename(gmdFilter, got);
								this.Items.Add(got);
							}
						};

						// A stored municipality is used only if it is still in the filter;
						// otherwise the first entry, All, is selected.
						ListBoxHelper.ListBoxEntry selGmd = null;
                        if (lastUsedGnr > 0)
                        {
                            if (gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                            {
                                selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvZeitungFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                            }
                        }
						if (selGmd == null)
						{
							selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvZeitungFilter.ItemsSource).FirstOrDefault();
						}
						lvZeitungFilter.SelectedItem = selGmd;

						// With no stored choice, the nearest of the filter's municipalities is
						// looked up, and a result of -1 becomes 0. A found number that is in the
						// filter selects its entry; any other result keeps the entry already
						// selected.
						if (lastUsedGnr == -1)
						{
							GetNearestGemeindeForFilter(gmdFilter.Select(s => (int)s.Value), (sender, foundGnr) =>
							{
								lastUsedGnr = foundGnr != -1 ? foundGnr : 0;
								if (lastUsedGnr > 0)
								{
									if (gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
									{
										selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvZeitungFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
									}
								}
								if (selGmd == null)
								{
									selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvZeitungFilter.ItemsSource).FirstOrDefault();
								}
								lvZeitungFilter.SelectedItem = selGmd;
							}, true);
						}
					}
					else
                    {
                        // Without a filter, all fetched entries are shown unfiltered.
                        foreach (jsonZeitungListItem itm in zeitunglist)
                        {
                            var got = new zeitungItem();
                            got.loadFromJson(connection.Gnr, true, itm);
                            this.SetGemeindename(gmdFilter, got);
                            this.Items.Add(got);
                        }
                    }
                });
            }
        }
    }
}
