using System;
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data.sql;
using gem2go.data.json;
using gem2go.data;
using System.Linq;

namespace Gem2Go.views
{
    /// <summary>
    /// Yellow-pages list view built on MasterListView that loads business and branch entries for a
    /// tile and can narrow them to one municipality through a filter row above the list.
    /// </summary>
    public class gelbeseiteListView : MasterListView
    {
        /// <summary>
        /// The flag passed to the base constructor is kept as given.
        /// </summary>
        public gelbeseiteListView()
            : base(true)
        {
        }

        /// <summary>
        /// Returning false tells the base list that entries here have no subtitle.
        /// </summary>
        protected override bool ListHasSubtitle()
        {
            return false;
        }

        /// <summary>
        /// Fallback detail function: DoSwitchContent and getOnMapClickData use it when an entry is
        /// neither a municipal business, a branch nor a type above 2.
        /// </summary>
        protected override gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.WebDetail;
        }

        /// <summary>
        /// Filled in loadListData when location may be read; it stays null until then. The filter
        /// handler reads it later to compute distances.
        /// </summary>
        private App.GpsLocation gpsLocation;
        /// <summary>
        /// Created only when a municipality filter is built, so it stays null for lists without
        /// one; the back handler checks for that.
        /// </summary>
        private ListView lvGsFilter;

        public override bool OnBackButtonPressed()
        {
            // While the filter list is open, back only closes it, and returning true consumes the
            // press so the page stays.
            if (lvGsFilter != null && lvGsFilter.IsVisible)
            {
                lvGsFilter.IsVisible = false;
                return true;
            }
            return base.OnBackButtonPressed();
        }

        protected override void DoSwitchContent(object sender, EventArgs e)
        {
            // Picks the detail function from the tapped entry: a municipal business comes first,
            // then a branch id (the branch's entries), then a type id above 2 (the entries of that
            // type). Anything else keeps the entry's detail page.
            gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion gefunden = ItemTappedFunction();
            // The casts in the branches below rely on this type check; other item types keep the
            // default function.
            if (((ItemTappedEventArgs)e).Item is gelbeseiteItem)
            {
                if (((gelbeseiteItem)((ItemTappedEventArgs)e).Item).IsGmdbetrieb)
                {
                    gefunden = Gem2GoHttpConnection.Gem2GoFunktion.Betrieb_Detail;
                }
                else if (((gelbeseiteItem)((ItemTappedEventArgs)e).Item).BranchenId != Int32.MinValue && ((gelbeseiteItem)((ItemTappedEventArgs)e).Item).BranchenId != 0)
                {
                    gefunden = Gem2GoHttpConnection.Gem2GoFunktion.GelbeseitenList;
                }
                else if (((gelbeseiteItem)((ItemTappedEventArgs)e).Item).TypId != "")
                {
                    int typId = 0;
                    // A TypId that does not parse leaves typId at 0, so the entry keeps the
                    // default function. For example "5" opens a list and "2" keeps the detail
                    // page.
                    Int32.TryParse(((gelbeseiteItem)((ItemTappedEventArgs)e).Item).TypId, out typId);
                    if (typId > 2)
                    {
                        gefunden = Gem2GoHttpConnection.Gem2GoFunktion.GelbeseitenList;
                    }
                }

            }
            // Navigation only happens for tap events; the tapped entry goes along as source data
            // so the next view knows what to load.
            if (e is ItemTappedEventArgs)
            {
                OnSwitchContent(sender, new LoadContentEventArgs()
                {
                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                    TargetFunktion = gefunden,
                    KachelId = this._loaderData.KachelId,
                    SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item
                });
            }
        }

