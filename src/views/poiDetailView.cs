/*
 * Shows either a list of points of interest for a category (poiKat) or the detail page of one
 * point (poiItem); loadDetailData picks the mode from the runtime type of data.SourceItem. In list
 * mode it builds community and theme filters from the items, adds distances when a GPS position is
 * known, then builds the header, filter controls and a tappable list on the main thread, and list
 * taps go through DoSwitchContent. In detail mode it reloads the point by its number, may award
 * scavenger-hunt points in the local database, then builds the action bar, description, opening
 * hours, contact block, map and, if points were awarded, a congratulation popup. The filter fields
 * selFilterVal and selFilterValThema are written by the list filter handlers and read by
 * getOnMapClickData, so map pins follow the filter on screen. A set poiItem field makes the map
 * show that single point, and OnBackButtonPressed closes the filter list or the popup before
 * normal back navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    /// <summary>
    /// poiDetailView. Zeigt Listen und Detailansichten für Einträge die der POI (Points of Interest)-Liste abgelegt wurden
    /// </summary>
    public class poiDetailView : MasterDetailView
    {
        /// <summary>
        /// gpsLocation.
        /// </summary>
        private App.GpsLocation gpsLocation;

        /// <summary>
        /// Gewählter Gemeinde-Filter (0 = alle).
        /// </summary>
        private int selFilterVal;

        /// <summary>
        /// Gewählter Themen-Filter (0 = alle).
        /// </summary>
        private int selFilterValThema;

        /// <summary>
        /// Popup für Schnitzeljagdpunkte.
        /// </summary>
        private AbsoluteLayout overlayPopUp;

        /// <summary>
        /// Auswahlliste des Gemeinde-Filters.
        /// </summary>
        private ListView lvPoisFilter;

        /// <summary>
        /// The poiKat.
        /// </summary>
        private poiKat poiKat { get; set; }

        /// <summary>
        /// The poiItem.
        /// </summary>
        private poiItem poiItem { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Gem2Go.views.poiDetailView"/> class.
        /// </summary>
        public poiDetailView()
        { }

        /// <summary>
        /// Zurückbutton am Androggerät gedrückt
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            // Wurde der Gemeinde-Filter angezeigt
            if (lvPoisFilter != null && lvPoisFilter.IsVisible)
            {
                // Hiding the community list consumes the back press; returning true keeps the base
                // class from navigating away, so one press only closes the open list.
                lvPoisFilter.IsVisible = false;
                return true;
            }

            /// Wurden Zusatzinformationen ein Schnitzeljagdpunkt angezeigt
            if (overlayPopUp != null && overlayPopUp.IsVisible)
            {
                // Checked after the filter list, so if both are visible the first press closes the
                // filter list and a second press closes the popup.
                overlayPopUp.IsVisible = false;
                return true;
            }

            // Only when neither overlay is open does the press fall through to the normal back
            // handling.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Kartendaten für die Kartenansicht
        /// </summary>
        /// <returns>The on map click data.</returns>
        public override mapViewData getOnMapClickData()
        {
            // A fresh result object is built on each call; its Pins list is filled by one of the
            // two branches below.
            mapViewData MapData = new mapViewData();

            // A loaded detail item takes priority: in detail mode the map shows exactly that point
            // even if a category list was shown earlier on this instance.
            if (poiItem != null)
            {
                MapData.Pins = new List<mapViewDataPin>();
                // The single pin has no ClickActionData, so tapping it on the map opens nothing
                // further, unlike the list pins below.
                MapData.Pins.Add(new mapViewDataPin() { PinTitle = poiItem.Title, Latitude = poiItem.Latitude, Longitude = poiItem.Longitude, PinFoto = poiItem.foto, PinIcon = poiItem.mapIcon, PinIconDesc = poiItem.mapIconDesc });
            }
            else
            {
                // This branch relies on poiKat and its pois list set by loadDetailData in list
                // mode. Items without coordinates (NaN) or without bez are dropped, then the
                // community filter (0 = all) and the theme filter (0 = all, else a theme whose
                // katid converts to the chosen number) apply, the same rules as the list handlers.
                // Example: selFilterVal 0 and selFilterValThema 5 keep only items having a theme
                // with katid "5". Take(25) keeps at most the first 25 matches in list order.
                MapData.Pins = poiKat.pois
                    .Where(pi => { return !double.IsNaN(pi.Latitude) && !double.IsNaN(pi.Longitude) && !string.IsNullOrEmpty(pi.bez) && (pi.onrGnrAsInt == selFilterVal || selFilterVal == 0) && (selFilterValThema == 0 || pi.themen != null && pi.themen.Any(b => Convert.ToInt32(b.katid) == selFilterValThema)); })
                    .Select(pi => new mapViewDataPin()
                    {
                        PinTitle = pi.bez,
                        Latitude = pi.Latitude,
                        Longitude = pi.Longitude,
                        PinFoto = pi.foto,
                        PinDescription = pi.text,
                        PinIcon = pi.mapIcon,
                        PinIconDesc = pi.mapIconDesc,
                        ClickInfo = pi.text,
                        ClickActionData = new LoadContentEventArgs()
                        {
                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.PoiView,
                            SourceItemData = pi,
                            Target = LoadContentEventArgs.SwitchTarget.GenericView
                        }
                    }).Take(25).ToList();

                return MapData;
            }

            return MapData;
        }

        /// <summary>
        /// Wechsel in die Detailansicht des angetippten POI
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Tap-Ereignis der Liste.</param>
        protected override void DoSwitchContent(Object sender, EventArgs e)
        { 
            // Only tap events from the list are handled; any other event args pass without effect.
            if (e is ItemTappedEventArgs)
            {
                // The cast holds because the list's ItemsSource is always built from poiKat.pois,
                // so every tapped row is a poiItem.
                poiItem Item = (poiItem)((ItemTappedEventArgs)e).Item;
                // The default target opens the tapped point in the generic view, carrying the item
                // itself as SourceItemData.
                LoadContentEventArgs eNew = new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.PoiView, SourceItemData = Item };

                // A POI whose cross-reference type is "GELBESEITE" opens its yellow-pages entry
                // (WebDetail) instead of PoiView. Every other type keeps PoiView.
                if (Item.querverweisobjekttyp == "GELBESEITE")
                    eNew.TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.WebDetail;

                // Raised with the possibly changed target function; the tapped row is cleared by
                // the list's own handler afterwards.
                OnSwitchContent(sender, eNew);
            }
        }

        /// <summary>
        /// Details laden
        /// </summary>
        /// <returns>The detail data.</returns>
        /// <param name="connection">Verbindungsdetail</param>
        /// <param name="data">Details d. aufzurufenden Funktion / Detailroutine</param>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // List mode. Data preparation runs on the calling thread; all view building is posted
            // to the main thread further down with Device.BeginInvokeOnMainThread.
            if (data.SourceItem is poiKat)
            {
                /// GPS Position ermitteln wenn die App als mobile Version laeuft.
                if (App.KioskGnr == 0 && App.CheckPermission(new App.AppPermission[]{ App.AppPermission.Location }, false, null))
                    gpsLocation = App.GetGpsLocation(false);

                ///
                /// POI-Kategorie wird angezeigt
                /// 
                poiKat = (poiKat)data.SourceItem;
                // These three stay null when there are no items, the additional filter is off, or
                // the app is not a shell; the UI code checks for null to skip the matching filter.
                List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
                TerminFilter filterThemaTyp = null;
                List<TerminFilter.FilterButton> filterButtonsThemaTyp = null;

                // Both filters are only derived from a non-empty list; an empty or null pois list
                // yields no filter UI at all.
                if (poiKat.pois != null && poiKat.pois.Count > 0)
                {
                    ///
                    /// Themenauswahl ermitteln (für Filter)
                    var allThemen = poiKat.pois.Where(w => w.themen != null).SelectMany(s => s.themen);
                    // The theme filter needs data.ShowAdditionalFilter and at least one theme on
                    // any item; SelectMany flattens the theme lists of all items into one
                    // sequence.
                    if (data.ShowAdditionalFilter && allThemen != null && allThemen.Count() > 0)
                    {
                        // Grouping on katid and bez together makes one button per distinct pair,
                        // ordered by bez; the same katid with two different names would give two
                        // buttons with the same value.
                        var clusterThemen = allThemen.GroupBy(x => new
                        {
                            x.katid, x.bez
                        }).OrderBy(o => o.Key.bez);

                        if (clusterThemen != null && clusterThemen.Count() > 0)
                        {
                            filterThemaTyp = new TerminFilter();
                            filterButtonsThemaTyp = new List<TerminFilter.FilterButton>();
                            // The leading "all" button carries value 0, which is the value the
                            // filters treat as "no theme restriction".
                            filterButtonsThemaTyp.Add(new TerminFilter.FilterButton(AppResourceTexts.lblAlle.ToString(), 0));

                            // Button values use Convert.ToInt32 on katid, the same conversion the
                            // filter predicates use, so a selected button matches the items'
                            // themes.
                            foreach (var grp in clusterThemen)
                                filterButtonsThemaTyp.Add(new TerminFilter.FilterButton(grp.Key.bez, Convert.ToInt32(grp.Key.katid)));
                        }
                    }

                    /// Gemeindeauswahl ermitteln (für Filter)
                    if (App.IsShell(connection.Gnr))
                    {
                        // In shell mode items are grouped by community number and place name,
                        // ordered by name, giving one entry per distinct pair.
                        var proposedfilters = poiKat.pois.GroupBy(x => new
                        {
                            x.onrGnrAsInt, x.ortname
                        }).OrderBy(o => o.Key.ortname);

                        if (proposedfilters != null && proposedfilters.Count() > 0)
                        {
                            // The list always starts with an "all" entry of value 0, so its count
                            // is one plus the number of distinct communities.
                            gmdFilter = new List<ListBoxHelper.ListBoxEntry>();
                            gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = 0, Text = AppResourceTexts.lblAlle }); 

                            foreach (var grp in proposedfilters)
                                gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = grp.Key.onrGnrAsInt, Text = grp.Key.ortname });
                        }
                    }
                }

                ///
                /// Entfernungsberechnung
                if (poiKat.pois != null)
                {
                    // Distances are written into the items themselves, so the later list rows can
                    // bind to them.
                    foreach (poiItem item in poiKat.pois)
                    {
                        // Without a GPS position, or for items without coordinates, Distance is
                        // left as it was and no community name is set here.
                        if (gpsLocation != null && !double.IsNaN(item.Latitude) && !double.IsNaN(item.Longitude))
                        {
                            // The community name is set only for items that also get a distance;
                            // it receives gmdFilter, which is null outside shell mode.
                            SetGemeindename(gmdFilter, item);
                            // The label text is followed by the value rounded to one decimal; a
                            // computed 3.456 becomes "~3.5km".
                            item.Distance = string.Format(AppResourceTexts.lblDistance + " ~{0:F1}km", gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, item.Latitude, item.Longitude));
                        }
                    }
                }

                // Everything below creates Xamarin views, which must happen on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ///
                    /// POI-Liste Header-Block

                    // Overlay Layaut in das die Blöcke kommen
                    AbsoluteLayout ContentHeaderOverlayLayout = new AbsoluteLayout();

                    // Headerblock im Block 
                    TextLabel lblHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListHeader);
                    // X is an absolute left spacing, Y is 0.5 of the height because only Y is
                    // flagged proportional, so the header label sits vertically centred.
                    AbsoluteLayout.SetLayoutBounds(lblHeader, new Rectangle(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(lblHeader, AbsoluteLayoutFlags.YProportional);
                    ContentHeaderOverlayLayout.Children.Add(lblHeader);

                    // The header block is added before its text is set; the label is the same
                    // object, so the title still appears.
                    addContainer(ContainerType.FullWidth, ContentHeaderOverlayLayout);
                    lblHeader.Text = poiKat.Title;

                    ///
                    /// POI-Items
                    ///

                    // ListView mit POINTS OFI INTEREST
                    ListViewCustomSeparator lvPois = new ListViewCustomSeparator();
                    // Clearing SelectedItem after the switch removes the highlight and lets the
                    // same row be tapped again.
                    lvPois.ItemTapped += (object sender, ItemTappedEventArgs e) =>
                    {
                        DoSwitchContent(sender, e);
                        lvPois.SelectedItem = null;
                    };
                    // A fixed row height is set because the iOS height below is computed as
                    // RowHeight times item count.
                    lvPois.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                    // The template is created after the distances were computed, which matters
                    // because the template only adds a distance label when the first item already
                    // has one.
                    lvPois.ItemTemplate = getPoiItemTemplateItem();

                    // Row of the community filter: column 0 takes its label at natural width,
                    // column 1 the list box in the remaining space.
                    Grid gSub = new Grid { BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction), Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
                    gSub.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    gSub.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                    // Wrapper for the community filter row; it only becomes a page block when that
                    // filter is shown.
                    StackLayout slList = new StackLayout { BackgroundColor = Color.White, Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };

                    // Single-column host for the horizontally scrolling theme buttons.
                    Grid gGmdLbl = new Grid {
                        ColumnDefinitions = new ColumnDefinitionCollection { 
                            new ColumnDefinition { Width = GridLength.Star },
                        },
                        ColumnSpacing = 0
                    };
                    // gSub is placed in slList even when no community filter follows; slList is
                    // then simply never added to the page.
                    slList.Children.Add(gSub);

                    // Filterauswahl
                    if (gmdFilter != null && gmdFilter.Count > 2)
                    {
                        // The community filter appears only with more than two entries, i.e. "all"
                        // plus at least two communities; with one community it would offer no real
                        // choice.
                        TextLabel lblGmdt = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                        lblGmdt.VerticalOptions = LayoutOptions.Center;
                        lblGmdt.Text = AppResourceTexts.lblGemeinde;
                        gSub.Children.Add(lblGmdt, 0, 0);

                        View lbGmd;
                        // getListBox returns the visible box through lbGmd and the selectable list
                        // through lvPoisFilter; the latter is kept in the field so the back button
                        // can hide it.
                        ListBoxHelper.getListBox(-1, gmdFilter, out lbGmd, out lvPoisFilter, false, lblGmdt.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                        gSub.Children.Add(lbGmd, 1, 0);

                        // The selection list goes into the root layout, not into the block, so it
                        // can cover the page when opened.
                        alRootLayout.Children.Add(lvPoisFilter);

                        addContainer(ContainerType.FullWidth, slList);

                        gSub.MinimumHeightRequest = lblGmdt.CustomFontSize;

                        // Each selection sets selFilterVal, stores it per community number in the
                        // settings, and rebuilds the list with both the community and the current
                        // theme filter.
                        lvPoisFilter.ItemSelected += (object s, SelectedItemChangedEventArgs e) =>
                        {
                            int selValue = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                            selFilterVal = selValue;
                            // Stored under connection.Gnr, this value is read back below to
                            // preselect the same community the next time this category is opened.
                            SqlDatabase.setSetting<int>(connection.Gnr, userSetting.SettingType.CalledFormGmdFilterValue, selValue);
                            // Where is lazy: the predicate runs when the list enumerates the
                            // source and again for pois.Count() on iOS.
                            IEnumerable<poiItem> pois = poiKat.pois.Where(pi => { return (pi.onrGnrAsInt == selFilterVal || selFilterVal == 0) && (selFilterValThema == 0 || (pi.themen != null && pi.themen.Any(b => Convert.ToInt32(b.katid) == selFilterValThema))); });
                            lvPois.ItemsSource = pois;

                            if (Device.RuntimePlatform == Device.iOS)
                                lvPois.HeightRequest = lvPois.RowHeight * pois.Count(); //Bugfix weil auf iOS der Listview das Layout nicht anpasst.
                        };
                    }

                    // Theme filter block, built only when buttons were derived above.
                    if (filterThemaTyp != null)
                    {
                        View vTyp;
                        // The third argument 0 preselects the "all" button, matching the initial
                        // selFilterValThema of 0.
                        filterThemaTyp.GetTerminFilter(filterButtonsThemaTyp, out vTyp, 0);
                        ScrollView sThemaTypView = new ScrollView();
                        sThemaTypView.HorizontalOptions = LayoutOptions.FillAndExpand;
                        sThemaTypView.Orientation = ScrollOrientation.Horizontal;

                        StackLayout slThemaTyp = new StackLayout{ Padding = new Thickness(0,0,0,0), HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal};
                        slThemaTyp.Children.Add(vTyp);

                        gGmdLbl.Children.Add(sThemaTypView, 0, 0);

                        addContainer(ContainerType.FullWidth, gGmdLbl);

                        // The scroll view's content is assigned in a later main-thread pass, after
                        // the current layout code has run, through a background task that posts
                        // back to the UI thread.
                        Task.Run(() =>
                        {
                            Device.BeginInvokeOnMainThread(() => { sThemaTypView.Content = slThemaTyp; });
                        });

                        // The host grid asks for at least twice the button view's minimum height.
                        gGmdLbl.MinimumHeightRequest = vTyp.MinimumHeightRequest * 2;

                        // A theme change stores the chosen value and refilters with the current
                        // community value as well, so both filters combine.
                        filterThemaTyp.FilterChanged += (s, e) =>
                        {
                            selFilterValThema = (int)filterThemaTyp.SelectedValue;
                            // The conditional expression is the same test as the community
                            // handler: items outside the chosen community yield false, others pass
                            // the theme test.
                            IEnumerable<poiItem> pois = poiKat.pois.Where(pi => { return pi.onrGnrAsInt == selFilterVal || selFilterVal == 0 ? selFilterValThema == 0 || (pi.themen != null && pi.themen.Any(b => Convert.ToInt32(b.katid) == selFilterValThema)) : false; });
                            lvPois.ItemsSource = pois;

                            if (Device.RuntimePlatform == Device.iOS)
                                lvPois.HeightRequest = lvPois.RowHeight * pois.Count(); //Bugfix weil auf iOS der Listview das Layout nicht anpasst.
                        };
                    }

                    // The list starts unfiltered; AsEnumerable returns its source as is, so a null
                    // pois list gives null here, which the iOS line checks.
                    IEnumerable<poiItem> poisShow = poiKat.pois.AsEnumerable();

                    lvPois.ItemsSource = poisShow;

                    if (Device.RuntimePlatform == Device.iOS)
                        lvPois.HeightRequest = lvPois.RowHeight * (poisShow != null ? poisShow.Count() : 0); //Bugfix weil auf iOS der Listview das Layout nicht anpasst.
                    
                    // Vorbelegung des Filters
                    if(gmdFilter != null && gmdFilter.Count > 2)
                    {
                        // Default 0 means "nothing saved yet", which falls through to the first
                        // entry.
                        int lastUsedGnr = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.CalledFormGmdFilterValue, 0);
                        ListBoxHelper.ListBoxEntry setLbItem = null;

                        // The saved community is only used if it is still present in this
                        // category's list; otherwise the lookup is skipped.
                        if (lastUsedGnr > 0 && gmdFilter.Any(a => { return (int)a.Value == lastUsedGnr; }))
                            setLbItem = ((List<ListBoxHelper.ListBoxEntry>)this.lvPoisFilter.ItemsSource).FirstOrDefault(x => { return (int)x.Value == lastUsedGnr; });
                        
                        // Fallback is the first entry, the "all" entry with value 0.
                        if(setLbItem == null)
                            setLbItem = ((List<ListBoxHelper.ListBoxEntry>)this.lvPoisFilter.ItemsSource).FirstOrDefault();

                        // Changing SelectedItem raises ItemSelected, so the handler above runs and
                        // applies the saved filter to the list and the field read by the map.
                        this.lvPoisFilter.SelectedItem = setLbItem;
                    }

                    ///
                    /// POI-Items
                    StackLayout slPois = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, 0, 0) };
                    // The list fills the remaining height of its block, which is placed as the
                    // list part of the detail page.
                    lvPois.VerticalOptions = LayoutOptions.FillAndExpand;  
                    slPois.Children.Add(lvPois);
                    addContainer(ContainerType.ListOnDetail, slPois);

                    // Option Kartenansicht in die Menuleiste unten
                    OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                });
            }
            else if (data.SourceItem is poiItem)
            {
                // Detail mode. The point is requested again by its number (detailonr); .Result
                // waits on the task, blocking the calling thread until the reply arrives.
                List<jsonPoiListItem> PoiListData = connection.getDataList<jsonPoiListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("detailonr", ((poiItem)data.SourceItem).onrAsInt.ToString())).Result;

                // Only the first returned record is used; an empty or null reply falls back to the
                // passed item as it is.
                if (PoiListData != null && PoiListData.Count > 0)
                {
                    poiItem = new poiItem();
                    // A fresh poiItem is filled from the record, so fields like ratings or opening
                    // hours come from the server reply, not from the list entry.
                    poiItem.loadFromJson(connection.Gnr, false, PoiListData[0]);

                    // The list entry's map icon wins over the reloaded one whenever the list entry
                    // has one.
                    if (((poiItem)data.SourceItem) != null && !String.IsNullOrEmpty(((poiItem)data.SourceItem).mapIcon))
                        poiItem.mapIcon = ((poiItem)data.SourceItem).mapIcon;
                }
                else 
                    poiItem = (poiItem)data.SourceItem;

                // Both stay null unless a hunt point is awarded or a QR navigation tile exists; a
                // null alert item means no popup is shown.
                var sqlSchnitzelAlertItem = default(schnitzeljagdUserPunkteItem);
                var sqlMenuItem = default(menuItem);

                // Scavenger-hunt handling runs only for loads flagged as part of a hunt.
                if (data.Schnitzeljagd)
                {
                    // The local point list is read for the point's community and the stored hunt
                    // email and phone number.
                    var sqlSchnitzelList = SqlDatabase.SchnitzelJagdList(poiItem.Gnr, SqlDatabase.getSetting<string>(0, userSetting.SettingType.setSchnitzeljagdEmail, ""), SqlDatabase.getSetting<string>(0, userSetting.SettingType.setSchnitzeljagdHandyNummer, ""));
                    // Only active entries for this point that were not yet sent count; an entry
                    // once marked sent below is never matched again.
                    if (sqlSchnitzelList != null && sqlSchnitzelList.Any(a => a.aktiv && !a.sent && a.poiOnr == poiItem.onrAsInt))
                    {
                        foreach (schnitzeljagdUserPunkteItem item in sqlSchnitzelList.Where(a => a.aktiv && !a.sent && a.poiOnr == poiItem.onrAsInt))
                        {
                            // Plain points always fire; quiz points fire only when a sender number
                            // is given (SenderOnr > 0). Example: isQuiz true and SenderOnr 0
                            // leaves the entry untouched.
                            if ( !item.isQuiz || (item.isQuiz && data.SenderOnr > 0)) //Nur bei einem Schnitzelpunkt oder der richtigen Quizantwort löst es diesen einen Alert aus
                            {
                                // The user gets the full points of the entry, and the entry is
                                // marked solved and sent; if several entries qualify, the last one
                                // becomes the popup's item.
                                item.userpunkte = item.punkte;
                                item.quizSolved = true;
                                item.sent = true;
                                sqlSchnitzelAlertItem = item;

                                // The hit is reported to the server with the logged-in email and
                                // the stored phone number.
                                connection.setSchnitzelJagdGeraetePoi(sqlSchnitzelAlertItem.poiOnr, SqlDatabase.getSetting<string>(0, userSetting.SettingType.LoggedInEmail, ""), SqlDatabase.getSetting<string>(0, userSetting.SettingType.setSchnitzeljagdHandyNummer, ""));
                                if (!string.IsNullOrEmpty(item.instanceId))
                                    connection.setBeaconDiscovered(item.instanceId, float.MinValue, true);

                                // Storing the changed entry keeps the award from repeating on the
                                // next visit to this point.
                                SqlDatabase.SchnitzelJagdUpdate(item);
                            }
                        }

                        /// Jetzt ist etwas nicht richtig bearbeitet worden - daher muss die aktuell letzte Betrachtung noch einmal geladen werden. sqlSchnitzelCurrent wird überschreiben weil auch Sicherheitspunkte bearbeitet sein könnten!
                        if (data.SenderOnr > 0)
                        {
                            // The list is read again, this time for the connection's community, so
                            // changes made above are included.
                            sqlSchnitzelList = SqlDatabase.SchnitzelJagdList(connection.Gnr, SqlDatabase.getSetting<string>(0, userSetting.SettingType.setSchnitzeljagdEmail, ""), SqlDatabase.getSetting<string>(0, userSetting.SettingType.setSchnitzeljagdHandyNummer, ""));
                            // Open entries of the sender, ordered by their sequence (reihung); the
                            // first one is the next point to visit.
                            sqlSchnitzelList = sqlSchnitzelList.Where(w => w.onrAsInt == data.SenderOnr && !w.quizSolved).OrderBy(o => o.reihung).ToList();

                            if (sqlSchnitzelList != null && sqlSchnitzelList.Any())
                                App.nextPoi = sqlSchnitzelList.FirstOrDefault().poiOnr;
                            else
                            {
                                // With no open entry left the hunt ends; int.MinValue marks "no
                                // next point" and selects the finished text in the popup.
                                App.StopSchnitzelJagdTask();
                                App.nextPoi = int.MinValue;
                            }
                        }

                        // The QR navigation tile is looked up only in hunt mode; without it
                        // sqlMenuItem stays null.
                        var kachelDataList = SqlDatabase.gemeindeKachelGetList(connection.Gnr);
                        if (kachelDataList != null)
                        {
                            // Any and FirstOrDefault use the same predicate, so the result is the
                            // first matching tile.
                            if (kachelDataList.Any(a => a.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.ACO_QR_OPEN_NAVIGATION))
                                sqlMenuItem = kachelDataList.FirstOrDefault(f => f.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.ACO_QR_OPEN_NAVIGATION);
                        }
                    }
                }

                // The detail page is built on the UI thread from the poiItem field set above.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ///
                    /// POI-Detailansicht zeigen
                    bool additional = false;

                    /* ----- Schaltflächen für "Schnellkontakt" ----- */
                    if (sqlSchnitzelAlertItem != null && sqlSchnitzelAlertItem.isQuiz)
                        addActionBarItem(ActionType.NextSnPoi, sqlSchnitzelAlertItem, string.Concat(AppResourceTexts.lblZumQuiz));

                    // With ratings the button text is the rating, a "|" and the label, e.g. a
                    // RatingValue shown as 4.5 gives "4.5|" followed by lblBewerten; with an empty
                    // ratings list only the label is shown.
                    if (poiItem.ratings != null)
                        addActionBarItem(ActionType.Review, poiItem, string.Format("{0}{1}", poiItem.ratings.Count > 0 ? poiItem.RatingValue + "|" : "", AppResourceTexts.lblBewerten));

                    if (!String.IsNullOrEmpty(poiItem.tel))
                        addActionBarItem(ActionType.Telefon, new ContactData() { Telefon1 = poiItem.tel, Nachname = poiItem.bez });

                    if (!String.IsNullOrEmpty(poiItem.mail))
                        addActionBarItem(ActionType.Mail, new ContactData() { EMail = poiItem.mail, Nachname = poiItem.bez });

                    if (!String.IsNullOrEmpty(poiItem.web))
                        addActionBarItem(ActionType.Web, poiItem.web);

                    // The contact action is added unconditionally, with whatever address and
                    // contact fields the point has.
                    addActionBarItem(ActionType.Contact, new ContactData() { Nachname = poiItem.bez, Telefon1 = poiItem.tel, Strasse = poiItem.strasse, Hausnummer = poiItem.hnr, Plz = poiItem.plz, Ort = poiItem.ort, EMail = poiItem.mail, Web = poiItem.web });

                    // Hotspot Header
                    LoadStartElements(poiItem.Image, poiItem.Title, coloredBackground: !(hasActionBarItems()));

                    // The actions grid is added after the header so the quick-contact buttons sit
                    // below it.
                    addActionsGrid();

                    /* ----- Beschreibung Kategorie ----- */
                    if (!string.IsNullOrEmpty(poiItem.text))
                    {
                        // A separator line is placed only between blocks: additional is false
                        // until the first block was added.
                        if (additional)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());

                        additional = true;

                        // The description is rendered as HTML.
                        WebViewRender htmlText = new WebViewRender { HtmlBodyContent = poiItem.text };
                        addContainer(ContainerType.FullWidth, htmlText);
                    }

                    /* ----- Informationen ----- */

                    if (!string.IsNullOrEmpty(poiItem.Oeffnungszeiten) || poiItem.Oeffnungsstatus != Oeffnungsstatus.NA)
                    {
                        // The opening-hours block appears with a text or with a known status
                        // (anything but NA).
                        if (additional)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());

                        additional = true;

                        // Öffnungszeit-Headerleiste
                        TextLabel lblHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        // The block header shows the opening-hours heading text of the point.
                        lblHeader.Text = poiItem.Oeffnungszeitenue;

                        addContainer(ContainerType.Content, lblHeader);

                        // Öffnungszeit-Inhalt
                        switch (poiItem.Oeffnungsstatus)
                        {
                            // A known state adds a coloured line: green for open, red for closed;
                            // NA or other values add nothing here.
                            case Oeffnungsstatus.Open:
                                lblHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lblHeader.Text = AppResourceTexts.lblNowOpen;
                                lblHeader.TextColor = Color.Green;
                                addContainer(ContainerType.Content, lblHeader);
                                break;
                            case Oeffnungsstatus.Closed:
                                lblHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lblHeader.Text = AppResourceTexts.lblNowClosed;
                                lblHeader.TextColor = Color.Red;
                                addContainer(ContainerType.Content, lblHeader);
                                break;
                        }

                        // The opening-hours text itself is HTML and shown only if present.
                        if (!string.IsNullOrEmpty(poiItem.Oeffnungszeiten))
                        {
                            WebViewRender htmlText = new WebViewRender { HtmlBodyContent = poiItem.Oeffnungszeiten };
                            addContainer(ContainerType.FullWidth, htmlText);
                        }
                    }

                    // Adressinformationen
                    StackLayout contactList = addContactBlock(AppResourceTexts.contactContact, new ContactBlockData()
                    {
                        Bezeichnung = poiItem.bez,
                        Plz = poiItem.plz,
                        Ort = poiItem.ort,
                        Strasse = poiItem.strasse,
                        Hausnummer = poiItem.hnr,
                        Telefon1 = poiItem.tel,
                        EMail = poiItem.mail,
                        Web = poiItem.web
                    });

                    // When addContactBlock returns a block it is always preceded by a line,
                    // independent of the additional flag, and it does not set that flag.
                    if (contactList != null)
                    {
                        addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        addContainer(ContainerType.Content, contactList);
                    }

                    /* ----- Kartenansicht ----- */
                    if (!string.IsNullOrEmpty(poiItem.bez) && !double.IsNaN(poiItem.Latitude) && !double.IsNaN(poiItem.Longitude))
                    {
                        // The map needs a name and both coordinates; without them no map section
                        // and no map button are added.
                        if (additional)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());

                        additional = true;
                        /// Wurde im Vordergrund ein Beschreibungstext mitgesendet?
                        if (!string.IsNullOrEmpty(poiItem.VorHtml))
                        {
                            // Optional HTML text shown above the map.
                            WebViewRender htmlText = new WebViewRender { HtmlBodyContent = poiItem.VorHtml };
                            // Only in kiosk mode (KioskGnr > 0) are links in this text made
                            // clickable and routed through the handler below.
                            if (App.KioskGnr > 0)
                            {
                                htmlText.AllowLinkKlick = true;
                                htmlText.OnNavigateTo += (object s, Uri u) => {
                                    string uri = u.ToString();
                                    // An http link containing "wegfinder" opens in the app as a
                                    // Hyperlink view and the handler returns true.
                                    if(uri.StartsWith("http") && uri.Contains("wegfinder"))
                                    {
                                        /// Nur in der Kioskvariante beachten, ansonsten (iOS/Android) übergehen und im Standardbrowser öffnen lassen.
                                        OnSwitchContent(this, new LoadContentEventArgs{ 
                                            SourceItemData = new htmlLinkItem(){ Url = uri },
                                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Hyperlink,
                                            Target = LoadContentEventArgs.SwitchTarget.GenericView
                                        });
                                        return true;
                                    }

                                    // Every other URL returns true as well, except "about:blank",
                                    // which returns false.
                                    return (uri != "about:blank");
                                };
                            }

                            addContainer(ContainerType.FullWidth, htmlText);
                        }

                        // The embedded map shows one pin for this point, with the community number
                        // and this view passed along.
                        addContainer(ContainerType.Content, ViewContainer.GetMap(new mapViewDataPin()
                        {
                            Latitude = poiItem.Latitude,
                            Longitude = poiItem.Longitude,
                            PinTitle = poiItem.Title,
                            PinFoto = poiItem.foto,
                            PinIcon = poiItem.mapIcon,
                            PinIconDesc = poiItem.mapIconDesc
                        }, connection.Gnr, this));

                        // Enables the map button in the bottom bar, which leads to
                        // getOnMapClickData and the single pin built there.
                        OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                    }

                    /// Achtung! Die Routine muss zum Ende aufgerufen werden, weil die addContainer etc. auf Detailseiten mit
                    /// Roboto-Schriftarten nicht korrekt eingerastet wird. 
                    if (sqlSchnitzelAlertItem != null)
                    {
                        // Plain points get no text; quiz points get the finished text when no next
                        // point is left (nextPoi is int.MinValue), otherwise the next-point text.
                        string quiAnttxt = "";
                        if (sqlSchnitzelAlertItem.isQuiz)
                        {
                            if (App.nextPoi ==int.MinValue)
                                quiAnttxt = AppResourceTexts.lblFinishedQuiz;
                            else
                                quiAnttxt = AppResourceTexts.lblNextPoint;
                        }
                        CreatePopupPanel(AppResourceTexts.lblGratulation, sqlSchnitzelAlertItem, quiAnttxt, sqlMenuItem);
                    }
                });
            }
        }

        /// <summary>
        /// POIs-Datenvorlage
        /// </summary>
        /// <returns>The poi item template item.</returns>
        protected DataTemplate getPoiItemTemplateItem()
        {
            // The factory runs once per created cell; every value is bound to the row's poiItem,
            // except the decision about the distance label, which is taken from the current
            // poiKat.
            return new DataTemplate(() =>
            {
                // Three columns: the image at list-image width, the text in the remaining space,
                // and a fixed-width column for icons.
                Grid gRow = new Grid { ColumnDefinitions = new ColumnDefinitionCollection { 
                        new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) }, 
                        new ColumnDefinition { Width = GridLength.Star }, 
                        new ColumnDefinition { Width = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) } 
                    }
                };

                var sourceImage = new AbsoluteLayout();

                CircledImage img = new CircledImage();
                LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);
                // Image URL and both colours of the circle come from the item, so each row is
                // tinted by its Farbe.
                img.SetBinding(CachedImage.CacheUrlSource, "Image", BindingMode.OneWay);
                img.SetBinding(CircledImage.BorderColorProperty, "Farbe", BindingMode.OneWay);
                img.SetBinding(CircledImage.FillColorProperty, "Farbe", BindingMode.OneWay);
                AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.YProportional);

                sourceImage.Children.Add(img);
                gRow.Children.Add(sourceImage,0,0);

                StackLayout slRow = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                // Whenever the bound title changes, the image's alt text becomes sprbildfor, a
                // space and the title, e.g. a title "Museum" appends " Museum".
                lblTitle.PropertyChanged += (object sender, PropertyChangedEventArgs ev) => {
                    if (ev.PropertyName == Label.TextProperty.PropertyName)
                        img.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text;
                };

                // The binding is set after the handler is attached, so the first bound title
                // already updates the alt text.
                lblTitle.SetBinding(Label.TextProperty, "Title");
                lblTitle.VerticalOptions = LayoutOptions.Center;
                slRow.Children.Add(lblTitle);

                Grid gListSubRow = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                StackLayout slRating = new StackLayout { Orientation = StackOrientation.Horizontal };

                TextLabel lblRating = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                // Rating value and star are shown only for items with ratings.
                lblRating.SetBinding(Label.TextProperty, "RatingValue");
                lblRating.SetBinding(Label.IsVisibleProperty, "HasRatings");

                TextLabel lblRatingIcon = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFontAwesomeSolidSubList);
                lblRatingIcon.TextColor = Color.FromRgb(255, 195, 0);
                lblRatingIcon.Text = FontAwesome.FAStar;
                lblRatingIcon.SetBinding(Label.IsVisibleProperty, "HasRatings");

                slRating.Children.Add(lblRating);
                slRating.Children.Add(lblRatingIcon);

                // Decided once per cell from the first item: if it has a distance, every row gets
                // a distance label; items without distance then show an empty label.
                if (poiKat != null && poiKat.pois != null && poiKat.pois.Any() && !string.IsNullOrEmpty(poiKat.pois[0].Distance))
                {
                    TextLabel lblDist = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                    lblDist.SetBinding(Label.TextProperty, "Distance");
                    slRating.Children.Add(lblDist);
                }

                gListSubRow.Children.Add(slRating,0, 0);

                TextLabel lblOpen = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                lblOpen.SetBinding(Label.TextColorProperty, "OpenColor");
                lblOpen.SetBinding(Label.TextProperty, "Oeffnungstext");
                lblOpen.HorizontalTextAlignment = TextAlignment.End;

                // The whole rating/opening row is hidden for items whose SubVisible is false.
                gListSubRow.SetBinding(Grid.IsVisibleProperty, "SubVisible");
                gListSubRow.Children.Add(lblOpen, 1, 0);
                slRow.Children.Add(gListSubRow);

                TextLabel lblGemeinde = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItemItalic);
                lblGemeinde.FontAttributes = FontAttributes.Italic;
                // The italic line shows the community name, visible only when GemeindeNameVisible
                // is true.
                lblGemeinde.SetBinding(Label.TextProperty, "GemeindeName");
                lblGemeinde.SetBinding(Grid.IsVisibleProperty, "GemeindeNameVisible");
                slRow.Children.Add(lblGemeinde);

                gRow.Children.Add(slRow,1, 0);

                // Each row is wrapped in a ViewCell, the cell type the ListView expects from the
                // template.
                return new ViewCell
                {
                    View = gRow
                };
            });
        }

        /// <summary>
        /// Each call builds a new overlay, stores it in overlayPopUp (used by the back button and
        /// the close tap) and adds it to the root layout on top of the page.
        /// </summary>
        private
        void CreatePopupPanel(string HeaderText, schnitzeljagdUserPunkteItem alertItem, string AwardText, menuItem sqlMenuItem)
        {
            overlayPopUp = new AbsoluteLayout();
            // Proportional bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All make the overlay cover
            // the whole root layout.
            AbsoluteLayout.SetLayoutBounds(overlayPopUp, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(overlayPopUp, AbsoluteLayoutFlags.All);

            var overlayTapped = new TapGestureRecognizer();
            // Closing only hides the overlay; it stays in the root layout.
            overlayTapped.Tapped += (s, e) => {
                overlayPopUp.IsVisible = false;
            };

            // semi-transparenter Hintergrund
            AbsoluteLayout backgroundLayout = new AbsoluteLayout();
            // A black layer at 50% opacity dims the page behind the popup.
            backgroundLayout.BackgroundColor = Color.Black;
            AbsoluteLayout.SetLayoutBounds(backgroundLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(backgroundLayout, AbsoluteLayoutFlags.All);
            backgroundLayout.Opacity = 0.5;

            StackLayout contentLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            };
            // Only the position is proportional, centring the box; the width is absolute, 80% of
            // the container width, e.g. 400 gives 320.
            AbsoluteLayout.SetLayoutBounds(contentLayout, new Rectangle(0.5, 0.5, LayoutSettings.appContainerWidth * 0.8, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(contentLayout, AbsoluteLayoutFlags.PositionProportional);

            // Darstellung des Headers der POPUPBoxes
            Grid gridHeader = new Grid
            {
                BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
                HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailHeader),
                Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
            };
            // The title takes its natural width and the close button fills the rest, aligned to
            // the end.
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridHeader.ColumnDefinitions.Add(new ColumnDefinition());

            //Label für den Header links
            TextLabel headerLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
            headerLabel.VerticalOptions = LayoutOptions.Center;
            headerLabel.HorizontalOptions = LayoutOptions.Start;
            headerLabel.Text = HeaderText;
            gridHeader.Children.Add(headerLabel, 0, 0);

            //Icon im Header rechts mit einem Schließen-Tap-Event
            ActionImage closeButton = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FATimes, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightActionClose);
            // The close icon uses a fixed circle of 35 and a font size of 32.
            closeButton.CircleSize = 35;
            closeButton.CustomFontSize = 32;
            // The close button shares the overlay's tap recognizer, so tapping it hides the popup.
            closeButton.GestureRecognizers.Add(overlayTapped);
            closeButton.AltText = AppResourceTexts.sprclosewindow;
            AbsoluteLayout.SetLayoutBounds(closeButton, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(closeButton, AbsoluteLayoutFlags.PositionProportional);
            closeButton.VerticalOptions = LayoutOptions.Center;
            closeButton.HorizontalOptions = LayoutOptions.End;
            gridHeader.Children.Add(closeButton, 1, 0);

            //Layout für das Bild und den Text
            var contentData = new StackLayout
            {
                Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)),
                Orientation = StackOrientation.Horizontal,
                WidthRequest = LayoutSettings.appContainerWidth * 0.8
            };

            //Bild
            var gBild = new StackLayout
            {
                WidthRequest = LayoutSettings.appContainerWidth * 0.35,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // The award image is loaded from a file whose path differs per platform; the third
            // variant uses an Assets/ path.
            TaggedImage imageBild = new TaggedImage()
            {
                Source = ImageSource.FromFile(DeviceExtensions.OnPlatform("hotButtonsAward.png", "hotButtonsAward.png", "Assets/hotButtonsAward.png")),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };

            gBild.Children.Add(imageBild);
            contentData.Children.Add(gBild);

            //Einblendung der erhaltenen Punkte
            TextLabel labelPunkte = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
            // Singular label for exactly one point, plural otherwise, e.g. 5 gives "5 " plus
            // lblPunkte; zero or fewer points give an empty text.
            labelPunkte.Text = alertItem.userpunkte > 0 ? string.Format("{0} {1}", alertItem.userpunkte, (alertItem.userpunkte == 1 ? AppResourceTexts.lblPunkt : AppResourceTexts.lblPunkte)) : "";
            labelPunkte.HorizontalOptions = LayoutOptions.Center;

            //Einblendung des Rewards-Informationen
            TextLabel labelTitel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
            labelTitel.Text = AwardText;
            labelTitel.HorizontalOptions = LayoutOptions.Center;

            //Pfeil nach rechts zum Quiz bzw. zum QR-Scanner
            ActionImage weiterPixel = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAAngleRight, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularActionRight);
            weiterPixel.CircleSize = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailHeader);
            weiterPixel.AltText = AppResourceTexts.sprbtnmehr;
            weiterPixel.HorizontalOptions = LayoutOptions.End;
            TapGestureRecognizer weiterTap = new TapGestureRecognizer();
            // The arrow hides the popup, then opens the next quiz for quiz points, or the QR
            // navigation with the tile found earlier for plain points; that tile is null when none
            // exists.
            weiterTap.Tapped += (s, e) =>
            {
                overlayPopUp.IsVisible = false;

                if (alertItem.isQuiz)
                    OnSwitchContent(s, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.SchnitzelJagdPoiGoTo, SourceItemData = alertItem });
                else
                    OnSwitchContent(s, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.ACO_QR_OPEN_NAVIGATION, SourceItemData = sqlMenuItem });
            };
            // Only the arrow carries this recognizer; the rest of the content does not react to
            // taps.
            weiterPixel.GestureRecognizers.Add(weiterTap);

            StackLayout contentText = new StackLayout
            {
                WidthRequest = LayoutSettings.appContainerWidth * 0.65,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End
            };

            // Text column order: points, award text, then the arrow.
            contentText.Children.Add(labelPunkte);
            contentText.Children.Add(labelTitel);
            contentText.Children.Add(weiterPixel);

            contentData.Children.Add(contentText);

            // overlayPopUp hat insgesamt zwei Ebenen (backgroundLayout, contentLayout)
            overlayPopUp.Children.Add(backgroundLayout);

            // Header wird in contentLayout hinzugefügt
            contentLayout.Children.Add(gridHeader);
            // The image and text row sits in a scroll view, so it can scroll when it is taller
            // than the space left.
            ScrollView svBuildings = new ScrollView();
            svBuildings.Content = contentData;

            // contentLayoutLayout wird um Inhalt von gridLayout und svBuildengs erweitert
            contentLayout.Children.Add(svBuildings);

            // contentLayout dem overlayPopUp hinzufügen
            overlayPopUp.Children.Add(contentLayout);

            // overlayPopUp zum Root-Layout hinzufügen
            this.alRootLayout.Children.Add(overlayPopUp);
        }
    }
}
