/*
 * Loads a tile's news list from the server and fills the inherited Items collection on the main
 * thread. A municipality filter bar is added above the list only when App.IsShell is true for the
 * connection's Gnr and the news span more than one onrGnrAsInt value that also appears in
 * FavoritenView.gemeinden. Picking a filter entry stores the value as a user setting and rebuilds
 * Items from the already loaded list. The initial choice comes from that stored setting, or from
 * GetNearestGemeindeForFilter when no setting exists. The back button closes an open filter list
 * before leaving the page.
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
    /// <summary>
    ///   Newsliste
    /// </summary>
    public class newsListView : MasterListView
    {
        /// <summary>
        /// Selection list of the filter bar. It is assigned only when a filter is built and stays
        /// null otherwise, which OnBackButtonPressed checks.
        /// </summary>
        ListView lvNewsFilter;

        /// <summary>Überschreiben der Zurück-Taste</summary>
        public override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so an open filter list is hidden instead of
            // the page being left.
            if (lvNewsFilter != null && lvNewsFilter.IsVisible)
            {
                lvNewsFilter.IsVisible = false;
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// Nachrichtenseite aufrufen
        /// </summary>
        public newsListView() : base(true)
        {
        }

        /// <summary>
        /// Tells the base list that entries carry a subtitle, which is filled from the
        /// published-date format set on each item.
        /// </summary>
        protected override bool ListHasSubtitle()
        {
            return true;
        }

        /// <summary>
        /// Function the base class uses to open a tapped entry.
        /// </summary>
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.NewsView;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // .Result blocks the calling thread until the request completes, so every UI change
            // below is posted with BeginInvokeOnMainThread.
            var newslist = connection.getDataList<jsonNewsListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString()),
                new KeyValuePair<string, string>("typ", data.TypoId.ToString())).Result;

            // A null result leaves Items unchanged.
            if (newslist != null)
            {
                // gmdFilter stays null unless every filter condition holds, and that null selects
                // the unfiltered branch further down.
                List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
                int lastUsedGnr = 0;
                if (App.IsShell(connection.Gnr) && newslist != null && newslist.Count > 0)
                {
                    // Groups the news by onrGnrAsInt. News from Gnr 101 and 205 give two groups,
                    // which is enough for a filter, while a single group shows none.
                    var filterList = newslist.GroupBy(x => new { x.onrGnrAsInt });
                    if (FavoritenView.gemeinden != null && filterList != null && Enumerable.Count(filterList) > 1)
                    {
                        // Keeps only the gemeinden entries whose Gnr occurs in the news, sorted by
                        // Name.
                        var gemeindenForFilter = FavoritenView.gemeinden.Where(w => filterList != null && filterList.Any(a => a.Key.onrGnrAsInt.Equals(w.Gnr))).OrderBy(o => o.Name).ToList();
                        if (gemeindenForFilter != null && gemeindenForFilter.Any())
                        {
                            // -1 is the default when no setting is stored, and it later triggers
                            // the nearest-entry lookup.
                            lastUsedGnr = SqlDatabase.getSetting(connection.Gnr, userSetting.SettingType.SSHNotifyFilter, -1);
                            gmdFilter = new List<ListBoxHelper.ListBoxEntry>();
                            // Value 0 is the entry for all news, and the selection handler treats
                            // 0 as no filtering.
                            gmdFilter.Add(new ListBoxHelper.ListBoxEntry { Value = 0, Text = AppResourceTexts.lblAlle });
                            foreach (var gemeinde in gemeindenForFilter)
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
                        Grid gridFilter = new Grid
                        {
                            BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
                            Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                    LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
                        };

                        // Auto-width column for the label, with the remaining width for the
                        // selector.
                        gridFilter.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        gridFilter.ColumnDefinitions.Add(new ColumnDefinition());

                        TextLabel lblGemeinde = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                        lblGemeinde.VerticalOptions = LayoutOptions.Center;
                        lblGemeinde.Text = AppResourceTexts.lblGemeinde;
                        gridFilter.Children.Add(lblGemeinde, 0, 0);

                        View gemeindeList;
                        // getListBox returns the visible selector view and assigns lvNewsFilter.
                        ListBoxHelper.getListBox(-1, gmdFilter, out gemeindeList, out lvNewsFilter, false, lblGemeinde.Text, lblLayout: LayoutSettings.LabelLayout.LabelFilterActionLarger);
                        gridFilter.Children.Add(gemeindeList, 1, 0);

                        // The list is added to the root layout rather than to the grid, and
                        // OnBackButtonPressed hides it while it is visible.
                        alRootLayout.Children.Add(lvNewsFilter);

                        StackLayout stackWrapper = new StackLayout();
                        stackWrapper.Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
                        stackWrapper.Children.Add(gridFilter);
                        addViewBeforeList(stackWrapper);
                        gridFilter.MinimumHeightRequest = lblGemeinde.CustomFontSize;
                        // The handler is attached before SelectedItem is set below, so the initial
                        // selection already fills Items.
                        lvNewsFilter.ItemSelected += (s, e) =>
                        {
                            int selGnr = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                            // Stores the choice so that the next load restores it.
                            SqlDatabase.setSetting(connection.Gnr, userSetting.SettingType.SSHNotifyFilter, selGnr);
                            // Items is rebuilt from the in-memory newslist without a new request.
                            Items.Clear();
                            foreach (var listItem in newslist.Where(w => w.onrGnrAsInt == selGnr || selGnr == 0))
                            {
                                var newItem = new newsItem();
                                newItem.SubTitleFormat = AppResourceTexts.lblNewsPublished;
                                newItem.loadFromJson(connection.Gnr, true, listItem);
                                SetGemeindename(gmdFilter, newItem);
                                Items.Add(newItem);
                            }
                        };
                        ListBoxHelper.ListBoxEntry selGmd = null;
                        // Restores the stored value only if it is still among the entries. For
                        // example, a stored 205 with news only from 101 falls back to the first
                        // entry.
                        if (lastUsedGnr > 0 && gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                        {
                            selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvNewsFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                        }
                        if (selGmd == null)
                        {
                            selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvNewsFilter.ItemsSource).FirstOrDefault();
                        }
                        lvNewsFilter.SelectedItem = selGmd;
                        // With no stored setting, all filter values are passed to
                        // GetNearestGemeindeForFilter, and its callback repeats the selection
                        // logic.
                        if (lastUsedGnr == -1)
                        {
                            GetNearestGemeindeForFilter(gmdFilter.Select(s => (int)s.Value), (sender, foundGnr) =>
                            {
                                // A lookup result of -1 becomes 0, the entry for all news.
                                lastUsedGnr = foundGnr != -1 ? foundGnr : 0;
                                if (lastUsedGnr > 0 && gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                                {
                                    selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvNewsFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                                }
                                if (selGmd == null)
                                {
                                    selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvNewsFilter.ItemsSource).FirstOrDefault();
                                }
                                // If this differs from the current selection, ItemSelected fires
                                // and stores the value, so later loads skip the lookup.
                                lvNewsFilter.SelectedItem = selGmd;
                            }, true);
                        }
                    }
                    else
                    {
                        // Without a filter, every item is added in server order.
                        foreach (var listItem in newslist)
                        {
                            var newItem = new newsItem();
                            newItem.SubTitleFormat = AppResourceTexts.lblNewsPublished;
                            newItem.loadFromJson(connection.Gnr, true, listItem);
                            SetGemeindename(gmdFilter, newItem);
                            Items.Add(newItem);
                        }
                    }
                });
            }

        }
    }
}
