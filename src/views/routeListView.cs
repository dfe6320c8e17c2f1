/*
 * Shows routes in a list, with an optional place filter and theme filter, and supplies map pins
 * for the routes shown. loadListData takes one of two paths. With no ListItems it fetches route
 * categories from the connection and lists them. Otherwise it lists the given routesListListItem
 * objects. Both paths collect the filter entries first, then build the filter views and fill Items
 * inside a Device.BeginInvokeOnMainThread callback. The fields selFilterVal and selFilterValThema
 * are shared: each filter handler writes one and reads the other, and getOnMapClickData reads both
 * so the map matches the list. ItemTappedFunction chooses which view a tapped row opens.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Gem2Go.views
{
    /// <summary>
    /// Implements an view, to display a list of routes and handle the navigation when a list entry is tapped.
    /// </summary>
    public class routeListView : MasterListView
    {
        /// <summary>
        /// Drop-down list for the place filter. ListBoxHelper.getListBox returns it as an out
        /// parameter, and it is added to alRootLayout. It stays null when no place filter is built,
        /// which is why OnBackButtonPressed checks for null.
        /// </summary>
        private ListView lvRoutesFilter;

        /// <summary>
        /// Selected gnr of the place filter, where 0 means all places. The ItemSelected handlers
        /// write it; the theme handlers and getOnMapClickData read it.
        /// </summary>
        private int selFilterVal = 0;
        /// <summary>
        /// Selected theme katid, where 0 means all themes. The FilterChanged handlers write it; the
        /// place handlers and getOnMapClickData read it.
        /// </summary>
        private int selFilterValThema = 0;

        /// <summary>
        /// Initializes a new instance of <see cref="routeListView" />.
        /// </summary>
        public routeListView() 
            : base(true)
        {           
        }

        /// <summary>
        /// Rows get no base-class subtitle, because the data template below adds its own rating and
        /// place lines under the title.
        /// </summary>
        protected override bool ListHasSubtitle()
        {
            return false;
        }

        public override bool OnBackButtonPressed()
        {
            // While the place drop-down is open, back only closes it. Returning true stops the
            // base class from navigating away from the list.
            if (lvRoutesFilter != null && lvRoutesFilter.IsVisible)
            {
                lvRoutesFilter.IsVisible = false;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Provides the logic for handling a tap for list entries. Depending on the tapped item another view is opened.
        /// </summary>
        /// <returns>An identifier for the funktion associated with the tapped entry.</returns>
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            // In a category list (DISPLAY_ROUTES_KAT) a tap always opens another route list. For
            // any other funktion, the detail view opens only when ListItems was supplied.
            if (_loaderData.Funktion != Gem2GoHttpConnection.Gem2GoFunktion.DISPLAY_ROUTES_KAT)
            {
                if (_loaderData.ListItems != null)
                {
                    return Gem2GoHttpConnection.Gem2GoFunktion.TourenView;
                }
            }

            // Reached for category lists and for lists loaded without ListItems.
            return Gem2GoHttpConnection.Gem2GoFunktion.TourenListAll;
        }

        public override mapViewData getOnMapClickData()
        {
            // Pins are built from the current Items, not from the full loaded data, so the list's
            // filters carry over to the map.
            var retval = new mapViewData();
            retval.Pins = new List<mapViewDataPin>();

            // A route qualifies if it has a polygon or both coordinates are not NaN, and it passes
            // the same place and theme tests as the list handlers. Every entry in Items is cast to
            // routesListListItem, so this method expects Items to hold only that type.
            var logic = from w in this.Items.Select(x => { return (routesListListItem)x; })
                        where (w.polygon != null || (double.IsNaN(w.Latitude) == false && double.IsNaN(w.Longitude) == false))
                                && (w.onrGnrAsInt == selFilterVal || selFilterVal == 0)
                                && (selFilterValThema == 0 || (w.Themen != null && w.Themen.Any(b => System.Convert.ToInt32(b.katid) == selFilterValThema)))
                        select w;

            foreach (var itm in logic.ToList())
            {
                // At most 50 pins are added. The loop keeps running but adds nothing more, so with
                // 80 matching routes only the first 50 in Items order appear.
                if (retval.Pins.Count < 50)
                {
                    // If an item's own latitude or longitude is NaN, the pin uses the first
                    // polygon point instead. The where clause ensures the polygon is not null in
                    // that case. A tap on the pin opens TourenView for the route.
                    retval.Pins.Add(new mapViewDataPin() {
                        Latitude = double.IsNaN(itm.Latitude) == false ? itm.Latitude : itm.polygon.FirstOrDefault().Latitude,
                        Longitude = double.IsNaN(itm.Longitude) == false ? itm.Longitude : itm.polygon.FirstOrDefault().Longitude,
                        PinTitle = itm.Title,
                        PinFoto = itm.foto,
                        PinIcon = itm.MapIcon,
                        PinIconDesc = itm.MapIconDesc,
                        ClickInfo = itm.Title,
                        ClickActionData = new LoadContentEventArgs() {
                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.TourenView,
                            SourceItemData = itm,
                            Target = LoadContentEventArgs.SwitchTarget.GenericView
                        }
                    });
                }
            }

            return retval;
        }

        /// <summary>
        /// Returns the <see cref="DataTemplate" /> for one entry of the list.
        /// </summary>
        /// <returns>The <see cref="DataTemplate"/> for one entry.</returns>
        protected override DataTemplate getDataTemplate()
        {
            // The factory runs once for each cell the ListView creates, so every view and handler
            // below belongs to a single cell.
            return new DataTemplate(() =>
            {
                var grdLayout = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection() {
                        new ColumnDefinition() {
                            // When the list has no images, the image column is 0 wide and the text
                            // column takes the full row.
                            Width = ListPicturesTyp() != eListImageTyp.None ? LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) : 0
                                                                                        },
                        new ColumnDefinition()
                                                                                                    },
                    RowDefinitions = new RowDefinitionCollection() {
                        new RowDefinition(),
                        new RowDefinition() {
                            Height = new GridLength(1, GridUnitType.Absolute)
                        }
                    }
                };

                // The title label is created before the image because the image's alt text handler
                // needs it.
                var lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);

                if (ListPicturesTyp() != eListImageTyp.None)
                {
                    var img = new CircledImage();
                    LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);
                    // The image source comes from the item's Image property through
                    // imageSrcConverter. Border and fill both use the item's Farbe.
                    img.SetBinding(CachedImage.CacheUrlSource, "Image", BindingMode.OneWay, imageSrcConverter);
                    img.SetBinding(CircledImage.BorderColorProperty, "Farbe", BindingMode.OneWay);
                    img.SetBinding(CircledImage.FillColorProperty, "Farbe", BindingMode.OneWay);

                    // The image keeps its natural size and is centred vertically at Y 0.5 in its
                    // AbsoluteLayout; only Y is proportional.
                    AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.YProportional);

                    // The alt text is set here because the title text arrives by binding and
                    // changes whenever the cell is reused for another item. Checking the property
                    // name limits the update to Text changes.
                    lblTitle.PropertyChanged += (sender, ev) => {
                        if (ev.PropertyName == Label.TextProperty.PropertyName)
                        {
                            img.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text;
                        }
                    };

                    grdLayout.Children.Add(new AbsoluteLayout {
                        Children = { img }
                    }, 0, 0);
                }

                var slLayout = new StackLayout() {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // The title binding is set after the PropertyChanged handler is attached, so the
                // handler also sees the first bound value.
                lblTitle.SetBinding(Label.TextProperty, "Title");
                slLayout.Children.Add(lblTitle);

                #region Subtitle 
                //Subitle for Ratings
                var gInfoBelow = new Grid() {
                    ColumnDefinitions = new ColumnDefinitionCollection() {
                        new ColumnDefinition() { Width = GridLength.Star },
                        new ColumnDefinition() { Width = GridLength.Auto }
                    },
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var slRatingLabel = new StackLayout() {
                    Orientation = StackOrientation.Horizontal,
                };

                var rInfo = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                rInfo.SetBinding(Label.TextProperty, "RatingValue");
                rInfo.SetBinding(IsVisibleProperty, "HasRatings");
                var starRating = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFontAwesomeSolidSubList);
                // Fixed star colour, independent of the layout settings.
                starRating.TextColor = Color.FromRgb(255, 195, 0);
                starRating.Text = FontAwesome.FAStar;
                starRating.SetBinding(IsVisibleProperty, "HasRatings");
                slRatingLabel.Children.Add(rInfo);
                slRatingLabel.Children.Add(starRating);
                gInfoBelow.Children.Add(slRatingLabel, 0, 0);
                gInfoBelow.SetBinding(IsVisibleProperty, "HasRatings");
                slLayout.Children.Add(gInfoBelow);

                //Subtitle for Gemeinde
                var lblGNAme = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItemItalic);
                // Italic is set again here, in addition to whatever the italic label layout
                // already applies.
                lblGNAme.FontAttributes = FontAttributes.Italic;
                lblGNAme.SetBinding(Label.TextProperty, "GemeindeName");
                // The place name line is shown only when the item sets GemeindeNameVisible.
                lblGNAme.SetBinding(IsVisibleProperty, "GemeindeNameVisible");
                slLayout.Children.Add(lblGNAme);
                #endregion

                // The text stack goes into column 1, row 0, next to the optional image column.
                grdLayout.Children.Add(slLayout, 1, 0);

                //Seperatorline
                var seperatorline = new BoxView() {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Black
                };

                // The 1-unit separator row is row 1. Spanning all columns keeps the line full
                // width even when the image column is 0 wide.
                grdLayout.Children.Add(seperatorline, 0, 1);
                Grid.SetColumnSpan(seperatorline, grdLayout.ColumnDefinitions.Count);

                return new ViewCell() {
                    View = grdLayout
                };
            });
        }

        /// <summary>
        /// Loads the items to be displayed in the list.
        /// </summary>
        /// <param name="connection">The <see cref="Gem2GoHttpConnection" /> to be used.</param>
        /// <param name="data">The <see cref="MasterListView.ListLoadingData" /> with the information to be used when loading the data.</param>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // Without ListItems, categories are fetched from the server. .Result blocks this call
            // until getDataList finishes.
            if (data.ListItems == null)
            {
                // The request name is the funktion's enum name. The tile guid, type, id and
                // position from data are sent as string parameters.
                var routelist = connection.getDataList<jsonRoutesKatListItem>(data.Funktion.ToString(),
                                                                                        new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                                                                                        new KeyValuePair<string, string>("typ", data.TypId.ToString()),
                                                                                        new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()),
                                                                                        new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

                if (routelist != null)
                {
                    // Flattens the routes of every category into one sequence, skipping categories
                    // whose routes list is null.
                    IEnumerable<jsonRoutesListListItem> routes = routelist.Where(w => w.routes != null).SelectMany(s => s.routes);

                    List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
                    List<ListBoxHelper.ListBoxEntry> themaFilter = null;

                    TerminFilter filterThemaTyp = null;
                    var filterButtonsThemaTyp = new List<TerminFilter.FilterButton>();
                    // -1 will mean no stored value, which later starts a location lookup. 0 or a
                    // missing gnr falls back to the first filter entry.
                    var lastUsedGnr = 0;

                    // If the categories hold no routes, neither filter is built and the callback
                    // lists every category unfiltered.
                    if (routes != null && routes.Count() > 0)
                    {
                        IEnumerable<jsonRoutesKatListItem> themen = routes.Where(w => w.themen != null).SelectMany(s => s.themen);

                        // The theme filter is built only when data.ShowAdditionalFilter is set and
                        // at least one route has themes.
                        if (data.ShowAdditionalFilter && themen != null && themen.Count() > 0)
                        {
                            // Grouping on katid and bez merges themes that appear on several
                            // routes into one button, sorted by bez. Two routes with the same
                            // theme give one button.
                            var k = from x in themen
                                    group x by new { x.katid, x.bez } into o
                                    orderby o.Key.bez ascending
                                    select o;

                            if (k != null && k.Count() > 0)
                            {
                                filterThemaTyp = new TerminFilter();
                                // The first button, value 0, stands for all themes, which matches
                                // the 0 tests in the filter predicates.
                                filterButtonsThemaTyp.Add(new TerminFilter.FilterButton(AppResourceTexts.lblAlle, 0, false));

                                foreach (var g in k)
                                {
                                    filterButtonsThemaTyp.Add(new TerminFilter.FilterButton(g.Key.bez, Convert.ToInt32(g.Key.katid), false));
                                }
                            }
                        }

                        // The place filter is considered only when App.IsShell is true for the
                        // connection's gnr.
                        if (App.IsShell(connection.Gnr))
                        {
                            var k = from x in routes
                                    group x by new { x.gnr, x.ortname } into o
                                    orderby o.Key.ortname ascending
                                    select o;

                            // The filter needs more than one (gnr, ortname) group. Routes from
                            // three places give four entries, the all entry plus three places;
                            // routes from one place give no filter.
                            if (k != null && k.Count() > 1)
                            {
                                lastUsedGnr = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.LastUsedFilterGNR, -1);

                                gmdFilter = new List<ListBoxHelper.ListBoxEntry>();
                                // Value 0 is the all entry, which matches the selFilterVal == 0
                                // test in the handlers.
                                gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = 0, Text = AppResourceTexts.lblAlle });

                                foreach (var g in k)
                                {
                                    gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = g.Key.gnr, Text = g.Key.ortname });
                                }
                            }
                        }
                    }

                    // Bar holding the place label (auto width) and the drop-down (remaining
                    // width), padded by the layout spacings.
                    var btn = new Grid() {
                        BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
                        Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                                LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                                LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                                LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)),
                        ColumnDefinitions = {
                           new ColumnDefinition { Width = GridLength.Auto },
                           new ColumnDefinition { Width = GridLength.Star }
                        }
                    };

                    // Two equal rows if both filter lists exist, one row if only one exists, and
                    // the default rows otherwise.
                    if (gmdFilter != null && themaFilter != null)
                    {
                        btn.RowDefinitions = new RowDefinitionCollection {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                        };
                    }
                    else if (gmdFilter != null || themaFilter != null)
                    {
                        btn.RowDefinitions = new RowDefinitionCollection {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                        };
                    }

                    // Wrapper that adds bottom padding below the bar. It is added above the list
                    // only once the place filter has been built.
                    var sl = new StackLayout() {
                        Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
                    };

                    var gridMainThemaTyp = new Grid() {
                        ColumnDefinitions = new ColumnDefinitionCollection() {
                            new ColumnDefinition() {
                                Width = GridLength.Star
                            }
                        }
                    };
                    gridMainThemaTyp.ColumnSpacing = 0;

                    sl.Children.Add(btn);

                    // Set to true inside the UI callback when the place filter bar is filled, so
                    // the bar is added only when it has content.
                    var gridInitalized = false;

                    // All views are created and Items is changed on the main thread. The
                    // collections built above are captured by the closure.
                    Device.BeginInvokeOnMainThread(() => {
                        if (gmdFilter != null)
                        {
                            var lblGemeinde = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            lblGemeinde.VerticalOptions = LayoutOptions.Center;
                            lblGemeinde.Text = AppResourceTexts.lblGemeinde;
                            btn.Children.Add(lblGemeinde, 0, 0);

                            View lbGmdFilter;
                            // getListBox returns both the control shown in the bar and the
                            // drop-down ListView stored in lvRoutesFilter.
                            ListBoxHelper.getListBox(-1, gmdFilter, out lbGmdFilter, out lvRoutesFilter, false, lblGemeinde.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            btn.Children.Add(lbGmdFilter, 1, 0);
                            alRootLayout.Children.Add(lvRoutesFilter);
                            // Keeps the bar at least as tall as the label's font size.
                            btn.MinimumHeightRequest = lblGemeinde.CustomFontSize;

                            gridInitalized = true;

                            // The handler is attached before the first SelectedItem is set. A
                            // ListView raises ItemSelected when SelectedItem changes, so the first
                            // fill of Items goes through this handler.
                            lvRoutesFilter.ItemSelected += (s, e) => {

                                ListBoxHelper.ListBoxEntry selGM = (ListBoxHelper.ListBoxEntry)e.SelectedItem;
                                // Entry values are boxed ints, 0 for all and otherwise a route
                                // gnr, so the cast back to int holds.
                                var gnr = (int)selGM.Value;

                                selFilterVal = gnr;

                                //save to database
                                SqlDatabase.setSetting(connection.Gnr, userSetting.SettingType.LastUsedFilterGNR, gnr);

                                // Items is rebuilt from the fetched categories on every change
                                // instead of being filtered in place.
                                Items.Clear();

                                // Only categories with at least one route matching both the
                                // municipality and the theme filter are kept. Both conditions are
                                // checked separately, so a category passes when one route matches
                                // the municipality and another route matches the theme. An entry
                                // whose routes list is null is skipped, like in the flatten
                                // step.
                                foreach (jsonRoutesKatListItem w in routelist.Where(w => w.routes != null && w.routes.Any(a => a.gnr == selFilterVal || selFilterVal == 0)
                                                                                        && w.routes.Any(a => selFilterValThema == 0 || (a.themen != null && a.themen.Any(b => System.Convert.ToInt32(b.katid) == selFilterValThema)))))
                                {
                                    // Each kept category is converted into a list row with
                                    // loadFromJson using the connection's gnr.
                                    routesKatListItem itm = new routesKatListItem();
                                    itm.loadFromJson(connection.Gnr, true, w);
                                    Items.Add(itm);
                                }
                            };

                            // Starting choice: the stored gnr if it is still in the list,
                            // otherwise the first entry, which is all.
                            ListBoxHelper.ListBoxEntry selGmd = null;

                            if (lastUsedGnr > 0 && gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                            {
                                selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                            }

                            if (selGmd == null)
                            {
                                selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault();
                            }

                            lvRoutesFilter.SelectedItem = selGmd;

                            // With no stored value, GetNearestGemeindeForFilter gets all entry
                            // values. A result of -1 becomes 0. The callback reselects only if the
                            // found gnr is in the list; otherwise the earlier selection stays.
                            if (lastUsedGnr == -1)
                            {
                                GetNearestGemeindeForFilter(gmdFilter.Select(s => (int)s.Value), (sender, foundGnr) => {
                                    lastUsedGnr = foundGnr != -1 ? foundGnr : 0;

                                    if (lastUsedGnr > 0 && gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                                    {
                                        selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                                    }

                                    if (selGmd == null)
                                    {
                                        selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault();
                                    }

                                    lvRoutesFilter.SelectedItem = selGmd;
                                }, true);
                            }
                        }
                        else
                        {
                            // Without a place filter, every category is listed. The theme bar
                            // below can still narrow the list when it changes.
                            foreach (jsonRoutesKatListItem w in routelist)
                            {
                                routesKatListItem itm = new routesKatListItem();
                                itm.loadFromJson(connection.Gnr, true, w);
                                Items.Add(itm);
                            }
                        }

                        if (filterThemaTyp != null)
                        {
                            View vThemaTypView;
                            // Builds the theme button bar with value 0 (all) selected at the
                            // start.
                            filterThemaTyp.GetTerminFilter(filterButtonsThemaTyp, out vThemaTypView, 0, false);

                            var sThemaTypView = new ScrollView() {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = ScrollOrientation.Horizontal,
                            };

                            var slThemaTyp = new StackLayout() {
                                Padding = new Thickness(0, 0, 0, 0),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal
                            };
                            slThemaTyp.Children.Add(vThemaTypView);

                            // The scroll view is placed now but gets its content only in the
                            // deferred call below.
                            gridMainThemaTyp.Children.Add(sThemaTypView, 0, 0);
                            addViewBeforeList(gridMainThemaTyp);

                            //set scrollview content AFTER initial load
                            Task.Run(() => Device.BeginInvokeOnMainThread(() => { sThemaTypView.Content = slThemaTyp; }));

                            // Reserves twice the button view's minimum height so the bar keeps its
                            // space before its content is set.
                            gridMainThemaTyp.MinimumHeightRequest = vThemaTypView.MinimumHeightRequest * 2;

                            // Rebuilds the category list from the stored theme and the current
                            // place choice, using the same rule as the place handler.
                            filterThemaTyp.FilterChanged += (s, e) => {
                                int selKatId = (int)filterThemaTyp.SelectedValue;
                                selFilterValThema = selKatId;
                                Items.Clear();

                                foreach (jsonRoutesKatListItem w in routelist.Where(w => w.routes != null && w.routes.Any(a => a.gnr == selFilterVal || selFilterVal == 0)
                                                                                        && w.routes.Any(a => selKatId == 0 || (a.themen != null && a.themen.Any(c => System.Convert.ToInt32(c.katid) == selKatId)))))
                                {
                                    routesKatListItem itm = new routesKatListItem();
                                    itm.loadFromJson(connection.Gnr, true, w);
                                    Items.Add(itm);
                                }
                            };
                        }

                        // This runs after the theme bar's addViewBeforeList call, and only when
                        // the place drop-down was built.
                        if (gridInitalized)
                        {
                            addViewBeforeList(sl);
                        }
                    });
                }
            }
            else
            {
                // With ListItems, the routes are already loaded and must be a List of
                // routesListListItem. No request is made.
                var routesList = (List<routesListListItem>)data.ListItems;
                List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
                List<ListBoxHelper.ListBoxEntry> themaFilter = null;

                TerminFilter filterThemaTyp = null;
                var filterButtonsThemaTyp = new List<TerminFilter.FilterButton>();

                //saved GNR from database for last selected filter logic
                var lastUsedGnr = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.LastUsedFilterGNR, -1);

                if (routesList != null && routesList.Count() > 0)
                {
                    // Flattens the themes of every route, skipping routes without themes.
                    IEnumerable<routesKatListItem> themen = routesList.Where(w => w.Themen != null).SelectMany(s => s.Themen);

                    if (data.ShowAdditionalFilter && themen != null && themen.Count() > 0)
                    {
                        // Same grouping as the category path: one button per distinct (katid,
                        // bez), sorted by bez, after an all button with value 0.
                        var k = from x in themen
                                group x by new { x.katid, x.bez } into o
                                orderby o.Key.bez ascending
                                select o;

                        if (k != null && k.Count() > 0)
                        {
                            filterThemaTyp = new TerminFilter();
                            filterButtonsThemaTyp.Add(new TerminFilter.FilterButton(AppResourceTexts.lblAlle, 0, false));

                            foreach (var g in k)
                            {
                                filterButtonsThemaTyp.Add(new TerminFilter.FilterButton(g.Key.bez, Convert.ToInt32(g.Key.katid), false));
                            }
                        }
                    }

                    // Place entries are grouped on onrGnrAsInt and ortname, so one gnr listed
                    // under two names gives two entries.
                    if (App.IsShell(connection.Gnr))
                    {
                        var k = from x in routesList
                                group x by new { x.onrGnrAsInt, x.ortname } into o
                                orderby o.Key.ortname ascending
                                select o;

                        // Any group creates the list, but the drop-down is shown only when it has
                        // more than two entries. The list is still passed to SetGemeindename
                        // either way.
                        if (k != null && k.Count() > 0)
                        {
                            lastUsedGnr = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.LastUsedFilterGNR, -1);

                            gmdFilter = new List<ListBoxHelper.ListBoxEntry>();
                            gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = 0, Text = AppResourceTexts.lblAlle });

                            foreach (var g in k)
                            {
                                gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = g.Key.onrGnrAsInt, Text = g.Key.ortname });
                            }
                        }
                    }
                }

                var btn = new Grid() {
                    BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
                    Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                            LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                            LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                            LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)),
                    ColumnDefinitions = {
                       new ColumnDefinition { Width = GridLength.Auto },
                       new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                if (gmdFilter != null && themaFilter != null)
                {
                    btn.RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    };
                }
                else if (gmdFilter != null || themaFilter != null)
                {
                    btn.RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    };
                }

                var sl = new StackLayout() {
                    Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
                };

                var gridMainThemaTyp = new Grid() {
                    ColumnDefinitions = new ColumnDefinitionCollection() {
                        new ColumnDefinition() {
                            Width = GridLength.Star
                        }
                    }
                };
                gridMainThemaTyp.ColumnSpacing = 0;

                sl.Children.Add(btn);

                var gridInitalized = false;

                Device.BeginInvokeOnMainThread(() => {
                    // More than two entries means the all entry plus at least two places. With one
                    // place (two entries) the drop-down is skipped and all routes are listed.
                    if (gmdFilter != null && gmdFilter.Count > 2)
                    {
                        var lblGemeinde = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                        lblGemeinde.VerticalOptions = LayoutOptions.Center;
                        lblGemeinde.Text = AppResourceTexts.lblGemeinde;
                        btn.Children.Add(lblGemeinde, 0, 0);

                        View lbGmdFilter;
                        ListBoxHelper.getListBox(-1, gmdFilter, out lbGmdFilter, out lvRoutesFilter, false, lblGemeinde.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                        btn.Children.Add(lbGmdFilter, 1, 0);
                        alRootLayout.Children.Add(lvRoutesFilter);
                        btn.MinimumHeightRequest = lblGemeinde.CustomFontSize;

                        gridInitalized = true;

                        // Same flow as the category path, but the route objects themselves are
                        // filtered and re-added to Items.
                        lvRoutesFilter.ItemSelected += (s, e) => {

                            ListBoxHelper.ListBoxEntry selGM = (ListBoxHelper.ListBoxEntry)e.SelectedItem;
                            var gnr = (int)selGM.Value;
                            selFilterVal = gnr;

                            //save to database
                            SqlDatabase.setSetting(connection.Gnr, userSetting.SettingType.LastUsedFilterGNR, gnr);

                            Items.Clear();

                            // A route is kept when its own onrGnrAsInt matches the chosen gnr (or
                            // gnr is 0) and one of its themes matches selFilterValThema (or that
                            // is 0).
                            foreach (routesListListItem w in
                                routesList
                                    .Where(w => w.onrGnrAsInt == gnr || gnr == 0)
                                    .Where((b) => { return (selFilterValThema == 0 || (b.Themen != null && b.Themen.Any(c => System.Convert.ToInt32(c.katid) == selFilterValThema))); })
                                )
                            {
                                // Called for each route before it is added, with the place
                                // entries, which may be null when no filter was built.
                                SetGemeindename(gmdFilter, w);
                                Items.Add(w);
                            }
                        };

                        ListBoxHelper.ListBoxEntry selGmd = null;

                        if (lastUsedGnr > 0 && gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                        {
                            selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                        }

                        if (selGmd == null)
                        {
                            selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault();
                        }

                        lvRoutesFilter.SelectedItem = selGmd;

                        // Same nearest-place lookup as in the category path, used only when no gnr
                        // was stored.
                        if (lastUsedGnr == -1)
                        {
                            GetNearestGemeindeForFilter(gmdFilter.Select(s => (int)s.Value), (sender, foundGnr) => {
                                lastUsedGnr = foundGnr != -1 ? foundGnr : 0;

                                if (lastUsedGnr > 0 && gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                                {
                                    selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                                }

                                if (selGmd == null)
                                {
                                    selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault();
                                }

                                lvRoutesFilter.SelectedItem = selGmd;
                            }, true);
                        }
                    }
                    else
                    {
                        // No drop-down: every route is added, each after SetGemeindename.
                        foreach (routesListListItem w in routesList)
                        {
                            SetGemeindename(gmdFilter, w);
                            Items.Add(w);
                        }
                    }

                    if (filterThemaTyp != null)
                    {
                        View vThemaTypView;
                        filterThemaTyp.GetTerminFilter(filterButtonsThemaTyp, out vThemaTypView, 0, false);

                        var sThemaTypView = new ScrollView() {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = ScrollOrientation.Horizontal,
                        };

                        var slThemaTyp = new StackLayout() {
                            Padding = new Thickness(0, 0, 0, 0),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal
                        };
                        slThemaTyp.Children.Add(vThemaTypView);

                        gridMainThemaTyp.Children.Add(sThemaTypView, 0, 0);
                        addViewBeforeList(gridMainThemaTyp);

                        //set scrollview content AFTER initial load
                        Task.Run(() => Device.BeginInvokeOnMainThread(() => { sThemaTypView.Content = slThemaTyp; }));

                        gridMainThemaTyp.MinimumHeightRequest = vThemaTypView.MinimumHeightRequest * 2;

                        // selFilterValThema is assigned before the query, so the 0 test and the
                        // selKatId match use the same value.
                        filterThemaTyp.FilterChanged += (s, e) => {
                            int selKatId = (int)filterThemaTyp.SelectedValue;
                            selFilterValThema = selKatId;

                            Items.Clear();

                            // Keeps the current place choice and applies the new theme. Items are
                            // rebuilt from the full routesList each time.
                            foreach (routesListListItem w in routesList
                                .Where(w => w.onrGnrAsInt == selFilterVal || selFilterVal == 0)
                                .Where((b) => { return (selFilterValThema == 0 || (b.Themen != null && b.Themen.Where(c => System.Convert.ToInt32(c.katid) == selKatId).Any())); })
                                )
                            {
                                SetGemeindename(gmdFilter, w);
                                Items.Add(w);
                            }
                        };
                    }

                    // As in the category path, the place bar is added only if its drop-down was
                    // built.
                    if (gridInitalized)
                    {
                        addViewBeforeList(sl);
                    }

                    // The map bar button is turned on only in this route path. Its pins come from
                    // getOnMapClickData, which expects Items to hold routesListListItem objects.
                    OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                });
            }
        }
    }

}
