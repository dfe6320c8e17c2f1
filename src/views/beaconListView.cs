/*
 * Shows a beacon page built on MasterListView: a list of beacon entries fetched from the server,
 * topped by a header image, a title bar and a panel with a tappable switch that starts or stops
 * the app-wide beacon scanner. loadListData fetches the list synchronously, then posts all view
 * and collection changes to the main thread, where the items are rebuilt and the header views are
 * added through addViewBeforeList. The connection passed to loadListData is kept in a field, so
 * SetBeaconFoundAsync only works after a load has run. The scanner state itself lives in
 * App.taskBeaconScanner, and the tap handler reads it to decide which way to toggle.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class beaconListView : MasterListView
    {
        /// <summary>
        /// Set on each loadListData call; SetBeaconFoundAsync relies on it, so it is null until the
        /// first load.
        /// </summary>
        public Gem2GoHttpConnection connection;

        #region Properties

        /// <summary>
        /// Rebuilt on the main thread inside loadListData; it is cleared before refilling, so a
        /// reload replaces the entries rather than appending to them.
        /// </summary>
        public ObservableCollection<beaconItem> BeaconItems { get; set; }

        #endregion Properties

        /// <summary>
        /// Passes true to the base constructor and hides the base empty-list label, because when no
        /// beacons arrive nothing at all is built for this page.
        /// </summary>
        public beaconListView() : base (true)
        {
            ShowEmptyLabel = false;
            BeaconItems = new ObservableCollection<beaconItem>();
        }

        protected override bool ListHasSubtitle()
        {
            return false;
        }

        /// <summary>
        /// Tapping a list row opens the beacon view function of the connection.
        /// </summary>
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.ACO_BEACON_VIEW; 
        }

        /// <summary>
        /// Left empty, so the base switch-content event has no effect on this page.
        /// </summary>
        protected override void DoSwitchContent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each row is a two-column, two-row grid: image and text in the first row, and a one-unit
        /// separator line in the second.
        /// </summary>
        protected override DataTemplate getDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid cell = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
                ColumnDefinitionCollection columns = new ColumnDefinitionCollection();
                // Column 0 takes the configured list image width when list pictures are shown, and
                // 0 otherwise, so the text column then fills the whole row.
                columns.Add(new ColumnDefinition { Width = ListPicturesTyp() != eListImageTyp.None ? LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) : 0 });
                columns.Add(new ColumnDefinition { Width = GridLength.Star });
                cell.ColumnDefinitions = columns;
                RowDefinitionCollection rows = new RowDefinitionCollection();
                rows.Add(new RowDefinition());
                rows.Add(new RowDefinition { Height = 1 });
                cell.RowDefinitions = rows;

                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);

                if (ListPicturesTyp() != eListImageTyp.None)
                {
                    var img = new CircledImage();
                    LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);
                    // The image URL and both circle colours come from the bound item's Image and
                    // Farbe properties; the URL passes through imageSrcConverter.
                    img.SetBinding(CachedImage.CacheUrlSource, "Image", BindingMode.OneWay, imageSrcConverter);
                    img.SetBinding(CircledImage.BorderColorProperty, "Farbe", BindingMode.OneWay);
                    img.SetBinding(CircledImage.FillColorProperty, "Farbe", BindingMode.OneWay);
                    // Width and height -1 let the image size itself; only Y is proportional, so
                    // 0.5 centres it vertically in its cell.
                    AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0.5, -1, -1));
                    AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.YProportional);
                    // Keeps the image's accessibility text in step with the title, because the
                    // title text arrives later through the binding on Title.
                    lblTitle.PropertyChanged += (object sender, PropertyChangedEventArgs ev) =>
                    {
                        if (ev.PropertyName == Label.TextProperty.PropertyName)
                        {
                            img.AltText = AppResourceTexts.sprbildfor+" "+lblTitle.Text;
                        }
                    };
                    cell.Children.Add(new AbsoluteLayout { Children = { img } }, 0, 0);
                }

                var stackView = new StackLayout();
                stackView.VerticalOptions = LayoutOptions.CenterAndExpand;
                lblTitle.SetBinding(Label.TextProperty, "Title");
                stackView.Children.Add(lblTitle);
                // This class returns false here, so the subtitle label is only added when a
                // subclass overrides ListHasSubtitle.
                if(ListHasSubtitle())
                {
                    var lblSubtitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                    lblSubtitle.SetBinding(Label.TextProperty, "SubTitle");
                    stackView.Children.Add(lblSubtitle);
                }
                cell.Children.Add(stackView, 1, 0);

                BoxView separator = new BoxView
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Black
                };
                cell.Children.Add(separator, 0, 1);
                // Spans every column, 2 here, so the separator runs under both the image and the
                // text.
                Grid.SetColumnSpan(separator, cell.ColumnDefinitions.Count);
                return new ViewCell { View = cell };
            });
        }

        /// <summary>
        /// Runs the request synchronously via .Result, so the caller's thread waits for the server;
        /// a null or empty result builds neither items nor header views.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            this.connection = connection;
            // The function name and the tile guid, id and position from the loading data are sent
            // as request parameters.
            List<jsonBeacon> beaconlist = connection.getDataList<jsonBeacon>(data.Funktion.ToString(),
                    new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                    new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()),
                    new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
            if (beaconlist != null && beaconlist.Count > 0)
            {
                // The collection and all views are changed on the main thread, because the bound
                // list and the layout must not be touched from the loading thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    BeaconItems.Clear();
                    foreach (jsonDataItem item in beaconlist)
                    {
                        beaconItem newItem = new beaconItem();
                        // Each JSON item is turned into a beaconItem using the connection's Gnr.
                        newItem.loadFromJson(connection.Gnr, true, item);
                        BeaconItems.Add( newItem);
                    }
                    string headerTitle = data.Capiton;
                    // This literal is non-empty, so the header-image branch below always runs; the
                    // image shown is still the local intro.png.
                    string imageUrl = "https://images.example/system/web/GetImage.ashx?fileid=495895&mode=O";
                    var headerView = new StackLayout() { Spacing = 0 };

                    if (!string.IsNullOrEmpty(imageUrl))
                    {
                        TaggedImage headerImage = new TaggedImage();
                        // Picks the file path per platform, with the Assets folder used for the
                        // third platform argument.
                        headerImage.Source = ImageSource.FromFile(DeviceExtensions.OnPlatform<string>("intro.png", "intro.png", "Assets/intro.png"));
                        headerImage.HorizontalOptions = LayoutOptions.FillAndExpand;
                        headerImage.VerticalOptions = LayoutOptions.FillAndExpand;
                        headerImage.WidthRequest = LayoutSettings.appContainerWidth;
                        headerImage.HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailImage);
                        headerImage.Aspect = Aspect.AspectFill;
                  
                        if (!string.IsNullOrEmpty(headerTitle))
                        {
                            // The accessibility text is only set when the page has a caption;
                            // otherwise the image keeps no alt text.
                            headerImage.AltText = AppResourceTexts.sprbildfor + " " + headerTitle + ". " + AppResourceTexts.sprclicktoopen;
                        }
                        var imgView = new AbsoluteLayout();
                        var absoluteImage = new StackLayout() { Spacing = 0 };
                        absoluteImage.Children.Add(headerImage);
                        AbsoluteLayout.SetLayoutFlags(absoluteImage, Xamarin.Forms.AbsoluteLayoutFlags.All);
                        // Flags All with bounds (0,0,1,1) stretch the image holder over the whole
                        // absolute layout.
                        AbsoluteLayout.SetLayoutBounds(absoluteImage, new Rectangle(0, 0, 1, 1));
                        imgView.Children.Add(absoluteImage);

                        TextLabel headerTitleView = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFotoOverlay);
                        headerTitleView.VerticalOptions = LayoutOptions.FillAndExpand;
                        headerTitleView.HorizontalOptions = LayoutOptions.EndAndExpand;
                        // The overlay title label is created hidden and never given text, so only
                        // the half-transparent strip exists in the layout.
                        headerTitleView.IsVisible = false;
                        headerTitleView.BackgroundColor = Color.Black;
                        var fotoTitleBackground = new StackLayout();
                        fotoTitleBackground.VerticalOptions = LayoutOptions.End;
                        fotoTitleBackground.Opacity = 0.5;
                        fotoTitleBackground.Children.Add(headerTitleView);
                        // Proportional y of 1 pins the strip to the bottom edge while it keeps
                        // full width and height.
                        AbsoluteLayout.SetLayoutBounds(fotoTitleBackground, new Rectangle(0, 1, 1, 1));
                        AbsoluteLayout.SetLayoutFlags(fotoTitleBackground, Xamarin.Forms.AbsoluteLayoutFlags.All);
                        imgView.Children.Add(fotoTitleBackground);
                        headerTitleSearch.IsVisible = false;
                        headerView.Children.Add(imgView);
                    }
                    // The caption bar is shown under the image only when data.Capiton has text,
                    // using the second title colours and the detail spacings as padding.
                    if (!string.IsNullOrEmpty(headerTitle))
                    {
                        TextLabel title = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
                        title.TextColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.TextColor2);
                        title.Text = headerTitle;
                        var LblHolder = new StackLayout() { Spacing = 0 };
                        LblHolder.VerticalOptions = LayoutOptions.Center;
                        LblHolder.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundTitle2);
                        LblHolder.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
                        LblHolder.Children.Add(title);
                        headerView.Children.Add(LblHolder);
                    }
                    addViewBeforeList(headerView);

                    // Three auto-height rows, 20 units apart, stack the intro text, the scanner
                    // switch and the closing hint.
                    Grid root = new Grid()
                    {
                        Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
                    };
                    root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    root.RowSpacing = 20;

                    var beaconview = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center };
                    TextLabel lblBeaconIntro = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                    lblBeaconIntro.Text =  AppResourceTexts.lblBeaconIntro;
                    beaconview.Children.Add(lblBeaconIntro);
                    
                    
                    
                    // The switch frame is 95 percent of the app container width, for example 380
                    // for a width of 400.
                    var serSwitcher = new Frame { BackgroundColor = Color.LightGray, WidthRequest = LayoutSettings.appContainerWidth * 0.95d };
                    var scanning = new StackLayout { Orientation = StackOrientation.Horizontal };
                    TextLabel txtLbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelRatingSolidStar);
                    // The icon and label show the action a tap will perform: a null scanner task
                    // offers start, a running one offers stop.
                    txtLbl.Text = App.taskBeaconScanner == null ? FontAwesome.FAWifi : FontAwesome.FAWifiSlash;
                    scanning.Children.Add(txtLbl);
                    TextLabel txtLblBeaconSwitcher = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                    // Matches the label's font size to the icon so both read as one line.
                    txtLblBeaconSwitcher.CustomFontSize = txtLbl.CustomFontSize;
                    txtLblBeaconSwitcher.Text = App.taskBeaconScanner == null ? AppResourceTexts.lblSnStart : AppResourceTexts.lblSnStop;
                    scanning.Children.Add(txtLblBeaconSwitcher);
                    scanning.HorizontalOptions = LayoutOptions.Center;
                    serSwitcher.Content = scanning;
                    TapGestureRecognizer tgr = new TapGestureRecognizer();
                    tgr.Tapped += (s, e) =>
                     {
                        // The location permission is checked on every tap, but its result only
                        // gates starting the scanner; stopping never depends on it.
                        var test = App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, true);
                         if (App.taskBeaconScanner != null)
                         {
                             txtLbl.Text = FontAwesome.FAWifi;
                             txtLblBeaconSwitcher.Text = AppResourceTexts.lblSnStart;
                             // Icon and text are switched back to the start state before the task
                             // is stopped, and the automatic-scanner setting is saved as false.
                             App.StopBeaconScannerTask();
                             SqlDatabase.setSetting<bool>(0, userSetting.SettingType.HintBeaconScannerAutomatic, false);
                         }
                         else
                         {
                             if (test)
                             {
                                 txtLbl.Text = FontAwesome.FAWifiSlash;
                                 txtLblBeaconSwitcher.Text = AppResourceTexts.lblSnStop;
                                 // Starting uses the Gnr of the connection captured by this
                                 // handler, and stores true for the automatic-scanner setting so
                                 // the choice is kept.
                                 App.StartBeaconScannerTask(connection.Gnr);
                                 SqlDatabase.setSetting<bool>(0, userSetting.SettingType.HintBeaconScannerAutomatic, true);
                             }
                         }
                     };
                    serSwitcher.GestureRecognizers.Add(tgr);

                    var beaconClose = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center };
                    TextLabel lblBeaconHint = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                    lblBeaconHint.Text = AppResourceTexts.lblBeaconHint;
                    beaconClose.Children.Add(lblBeaconHint);

                    root.Children.Add(beaconview, 0, 0);
                    root.Children.Add(serSwitcher, 0, 1);
                    root.Children.Add(beaconClose, 0, 2);

                    // Wraps the grid with a bottom padding equal to the detail bottom spacing
                    // before it goes above the list.
                    var fakelist = new StackLayout { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
                    fakelist.Children.Add(root);

                    this.addViewBeforeList(fakelist);
                });
            }
        }
        /// <summary>
        /// Adds a padded text block above the list, using the content spacings on the left and
        /// right, the detail top spacing above, and nothing below.
        /// </summary>
        private void addActionBlockHeader(string sText)
        {
            var header = new StackLayout();
            TextLabel lblText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
            lblText.Text = sText;
            header.Children.Add(lblText);
            header.Padding = new Thickness { Left = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), Right = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), Top = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), Bottom = 0 };
            addViewBeforeList(header);
        }
        /// <summary>
        /// Reports a discovered beacon with its instance id, voltage and seen flag through the
        /// stored connection, so loadListData must have run first.
        /// </summary>
        public async Task SetBeaconFoundAsync(string instanceId, float Voltage, bool gesehen)
        {
            await connection.setBeaconDiscovered(instanceId, Voltage, gesehen);
        }
    }
}
