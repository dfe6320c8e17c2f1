/*
 * Shows a server-loaded list that is either a plain list of topic entries or, for topic-specific
 * functions, the places (poiItem) and routes (routesListListItem) of a topic. loadListData fetches
 * the data. For topic functions it merges places and routes into one list sorted by themaReihung
 * and then bez, and can add a filter grid with an ortname filter and a type filter. Choosing an
 * entry in either filter stores it in selFilterVal or selFilterValObj and rebuilds Items.
 * getOnMapClickData reads the same two fields, so the map pins follow the list filters. Taps and
 * pin clicks open PoiView, WebDetail or TourenView, and a back press first closes an open filter
 * list.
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
    /// List page for topic contents. Beyond the base list, its only state is the two optional
    /// filter list views and the two selected filter values they write.
    /// </summary>
    public class themaListView : MasterListView
    {
        /// <summary>
        /// List view of the ortname filter. It is created in loadListData only when that filter is
        /// built and stays null otherwise, which is why OnBackButtonPressed checks it for null.
        /// </summary>
        ListView lvRoutesFilter = null;
        /// <summary>
        /// List view of the type filter (all, routes, places). It is null unless the loaded topic
        /// has both places and routes.
        /// </summary>
        ListView lvObjFilter = null;
        /// <summary>
        /// Selected onrGnrAsInt of the ortname filter, or AllActive when nothing restricts by
        /// place. The filter handlers and getOnMapClickData both read it.
        /// </summary>
        int selFilterVal = (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive;
        /// <summary>
        /// Selected type filter value: 1 keeps only routes, 2 keeps only places, and AllActive
        /// keeps both. Only the type filter's ItemSelected handler changes it.
        /// </summary>
        int selFilterValObj = (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive;
        public themaListView() : base(true)
        {

        }

		protected override bool ListHasSubtitle()
		{
            return false;
		}

		/// <summary>
		/// A visible filter list is treated as an open overlay. A back press hides the first
		/// visible one, checking the ortname filter before the type filter, and returns true to
		/// consume the press. Only when neither list is open does the base class handle it.
		/// </summary>
		public override bool OnBackButtonPressed()
        {
            if (lvRoutesFilter is not null && lvRoutesFilter.IsVisible)
            {
                lvRoutesFilter.IsVisible = false;
                return true;
            }
            else if (lvObjFilter is not null && lvObjFilter.IsVisible)
            {
                lvObjFilter.IsVisible = false;
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The tap target depends on which server function loaded this list. Any function not
        /// listed here (a topic of a category list) opens the topic's places and routes.
        /// </summary>
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
                => _loaderData.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.getNodeGruppenPoisByTextsuche ? Gem2GoHttpConnection.Gem2GoFunktion.getThemaPois :
            _loaderData.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.getNodeGruppenRoutesByTextsuche ? Gem2GoHttpConnection.Gem2GoFunktion.getThemaRoutes :
            _loaderData.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.getThemenPoisRoutes ? Gem2GoHttpConnection.Gem2GoFunktion.getThemaPoisRoutes :
            Gem2GoHttpConnection.Gem2GoFunktion.getThemaPoisRoutes;

        /// <summary>
        /// Tapped places open PoiView and tapped routes open TourenView, each with the tapped item
        /// as SourceItemData. Any other tapped item, such as a themaKatListItem from the plain
        /// topic list, is passed to the base class. Events that are not ItemTappedEventArgs do
        /// nothing here.
        /// </summary>
        protected override void DoSwitchContent(object sender, EventArgs e)
        {
            if (e is ItemTappedEventArgs)
            {
                if (((ItemTappedEventArgs)e).Item is poiItem poi)
                {
                    LoadContentEventArgs data = new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.PoiView, SourceItemData = poi };
                    // Only the "GELBESEITE" cross-reference type changes the target, to WebDetail.
                    // Every other value keeps PoiView, and getOnMapClickData uses the same rule
                    // for pin clicks.
                    switch (poi.querverweisobjekttyp)
                    {
                        case "GELBESEITE":
                            data.TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.WebDetail;
                            break;
                    }
                    OnSwitchContent(sender, data);
                }
                else if (((ItemTappedEventArgs)e).Item is routesListListItem route)
                {
                    LoadContentEventArgs data = new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.TourenView, SourceItemData = route };
                    OnSwitchContent(sender, data);
                }
                else
                {
                    base.DoSwitchContent(sender, e);
                }
            }
        }

        /// <summary>
        /// Builds at most 50 map pins from the current Items, honouring both filters. Routes are
        /// skipped when the type filter is 2 and places when it is 1. Routes need a polygon or both
        /// coordinates, while places need both coordinates. Both must match selFilterVal unless it
        /// is AllActive. Routes are added first, so with 45 matching routes and 20 matching places,
        /// only the first 5 places get pins.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            mapViewData ret = new mapViewData();
            ret.Pins = new List<mapViewDataPin>();
            // A null list here means that kind was filtered out by type. The null check below then
            // skips it, rather than treating it as an empty match.
            List<routesListListItem> routes = selFilterValObj == 2 ? null : Items.Where((w) => w is routesListListItem).Select((x) => (routesListListItem)x).Where((w) => (w.polygon != null || (!double.IsNaN(w.Latitude) && !double.IsNaN(w.Longitude))) && (w.onrGnrAsInt == selFilterVal || selFilterVal == (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive)).ToList();
            List<poiItem> pois = selFilterValObj == 1 ? null : Items.Where((w) => w is poiItem).Select((x) => (poiItem)x).Where((w) => (!double.IsNaN(w.Latitude) && !double.IsNaN(w.Longitude)) && (w.onrGnrAsInt == selFilterVal || selFilterVal == (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive)).ToList();

            if (routes is not null)
            {
                foreach (routesListListItem route in routes)
                {
                    if (ret.Pins.Count < 50)
                    {
                        // If a route's own latitude or longitude is NaN, that coordinate is taken
                        // from the first polygon point instead. Each coordinate falls back on its
                        // own.
                        ret.Pins.Add(new mapViewDataPin()
                        {
                            Latitude = (!double.IsNaN(route.Latitude) ? route.Latitude : route.polygon.FirstOrDefault().Latitude),
                            Longitude = (!double.IsNaN(route.Longitude) ? route.Longitude : route.polygon.FirstOrDefault().Longitude),
                            PinTitle = route.Title,
                            PinFoto = route.foto,
                            PinIcon = route.MapIcon,
                            PinIconDesc = route.MapIconDesc,
                            ClickInfo = route.Title,
                            ClickActionData = new LoadContentEventArgs()
                            {
                                TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.TourenView,
                                SourceItemData = route,
                                Target = LoadContentEventArgs.SwitchTarget.GenericView
                            }
                        });
                    }
                }
            }
            if (pois is not null)
            {
                foreach (poiItem poi in pois)
                {
                    // Places share the 50-pin cap with the routes already added, so the count
                    // includes route pins.
                    if (ret.Pins.Count < 50)
                    {
                        // Unlike route pins, place pins show poi.text as ClickInfo and use the
                        // lower-case mapIcon fields. The click target follows the same
                        // "GELBESEITE" rule as a tap in the list.
                        ret.Pins.Add(new mapViewDataPin()
                        {
                            Latitude = poi.Latitude,
                            Longitude = poi.Longitude,
                            PinTitle = poi.Title,
                            PinFoto = poi.foto,
                            PinIconDesc = poi.mapIconDesc,
                            PinIcon = poi.mapIcon,
                            ClickInfo = poi.text,
                            ClickActionData = new LoadContentEventArgs()
                            {
                                TargetFunktion = poi.querverweisobjekttyp == "GELBESEITE" ? Gem2GoHttpConnection.Gem2GoFunktion.WebDetail : Gem2GoHttpConnection.Gem2GoFunktion.PoiView,
                                SourceItemData = poi,
                                Target = LoadContentEventArgs.SwitchTarget.GenericView
                            }
                        });
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Row layout: column 0 holds the round list image and is 0 wide when ListPicturesTyp is
        /// None. Column 1 holds the title and the ratings line. A second row, 1 unit high, carries
        /// a black separator across all columns.
        /// </summary>
        protected override DataTemplate getDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid gridRet = new Grid() { RowSpacing = 0, ColumnSpacing = 0 };
                gridRet.ColumnDefinitions = new ColumnDefinitionCollection() {
                    new ColumnDefinition(){ Width = (ListPicturesTyp() != eListImageTyp.None ? LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) : 0) },
                    new ColumnDefinition()
                };
                gridRet.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition(),
                    new RowDefinition(){ Height = 1d }
                };

                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                if (ListPicturesTyp() != eListImageTyp.None)
                {
                    CircledImage img = new CircledImage();
                    LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);
                    // Image URL, border colour and fill colour are bound one way to the item's
                    // Image and Farbe properties. The URL goes through imageSrcConverter.
                    img.SetBinding(CachedImage.CacheUrlSource, "Image", BindingMode.OneWay, imageSrcConverter);
                    img.SetBinding(CircledImage.BorderColorProperty, "Farbe", BindingMode.OneWay);
                    img.SetBinding(CircledImage.FillColorProperty, "Farbe", BindingMode.OneWay);
                    // Y position 0.5 with YProportional centres the image vertically in its
                    // AbsoluteLayout wrapper, and the -1 sizes keep the image's own size.
                    AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0d, 0.5d, -1, -1));
                    AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.YProportional);
                    // The title text arrives later through the binding, so the image's alt text is
                    // rebuilt each time the label's Text changes. It becomes sprbildfor followed
                    // by the title.
                    lblTitle.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs ev) =>
                    {
                        if (ev.PropertyName == Label.TextProperty.PropertyName)
                            img.AltText = AppResourceTexts.sprbildfor + " " + ((TextLabel)sender).Text;
                    };
                    gridRet.Children.Add(new AbsoluteLayout() { Children = { img } }, 0, 0);
                }

                StackLayout sl = new StackLayout() { VerticalOptions = LayoutOptions.CenterAndExpand };
                lblTitle.SetBinding(Label.TextProperty, "Title");
                sl.Children.Add(lblTitle);

                // Ratings line: the RatingValue text followed by a yellow star. The grid, the
                // value and the star are all bound to HasRatings, so rows without ratings show
                // only the title.
                Grid gridSubTitle = new Grid() { ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() { Width = GridLength.Star }, new ColumnDefinition() { Width = GridLength.Auto } }, VerticalOptions = LayoutOptions.CenterAndExpand };
                StackLayout slvoting = new StackLayout() { Orientation = StackOrientation.Horizontal };
                TextLabel lblRatings = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                lblRatings.SetBinding(Label.TextProperty, "RatingValue");
                lblRatings.SetBinding(VisualElement.IsVisibleProperty, "HasRatings");

                TextLabel lblfaRatting = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFontAwesomeSolidSubList);
                lblfaRatting.TextColor = Color.FromRgb(255, 195, 0);
                lblfaRatting.Text = FontAwesome.FAStar;
                lblfaRatting.SetBinding(VisualElement.IsVisibleProperty, "HasRatings");

                slvoting.Children.Add(lblRatings);
                slvoting.Children.Add(lblfaRatting);

                gridSubTitle.Children.Add(slvoting, 0, 0);

                gridSubTitle.SetBinding(VisualElement.IsVisibleProperty, "HasRatings");
                sl.Children.Add(gridSubTitle);

                gridRet.Children.Add(sl, 1, 0);

                BoxView view = new BoxView() { HeightRequest = 1, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Black };

                gridRet.Children.Add(view, 0, 1);

                // The separator spans every column. This includes the image column even when that
                // column has zero width.
                Grid.SetColumnSpan(view, gridRet.ColumnDefinitions.Count);

                return new ViewCell { View = gridRet };
            });
        }

        /// <summary>
        /// Loads the list in one of two ways, decided by data.Funktion. Functions other than the
        /// four topic functions listed produce a plain list of themaKatListItem entries. The topic
        /// functions produce the merged place and route list, its filters and the map button. Both
        /// branches wait synchronously for the server result.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            if (data.Funktion != Gem2GoHttpConnection.Gem2GoFunktion.getThemaPoisRoutes && data.Funktion != Gem2GoHttpConnection.Gem2GoFunktion.getDatenByThemaNodeId &&
                data.Funktion != Gem2GoHttpConnection.Gem2GoFunktion.getThemaPois && data.Funktion != Gem2GoHttpConnection.Gem2GoFunktion.getThemaRoutes)
            {
                // Request parameters kachelgid, typ, kachelid and position come from the loading
                // data. The topic branch below sends the same four parameters.
                List<jsonThemaKatListItem> themenKatList = connection.getDataList<jsonThemaKatListItem>(data.Funktion.ToString(),
                        new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                        new KeyValuePair<string, string>("typ", data.TypId.ToString()),
                        new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()),
                        new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
                // A null result leaves the list empty. No filters or map button are added in this
                // branch in any case.
                if (themenKatList is not null)
                {
                    // Items is changed only inside a main-thread callback, because it backs the
                    // visible list.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (jsonThemaKatListItem item in themenKatList)
                        {
                            themaKatListItem newItem = new themaKatListItem();
                            newItem.loadFromJson(connection.Gnr, true, item);

                            Items.Add(newItem);
                        }
                    });
                }
            }
            else
            {
                List<jsonThemaKatListItem> themenKatList = connection.getDataList<jsonThemaKatListItem>(data.Funktion.ToString(),
                        new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                        new KeyValuePair<string, string>("typ", data.TypId.ToString()),
                        new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()),
                        new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

                List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
                List<ListBoxHelper.ListBoxEntry> objFilter = null;
                int lastUsedGnr = 0;
                // A null or empty result adds nothing: no items, no filter grid and no map button.
                if (themenKatList is not null && themenKatList.Count() > 0)
                {
                    List<poiItem> poiItemList = new List<poiItem>();
                    List<routesListListItem> routesItemList = new List<routesListListItem>();
                    foreach (jsonThemaKatListItem item in themenKatList)
                    {
                        themaKatListItem newItem = new themaKatListItem();
                        newItem.loadFromJson(connection.Gnr, true, item);
                        // getThemaRoutes skips places and getThemaPois skips routes.
                        // getThemaPoisRoutes and getDatenByThemaNodeId collect both. Only items[0]
                        // of each loaded entry is read, and null lists there are ignored.
                        if (data.Funktion != Gem2GoHttpConnection.Gem2GoFunktion.getThemaRoutes)
                        {
                            List<poiItem> pois = newItem.items[0].Pois;
                            if (pois != null)
                                poiItemList.AddRange(pois);
                        }
                        if (data.Funktion != Gem2GoHttpConnection.Gem2GoFunktion.getThemaPois)
                        {
                            List<routesListListItem> routes = newItem.items[0].Routes;
                            if (routes != null)
                                routesItemList.AddRange(routes);
                        }
                    }

                    // One tuple per place or route: Item1 onrAsInt, Item2 onrGnrAsInt, Item3 bez,
                    // Item4 themaReihung, and Item5 true for a place or false for a route. Sorting
                    // and filtering work on these tuples. The real item is looked up again by
                    // onrAsInt, and the first match with that number is used.
                    List<Tuple<int, int, string, int,bool>> combinedList = new List<Tuple<int, int, string, int,bool>>();

                    if(poiItemList is not null)
                    {
                        combinedList.AddRange(poiItemList.Select((s)=>  new Tuple<int, int, string, int,bool>(s.onrAsInt, s.onrGnrAsInt, s.bez, s.themaReihung, true)));
                    }
                    if( routesItemList is not null)
                    {
                        combinedList.AddRange(routesItemList.Select((s) => new Tuple<int, int, string, int,bool>(s.onrAsInt, s.onrGnrAsInt, s.bez, s.themaReihung, false)));
                    }

                    // The ortname filter exists only when App.IsShell is true for this Gnr and the
                    // items span at least two distinct (onrGnrAsInt, ortname) pairs. Its entries
                    // are sorted by ortname and preceded by an "all" entry with AllActive. For
                    // example, items from two places give three entries. The last choice is read
                    // from the settings and defaults to Undefined.
                    if (App.IsShell(connection.Gnr))
                    {
                        var gmdfilterList = poiItemList.Select(x => new { x.onrGnrAsInt, x.ortname }).Union(routesItemList.Select(x => new { x.onrGnrAsInt, x.ortname })).GroupBy(x => new { x.onrGnrAsInt, x.ortname }).OrderBy(o => o.Key.ortname);
                        if (gmdfilterList is not null && gmdfilterList.Count() > 1)
                        {
                            lastUsedGnr = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.lastUsedGemeindeFilterThemenGnr, (int)ListBoxHelper.ListBoxSpecialEntrys.Undefined);
                            gmdFilter = new List<ListBoxHelper.ListBoxEntry>();

                            gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive, Text = AppResourceTexts.lblAlle });
                            foreach (var x in gmdfilterList)
                            {
                                gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = x.Key.onrGnrAsInt, Text = x.Key.ortname });
                            }
                        }
                    }
                    // The type filter is built only when the topic has both places and routes. Its
                    // values 1 (routes) and 2 (places) are the ones selFilterValObj and
                    // getOnMapClickData test.
                    if (poiItemList is not null && poiItemList.Any() && routesItemList is not null && routesItemList.Any())
                    {
                        objFilter = new List<ListBoxHelper.ListBoxEntry>();
                        objFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive, Text = AppResourceTexts.lblAlle });
                        objFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = 1, Text = AppResourceTexts.lblRoute });
                        objFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = 2, Text = AppResourceTexts.lblPoi });
                    }

                    // Filter grid: an auto-width label column and a list box column, with one row
                    // per filter present. If neither filter exists, no rows are defined and the
                    // grid is never shown.
                    Grid g;
                    StackLayout sl;
                    bool gridInitalized = false;
                    g = new Grid() { BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction), Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
                    g.ColumnDefinitions = new ColumnDefinitionCollection() {
                        new ColumnDefinition() { Width = GridLength.Auto },
                        new ColumnDefinition()
                    };

                    if (gmdFilter is not null && objFilter is not null)
                        g.RowDefinitions = new RowDefinitionCollection()
                        {
                            new RowDefinition(),
                            new RowDefinition()
                        };
                    else if (gmdFilter is not null || objFilter is not null)
                        g.RowDefinitions = new RowDefinitionCollection()
                        {
                        new RowDefinition()
                    };

                    // Wrapper with bottom padding. It is placed above the list only when at least
                    // one filter was added, as tracked by gridInitalized.
                    sl = new StackLayout() { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
                    sl.Children.Add(g);

                    // All view building and all Items changes below run on the main thread. The
                    // ItemSelected handlers read combinedList, poiItemList and routesItemList from
                    // this closure.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (gmdFilter is not null)
                        {
                            TextLabel lblfilterRoutesTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            lblfilterRoutesTitle.VerticalOptions = LayoutOptions.Center;
                            lblfilterRoutesTitle.Text = AppResourceTexts.lblGemeinde;
                            g.Children.Add(lblfilterRoutesTitle, 0, 0);

                            View view;

                            // getListBox returns the view shown in the grid and the selectable
                            // ListView. That ListView is added separately to alRootLayout, and it
                            // is the view OnBackButtonPressed hides.
                            ListBoxHelper.getListBox((int)ListBoxHelper.ListBoxSpecialEntrys.Undefined, gmdFilter, out view, out lvRoutesFilter, false, lblfilterRoutesTitle.Text, lblLayout: LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            g.Children.Add(view, 1, 0);

                            alRootLayout.Children.Add(lvRoutesFilter);
                            lblfilterRoutesTitle.MinimumHeightRequest = lblfilterRoutesTitle.CustomFontSize * 1.5d;
                            // The row's minimum height is 1.5 times the label's font size. For
                            // example, a font size of 16 gives 24.
                            g.MinimumHeightRequest = lblfilterRoutesTitle.CustomFontSize * 1.5d;
                            gridInitalized = true;

                            // Stores the chosen onrGnrAsInt in the field and in the settings, then
                            // rebuilds Items. The rebuild keeps tuples of that place, or all of
                            // them for AllActive, ordered by themaReihung and then bez. Each kind
                            // is kept only if the current type filter allows it.
                            lvRoutesFilter.ItemSelected += (s, e) =>
                            {
                                int selGemVal = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                                selFilterVal = selGemVal;
                                SqlDatabase.setSetting<int>(connection.Gnr, userSetting.SettingType.lastUsedGemeindeFilterThemenGnr, selGemVal);
                                Items.Clear();
                                if (combinedList is not null && combinedList.Any())
                                {
                                    foreach (Tuple<int, int, string, int, bool> combinedItem in combinedList.Where((w) => w.Item2.Equals(selFilterVal) || selFilterVal == (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive)
                                        .OrderBy((o) => o.Item4).ThenBy((t) => t.Item3).Distinct())
                                    {
                                        if (combinedItem.Item5)
                                        {
                                            if (selFilterValObj == (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive || selFilterValObj == 2)
                                            {
                                                poiItem poi = poiItemList.FirstOrDefault((f) => f.onrAsInt.Equals(combinedItem.Item1));
                                                if (poi is not null)
                                                {
                                                    SetGemeindename(gmdFilter, poi);
                                                    Items.Add(poi);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (selFilterValObj == (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive || selFilterValObj == 1)
                                            {
                                                routesListListItem route = routesItemList.FirstOrDefault((f) => f.onrAsInt.Equals(combinedItem.Item1));
                                                if (route is not null)
                                                {
                                                    SetGemeindename(gmdFilter, route);
                                                    Items.Add(route);
                                                }
                                            }
                                        }
                                    }
                                }
                            };

                            // Initial selection: the saved value if it still appears in the
                            // filter, otherwise the first entry, which is the "all" entry. Setting
                            // SelectedItem raises ItemSelected, and that is what fills Items in
                            // this branch.
                            ListBoxHelper.ListBoxEntry selGmd = null;
                            if (lastUsedGnr > 0)
                            {
                                if (gmdFilter.Any((a) => (int)a.Value == lastUsedGnr))
                                    selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault((x) => (int)x.Value == lastUsedGnr);
                            }
                            if (selGmd == null)
                            {
                                selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault();
                            }
                            lvRoutesFilter.SelectedItem = selGmd;
                            // When no choice was saved, the filter values are passed to
                            // GetNearestGemeindeForFilter. Its callback takes the found value, or
                            // AllActive if it returns Undefined. When that value is in the filter
                            // it becomes the selection; otherwise selGmd keeps its earlier entry
                            // before being selected again.
                            if(lastUsedGnr == (int)ListBoxHelper.ListBoxSpecialEntrys.Undefined) 
                                GetNearestGemeindeForFilter(gmdFilter.Select((s) => (int)s.Value), (object sender, int foundGnr) =>
                                {
                                    lastUsedGnr = foundGnr != (int)ListBoxHelper.ListBoxSpecialEntrys.Undefined ? foundGnr : (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive;
                                    if (lastUsedGnr > 0)
                                    {
                                        if (gmdFilter.Any((a) => (int)a.Value == lastUsedGnr))
                                            selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault((x) => (int)x.Value == lastUsedGnr);
                                    }
                                    if (selGmd == null)
                                    {
                                        selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvRoutesFilter.ItemsSource).FirstOrDefault();
                                    }
                                    lvRoutesFilter.SelectedItem = selGmd;
                                }, true);
                        }
                        else if (combinedList is not null && combinedList.Any())
                        {
                            foreach (Tuple<int, int, string, int, bool> combinedItem in combinedList.OrderBy((o) => o.Item4).ThenBy((t) => t.Item3).Distinct())
                            {
                                if (combinedItem.Item5)
                                {
                                    poiItem poi = poiItemList.FirstOrDefault((f) => f.onrAsInt.Equals(combinedItem.Item1));
                                    if (poi is not null)
                                    {
                                        SetGemeindename(gmdFilter, poi);
                                        Items.Add(poi);
                                    }
                                }
                                else
                                {
                                    routesListListItem route = routesItemList.FirstOrDefault((f) => f.onrAsInt.Equals(combinedItem.Item1));
                                    if (route is not null)
                                    {
                                        SetGemeindename(gmdFilter, route);
                                        Items.Add(route);
                                    }
                                }
                            }
                        }

                        // The type filter goes in row 1 when the ortname filter already took row
                        // 0, and in row 0 otherwise.
                        if (objFilter is not null)
                        {
                            View view;
                            TextLabel lblfilterRoutesTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            lblfilterRoutesTitle.VerticalOptions = LayoutOptions.Center;
                            lblfilterRoutesTitle.Text = AppResourceTexts.lblTyp;
                            g.Children.Add(lblfilterRoutesTitle, 0, gridInitalized ? 1 : 0);
                            ListBoxHelper.getListBox((int)ListBoxHelper.ListBoxSpecialEntrys.Undefined, objFilter, out view, out lvObjFilter, false, lblfilterRoutesTitle.Text, lblLayout: LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            g.Children.Add(view, 1, gridInitalized ? 1 : 0);

                            alRootLayout.Children.Add(lvObjFilter);
                            // With two rows, the minimum height is double the first row's. For
                            // example, a font size of 16 gives 24 for one row and 48 for both.
                            lblfilterRoutesTitle.MinimumHeightRequest = gridInitalized ? g.MinimumHeightRequest * 2 : lblfilterRoutesTitle.CustomFontSize * 1.5d;
                            g.MinimumHeightRequest = lblfilterRoutesTitle.MinimumHeightRequest;
                            gridInitalized = true;
                            // Same rebuild as the ortname handler, but the kinds kept follow the
                            // newly chosen value. The place restriction still comes from
                            // selFilterVal. No initial selection is set for this filter, so
                            // selFilterValObj stays AllActive until the user picks an entry.
                            lvObjFilter.ItemSelected += (s, e) =>
                            {
                                int selObjVal = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                                selFilterValObj = selObjVal;
                                Items.Clear();
                                if (combinedList is not null && combinedList.Any())
                                {
                                    foreach (Tuple<int, int, string, int, bool> combinedItem in combinedList.Where((w) => w.Item2.Equals(selFilterVal) || selFilterVal == (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive)
                                        .OrderBy((o) => o.Item4).ThenBy((t) => t.Item3).Distinct())
                                    {
                                        if (combinedItem.Item5)
                                        {
                                            if (selObjVal == (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive || selObjVal == 2)
                                            {
                                                poiItem poi = poiItemList.FirstOrDefault((f) => f.onrAsInt.Equals(combinedItem.Item1));
                                                if (poi is not null)
                                                {
                                                    SetGemeindename(gmdFilter, poi);
                                                    Items.Add(poi);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (selObjVal == (int)ListBoxHelper.ListBoxSpecialEntrys.AllActive || selObjVal == 1)
                                            {
                                                routesListListItem route = routesItemList.FirstOrDefault((f) => f.onrAsInt.Equals(combinedItem.Item1));
                                                if (route is not null)
                                                {
                                                    SetGemeindename(gmdFilter, route);
                                                    Items.Add(route);
                                                }
                                            }
                                        }
                                    }
                                }
                            };
                        }
                        // The filter grid is inserted above the list only if at least one filter
                        // was placed in it.
                        if (gridInitalized)
                            addViewBeforeList(sl);

                        // The map button appears only after a non-empty topic load. Its pins come
                        // from getOnMapClickData.
                        OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                    });
                }
            }
        }
    }
}