        /// <summary>
        /// Builds the request arguments from the loader data, fetches the entries and then fills
        /// the list on the main thread, with or without a municipality filter.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();
            args.Add(new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()));
            args.Add(new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()));
            args.Add(new KeyValuePair<string, string>("position", data.KachelPosition.ToString()));
            // Only one "typ" value is sent, chosen in order: TypoId, then TypId, then
            // GelbeSeiteTypId. For example TypoId 0 and TypId 4 send typ=4 and no detailonr.
            if (data.TypoId > 0)
            {
                args.Add(new KeyValuePair<string, string>("typ", data.TypoId.ToString()));
            }
            else if (data.TypId > 0)
            {
                args.Add(new KeyValuePair<string, string>("typ", data.TypId.ToString()));
            }
            else
            {
                // Int32.MinValue and 0 both mean "no branch", as in DoSwitchContent; only a real
                // branch id adds detailonr.
                if (data.GelbeSeiteBranchenId != Int32.MinValue && data.GelbeSeiteBranchenId != 0)
                {
                    args.Add(new KeyValuePair<string, string>("detailonr", data.GelbeSeiteBranchenId.ToString()));
                }
                args.Add(new KeyValuePair<string, string>("typ", data.GelbeSeiteTypId.ToString()));
            }
            // Location is read only outside kiosk mode and with location permission; otherwise
            // gpsLocation keeps its earlier value.
            if (App.KioskGnr == 0 && App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }))
            {
                gpsLocation = App.GetGpsLocation(false);
            }
            // .Result blocks the calling thread until the request finishes.
            var gelbeseitelist = connection.getDataList<jsonGelbeSeiteListItem>(data.Funktion.ToString(), args.ToArray()).Result;
            // A null result adds nothing to the list and builds no filter.
            if (gelbeseitelist != null)
            {
                // gmdFilter stays null, meaning no filter row, unless the connection is a shell,
                // the results span more than one municipality and at least one of them is among
                // the known Gemeinden.
                List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
                int lastUsedGnr = 0;
                if (App.IsShell(connection.Gnr) && gelbeseitelist != null && gelbeseitelist.Count > 0)
                {
                    // Groups by municipality number, so Count() > 1 means entries from at least
                    // two municipalities.
                    var filterList = gelbeseitelist.GroupBy(x => new { x.onrGnrAsInt });
                    if (FavoritenView.gemeinden != null && filterList != null && filterList.Count() > 1)
                    {
                        // The known municipalities that occur in the results, sorted by name for
                        // the filter list.
                        var foundGemeinden =
                            (from o in FavoritenView.gemeinden
                             where (filterList != null && filterList.Any(a => a.Key.onrGnrAsInt.Equals(o.Gnr)))
                             orderby o.Name
                             select o).ToList();


                        if (foundGemeinden != null && foundGemeinden.Any())
                        {
                            // -1 is returned when no filter choice was ever stored; it later
                            // triggers the nearest-municipality lookup.
                            lastUsedGnr = SqlDatabase.getSetting<int>(connection.Gnr, gem2go.data.sql.userSetting.SettingType.ListLastFilterGemeindeGnr, -1);
                            gmdFilter = new List<ListBoxHelper.ListBoxEntry>();
                            // The "all" entry has value 0, which the selection handler treats as
                            // "no restriction".
                            gmdFilter.Add(new ListBoxHelper.ListBoxEntry()
                            {
                                Value = 0,
                                Text = AppResourceTexts.lblAlle
                            });

                            foreach (var fge in foundGemeinden)
                            {
                                if (filterList.Any(a => a.Key.onrGnrAsInt.Equals(fge.Gnr)))
                                {
                                    gmdFilter.Add(new ListBoxHelper.ListBoxEntry()
                                    {
                                        Value = (fge.Gnr),
                                        Text = fge.Name
                                    });
                                }
                            }
                        }
                    }
                }
                // The result list, the filter entries and lastUsedGnr are captured here and used
                // again whenever the filter selection changes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (gmdFilter != null)
                    {
                        View lbGmd;
                        TextLabel headerGmd = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                        headerGmd.VerticalOptions = LayoutOptions.Center;
                        headerGmd.Text = AppResourceTexts.lblGemeinde;

                        Grid grid = new Grid()
                        {
                            BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
                            Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                                    LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)),
                        };
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        grid.ColumnDefinitions.Add(new ColumnDefinition());

                        grid.Children.Add(headerGmd, 0, 0);
                        // Returns two controls: lbGmd is the visible field in the filter row and
                        // lvGsFilter is the selectable list behind it.
                        ListBoxHelper.getListBox(-1, gmdFilter, out lbGmd, out lvGsFilter, false, headerGmd.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);

                        grid.Children.Add(lbGmd, 1, 0);

                        // The selection list is placed in the root layout, so it can overlay the
                        // page and be hidden by the back button.
                        alRootLayout.Children.Add(lvGsFilter);

                        StackLayout sl = new StackLayout()
                        {
                            Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)),
                        };
                        sl.Children.Add(grid);
                        // The filter row is inserted above the list itself.
                        addViewBeforeList(sl);
                        grid.MinimumHeightRequest = headerGmd.CustomFontSize;

                        // In filter mode this handler is the only place that fills Items. It runs
                        // whenever SelectedItem changes, including the assignments below.
                        lvGsFilter.ItemSelected += delegate(object s, SelectedItemChangedEventArgs e)
                        {
                            // The choice is stored per connection number, so the next load of this
                            // list restores it.
                            int selGnr = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                            SqlDatabase.setSetting<int>(connection.Gnr, gem2go.data.sql.userSetting.SettingType.ListLastFilterGemeindeGnr, selGnr);

                            // Rebuilds from the full result each time. For example 0 shows every
                            // entry, and 12345 shows only those whose onrGnrAsInt is 12345.
                            Items.Clear();
                            bool hasCoordinates = false;
                            foreach (var branche in gelbeseitelist.Where(w => w.onrGnrAsInt == selGnr || selGnr == 0))
                            {
                                gelbeseiteItem item = new gelbeseiteItem();
                                item.loadFromJson(connection.Gnr, true, branche);
                                // NaN marks a missing coordinate. The distance is shown with one
                                // decimal, so 3.46 becomes "~3.5km".
                                if (gpsLocation != null && !item.Latitude.Equals(double.NaN) && !item.Longitude.Equals(double.NaN))
                                {
                                    item.Distance = String.Format(AppResourceTexts.lblDistance + " ~{0:F1}km", gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, item.Latitude, item.Longitude));
                                }
                                SetGemeindename(gmdFilter, item);
                                Items.Add(item);
                                if (!item.Latitude.Equals(double.NaN) && !item.Longitude.Equals(double.NaN))
                                {
                                    hasCoordinates = true;
                                }
                            }
                            // The map button is added or removed on each change, because a filter
                            // can leave no entries with coordinates.
                            if (hasCoordinates)
                            {
                                OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                            }
                            else
                            {
                                OnBarButtonsRemove(MainPage.BarButtons.ButtonMap);
                            }
                        };

                        // Restores the stored municipality if it is still among the entries.
                        // Otherwise, and for 0 or -1, the first entry ("all") is selected.
                        ListBoxHelper.ListBoxEntry selGmd = null;
                        if (lastUsedGnr > 0)
                        {
                            if (gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                            {
                                selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvGsFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                            }
                        }
                        if (selGmd == null)
                        {
                            selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvGsFilter.ItemsSource).FirstOrDefault();
                        }

                        // Setting the selection fires the handler above and so fills the list.
                        lvGsFilter.SelectedItem = selGmd;
                        // With no stored choice, the nearest listed municipality is looked up.
                        // Once found it replaces the "all" selection already made.
                        if (lastUsedGnr == -1)
                        {
                            GetNearestGemeindeForFilter(gmdFilter.Select(s => (int)s.Value), delegate(object sender, int foundGnr)
                            {
                                // A result of -1 becomes 0. A number that is not among the entries
                                // also leaves the earlier selection in place.
                                lastUsedGnr = foundGnr != -1 ? foundGnr : 0;
                                if (lastUsedGnr > 0)
                                {
                                    if (gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                                    {
                                        selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvGsFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                                    }
                                }
                                if (selGmd == null)
                                {
                                    selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvGsFilter.ItemsSource).FirstOrDefault();
                                }

                                lvGsFilter.SelectedItem = selGmd;

                            }, true);
                        }
                    }
                    else
                    {
                        // Without a filter every entry is added directly. The map button is
                        // enabled as soon as one entry has coordinates and is not removed here.
                        foreach (var branche in gelbeseitelist)
                        {
                            gelbeseiteItem item = new gelbeseiteItem();
                            item.loadFromJson(connection.Gnr, true, branche);
                            if (gpsLocation != null && !item.Latitude.Equals(double.NaN) && !item.Longitude.Equals(double.NaN))
                            {
                                item.Distance = String.Format(AppResourceTexts.lblDistance + " ~{0:F1}km", gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, item.Latitude, item.Longitude));
                            }
                            SetGemeindename(gmdFilter, item);
                            Items.Add(item);
                            if (!item.Latitude.Equals(double.NaN) && !item.Longitude.Equals(double.NaN))
                            {
                                OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                            }
                        }
                    }

                });
            }
        }

        /// <summary>
        /// Builds map pins from the current entries, so in filter mode only the selected
        /// municipality's entries appear.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            var data = new mapViewData();
            data.Pins = new List<mapViewDataPin>();
            // loop over all items and add pins
            foreach (var mapItem in Items.Cast<gelbeseiteItem>())
            {
                // limit the pins on a map to some pins
                if (data.Pins.Count < 50)
                {
                    // Entries without coordinates are skipped and do not count toward the limit.
                    // For example 60 located entries give pins for the first 50 in list order.
                    if (!mapItem.Latitude.Equals(double.NaN) && !mapItem.Longitude.Equals(double.NaN))
                    {
                        // create pin
                        data.Pins.Add(new mapViewDataPin()
                        {
                            Latitude = mapItem.Latitude,
                            Longitude = mapItem.Longitude,
                            PinTitle = mapItem.Title,
                            PinFoto = mapItem.Foto,
                            PinIcon = mapItem.MapIcon,
                            PinIconDesc = mapItem.MapIconDesc,
                            ClickInfo = mapItem.Text,
                            // A pin opens what tapping its row opens (see DoSwitchContent).
                            ClickActionData = new LoadContentEventArgs()
                            {
                                TargetFunktion = mapItem.IsGmdbetrieb ? Gem2GoHttpConnection.Gem2GoFunktion.Betrieb_Detail
                                    : (mapItem.BranchenId != Int32.MinValue && mapItem.BranchenId != 0) || (Int32.TryParse(mapItem.TypId, out int typId) && typId > 2) ? Gem2GoHttpConnection.Gem2GoFunktion.GelbeseitenList
                                    : ItemTappedFunction(),
                                KachelId = this._loaderData.KachelId,
                                SourceItemData = mapItem,
                                Target = LoadContentEventArgs.SwitchTarget.GenericView
                            }
                        });
                    }
                }
            }
            // If no entry has coordinates, the pin list is empty.
            return data;
        }
    }
}
