/*
 * Loads the event list for the current municipality, then builds date-filter buttons and, when the
 * events span several municipalities, a municipality picker above the list. Both filters share the
 * captured selGnr and terminfilterValue, and each filter's change handler rebuilds Items from the
 * full loaded list through FilteredList. The chosen municipality is saved as a setting and
 * restored on the next load; with no saved choice, the nearest municipality is looked up. The map
 * button is shown only while at least one displayed event has coordinates, and getOnMapClickData
 * turns those events into pins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections;
using Xamarin.Forms.Xaml;


namespace Gem2Go.views
{
    public class veranstaltungListView : MasterListView
    {
        /// <summary>
        /// Overlay list of municipalities, added to alRootLayout; null when no municipality filter
        /// was built.
        /// </summary>
        private ListView lvVaFilter;

        public veranstaltungListView() : base(true)
        {
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.VeranstaltungView;
        }

        /// <summary>
        /// An open municipality overlay is hidden first and the back press is consumed; otherwise
        /// the base handling runs.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (lvVaFilter != null && lvVaFilter.IsVisible)
            {
                lvVaFilter.IsVisible = false;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Fetches events, builds the municipality entries off the UI, then posts all view
        /// construction and filter wiring to the main thread.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // Blocks on the request's Result; a null list ends loading with no filters and no
            // items.
            var veranstaltunglist = connection.getDataList<jsonVeranstaltungListItem>(
                data.Funktion.ToString()
                , new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString())
                , new KeyValuePair<string, string>("position", data.KachelPosition.ToString())
                , new KeyValuePair<string, string>("typ", data.TypoId.ToString())
            ).Result;

            if (veranstaltunglist == null) return;

            // Stays null unless the municipality filter applies, which is what later decides
            // whether the picker is built.
            List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
            // Saved municipality number; -1 means no saved choice, 0 means "all".
            int lastUsedGnr = 0;

            // Events are grouped by both onrGnrAsInt and vagnr, so an event counts for either
            // municipality number.
            if (App.IsShell(connection.Gnr) && veranstaltunglist != null && veranstaltunglist.Count > 0)
            {
                var filterList = veranstaltunglist.GroupBy(x => new { id = x.onrGnrAsInt });
                var filterListVaGnr = veranstaltunglist.GroupBy(x => new { id = x.vagnr });

                // The picker is offered only if either grouping has more than one distinct number,
                // e.g. events from municipalities 5 and 7.
                if (FavoritenView.gemeinden != null && ((filterList != null && filterList.Count() > 1)
                    || (filterListVaGnr != null && filterListVaGnr.Count() > 1)))
                {
                    // Known municipalities that appear in either grouping, sorted by name; an
                    // empty result leaves gmdFilter null.
                    var lstGmd = FavoritenView.gemeinden.Where(w => ((filterList != null && filterList.Any(a => a.Key.id.Equals(w.Gnr)))
                                                                     || (filterListVaGnr != null && filterListVaGnr.Any(a => a.Key.id.Equals(w.Gnr)))))
                                                                        .OrderBy(o => o.Name).ToList();
                    if (lstGmd != null && lstGmd.Any())
                    {
                        lastUsedGnr = SqlDatabase.getSetting(connection.Gnr, userSetting.SettingType.veranstaltungslisteFilter, -1);

                        gmdFilter = new List<ListBoxHelper.ListBoxEntry>();
                        // The first entry has Value 0, which FilteredList treats as "all
                        // municipalities".
                        gmdFilter.Add(new ListBoxHelper.ListBoxEntry { Value = 0, Text = AppResourceTexts.lblAlle });
                        foreach (var gemeinde in lstGmd)
                        {
                            if ((filterList != null && filterList.Any(a => a.Key.id.Equals(gemeinde.Gnr)))
                                || (filterListVaGnr != null && filterListVaGnr.Any(a => a.Key.id.Equals(gemeinde.Gnr))))
                            {
                                gmdFilter.Add(new ListBoxHelper.ListBoxEntry { Value = gemeinde.Gnr, Text = gemeinde.Name });
                            }
                        }
                    }
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                int selGnr = 0;

                List<TerminFilter.FilterButton> filterElements = new List<TerminFilter.FilterButton>();
                filterElements.Add(new TerminFilter.FilterButton(AppResourceTexts.lblHeute, (int)TerminFilter.FilterType.Today));
                filterElements.Add(new TerminFilter.FilterButton(AppResourceTexts.lbl2Tage, (int)TerminFilter.FilterType._2Days));
                filterElements.Add(new TerminFilter.FilterButton(AppResourceTexts.lblWochenende, (int)TerminFilter.FilterType.Wochenende));
                filterElements.Add(new TerminFilter.FilterButton(AppResourceTexts.lblAlleFilter, -1));
                // Starts at the last button's value, -1, meaning no date restriction.
                object terminfilterValue = filterElements.LastOrDefault().Value;

                TerminFilter tefi = new TerminFilter();
                // Rebuilds the list from the full event list using the current municipality and
                // the newly chosen date filter.
                tefi.FilterChanged += (s, e) =>
                {
                    terminfilterValue = (int)((TerminFilter.FilterButton)e.SelectedItem).Value;

                    this.Items.Clear();

                    bool hasMap = false;
                    foreach (var item in FilteredList(veranstaltunglist, selGnr, (int)terminfilterValue))
                    {
                        veranstaltungItem veranItem = new veranstaltungItem();
                        veranItem.loadFromJson(connection.Gnr, true, item);
                        SetGemeindename(gmdFilter, veranItem);

                        this.Items.Add(veranItem);

                        // NaN coordinates mark events without a location; one located event is
                        // enough to show the map button.
                        if (!double.IsNaN(veranItem.Latitude) && !double.IsNaN(veranItem.Longitude))
                        {
                            hasMap = true;
                        }
                    }

                    if (hasMap)
                    {
                        OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                    }
                    else
                    {
                        OnBarButtonsRemove(MainPage.BarButtons.ButtonMap);
                    }
                };
                View viewTerFi;
                // The control returns its view through the out parameter; it is placed before the
                // list.
                tefi.GetTerminFilter(filterElements, out viewTerFi);

                this.addViewBeforeList(viewTerFi);

                if (gmdFilter != null)
                {
                    Grid grid = new Grid();
                    grid.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
                    grid.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition());

                    TextLabel lab = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    lab.VerticalOptions = LayoutOptions.Center;
                    lab.Text = AppResourceTexts.lblGemeinde;
                    grid.Children.Add(lab, 0, 0);

                    // Fills vi with the trigger view shown in the grid and lvVaFilter with the
                    // overlay list of gmdFilter entries.
                    ListBoxHelper.getListBox(-1, gmdFilter, out var vi, out lvVaFilter, false, lab.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);

                    grid.Children.Add(vi, 1, 0);

                    this.alRootLayout.Children.Add(lvVaFilter);

                    StackLayout hszVaFilter = new StackLayout { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
                    hszVaFilter.Children.Add(grid);

                    this.addViewBeforeList(hszVaFilter);

                    grid.MinimumHeightRequest = lab.CustomFontSize;
					// Same rebuild as the date handler, but it also stores the chosen municipality
					// so the next load restores it.
					lvVaFilter.ItemSelected += (s, e) =>
					{
						selGnr = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
						SqlDatabase.setSetting(connection.Gnr, userSetting.SettingType.veranstaltungslisteFilter, selGnr);

						this.Items.Clear();

						bool hasMap = false;
						foreach (var item in FilteredList(veranstaltunglist, selGnr, (int)terminfilterValue))
						{
							veranstaltungItem veranItem = new veranstaltungItem();
							veranItem.loadFromJson(connection.Gnr, true, item);
							SetGemeindename(gmdFilter, veranItem);

							this.Items.Add(veranItem);

							if (!double.IsNaN(veranItem.Latitude) && !double.IsNaN(veranItem.Longitude))
							{
								hasMap = true;
							}
						}

						if (hasMap)
						{
							OnBarButtons(MainPage.BarButtons.ButtonMap, true);
						}
						else
						{
							OnBarButtonsRemove(MainPage.BarButtons.ButtonMap);
						}
					};

                    ListBoxHelper.ListBoxEntry selGmd = null;

                    // A saved municipality is restored only if it still appears among this load's
                    // entries; otherwise the "all" entry is used.
                    if (lastUsedGnr > 0 && gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                    {
                        selGmd = ((List<ListBoxHelper.ListBoxEntry>)(lvVaFilter.ItemsSource)).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                    }

                    if (selGmd == null)
                    {
                        selGmd = ((List<ListBoxHelper.ListBoxEntry>)(lvVaFilter.ItemsSource)).FirstOrDefault();
                    }

                    // The default date filter is the narrowest one with any match: Today, else two
                    // days, else weekend, else it stays -1.
                    selGnr = (int)selGmd.Value;
                    var dtNow = DateTime.Now;
                    if (FilteredList(veranstaltunglist, selGnr, (int)TerminFilter.FilterType.Today).Any())
                    {
                        terminfilterValue = (int)TerminFilter.FilterType.Today;
                    }
                    else if (FilteredList(veranstaltunglist, selGnr, (int)TerminFilter.FilterType._2Days).Any())
                    {
                        terminfilterValue = (int)TerminFilter.FilterType._2Days;
                    }
                    else if (FilteredList(veranstaltunglist, selGnr, (int)TerminFilter.FilterType.Wochenende).Any())
                    {
                        terminfilterValue = (int)TerminFilter.FilterType.Wochenende;
                    }

				    // Set after terminfilterValue is chosen because setting SelectedItem raises
				    // ItemSelected, whose handler saves the setting and rebuilds Items with that
				    // value.
				    lvVaFilter.SelectedItem = selGmd;
                    // No saved choice: ask for the nearest municipality among the entry values,
                    // then repeat the selection with the result.
                    if (lastUsedGnr == -1)
                    {
                        this.GetNearestGemeindeForFilter(gmdFilter.Select(s => (int)s.Value), (object sender, int foundGnr) =>
                        {
                            // A result of -1 becomes 0; if the number is not among the entries,
                            // the earlier selection stays.
                            lastUsedGnr = foundGnr != -1 ? foundGnr : 0;

                            if (lastUsedGnr > 0 && gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                            {
                                selGmd = ((List<ListBoxHelper.ListBoxEntry>)(lvVaFilter.ItemsSource)).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                            }

                            if (selGmd == null)
                            {
                                selGmd = ((List<ListBoxHelper.ListBoxEntry>)(lvVaFilter.ItemsSource)).FirstOrDefault();
                            }

                            selGnr = (int)selGmd.Value;
                            dtNow = DateTime.Now;
                            if (FilteredList(veranstaltunglist, selGnr, (int)TerminFilter.FilterType.Today).Any())
                            {
                                terminfilterValue = (int)TerminFilter.FilterType.Today;
                            }
                            else if (FilteredList(veranstaltunglist, selGnr, (int)TerminFilter.FilterType._2Days).Any())
                            {
                                terminfilterValue = (int)TerminFilter.FilterType._2Days;
                            }
                            else if (FilteredList(veranstaltunglist, selGnr, (int)TerminFilter.FilterType.Wochenende).Any())
                            {
                                terminfilterValue = (int)TerminFilter.FilterType.Wochenende;
                            }

                            lvVaFilter.SelectedItem = selGmd;
                        }, true);
                    }
                }
                else
                {
                    // Without a picker selGnr stays 0, so the date default is chosen across all
                    // events.
                    var dtNow = DateTime.Now;
                    if (FilteredList(veranstaltunglist, selGnr, (int)TerminFilter.FilterType.Today).Any())
                    {
                        terminfilterValue = (int)TerminFilter.FilterType.Today;
                    }
                    else if (FilteredList(veranstaltunglist, selGnr, (int)TerminFilter.FilterType._2Days).Any())
                    {
                        terminfilterValue = (int)TerminFilter.FilterType._2Days;
                    }
                    else if (FilteredList(veranstaltunglist, selGnr, (int)TerminFilter.FilterType.Wochenende).Any())
                    {
                        terminfilterValue = (int)TerminFilter.FilterType.Wochenende;
                    }
                }
                // Hands the chosen date filter to the control after the municipality selection has
                // been applied.
                tefi.SelectedValue = terminfilterValue;
            });
        }

        /// <summary>
        /// Matches events by municipality (either number, or any when selGnr is 0) and by date
        /// relative to today; a negative filter value keeps every event, past ones included.
        /// </summary>
        private static IEnumerable<jsonVeranstaltungListItem> FilteredList(List<jsonVeranstaltungListItem> veranstaltunglist, int selGnr, int terminfilterValue)
        {
            var dtNow = DateTime.Now;
            // Date filters keep only events with a set start date from today onward; day offsets
            // use calendar dates, so 23:59 today to 00:01 tomorrow is one day.
            return veranstaltunglist.Where(w =>
               (w.onrGnrAsInt == selGnr || w.vagnr == selGnr || selGnr == 0)
               && (terminfilterValue >= 0
                    && (w.dtBeginnDate != DateTime.MinValue && (w.dtBeginnDate.Date - dtNow.Date).Days >= 0)
                        && ((terminfilterValue == (int)TerminFilter.FilterType.Today && (w.dtBeginnDate.Date - dtNow.Date).Days == terminfilterValue)
                            || (terminfilterValue == (int)TerminFilter.FilterType._2Days && (w.dtBeginnDate.Date - dtNow.Date).Days <= 2)
                            || (terminfilterValue == (int)TerminFilter.FilterType.Wochenende && (w.dtBeginnDate.Date - dtNow.Date).Days <= (7 - (dtNow.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dtNow.DayOfWeek)) && (w.dtBeginnDate.DayOfWeek == DayOfWeek.Saturday || w.dtBeginnDate.DayOfWeek == DayOfWeek.Sunday || (w.dtBeginnDate.DayOfWeek == DayOfWeek.Friday && w.dtBeginnDate.Hour >= 18)))
                        )
                    || terminfilterValue < 0
                )
            );
        }

        /// <summary>
        /// Builds map pins from the displayed items only, so the map reflects the active filters.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            mapViewData viewData = new mapViewData();
            viewData.Pins = new List<mapViewDataPin>();

            foreach (veranstaltungItem item in this.Items)
            {
                // Items without coordinates get no pin.
                if (item != null && !double.IsNaN(item.Latitude) && !double.IsNaN(item.Longitude))
                {
                    viewData.Pins.Add(new mapViewDataPin
                    {
                        Latitude = item.Latitude,
                        Longitude = item.Longitude,
                        PinTitle = item.Title,
                        PinFoto = item.Foto,
                        PinIcon = item.mapIcon,
                        PinIconDesc = item.mapIconDesc,
                        ClickInfo = item.Text,
                        ClickActionData = new LoadContentEventArgs()
                        {
                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.VeranstaltungView,
                            SourceItemData = item,
                            Target = LoadContentEventArgs.SwitchTarget.GenericView
                        }
                    });
                }
            }

            return viewData;
        }
    }
}
