/*
 * Shows the user's favourite municipalities and a search panel for adding more, in one of two
 * modes: a picture list for switching between favourites, or a managing list where a tap removes
 * one. Favourites live in the local SQL database and are joined with the shared list gemeinden,
 * newest use first. LoadListData loads gemeinden on a background task, then ReloadFavorites
 * rebuilds the bound collection on the main thread. Search input is debounced, filtered into
 * searchList and optionally ordered by GPS distance. Choosing a result stores a favourite, raises
 * OnGemeindeSwitch or OnFavoritesListChanged and reports the favourite count to the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;
using Newtonsoft.Json;


namespace Gem2Go.views
{
    public class FavoritenView : ViewContainer
    {
        #region Eigene Events

        /// <summary>
        /// Raised by OnResetAllPushes whenever the favourite list turns out empty, in
        /// ReloadFavorites and in the shell modes of LoadListData before all municipalities are
        /// added.
        /// </summary>
        public event ResetAllPushDelegate ResetAllPushes;
        public delegate void ResetAllPushDelegate(object sender, EventArgs e);

        /// <summary>
        /// Raises ResetAllPushes only when a handler is attached, so an unsubscribed view can still
        /// reach an empty favourite list.
        /// </summary>
        protected void OnResetAllPushes(Object sender, EventArgs e)
        {
            //Event werfen
            if (ResetAllPushes != null)
                ResetAllPushes(sender, e);
        }

        /// <summary>
        /// Signature of OnFavoritesListChanged, called with a null EventArgs by the parameterless
        /// ReloadFavorites.
        /// </summary>
        public delegate void FavoritesListChanged(Object sender, EventArgs e);
        /// <summary>
        /// A public delegate field rather than an event, so any holder can also replace or invoke
        /// it; it is only a notification and does not rebuild favoriteList itself.
        /// </summary>
        public FavoritesListChanged OnFavoritesListChanged;

        /// <summary>
        /// Handlers receive the municipality number, how to switch, an optional callback run once
        /// preparing is done (used to hide the busy indicator) and optional start parameters.
        /// </summary>
        public delegate void SwitchGemeinde(Int32 gnr, GemeindeSwitchMode switchMode, Action afterPrepare = null, App.AppStartParameter Params = null);
        /// <summary>
        /// Raised when a favourite or search result is chosen; some call sites check it for null
        /// first.
        /// </summary>
        public event SwitchGemeinde OnGemeindeSwitch;

        #endregion

        #region Klassen
        /// <summary>
        /// Payload for OnContentLoaded and for map pins. GnrToPrepare is a municipality number, -1
        /// when there is nothing to prepare, or 0 after the list failed to load; SwitchTo is true
        /// when exactly one real favourite exists.
        /// </summary>
        public class FavoriteViewContentLoadedEventArgs : EventArgs
        {
            public Int32 GnrToPrepare { get; set; }
            public bool SwitchTo { get; set; }
        }

        /// <summary>
        /// Row model of the search list; its property names are the binding paths used by the
        /// lvSearch template, so renaming one silently breaks the binding.
        /// </summary>
        private class SearchListItem
        {
            public Int32 Gnr { get; set; }
            public String Name { get; set; }
            public String SubTitle { get; set; }
            /// <summary>
            /// Set from the favourite join in the search, but not bound in the search row template.
            /// </summary>
            public Boolean IsFavorite { get; set; }
            public String FavImage { get; set; }
            public Boolean IsPro { get; set; }
            public Boolean HasAmtswege { get; set; }
            public Boolean HasMapfinder { get; set; }
        }
        #endregion

        #region private Propertys
        /// <summary>
        /// Reads the municipality list from the server or cache and checks it for changes; built
        /// for App.IndependentGnr.
        /// </summary>
        private GemeindeData gemeindeData = null;
        private busyIndicatorView busyLoader = null;
        /// <summary>
        /// Static, so every FavoritenView instance and HandleGemeindeSwitch's callers share one
        /// loaded municipality list; it stays null until LoadListData or UpdateSearchView fills it,
        /// and the search does nothing while it is null.
        /// </summary>
        public static List<gemeindeListItem> gemeinden = null;
        /// <summary>
        /// Bound to lvFavoriten; replaced as a whole by ReloadFavorites, so code that keeps a
        /// reference to an older collection sees stale data.
        /// </summary>
        private ObservableCollection<gemeindeFavorite> favoriteList = null;
        /// <summary>
        /// Loaded from the InsertHomeGemeinde setting; when true and the favourites are empty,
        /// ReloadFavorites offers to add the nearest municipality once and then clears it.
        /// </summary>
        private bool addHomeGemeinde;
        /// <summary>
        /// True while EntrySearch_TextChanged waits out its delay; calls arriving meanwhile only
        /// restart the delay.
        /// </summary>
        private bool _isSearchPreparing = false;
        /// <summary>
        /// Number of 50 ms steps in the search delay: 10 × 50 ms gives about half a second after
        /// the last keystroke.
        /// </summary>
        private Int32 _delayTimes = 10;
        /// <summary>
        /// Remaining delay steps; reset to _delayTimes by every call that arrives during the wait,
        /// which makes the delay restart.
        /// </summary>
        Int32 _delay;
        private ObservableCollection<SearchListItem> searchList = null;
        /// <summary>
        /// Last known position; while null the search sorts by name, otherwise by distance and
        /// shows kilometres in the subtitle.
        /// </summary>
        private App.GpsLocation gpsLocation;
        #endregion

        /// <summary>
        /// Chooses the row template and tap behaviour: ViewFavoriten opens a favourite,
        /// ViewVerwalten asks to remove it.
        /// </summary>
        public enum FavoriteViewMode
        {
            ViewFavoriten,
            ViewVerwalten
        }
        private FavoriteViewMode favoritenMode;

        /// <summary>
        /// Counts only entries with a positive Gnr, leaving out the Gnr 0 add entry; returns
        /// Int32.MinValue before the first list is built so callers can tell that apart from an
        /// empty list.
        /// </summary>
        public Int32 GetFavoritenCount()
        {
            if (favoriteList != null)
                return favoriteList.Where(c => c.Gnr > 0).Count();
            else
                return Int32.MinValue;
        }

        /// <summary>
        /// The local part of a switch to municipality gnr (MainPage_OnGemeindeSwitch, on its worker
        /// task): when no tiles of the municipality are stored, or a reload is asked for, its tile
        /// menu is read from the server and stored, so that its menu and start page can be built
        /// from the database. Returns the municipality to prepare: gnr, or 0 when it has no tiles
        /// to show; -1 (nothing to prepare) and 0 (the list failed to load) come back as they are.
        /// </summary>
        public static Int32 HandleGemeindeSwitch(Int32 gnr, GemeindeSwitchMode mode)
        {
            // Non-positive numbers pass through unchanged, so -1 and 0 from callers never cause a
            // request.
            if (gnr <= 0)
                return gnr;

            // Tiles are fetched when a reload is asked for or the local tile groups of gnr are
            // missing; otherwise the stored ones are reused.
            if (mode == GemeindeSwitchMode.ReloadGemeinde || SqlDatabase.gemeindeKachelGruppeGetList(gnr) == null)
            {
                // The language id is the numeric value of App.CurrentLanguage; the third argument
                // is passed as false.
                Gem2GoHttpConnection connection = new Gem2GoHttpConnection(gnr, (int)App.CurrentLanguage, false);
                // The delegate runs on the response; Wait blocks the calling thread until it has
                // finished, so this method must not run on the UI thread.
                connection.RequestAsync(delegate ()
                {
                    // A failed or empty response stores nothing; the following check then reports
                    // 0 when no tiles exist locally.
                    if (!connection.LastSuccessful || connection.Response == null)
                    {
                        return false;
                    }

                    bool refreshBilderNeeded = false;
                    // Parses the regular tiles; the ref flag is filled by the parser and not used
                    // further here.
                    List<menuItem> items = gem2goListItemXmlParser.parseGemeindeDetailDocument(connection.Response, ref refreshBilderNeeded, "");
                    List<menuItem> topItems = gem2goListItemXmlParser.parseGemeindeDetailTopDocument(connection.Response);

                    // Stored as MainPage stores a menu it reads: quickscan tiles are left out.
                    if (items != null)
                    {
                        // Only non-top, non-quickscan tiles go into the regular order, and below
                        // only top tiles without quickscan go into the top order (the true
                        // argument).
                        items.Where(a => !a.KachelIsTop && !a.KachelIsQuickscan).SaveSqliteOrder(gnr);
                    }
                    if (topItems != null)
                    {
                        topItems.Where(a => a.KachelIsTop && !a.KachelIsQuickscan).SaveSqliteOrder(gnr, true);
                    }
                    return true;
                }).Wait();

                // Checked again after the request, since both a failed download and a menu without
                // stored groups leave nothing to show.
                if (SqlDatabase.gemeindeKachelGruppeGetList(gnr) == null)
                    return 0;
            }

            return gnr;
        }

        #region public Propertys
        public enum GemeindeSwitchMode
        {
            PrepareGemeinde,
            LoadGemeindeWithoutWelcome,
            LoadGemeindeWithWelcome,
            LoadGemeindeNoForeground,
            ReloadGemeinde,
            LoadIntroOnly
        }

        #endregion

        #region Views
        AbsoluteLayout alFavoritenView = null;
        AbsoluteLayout alSlSearch = null;

        ListView lvFavoriten = null;

        public StackLayout slSearchView = null;
        ListView lvSearch = null;
        EntryRender searchEntry = null;
        #endregion

        #region Search
        ImageSourceValueConverter isvcSearch = null;
        ImageSourceValueConverter isvcFavList = null;

        #endregion


        #region Layout
        /// <summary>
        /// Gives lvSearch the height of its parent on every layout pass once that parent has been
        /// measured (Height &gt; 0), so the search list fills the panel below the search bar.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (lvSearch!=null && lvSearch.Parent!=null && lvSearch.Parent is VisualElement && ((VisualElement)lvSearch.Parent).Height > 0)
            {
                lvSearch.HeightRequest = ((VisualElement)lvSearch.Parent).Height;
            }


            // Laid out after the height is set, so the new HeightRequest takes effect in this
            // pass.
            base.LayoutChildren(x, y, width, height);
        }
        #endregion
        /// <summary>
        /// Builds both list views and the hidden search panel; the favourites are not loaded here,
        /// LoadListData must be called afterwards to fill them.
        /// </summary>
        public FavoritenView(busyIndicatorView biv, FavoriteViewMode mode)
        {
            // Municipality data is always read for App.IndependentGnr, not for the currently shown
            // municipality.
            gemeindeData = new GemeindeData(App.IndependentGnr);
            _delay = _delayTimes;
            favoritenMode = mode;
            busyLoader = biv;
            searchList = new ObservableCollection<SearchListItem>();

            #region FavoritenView
            alFavoritenView = new AbsoluteLayout();

            Content = alFavoritenView;

            #region Favoritenliste
            isvcFavList = new ImageSourceValueConverter();
            // Requests favourite images at full container width and a third of the layout height,
            // matching the row size below.
            isvcFavList.PreferedWidth = (Int32)LayoutSettings.appContainerWidth;
            isvcFavList.PreferedHeight = (Int32)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ImageThird);

            lvFavoriten = new ListView();
            lvFavoriten.ItemSelected += LvFavoriten_ItemSelected;
            // Picture mode: each favourite is a full-width image row with its name on top.
            if (favoritenMode==FavoriteViewMode.ViewFavoriten)
            {
                lvFavoriten.RowHeight = (Int32)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ImageThird);
                // The factory runs once per created row, so the handlers set up inside belong to
                // that row's views only.
                lvFavoriten.ItemTemplate = new DataTemplate(() =>
                {
                    AbsoluteLayout alContent = new AbsoluteLayout();
                    alContent.WidthRequest = LayoutSettings.appContainerWidth;
                    alContent.HeightRequest = lvFavoriten.RowHeight;                    

                    CachedImage cimg = new CachedImage(false, true);
                    cimg.WidthRequest = LayoutSettings.appContainerWidth;
                    cimg.HeightRequest = lvFavoriten.RowHeight;
                    cimg.Aspect = Aspect.AspectFill;
                    cimg.SetBinding(CachedImage.CacheUrlSource, "FavImage", BindingMode.OneWay, converter: isvcFavList);

                    alContent.Children.Add(cimg);

                    BoxView bv = new BoxView();
                    bv.Color = Color.Black;
                    bv.Opacity = 0.5;
                    // The fixed 0.5 is the fallback; once the binding on OpacityGet supplies a
                    // value it replaces it.
                    bv.SetBinding(BoxView.OpacityProperty, "OpacityGet");

                    AbsoluteLayout.SetLayoutBounds(bv, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(bv, AbsoluteLayoutFlags.SizeProportional);
                    alContent.Children.Add(bv);


                    TextLabel tlFavName = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFavoriteView);
                    // Copies the bound name into the image's alternative text whenever the label
                    // text changes, as the image itself has no name binding.
                    tlFavName.PropertyChanged += (sender, ev) =>
                    {
                        if (ev.PropertyName == TextLabel.TextProperty.PropertyName)
                        {
                            cimg.AltText = tlFavName.Text;
                        }
                    };
                    tlFavName.SetBinding(Label.TextProperty, "Name");
                    tlFavName.TextColor = Color.White;

                    StackLayout slFavName = new StackLayout();
                    slFavName.Padding = new Thickness(5, 0, 5, 0);
                    slFavName.Children.Add(tlFavName);

                    // Width and height of -1 let the label size itself; position-proportional 0.5,
                    // 0.5 centres it in the row.
                    AbsoluteLayout.SetLayoutBounds(slFavName, new Rectangle(0.5, 0.5, -1, -1));
                    AbsoluteLayout.SetLayoutFlags(slFavName, AbsoluteLayoutFlags.PositionProportional);
                    alContent.Children.Add(slFavName);

                    #region ProMark
                    Image proMark = new Image() { Source = ImageSource.FromFile(Device.OnPlatform("proSign.png", "proSign.png", "Assets/proSign.png")) };
                    // Bound to HasApp, which getFavoriteFromGemeindeItem sets; the three marks
                    // share one position, and that method makes at most one of their flags true.
                    proMark.SetBinding(Image.IsVisibleProperty, "HasApp");
                    AbsoluteLayout.SetLayoutBounds(proMark, new Rectangle(1, -1, -1, -1));
                    AbsoluteLayout.SetLayoutFlags(proMark, AbsoluteLayoutFlags.XProportional);
                    alContent.Children.Add(proMark);

                    #endregion

                    #region AmtswegeMark
                    Image amtswegeMark = new Image() { Source = ImageSource.FromFile(Device.OnPlatform("mgovSign.png", "mgovSign.png", "Assets/mgovSign.png")) };
                    amtswegeMark.SetBinding(Image.IsVisibleProperty, "HasAmtswege");
                    AbsoluteLayout.SetLayoutBounds(amtswegeMark, new Rectangle(1, -1, -1, -1));
                    AbsoluteLayout.SetLayoutFlags(amtswegeMark, AbsoluteLayoutFlags.XProportional);
                    alContent.Children.Add(amtswegeMark);

                    #endregion

                    #region MapfinderMark

                    Image mapfinderMark = new Image() { Source = ImageSource.FromFile(Device.OnPlatform("mapSign.png", "mapSign.png", "Assets/mapSign.png")) };
                    mapfinderMark.SetBinding(Image.IsVisibleProperty, "HasMapfinder");
                    AbsoluteLayout.SetLayoutBounds(mapfinderMark, new Rectangle(1, -1, -1, -1));
                    AbsoluteLayout.SetLayoutFlags(mapfinderMark, AbsoluteLayoutFlags.XProportional);
                    alContent.Children.Add(mapfinderMark);
                    #endregion

                    ViewCell cell = new ViewCell();
                    cell.View = alContent;

                    return cell;
                });
                AbsoluteLayout.SetLayoutBounds(lvFavoriten, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(lvFavoriten, AbsoluteLayoutFlags.All);
                alFavoritenView.Children.Add(lvFavoriten);
            }
            else
            {
                // Managing mode: a compact list row with a minus icon, where a tap asks to remove
                // the favourite.
                lvFavoriten.RowHeight = (Int32)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                lvFavoriten.ItemTemplate = new DataTemplate(() =>
                {
                    #region Content

                    Grid rs = new Grid();



                    #region ColumnDefinitions
                    //Content
                    ColumnDefinitionCollection cdc = new ColumnDefinitionCollection();
                    // Three columns: image, text that takes the remaining width, and the icon
                    // column; the second row of height 1 holds the separator line.
                    cdc.Add(new ColumnDefinition() { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) });
                    cdc.Add(new ColumnDefinition());
                    cdc.Add(new ColumnDefinition() { Width = (Int32)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) });
                    rs.ColumnDefinitions = cdc;
                    #endregion

                    #region RowDefinitions
                    RowDefinitionCollection rdc = new RowDefinitionCollection();
                    rdc.Add(new RowDefinition());
                    rdc.Add(new RowDefinition() { Height = 1 });
                    rs.RowDefinitions = rdc;
                    #endregion

                    #region Favorit Bild
                    CircledImage imgReitter = new CircledImage();
                    LayoutSettings.setLayoutImage(imgReitter, LayoutSettings.LayoutImage.ListImage);
                    // Uses isvcSearch, which the constructor creates further down; this works
                    // because the factory runs only when rows are created, after the constructor
                    // has finished.
                    imgReitter.SetBinding(CachedImage.CacheUrlSource, "FavImage", BindingMode.OneWay, converter: isvcSearch);

                    //Abschluss spezialimage
                    AbsoluteLayout alReitterGrid = new AbsoluteLayout();
                    AbsoluteLayout.SetLayoutBounds(imgReitter, new Rectangle(0, 0.5, -1, -1));
                    AbsoluteLayout.SetLayoutFlags(imgReitter, AbsoluteLayoutFlags.YProportional);
                    alReitterGrid.Children.Add(imgReitter);

                    rs.Children.Add(alReitterGrid, 0, 0);
                    #endregion

                    #region Text

                    StackLayout slTxt = new StackLayout();
                    slTxt.VerticalOptions = LayoutOptions.CenterAndExpand;

                    TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);

                    // In the SOLNOREN modes long names are cut at the end instead of wrapping.
                    if (((App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)))
                        lblTitle.LineBreakMode = LineBreakMode.TailTruncation;

                    lblTitle.SetBinding(Label.TextProperty, "Name");
                    slTxt.Children.Add(lblTitle);

                    rs.Children.Add(slTxt, 1, 0);
                    #endregion

                    #region Weiter
                    StackLayout slWeiter = new StackLayout();
                    slWeiter.HorizontalOptions = LayoutOptions.Center;
                    slWeiter.VerticalOptions = LayoutOptions.Center;

                    FontAwesomeIconTextLabel imgNext = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge);
                    imgNext.Text = FontAwesome.FAMinusCircle;


                    // Builds the accessibility texts of the row from the bound name plus the
                    // remove wording, so screen readers announce what a tap does.
                    lblTitle.PropertyChanged += (sender, ev) =>
                    {
                        if (ev.PropertyName == TextLabel.TextProperty.PropertyName)
                        {
                            lblTitle.AltText = lblTitle.Text + " " + AppResourceTexts.sprremovefavorit;
                            imgReitter.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.AltText;
                            imgNext.AltText = AppResourceTexts.spriconfor + " " + lblTitle.AltText;
                        }
                    };


                    slWeiter.Children.Add(imgNext);
                    rs.Children.Add(slWeiter, 2, 0);
                    #endregion

                    BoxView bvLine = new BoxView();
                    bvLine.HeightRequest = 1;
                    bvLine.VerticalOptions = LayoutOptions.Center;
                    bvLine.BackgroundColor = Color.Black;
                    rs.Children.Add(bvLine, 0, 1);
                    // The separator spans all three columns in the one-unit second row.
                    Grid.SetColumnSpan(bvLine, 3);
                    #endregion

                    ViewCell cell = new ViewCell();
                    cell.View = rs;

                    return cell;
                });

                StackLayout slList = new StackLayout();
                slList.VerticalOptions = LayoutOptions.FillAndExpand;
                // The same left spacing is used on both sides.
                slList.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0);
                slList.Children.Add(lvFavoriten);


                AbsoluteLayout.SetLayoutBounds(slList, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(slList, AbsoluteLayoutFlags.All);

                alFavoritenView.Children.Add(slList);

                #region Suchbar
                // The plus button opens the search panel, from which new favourites are added in
                // this mode.
                TapGestureRecognizer tapGestureExitAppGest = new TapGestureRecognizer();
                tapGestureExitAppGest.Tapped += (s, e) => { toggleSearch(); };

                ActionImage actAddFav = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAPlus, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
                actAddFav.GestureRecognizers.Add(tapGestureExitAppGest);
                // Placed at 95 % across and 97 % down, at the bottom right.
                AbsoluteLayout.SetLayoutBounds(actAddFav, new Rectangle(0.95, 0.97, -1, -1));
                AbsoluteLayout.SetLayoutFlags(actAddFav, AbsoluteLayoutFlags.PositionProportional);
                alFavoritenView.Children.Add(actAddFav);

                #endregion
                actAddFav.AltText = AppResourceTexts.sprshowsearch;

            }
            #endregion
            #endregion

            // Sizes search images to the list image cell; also used by the managing template
            // above.
            isvcSearch = new ImageSourceValueConverter();
            isvcSearch.PreferedWidth = (Int32)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage);
            isvcSearch.PreferedHeight = (Int32)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListImage);

            #region SearchView
            // The search panel starts hidden; toggleSearch shows and hides it together with its
            // container alSlSearch.
            slSearchView = new StackLayout();
            slSearchView.IsVisible = false;
            slSearchView.Spacing = 0;
            AbsoluteLayout.SetLayoutBounds(slSearchView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(slSearchView, AbsoluteLayoutFlags.All);

            // Fills the whole view and holds the search panel and the GPS button above the
            // favourite list.
            alSlSearch = new AbsoluteLayout();
            alSlSearch.IsVisible = false;
            AbsoluteLayout.SetLayoutBounds(alSlSearch, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(alSlSearch,  AbsoluteLayoutFlags.All);

            alSlSearch.Children.Add(slSearchView);
            alFavoritenView.Children.Add(alSlSearch);

            // getSearchBar also assigns searchEntry, which later code relies on, so it must run
            // before any search or toggle.
            View search = getSearchBar();
            slSearchView.Children.Add(search);


            lvSearch = new ListView();
            lvSearch.BackgroundColor = Color.Transparent;
            // Bound once to searchList; results are changed in place by updateSearchResultList, so
            // the binding never has to be replaced.
            lvSearch.ItemsSource = searchList;
            lvSearch.RowHeight = (Int32)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
            #region dataTemplate
            lvSearch.ItemTemplate = new DataTemplate(() =>
            {
                Grid lStack = new Grid();
                lStack.RowSpacing = 0;
                lStack.BackgroundColor = Color.Transparent;
                lStack.ColumnSpacing = 0;
                lStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) });
                lStack.ColumnDefinitions.Add(new ColumnDefinition());
                lStack.ColumnDefinitions.Add(new ColumnDefinition() { Width = (Int32)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) });

                lStack.RowDefinitions.Add(new RowDefinition());
                lStack.RowDefinitions.Add(new RowDefinition() { Height = 1 });
                #region Wappen
                CircledImage img = new CircledImage();
                LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);
                img.Aspect = Aspect.AspectFill;
                img.BorderColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.CircledImageBorder);
                img.SetBinding(CachedImage.CacheUrlSource, "FavImage", BindingMode.OneWay, converter: isvcSearch);

                //Abschluss spezialimage
                AbsoluteLayout agIconImage = new AbsoluteLayout();


                // Horizontally at 25 % of the image cell and vertically centred.
                AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0.25, 0.5, -1, -1));
                AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.PositionProportional);
                agIconImage.Children.Add(img);

                Image imgProMark = new Image() { Source = ImageSource.FromFile(Device.OnPlatform("proSign.png", "proSign.png", "Assets/proSign.png")) };
                LayoutSettings.setLayoutImage(imgProMark, LayoutSettings.LayoutImage.ProImageList);
                imgProMark.SetBinding(Image.IsVisibleProperty, "IsPro");

                // Pro, official-channel and map marks overlap at the same spot; the search builds
                // their flags so that at most one is true.
                AbsoluteLayout.SetLayoutBounds(imgProMark, new Rectangle(0, 0.1, -1, -1));
                AbsoluteLayout.SetLayoutFlags(imgProMark, AbsoluteLayoutFlags.PositionProportional);
                agIconImage.Children.Add(imgProMark);

                Image imgAmtswege = new Image() { Source = ImageSource.FromFile(Device.OnPlatform("mgovSign.png", "mgovSign.png", "Assets/mgovSign.png")) };
                LayoutSettings.setLayoutImage(imgAmtswege, LayoutSettings.LayoutImage.ProImageList);
                imgAmtswege.SetBinding(Image.IsVisibleProperty, "HasAmtswege");

                AbsoluteLayout.SetLayoutBounds(imgAmtswege, new Rectangle(0, 0.1, -1, -1));
                AbsoluteLayout.SetLayoutFlags(imgAmtswege, AbsoluteLayoutFlags.PositionProportional);
                agIconImage.Children.Add(imgAmtswege);

                Image imgMapfinder = new Image() { Source = ImageSource.FromFile(Device.OnPlatform("mapSign.png", "mapSign.png", "Assets/mapSign.png")) };
                LayoutSettings.setLayoutImage(imgMapfinder, LayoutSettings.LayoutImage.ProImageList);
                imgMapfinder.SetBinding(Image.IsVisibleProperty, "HasMapfinder");

                AbsoluteLayout.SetLayoutBounds(imgMapfinder, new Rectangle(0, 0.1, -1, -1));
                AbsoluteLayout.SetLayoutFlags(imgMapfinder, AbsoluteLayoutFlags.PositionProportional);
                agIconImage.Children.Add(imgMapfinder);

                lStack.Children.Add(agIconImage, 0, 0);
                #endregion

                #region Text
                StackLayout slTxt = new StackLayout();
                slTxt.VerticalOptions = LayoutOptions.CenterAndExpand;
                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);

                // Same truncation rule as the managing list rows.
                if (((App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)))
                    lblTitle.LineBreakMode = LineBreakMode.TailTruncation;

                lblTitle.SetBinding(Label.TextProperty, "Name");

                TextLabel lblSubTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                lblSubTitle.SetBinding(Label.TextProperty, "SubTitle");

                #region FontAwesomeIcons
                FontAwesomeIconTextLabel imgNext = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge);
                imgNext.Text = FontAwesome.FAPlusCircle;

                // The text is applied on the main thread because this handler may fire while the
                // binding is set from elsewhere.
                lblTitle.PropertyChanged += (sender, ev) =>
                {
                    if (ev.PropertyName == TextLabel.TextProperty.PropertyName)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblTitle.AltText = lblTitle.Text + " " + AppResourceTexts.spraddfavorit;
                            img.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text + " " + AppResourceTexts.spraddfavorit;
                            imgNext.AltText = AppResourceTexts.spriconfor + " " + lblTitle.Text + " " + AppResourceTexts.spraddfavorit;
                        });
                    }
                };

                #endregion

                slTxt.Children.Add(lblTitle);
                slTxt.Children.Add(lblSubTitle);
                lStack.Children.Add(slTxt, 1, 0);
                #endregion
                #region Weiter
                StackLayout slWeiter = new StackLayout();
                slWeiter.HorizontalOptions = LayoutOptions.Center;
                slWeiter.VerticalOptions = LayoutOptions.Center;
                slWeiter.Children.Add(imgNext);
                lStack.Children.Add(slWeiter, 2, 0);
                #endregion

                BoxView bvLine = new BoxView();
                bvLine.HeightRequest = 1;
                bvLine.VerticalOptions = LayoutOptions.Center;
                bvLine.BackgroundColor = Color.Black;
                lStack.Children.Add(bvLine, 0, 1);
                Grid.SetColumnSpan(bvLine, 3);

                var s = new ViewCell();


                s.View = lStack;
                return s;
            });
            #endregion
            // Selecting a search result adds it as favourite (or moves it to the top) and then
            // switches or notifies depending on the mode.
            lvSearch.ItemSelected += (object sender, SelectedItemChangedEventArgs item) =>
            {
                // Clearing SelectedItem below fires this handler again with null, which this check
                // ignores; the clearing lets the same row be chosen again.
                if (item.SelectedItem != null)
                {
                    busyLoader.setLoading(true);

                    SearchListItem gmi = (SearchListItem)item.SelectedItem;
                    lvSearch.SelectedItem = null;
                    // The background task only posts the work back to the main thread, because
                    // favoriteList and the views are used there.
                    Task.Factory.StartNew(() =>
                    {
                        if ((gmi != null) && (gmi.Gnr > 0))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // An existing favourite with the same number is reused so no
                                // duplicate row appears.
                                gemeindeFavorite gfi = favoriteList.Where(x => x.Gnr == gmi.Gnr).FirstOrDefault();
                                if (gfi == null)
                                {
                                    // Built from gemeinden, which the search results came from,
                                    // and stamped with the current time so it sorts first.
                                    gfi = getFavoriteFromGemeindeItem(gemeinden.Where(x => x.Gnr == gmi.Gnr).First(), DateTime.Now);
                                    favoriteList.Insert(0, gfi);

                                    //sql
                                    if (!SqlDatabase.gemeindeFavoriteGetList().Where(x => x.Gnr == gfi.Gnr).Any())
                                    {
                                        SqlDatabase.gemeindeFavoriteAddFavorite(gfi);
                                        SetFavoritenAnzahl(gfi.Gnr);
                                    }
                                }
                                else
                                {
                                    //falls bereits vorhanden, nur sortieren
                                    favoriteList.Move(favoriteList.IndexOf(gfi), 0);
                                }


                                //nur bei erfolg
                                toggleSearch();

                                if (searchEntry != null)
                                    searchEntry.Unfocus();

                                //erstmalig gleich wechseln
                                if (favoritenMode == FavoriteViewMode.ViewFavoriten)
                                {
                                    OnGemeindeSwitch(favoriteList[0].Gnr, GemeindeSwitchMode.LoadGemeindeWithWelcome);
                                }
                                else
                                {
                                    // In managing mode listeners are told the list changed; the
                                    // first favourite ever added is also prepared, and the busy
                                    // indicator is only hidden after that preparation.
                                    ReloadFavorites();
                                    if (favoriteList.Count == 1 && OnGemeindeSwitch != null)
                                    {
                                        OnGemeindeSwitch(favoriteList[0].Gnr, GemeindeSwitchMode.PrepareGemeinde, afterPrepare: () => busyLoader.setLoading(false));
                                    }
                                    else
                                    {
                                        busyLoader.setLoading(false);
                                    }
                                }

                                // Scrolls the favourite list to the row just added or moved.
                                lvFavoriten.ScrollTo(gfi, ScrollToPosition.End, true);
                            });

                        }
                    });
                }
            };
            #region LvSearch ScrollArea
            // Gives the search list the search background colour and the usual side spacing.
            StackLayout slSearchScrollArea = new StackLayout();
            slSearchScrollArea.VerticalOptions = LayoutOptions.FillAndExpand;
            slSearchScrollArea.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundSearch);
            slSearchScrollArea.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0);
            slSearchScrollArea.Children.Add(lvSearch);

            slSearchView.Children.Add(slSearchScrollArea);
            #endregion ScrollArea


            TapGestureRecognizer tapGestureGetGPS = new TapGestureRecognizer();
            // Asks for a position and, if it is found, reruns the search ordered by distance;
            // errors are shown because the user asked directly.
            tapGestureGetGPS.Tapped += (s, e) => { GetGPS(true, false); };

            ActionImage actGetGPS = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FALocation, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
            actGetGPS.GestureRecognizers.Add(tapGestureGetGPS);

            // Placed at the same spot as the add button of the managing list.
            AbsoluteLayout.SetLayoutBounds(actGetGPS, new Rectangle(0.95, 0.97, -1, -1));
            AbsoluteLayout.SetLayoutFlags(actGetGPS, AbsoluteLayoutFlags.PositionProportional);

            alFavoritenView.Children.Add(actGetGPS);
            alSlSearch.Children.Add(actGetGPS);

            // Initially only the map and search bar buttons are offered; toggleSearch changes this
            // while the panel is open.
            OnBarButtons(MainPage.BarButtons.ButtonMap | MainPage.BarButtons.ButtonSearch);

            #endregion

        }

        #region Events
        /// <summary>
        /// Selected_Item - Wird aufgerufen wenn Benutzer auf Eintrag in Liste Tippt
        /// </summary>
        void LvFavoriten_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Fires also when the selection is cleared at the end of this method, so null must be
            // ignored.
            if ((e == null) || (e.SelectedItem == null))
                return;

            // Items of this list are always gemeindeFavorite, including the Gnr 0 add entry.
            Int32 gnr = (e.SelectedItem as gemeindeFavorite).Gnr;

            if (favoritenMode == FavoriteViewMode.ViewFavoriten)
            {
                // The Gnr 0 entry is the add entry appended by ReloadFavorites; tapping it opens
                // the search.
                if (gnr == 0)
                {
                    toggleSearch();
                }
                else
                {
                    // Moves the chosen favourite to the front and stores the new LastUsed, so it
                    // stays first after the next ReloadFavorites, which sorts by LastUsed.
                    gemeindeFavorite selectedFav = favoriteList.Where(x => x.Gnr == gnr).First();

                    selectedFav.LastUsed = DateTime.Now;

                    //lastused pflegen
                    SqlDatabase.gemeindeFavoriteUpdate(selectedFav);

                    favoriteList.Remove(selectedFav);
                    favoriteList.Insert(0, selectedFav);

                    

                    if (OnGemeindeSwitch != null)
                        OnGemeindeSwitch(gnr, GemeindeSwitchMode.LoadGemeindeWithoutWelcome);
                }
            }
            else
            {
                // Managing mode: removal happens only after the user confirms with Ok; Cancel
                // leaves everything unchanged.
                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleFavorite, string.Format(AppResourceTexts.dlgRemoveFavorite, (e.SelectedItem as gemeindeFavorite).Name), App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok, (object obj, App.MessageBoxResult mbr) =>
                    {
                        if (mbr.ButtonClicked == App.MessageBoxButtons.Ok)
                        {
                            // The number is read again inside the callback, from the event
                            // arguments captured when the row was tapped.
                            Int32 selGnr = (e.SelectedItem as gemeindeFavorite).Gnr;

                            //Task zum pushdeaktivieren

                            List<pushTags> pushItems = SqlDatabase.gemeindePushList(selGnr);
                            if (pushItems != null)
                            {
                                foreach (var pushItem in pushItems)
                                {
                                    SqlDatabase.gemeindePushTagDel(pushItem);
                                }

                                Task.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        // Language id 1 for German and 3 for any other language.
                                        Gem2GoHttpConnection gem2goHttpConnection = new Gem2GoHttpConnection(selGnr, (App.CurrentLanguage == App.Language.German ? 1 : 3), false);

                                        //pushtags just via http call since we don't have pushid          
                                        var stss = gem2goHttpConnection.setPush(new List<pushTags>(), subscribeToTopics: false, removeTopics: false).Result;

                                    }
                                    catch (Exception)
                                    {
                                    }
                                });
                            }
                            
                            // Deletes the favourite row, then all locally stored data of the
                            // municipality: old and new tile tables, its configuration and its
                            // street item.
                            SqlDatabase.gemeindeFavoriteDelFavorite((e.SelectedItem as gemeindeFavorite));


                            //associated gemeindeKachel löschen
                            var skl = SqlDatabase.gemeindeKachelGetList(selGnr);
                            if (skl != null)
                            {
                                foreach (var sk in skl)
                                {
                                    SqlDatabase.gemeindeKachelDel(sk);
                                }
                            }

                            //associated gemeindeKachelNew löschen
                            var lsknew = SqlDatabase.gemeindeKachelGetListNew(selGnr);
                            if (lsknew != null)
                            {
                                foreach (var isknew in lsknew)
                                {
                                    SqlDatabase.gemeindeKachelDelNew(isknew);
                                }
                            }
                          
                            //associated gemeindeKonfig löschen
                            var skfg = SqlDatabase.gemeindeKonfigGet(selGnr);
                            if (skfg != null)
                            {
                                SqlDatabase.gemeindeKonfigDel(skfg);
                            }

                            //associated streetItem löschen
                            var ssi = SqlDatabase.gemeindeStrassenItemGet(selGnr);
                            if (ssi != null)
                                SqlDatabase.gemeindeStrassenItemDelete(ssi);

                            // The list and view are updated on the main thread since the dialog
                            // callback may run elsewhere.
                            Device.BeginInvokeOnMainThread(() =>
                            {

                                // Refresh brackets the removal; ItemsSource is set to null and
                                // back so the list view redraws with the shortened collection.
                                lvFavoriten.BeginRefresh();
                                
                                favoriteList.Remove((e.SelectedItem as gemeindeFavorite));

                                lvFavoriten.ItemsSource = null;
                                lvFavoriten.ItemsSource = favoriteList;

                                ReloadFavorites();
                                lvFavoriten.EndRefresh();                                
                                // Reports the new count to the server through the removed
                                // municipality's number.
                                SetFavoritenAnzahl(selGnr);

                            });                            
                        }
                    });
            }

            ((ListView)sender).SelectedItem = null;

        }
        #endregion

        /// <summary>
        /// Copies a list item into a favourite. The marks are exclusive with priority HasApp, then
        /// HasAmtswege, then HasMapfinder: for an item with HasApp and HasMapfinder both true, only
        /// HasApp stays true.
        /// </summary>
        private gemeindeFavorite getFavoriteFromGemeindeItem(gemeindeListItem gmd, DateTime lastUsed)
        {

            return new gemeindeFavorite()
            {
                Gnr = gmd.Gnr,
                Name = gmd.Name,
                HasApp= gmd.HasApp,
                HasAmtswege = gmd.HasAmtswege && !gmd.HasApp,
                HasMapfinder = gmd.HasMapfinder && !gmd.HasAmtswege && !gmd.HasApp,
                LastUsed = lastUsed,
                FavImage = gmd.FavImage,
                nachbarn=gmd.nachbarn

            };
        }

        /// <summary>
        /// Only notifies OnFavoritesListChanged with a null EventArgs; it does not reload anything,
        /// unlike the public overload.
        /// </summary>
        private void ReloadFavorites()
        {
            if (OnFavoritesListChanged != null)
                OnFavoritesListChanged(this, null);
        }

        /// <summary>
        /// Rebuilds favoriteList from the database and must run on the main thread, since it sets
        /// lvFavoriten.ItemsSource; gemeinden must already be loaded, as the join reads it.
        /// </summary>
        public void ReloadFavorites(Object sender, EventArgs e)
        {
            List<gemeindeFavorite> fl = SqlDatabase.gemeindeFavoriteGetList();
            if ((fl != null) && (fl.Any()))
            {
                // Inner join: a stored favourite whose number is missing from gemeinden is left
                // out. Name, image and marks come from gemeinden, only LastUsed from the database,
                // and the newest use comes first.
                favoriteList = new ObservableCollection<gemeindeFavorite> (            fl.Join
                     (
                         gemeinden,
                         fav => fav.Gnr,
                         gmd => gmd.Gnr,
                         (fav, gmd) => getFavoriteFromGemeindeItem(gmd, fav.LastUsed)

                         ).OrderByDescending(x=>x.LastUsed));
                         
            }
            else
            {
                favoriteList = new ObservableCollection<gemeindeFavorite>();
            }

            #region ersteliste
            // An empty list resets all pushes and may offer to add the nearest municipality as
            // home favourite.
            if ((favoriteList == null) || (favoriteList.Count() < 1))
            { 
                OnResetAllPushes(this, null);
                // addHomeGemeinde is cleared before asking, so the offer is made at most once per
                // load.
                if ((addHomeGemeinde))
                {
                    addHomeGemeinde = false;
                    // The stored AllowGpsDistance answer is parsed as a MessageBoxButtons name;
                    // None means the user was never asked.
                    App.MessageBoxButtons mbb = (App.MessageBoxButtons)Enum.Parse(typeof(App.MessageBoxButtons), SqlDatabase.getSetting(0, userSetting.SettingType.AllowGpsDistance, App.MessageBoxButtons.None.ToString()));
                    if (mbb == App.MessageBoxButtons.None)
                    {

                        // The user's choice is stored before acting on it, so the question is not
                        // repeated on later loads; only Ok adds the home favourite.
                        Device.BeginInvokeOnMainThread(() => App.GetMessageBoxDialog(AppResourceTexts.dlgTitleGps, AppResourceTexts.dlgTextGpsDistance, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok, (object s, App.MessageBoxResult mbr) =>
                        {
                            SqlDatabase.setSetting(0, userSetting.SettingType.AllowGpsDistance, mbr.ButtonClicked.ToString());

                            if (mbr.ButtonClicked == App.MessageBoxButtons.Ok)
                            {
                                InsertHomeFav(true);
                            }
                        }
                        ));
                    }
                    else if (mbb == App.MessageBoxButtons.Ok)
                    {
                        InsertHomeFav(true);
                    }
                }
            }
            #endregion

            // Picture mode outside the shell modes gets a last entry with Gnr 0 and the oldest
            // possible LastUsed, which shows the add text and opens the search when tapped.
            if ((favoritenMode == FavoriteViewMode.ViewFavoriten) && ((App.ApplicationRunAs != App.AppRunAs.Shell) && (App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell)))
            {
                favoriteList.Add(new gemeindeFavorite() { Gnr = 0, Name = AppResourceTexts.gemeindeHinzufuegen, LastUsed = DateTime.MinValue});
            }
            // Assigned after all changes so the list view binds to the final collection.
            lvFavoriten.ItemsSource = favoriteList;

        }

        /// <summary>
        /// Adds the municipality nearest to the device as first favourite; its signature matches
        /// the permission callback, so it can be called again once permission is granted.
        /// </summary>
        private void InsertHomeFav(bool allowed)
        {
            if (allowed)
            {

                // Runs on a new task, since permission checks and GPS reading block.
                new Task(() =>
                {
                    //clientfehler, wenn use in background isdone(false)
                    if (App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, true, InsertHomeFav))
                    {
                        // Reads the position into the shared gpsLocation field, which also makes
                        // the search sort by distance afterwards.
                        gpsLocation = App.GetGpsLocation(false);
                        if (gpsLocation != null)
                        {
                            // Picks the nearest municipality among those with no entries in
                            // nachbarn, by distance to each municipality's coordinates; null when
                            // none qualifies.
                            SearchListItem userHomeGmd =
                                gemeinden
                                .Where(lst => !lst.nachbarn.Any())
                                .OrderBy(lst => gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, lst.Latitude, lst.Longitude))
                                .Select(lst => new SearchListItem() { Gnr = lst.Gnr })
                                .Take(1)
                                .FirstOrDefault();

                            if (userHomeGmd != null)
                            {
                                // Only in Shell mode: the municipalities that list the home
                                // municipality in their nachbarn are also added as favourites.
                                var shells = App.ApplicationRunAs == App.AppRunAs.Shell ? gemeinden.Where(x => ((x.nachbarn != null) && (x.nachbarn.Contains(userHomeGmd.Gnr)))) : null;

                                var gfi = favoriteList.Where(x => x.Gnr == userHomeGmd.Gnr).FirstOrDefault();

                                // Nothing is done when the home municipality is already a
                                // favourite.
                                if (gfi == null)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        
                                        //falls für shell noch nachbargemeinden der ersten tabelle anzulegen sind
                                        if ((shells != null) && (shells.Any()))
                                        {
                                            foreach (var item in shells)
                                            {
                                                var shellgfi = favoriteList.Where(x => x.Gnr == item.Gnr).FirstOrDefault();
                                                if (shellgfi == null)
                                                {
                                                    shellgfi = getFavoriteFromGemeindeItem( gemeinden.Where(x => x.Gnr == item.Gnr).First(), DateTime.Now);
                                                    if (shellgfi != null)
                                                    {
                                                        // Each neighbour goes to the front and into the
                                                        // database unless it is already stored.
                                                        favoriteList.Insert(0, shellgfi);

                                                        //sql
                                                        if (!SqlDatabase.gemeindeFavoriteGetList().Where(x => x.Gnr == shellgfi.Gnr).Any())
                                                        {
                                                            SqlDatabase.gemeindeFavoriteAddFavorite(shellgfi);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        //gemeinden darf nicht leer sein
                                        gfi = getFavoriteFromGemeindeItem(gemeinden.Where(x => x.Gnr == userHomeGmd.Gnr).First(), DateTime.Now);
                                        // The home municipality is inserted last, so it ends up in
                                        // front of its neighbours.
                                        favoriteList.Insert(0, gfi);

                                        //sql
                                        if (!SqlDatabase.gemeindeFavoriteGetList().Where(x => x.Gnr == gfi.Gnr).Any())
                                        {
                                            // The following steps run only when the home
                                            // municipality was not yet stored: report the count,
                                            // rebuild the list from the database, then announce
                                            // which municipality to prepare.
                                            SqlDatabase.gemeindeFavoriteAddFavorite(gfi);

                                            SetFavoritenAnzahl(gfi.Gnr);
                                            ReloadFavorites(this, null);

                                            if ((favoritenMode == FavoriteViewMode.ViewFavoriten) && (favoriteList.Where(x => x.Gnr > 0).Any()))
                                            {                                                
                                                // Prepares the first real favourite of the rebuilt
                                                // list, the one with the newest LastUsed; -1 means
                                                // nothing to prepare.
                                                OnContentLoaded(new FavoriteViewContentLoadedEventArgs() { GnrToPrepare = favoriteList.Where(x => x.Gnr > 0).First().Gnr });
                                            }
                                            else
                                            {
                                                OnContentLoaded(new FavoriteViewContentLoadedEventArgs() { GnrToPrepare = -1 });
                                            }
                                        }
                                    });
                                }
                            }
                        }
                    }
                }).Start();                
            }
        }

        /// <summary>
        /// Reloads the municipality list (from the server when forceNewList is true) and reruns the
        /// current search.
        /// </summary>
        public void UpdateSearchView(bool forceNewList = false)
        {
            gemeinden = gemeindeData.GetGemeindeList(forceNewList, true);
            searchList.Clear();
            // Passing different old and new texts gets past the unchanged-text check of
            // EntrySearch_TextChanged, so the search runs on the current entry text.
            EntrySearch_TextChanged(this, new TextChangedEventArgs(" ", ""));

            setPlaceholderText();
        }
        

        /// <summary>
        /// Loads municipalities and favourites on a background task, then rebuilds the list and
        /// reports the result on the main thread; fireOnContentLoaded and isPush control the
        /// follow-up.
        /// </summary>
        public void LoadListData(Boolean fireOnContentLoaded =true, bool isPush = false)
        {

            // The old binding is dropped until ReloadFavorites binds the new collection.
            lvFavoriten.ItemsSource = null;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Read with default true and immediately set to false, so the home favourite
                    // is offered only on the first load of a fresh installation.
                    addHomeGemeinde = SqlDatabase.getSetting(0, userSetting.SettingType.InsertHomeGemeinde, true);
                    gemeinden = gemeindeData.GetGemeindeList(false, true);
                    SqlDatabase.setSetting(0, userSetting.SettingType.InsertHomeGemeinde, false);

                    // Shell modes keep every municipality as a favourite.
                    if ((App.ApplicationRunAs == App.AppRunAs.Shell) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell))
                    {

                        var fl = SqlDatabase.gemeindeFavoriteGetList();

                        if ((fl == null) || (!fl.Any()))
                        {
                            OnResetAllPushes(this, null);
                            // With no favourites yet, App.IndependentGnr is added with the current
                            // time and each other municipality one second earlier than the one
                            // before, so sorting by LastUsed keeps list order with IndependentGnr
                            // first: T, T−1 s, T−2 s and so on.
                            foreach (var itt in gemeinden.Where(w => w.Gnr == App.IndependentGnr))
                            {
                                SqlDatabase.gemeindeFavoriteAddFavorite(getFavoriteFromGemeindeItem(itt, DateTime.Now));
                            }

                            //allegemeindenzufujegen
                            DateTime day = DateTime.Now;
                            foreach (var itt in gemeinden.Where(w => w.Gnr != App.IndependentGnr))
                            {
                                day = day.AddSeconds(-1);
                                SqlDatabase.gemeindeFavoriteAddFavorite(getFavoriteFromGemeindeItem(itt, day));
                            }
                        }
                        else
                        {
                            // Municipalities that are new in the list get times just below the
                            // oldest stored favourite, one second apart, so they sort after all
                            // existing ones.
                            var minzeit = fl.Min(o => o.LastUsed);

                            foreach (var itt in gemeinden)
                            {
                                if (fl.FirstOrDefault(w => w.Gnr == itt.Gnr) == null)
                                {
                                    minzeit = minzeit.AddSeconds(-1);
                                    SqlDatabase.gemeindeFavoriteAddFavorite(getFavoriteFromGemeindeItem(itt, minzeit));
                                }
                            }
                        }
                    }


                    Device.BeginInvokeOnMainThread(() => {
                        

                        // Rebuilds the favourites from the database now filled.
                        ReloadFavorites(this, null);

                        if ((App.ApplicationRunAs == App.AppRunAs.Shell) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell))
                        {
                            //es gibts im shellmode immer mindestens eine gemeinde (kataster)
                            SetFavoritenAnzahl(favoriteList.First().Gnr);
                        }

                        if (favoritenMode == FavoriteViewMode.ViewFavoriten)
                        {
                            if (fireOnContentLoaded)
                            {

                                // With at least one real favourite the newest one is prepared, and
                                // SwitchTo is set only when there is exactly one; for example two
                                // favourites give SwitchTo false.
                                if ((favoriteList.Where(x => x.Gnr > 0).Any()))
                                {
                                    OnContentLoaded(new FavoriteViewContentLoadedEventArgs() { GnrToPrepare = favoriteList.First().Gnr, SwitchTo = (favoriteList.Where(x => x.Gnr > 0).Count() == 1) });
                                }
                                else if ((App.ApplicationRunAs != App.AppRunAs.Shell)
                                     && (App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN)
                                     && (App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell)
                                     )
                                {
                                    // Outside the shell and SOLNOREN modes an empty favourite list
                                    // leads to the intro.
                                    OnSwitchContent(this, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.Intro });
                                }
                                else if ((App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN)
                                     || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell))
                                {
                                    // The SOLNOREN modes instead report -1, nothing to prepare; in
                                    // Shell mode without favourites no event is raised here.
                                    OnContentLoaded(new FavoriteViewContentLoadedEventArgs() { GnrToPrepare = -1 });
                                }
                            }
                        }
                        else
                        {
                            // Managing mode never prepares a municipality after loading.
                            OnContentLoaded(new FavoriteViewContentLoadedEventArgs() { GnrToPrepare = -1 });
                        }

                        // A list update check runs after every load except one started for a push.
                        if (!isPush)
                            CheckGemeindeList();
                    });
                }
                catch (Exception)
                {
                    // Any failure while loading shows an error and then reports 0 once the user
                    // confirms.
                    Device.BeginInvokeOnMainThread(() => App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, (object sender, App.MessageBoxResult res) =>
                    {
                        OnContentLoaded(new FavoriteViewContentLoadedEventArgs() { GnrToPrepare = 0 });
                    }
                    ));
                }
            });
        }

        private void CheckGemeindeList()
        {
            // Runs only on a fast connection and never blocks the caller.
            if (App.IsConnectedFast() && (gemeindeData != null))
            {
                Task.Factory.StartNew(async () =>
                    {
                        var isModified = await gemeindeData.IsGemeindeListModified();

                        if (isModified)
                        {
                            // The shared list is replaced only when the update returned entries;
                            // the favourites are rebuilt in either case once a change was
                            // reported.
                            List<gemeindeListItem> newList = await gemeindeData.UpdateGemeindeList();
                            if ((newList != null) && (newList.Count > 0))
                            {
                                gemeinden = newList;
                            }

                            Device.BeginInvokeOnMainThread(() => ReloadFavorites(this, null));
                        }
                    });
            }
        }

        /// <summary>
        /// Returns map pins for favourites with a name and valid coordinates, at most 25; each pin
        /// carries the municipality number to prepare when clicked. Returns null until both lists
        /// are loaded.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            if (gemeinden != null && favoriteList != null)
            {

                return new mapViewData()
                {
                    Pins = (from fav in favoriteList
                            join gmd in gemeinden on fav.Gnr equals gmd.Gnr
                            where !String.IsNullOrEmpty(gmd.Name) && !Double.IsNaN(gmd.Latitude) && !Double.IsNaN(gmd.Longitude)
                            select new mapViewDataPin() { PinTitle = gmd.Name, Latitude = gmd.Latitude, Longitude = gmd.Longitude, ClickInfo = (gmd.Plz + " " + gmd.Name).Trim(), ClickActionData = new FavoriteViewContentLoadedEventArgs() { GnrToPrepare = gmd.Gnr } }).Take(25).ToList()
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the search entry with a clear icon beside it and stores the entry in searchEntry;
        /// must run before any method that uses searchEntry.
        /// </summary>
        protected View getSearchBar()
        {
            Grid G = new Grid();
	    G.RowSpacing =0;
            G.ColumnSpacing = 0;
            G.ColumnDefinitions.Add(new ColumnDefinition());
            G.ColumnDefinitions.Add(new ColumnDefinition() { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) });

            G.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0);
            //search Entry
            searchEntry = new EntryRender();
            searchEntry.TextColor = Color.Black;
            // Every text change goes through EntrySearch_TextChanged and its delay.
            searchEntry.TextChanged += EntrySearch_TextChanged;

            AbsoluteLayout entrylayout = new AbsoluteLayout();
            entrylayout.Padding = 0;
            entrylayout.VerticalOptions = LayoutOptions.CenterAndExpand;
            entrylayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            // The entry takes 99 % of the column width with its natural height.
            AbsoluteLayout.SetLayoutBounds(searchEntry, new Rectangle(0, 0, 0.99, -1));
            AbsoluteLayout.SetLayoutFlags(searchEntry, AbsoluteLayoutFlags.WidthProportional);
            entrylayout.Children.Add(searchEntry);
            G.Children.Add(entrylayout, 0, 0);

            AbsoluteLayout ag_lupeimage = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutBounds(ag_lupeimage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(ag_lupeimage, AbsoluteLayoutFlags.All);

            FontAwesomeIconTextLabel ftsearch = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge);
            ftsearch.Text = FontAwesome.FATimesCircle;
            ftsearch.AltText = AppResourceTexts.sprcleartextfield;

            AbsoluteLayout.SetLayoutBounds(ftsearch, new Rectangle(1, 0.5, -1, -1));
            AbsoluteLayout.SetLayoutFlags(ftsearch, AbsoluteLayoutFlags.PositionProportional);
            ag_lupeimage.Children.Add(ftsearch);

            TapGestureRecognizer tapGestureEmptySearch = new TapGestureRecognizer();
            // Clearing the text fires TextChanged, which refreshes the results; focus is set back
            // afterwards on the main thread.
            tapGestureEmptySearch.Tapped += (s, e) =>
            {
                searchEntry.Text = "";
                Device.BeginInvokeOnMainThread(() => { searchEntry.Focus(); });
            };


            ag_lupeimage.GestureRecognizers.Add(tapGestureEmptySearch);

            G.Children.Add(ag_lupeimage, 1, 0);

            //stack
            StackLayout s = new StackLayout();
            s.BackgroundColor = Color.White;        
            s.Spacing=0;
            s.Children.Add(G);
            s.Children.Add(LayoutSettings.getLayoutLine());
            // Keeps the bar at least the configured search height.
            s.MinimumHeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.SearchStack);
            return s;

        }

        /// <summary>
        /// Fills searchList with the given items in their order; list is enumerated once here.
        /// </summary>
        private void updateSearchResultList(IEnumerable<SearchListItem> list)
        {
            Int32 insertIdx = 0;
            List<SearchListItem> newList = list.ToList();

            // After Clear every index is past the end, so each new item is inserted in order at
            // the end.
            searchList.Clear();
            //hinzufügen/sortieren vom neuen
            for (insertIdx = 0; insertIdx < newList.Count(); insertIdx++)
            {
                if ((insertIdx >= searchList.Count) || (searchList[insertIdx].Gnr != newList[insertIdx].Gnr))
                {
                    SearchListItem exst = searchList.Where(x => x.Gnr == newList[insertIdx].Gnr).FirstOrDefault();
                    if (exst != null)
                        searchList.Remove(exst);

                    searchList.Insert(insertIdx, newList[insertIdx]);
                }
            }

            //überzählige vom ende
            while (searchList.Count > newList.Count)
                searchList.RemoveAt(newList.Count);
        }

        /// <summary>
        /// Debounced search: a call made while another waits restarts the wait; the last one runs
        /// after about half a second without new input. Empty text skips the wait.
        /// </summary>
        private async void EntrySearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null e (from GetGPS) skips the unchanged-text check; without a loaded list nothing
            // can be searched.
            if (_isSearchPreparing || ((e != null) && (e.OldTextValue == e.NewTextValue)) || (gemeinden == null))
            {
                _delay = _delayTimes;
                return;
            }

            _isSearchPreparing = true;

            if (!String.IsNullOrEmpty((searchEntry.Text??"").ToLower()))
            {
                // Waits in 50 ms steps; a call arriving meanwhile resets _delay, so typing keeps
                // pushing the search back.
                while (_delay > 0)
                {                   
                    _delay--;
                    await Task.Delay(50);
                }
            }

            _delay = _delayTimes;
            _isSearchPreparing = false;
            
            //namen für  gerichtet wie aufm dorfplatz änern, für kataster eher gnad und verzeihung
            String searchText = (searchEntry.Text??"").ToLower();
            // Normalises the text before matching searchModifiedOrtname: lower case, "sankt" forms
            // to "st. ", umlauts and ß spelled out. For example "Sankt Anna" becomes "st. anna",
            // and "st anna" becomes "st. anna" too.
            searchText = searchText.Replace("sankt ", "st. ");
            searchText = searchText.Replace("sankt", "st. ");
            // The short forms "sank" and "san" are rewritten only outside the SOLNOREN modes, so
            // there a search for "san" still matches names that really start with "san".
            if ((App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN) && (App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell))
            {
                searchText = searchText.Replace("sank", "st. ");
                searchText = searchText.Replace("san", "st. ");
            }
            // Runs after the longer forms, which already produced "st. "; a "st." followed by a
            // space has no "st " and stays unchanged.
            searchText = searchText.Replace("st ", "st. ");
            
            //umlaute für gemeindesuche einfach ersetzen
            searchText = searchText.Replace("ß", "ss");
            searchText = searchText.Replace("ä", "ae");
            searchText = searchText.Replace("ü", "ue");
            searchText = searchText.Replace("ö", "oe");
            
           
            //nebenkriegsschauplatz
            searchText = searchText.TrimStart(' ');
            searchText = searchText.TrimEnd(' ');

            Stopwatch timer = new Stopwatch();
            timer.Start();
            // Without a position: the first 25 matches in list order are taken and then sorted by
            // name. A match whose number is among the favourites is flagged IsFavorite.
            if (gpsLocation == null)
            {
                updateSearchResultList(
                    gemeinden.Where(
                     x => x.searchModifiedOrtname.Contains(searchText)
                     ).Take(25)
                     .GroupJoin(favoriteList,
                         lst => lst.Gnr,
                         fav => fav.Gnr,
                         (lst, favCheck) => new { lst, favCheck = favCheck.DefaultIfEmpty() })
                     .SelectMany(a => a.favCheck, (a, fav) => new { a, fav })
                     .OrderBy(a => a.a.lst.Name)
                     .Select(a => new SearchListItem()
                     {
                         Gnr = a.a.lst.Gnr,
                         Name = a.a.lst.Name,
                         IsFavorite = (a.fav!=null),
                         FavImage = a.a.lst.FavImage,
                         IsPro = a.a.lst.HasApp,
                         HasAmtswege = a.a.lst.HasAmtswege && !a.a.lst.HasApp,
                         HasMapfinder = a.a.lst.HasMapfinder && !a.a.lst.HasAmtswege && !a.a.lst.HasApp,
                         SubTitle = ((App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)) ? "" : AppResourceTexts.ResourceManager.GetString("txtBl" + a.a.lst.Blnr, AppResourceTexts.Culture)
                     }
                       )
                   );
            }
            else
            {                                                                             
                // With a position: all matches are sorted by distance first and only then cut to
                // 25, so these are the 25 nearest matches.
                updateSearchResultList(gemeinden.Where(
                    x => x.searchModifiedOrtname.ToLower().Contains(searchText)
                    )
                     .GroupJoin(favoriteList,
                         lst => lst.Gnr,
                         fav => fav.Gnr,
                         (lst, favCheck) => new { lst, favCheck = favCheck.DefaultIfEmpty() })
                     .SelectMany(a => a.favCheck, (a, fav) => new { a, fav })
                     .OrderBy(a => gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, a.a.lst.Latitude, a.a.lst.Longitude))
                     .Select(a => new SearchListItem() { 
                         Gnr = a.a.lst.Gnr, 
                         Name = a.a.lst.Name,
                         IsFavorite = (a.fav!=null)
                         , FavImage = a.a.lst.FavImage,
                         IsPro = a.a.lst.HasApp,
                         HasAmtswege = a.a.lst.HasAmtswege && !a.a.lst.HasApp,
                         HasMapfinder = a.a.lst.HasMapfinder && !a.a.lst.HasAmtswege && !a.a.lst.HasApp,
                         SubTitle = ((App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)) ? String.Format("~{0:F1}km", gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, a.a.lst.Latitude, a.a.lst.Longitude)) : String.Format("{0}, ~{1:F1}km", AppResourceTexts.ResourceManager.GetString("txtBl" + a.a.lst.Blnr, AppResourceTexts.Culture), gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, a.a.lst.Latitude, a.a.lst.Longitude))
                     }
                       ).Take(25)
                   );
            }
            
            timer.Stop();


            // In Shell mode the municipalities listing the first result in their nachbarn are
            // placed directly below it.
            if (searchList.Count > 0)
            {
                //favoriten
                var closeones = (App.ApplicationRunAs == App.AppRunAs.Shell) ? gemeinden.Where(x => ((x.nachbarn != null) && x.nachbarn.Contains(searchList.FirstOrDefault().Gnr))) : null;
                
                if ((closeones != null) && (closeones.Any()))
                {
                    foreach (var item in closeones)
                    {
                        // Built with the same subtitle and mark rules as the main results, for
                        // both the GPS and the name ordering.
                        SearchListItem cls = new SearchListItem()
                        {
                            Gnr = item.Gnr,
                            Name = item.Name,
                            IsFavorite = (favoriteList != null) && ((favoriteList as ObservableCollection<gemeindeFavorite>).Where(f => f.Gnr.Equals(item.Gnr)).FirstOrDefault() != null),

                            FavImage = item.FavImage,
                            IsPro = item.HasApp,
                            HasAmtswege = !item.HasApp && item.HasAmtswege,
                            HasMapfinder = !item.HasApp && !item.HasAmtswege && item.HasMapfinder,
                            SubTitle = (gpsLocation == null) ? 
                                 ((App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)) ? "" : AppResourceTexts.ResourceManager.GetString("txtBl" + item.Blnr, AppResourceTexts.Culture)
                                 : ((App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN) || (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)) ?
                                    String.Format("~{0:F1}km", gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, item.Latitude, item.Longitude)) :                                                                
                                    String.Format("{0}, ~{1:F1}km", AppResourceTexts.ResourceManager.GetString("txtBl" + item.Blnr, AppResourceTexts.Culture), gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, item.Latitude, item.Longitude))
                        };
                         
                        var cFav=searchList.Where(f => f.Gnr.Equals(item.Gnr)).FirstOrDefault();
                        Int32 curGem = (cFav!= null)?   searchList.IndexOf(cFav ): -1;

                       // Not yet listed: inserted at position 1. Listed further down: moved to
                       // position 1. Already at 0 or 1: left where it is. Each later neighbour
                       // pushes earlier ones down, so the last one handled ends at position 1.
                       if (curGem == -1)
                           searchList.Insert(1, cls);
                        else if (curGem>1)
                        {
                            searchList.RemoveAt(curGem);
                            searchList.Insert(1, cls);
                        }
                    }
                }

                //Eintrag1
                lvSearch.ScrollTo(searchList[0], ScrollToPosition.Start, true);
            }
        }

        #region UI-Events
        /// <summary>
        /// Optionen und Suche ein oder ausblenden
        /// </summary>
        public bool toggleSearch()
        {
            // Shows or hides the search panel and returns the new visibility; false when the panel
            // was never built.
            if (slSearchView != null)
            {
                //vor dem ausblenden noch die eingabe bestätigen
                if (slSearchView.IsVisible)
                {
                    // Focus is removed before hiding, so the entry's input is completed.
                    Device.BeginInvokeOnMainThread(() => { searchEntry.Unfocus(); });
                }

                // Panel and its container always change together.
                slSearchView.IsVisible = alSlSearch.IsVisible = !slSearchView.IsVisible;

                //checken ob man die gps aktuellle posiiton nehmen soll
                if (slSearchView.IsVisible)
                {
                    // Opening the panel checks the stored GPS answer: never asked (None) shows the
                    // question and stores the answer, a stored answer is used directly.
                    App.MessageBoxButtons mbb = (App.MessageBoxButtons)Enum.Parse(typeof(App.MessageBoxButtons), SqlDatabase.getSetting(0, userSetting.SettingType.AllowGpsDistance, App.MessageBoxButtons.None.ToString()));
                    if (mbb == App.MessageBoxButtons.None)
                    {
                        SqlDatabase.getSetting(0, userSetting.SettingType.AllowGpsDistance, "");

                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleGps, AppResourceTexts.dlgTextGpsDistance, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok, (object s, App.MessageBoxResult mbr) =>
                        {
                            SqlDatabase.setSetting(0, userSetting.SettingType.AllowGpsDistance, mbr.ButtonClicked.ToString());
                            // Errors are shown only when the user has just answered the question.
                            GetGPS(mbr.ButtonClicked == App.MessageBoxButtons.Ok, true);
                        });
                    }
                    else
                    {
                        GetGPS(mbb == App.MessageBoxButtons.Ok, false);
                    }
                    // Focus is set on the main thread after the panel is shown, so the keyboard
                    // opens on the entry.
                    Device.BeginInvokeOnMainThread(() => { searchEntry.Focus(); });
                }

                // While searching the bar shows the active search button; otherwise the map button
                // returns.
                OnBarButtons(MainPage.BarButtons.ButtonSearch | (slSearchView.IsVisible ? MainPage.BarButtons.ButtonSearchActive : MainPage.BarButtons.ButtonMap));

                return slSearchView.IsVisible;
            }
            return false;

        }


        /// <summary>
        /// Clears the search text and, when useGPS is true, reads the position on a new task and
        /// reruns the search with it; with useGPS false the stored gpsLocation is left as it is.
        /// </summary>
        private void GetGPS(Boolean useGPS, Boolean showError = false)
        {
            setPlaceholderText();
            // Clearing the text fires TextChanged, which updates the results before the position
            // arrives.
            searchEntry.Text = "";

            if (useGPS)
            {
                busyLoader.setLoading(true);
                try
                {
                    new Task(() =>
                    {
                        try
                        {
                            // hasPermission is called back once permission is granted later, which
                            // restarts this method with errors shown.
                            if (App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, true, hasPermission))
                            {
                                gpsLocation = App.GetGpsLocation(false);

                                // A missing position shows the error only when showError is set;
                                // the search still runs below, sorted by name.
                                if (gpsLocation == null)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (showError)
                                        {
                                            App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgGpsError, App.MessageBoxButtons.Ok, null);
                                        }
                                    });
                                }
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Null arguments make the search run even though the text is
                                // unchanged.
                                EntrySearch_TextChanged(null, null);
                            });

                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // The busy indicator is hidden whatever happened in the task,
                            // including thrown errors, which are dropped.
                            busyLoader.setLoading(false);
                        }
                    }).Start();

                }
                catch (Exception)
                {
                    // Only reached when the task itself fails to start.
                    busyLoader.setLoading(false);
                }
            }
        }

        private void setPlaceholderText()
        {
            searchEntry.Placeholder = AppResourceTexts.gemeindeSuche;
        }

        #endregion
        /// <summary>
        /// Permission callback for GetGPS; a refusal does nothing.
        /// </summary>
        private void hasPermission(Boolean allowed)
        {
            if (allowed)
            {
                GetGPS(allowed, true);
            }
        }

        /// <summary>
        /// Back closes an open search panel and reports the press as handled; otherwise false
        /// leaves it to the caller.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (slSearchView!=null && slSearchView.IsVisible)
            {
                toggleSearch();
                return true;
            }

            return false;
        }

        /// <summary>
        /// mitteilen, dass Favoritenzahl sich geändert hat bzw nach bei erstellung
        /// </summary>
        public void SetFavoritenAnzahl(Int32 gnr)
        {
            // Only outside kiosk mode (App.KioskGnr is 0); runs on a background task and does not
            // wait for the result.
            if (App.KioskGnr == 0)
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        await Task.Delay(0);

                        // Language id 1 for German and 3 otherwise.
                        Gem2GoHttpConnection gem2goHttpConnection = new Gem2GoHttpConnection(gnr, (App.CurrentLanguage == App.Language.German ? 1 : 3), false);

                        // Sends the count of real favourites, as read when this line runs, through
                        // a connection built from the first one's Gnr and SprachId; errors are
                        // dropped.
                        var stss = new Gem2GoHttpConnection(gem2goHttpConnection.Gnr, gem2goHttpConnection.SprachId, false).setFavoritenAnzahl(GetFavoritenCount()).Result;
                    }
                    catch (Exception)
                    {
                    }
                });
        }

    }
}
