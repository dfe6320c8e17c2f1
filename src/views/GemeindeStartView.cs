/*
 * Builds a municipality's start screen: a full-height background image with the coat of arms,
 * title and an optional explore link, a translucent panel of recently used menu entries, and an
 * optional list of highlight tiles below. loadData constructs the whole view tree from the given
 * configuration and lists and replaces Content. BuildMostUsed fills the recent-entries panel
 * inside the start image, and Refresh reruns loadData with the stored arguments on the UI thread.
 * Taps either scroll down to the highlights, request a content switch through OnSwitchContent, or
 * raise OnMenuItemClicked for a recent entry.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Maps;
using System;
using gem2go.data.sql;
using System.Net.Http;

namespace Gem2Go.views
{
    /// <summary>
    /// View container for the start page; most fields are rebuilt on every loadData call, so they
    /// only reflect the latest load.
    /// </summary>
    public class GemeindeStartView : ViewContainer
    {
        #region Private Properties

        /// <summary>
        /// Configuration from the latest loadData call, also used by getOnMapClickData and Refresh.
        /// </summary>
        private gemeindeKonfig gmdConfig;
        /// <summary>
        /// Shared tap handler attached to the scroll-down action image; it decides by the sender's
        /// type what a tap does.
        /// </summary>
        private TapGestureRecognizer gestureRecognizer;

        /// <summary>
        /// Vertical stack of the start image followed by one grid per highlight item; set only when
        /// highlight items exist.
        /// </summary>
        private StackLayout slStartAndNews;

        /// <summary>
        /// Translucent panel of recently used entries, placed at the bottom of alStartImage;
        /// loadData clears it and sets it to null so BuildMostUsed creates a fresh one for the new
        /// start image.
        /// </summary>
        private StackLayout slTop;
        private List<menuItem> topItems;

        /// <summary>
        /// Centered column with the coat of arms, the title label and, when requested, the explore
        /// link.
        /// </summary>
        private StackLayout slWappenTitle;
        private CachedImage gemeindeImage;
        /// <summary>
        /// Absolute layout holding the darkened background image, the title column, the
        /// recent-entries panel and the scroll-down button; its height is pinned to the view height
        /// in LayoutChildren.
        /// </summary>
        private AbsoluteLayout alStartImage;
        /// <summary>
        /// Recent entries from the latest load, kept so Refresh can rebuild the panel.
        /// </summary>
        private List<menuItem> lastUsed;

        #endregion Private Properties

        #region Event And Delegates

        /// <summary>
        /// Signature of the event raised when an entry in the recent-entries panel is tapped.
        /// </summary>
        public delegate void MenuItemClicked(object sender, MenuItemClickedEventArgs e);

        public event MenuItemClicked OnMenuItemClicked;

        #endregion Event And Delegates

        /// <summary>
        /// Vorgängereinstellungen der Layouts
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Makes the start image exactly as tall as the view, so it fills the first screen and
            // the highlights start below the fold.
            if(alStartImage!=null)alStartImage.HeightRequest = height;
            base.LayoutChildren(x, y, width,height);
        }

        #region Constructor

        public GemeindeStartView()
        {
            // One recognizer reused for the scroll-down button. A TaggedImage with Tag true, or an
            // AbsoluteLayout, scrolls to Children[1] of the scrolled stack, which is the first
            // highlight grid; a TaggedImage with Tag false switches to the menu view.
            gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += (sender, e) =>
            {
                if (sender is TaggedImage)
                {
                    // Tag is unboxed as bool, so a tagged sender must carry a boolean tag.
                    if ((bool)((TaggedImage)sender).Tag)
                    {
                        ((ScrollView)Content).ScrollToAsync(((StackLayout)((ScrollView)Content).Content).Children[1], ScrollToPosition.Start, true);
                    }
                    else
                    {
                        OnSwitchContent(sender, new LoadContentEventArgs() 
                        { Target = LoadContentEventArgs.SwitchTarget.MenuView });
                    }
                }
                else if(sender is AbsoluteLayout)
                {
                    ((ScrollView)Content).ScrollToAsync(((StackLayout)((ScrollView)Content).Content).Children[1], ScrollToPosition.Start, true);
                }
            };
            // Passes the map and search bar buttons combined as flags.
            OnBarButtons((MainPage.BarButtons.ButtonMap | MainPage.BarButtons.ButtonSearch), false);
        }

        #endregion Constructor
        
        /// <summary>
        /// Ladet die Daten der Gemeindeanfangsseite
        /// </summary>
        public void loadData(gemeindeKonfig gmdConfig, List<menuItem> topItems, List<menuItem> lastUsed, bool ShowEntdecken)
        {
            // Arguments are stored so Refresh can rebuild the view with the same data.
            this.gmdConfig = gmdConfig;
            this.topItems = topItems;
            this.lastUsed = lastUsed;

            // The old panel is cleared and dropped because it belongs to the old start image;
            // BuildMostUsed then creates a new one.
            if (slTop != null)
            {
                slTop.Children.Clear();
                slTop = null;
            }
            // The new start image must exist before BuildMostUsed runs, because that method adds
            // the panel to alStartImage.
            alStartImage = new AbsoluteLayout();
            // Target size for resized image URLs is the app container size, so the background is
            // requested at full-screen resolution.
            ImageSourceValueConverter converter = new ImageSourceValueConverter()
            { PreferedWidth = (int)LayoutSettings.appContainerWidth, PreferedHeight = (int)LayoutSettings.appContainerHeight };
            gemeindeImage = new CachedImage(false, true)
            {
                Aspect = Aspect.AspectFill,
                UrlSource = converter.getResizedImageUrl(gmdConfig.StartImage, converter.PreferedWidth, converter.PreferedHeight, true),
                AltText = ""
            };
            // Proportional bounds (0,0,1,1) with all flags stretch the darkened image over the
            // whole start area.
            alStartImage.Children.Add(getDarkedImage(gemeindeImage, null), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);


            this.slWappenTitle = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };

            // The coat of arms is requested at 200x200 while displayed 100 units wide.
            slWappenTitle.Children.Add(new CachedImage(false, true)
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 100,
                UrlSource = converter.getResizedImageUrl(gmdConfig.HeaderIcon, 200, 200),
                AltText = AppResourceTexts.sprwappen
            });
            TextLabel headerTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelGemeindeStart, null);
            headerTitle.Text = gmdConfig.HeaderTitle;
            slWappenTitle.Children.Add(headerTitle);

            // The explore link is a label with a white one-unit underline pulled up by a negative
            // top margin so it sits just under the text.
            if (ShowEntdecken)
            {
                StackLayout slEntdecken = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 0
                };
                TextLabel lblEntdecken = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelGemeindeStartEntdecken, null);
                lblEntdecken.Text = AppResourceTexts.lblEntdecken;
                BoxView Underline = new BoxView
                {
                    BackgroundColor = Color.White,
                    HeightRequest = 1,
                    Margin = new Thickness(0, -8, 0, 0)
                };
                // Tapping the link switches to the menu view; whether the link then hides depends
                // on the run mode, as the comment inside says.
                TapGestureRecognizer tgr = new TapGestureRecognizer();
                tgr.Tapped += (sender, e) =>
                {
                    OnSwitchContent(sender, new LoadContentEventArgs()
                    { Target = LoadContentEventArgs.SwitchTarget.MenuView }
                    );
                    // The link hides itself after the tap unless the app runs as Gem2GoSOLNOREN. For
                    // Gem2GoSOLNORENShell the second operand makes it hide too.
                    if (App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
                    {
                        slEntdecken.IsVisible = false;
                    }
                };
                slEntdecken.Children.Add(lblEntdecken);
                slEntdecken.Children.Add(Underline);
                slEntdecken.GestureRecognizers.Add(tgr);
                slWappenTitle.Children.Add(slEntdecken);
            }

            // Width and height of -1 let the column size itself, and the position 0.5/0.5 centers
            // it in the start image.
            alStartImage.Children.Add(slWappenTitle, new Rectangle(0.5, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional);

            // Adds the recent-entries panel on top of the background before the scroll-down
            // button, so the button is added later and sits above it.
            BuildMostUsed(lastUsed);
            // Font size scales with the container height, for example 800 units tall gives 52.
            ActionImage ai = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAAngleDown, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularBigAction)
            {
                CustomFontSize = LayoutSettings.appContainerHeight * 0.065
            };
            // Placed near the bottom-right corner by proportional position.
            alStartImage.Children.Add(ai, new Rectangle(0.95, 0.97, -1, -1), AbsoluteLayoutFlags.PositionProportional);

            ai.GestureRecognizers.Add(gestureRecognizer);

            // With highlights the page scrolls: the start image comes first and the grids follow.
            // Without them the scroll-down button is hidden and only the start image is shown.
            if (topItems != null && topItems.Count > 0)
            {
                slStartAndNews = new StackLayout { Orientation = StackOrientation.Vertical,Padding=0,Spacing=0 };

                slStartAndNews.Children.Add(alStartImage);

                // Each highlight gets a white two-row grid, with the image in row 0 and the title
                // in row 1; row heights come from the layout settings.
                foreach (menuItem item in topItems)
                {
                    Grid g = new Grid()
                    {
                        RowSpacing = 0,
                        BackgroundColor = Color.White,
                        RowDefinitions = new RowDefinitionCollection
                         {
                             new RowDefinition {Height = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ImageHighLight)},
                             new RowDefinition {Height = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.TitleHighLight)}
                         }
                    };
                    slStartAndNews.Children.Add(g);

                    // Items without an image leave row 0 empty but keep its height.
                    if (!string.IsNullOrEmpty(item.Image))
                    {
                        CachedImage highLight = new CachedImage(false, true);
                         LayoutSettings.setLayoutImage(highLight, LayoutSettings.LayoutImage.HighLight);
                        highLight.UrlSource = converter.getResizedImageUrl(item.Image, (int)LayoutSettings.appContainerWidth,
                            (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ImageHighLight), true);
                        highLight.AltText = item.Text;
                        g.Children.Add(highLight, 0, 0);
                    }
                    AbsoluteLayout topText = new AbsoluteLayout
                    {
                        Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, 0, 0)
                    };
                    TextLabel lblHighLight = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelTopNews, null);
                    lblHighLight.Text = item.Text;
                    topText.Children.Add(lblHighLight, new Rectangle(0, 0.5, -1, -1), AbsoluteLayoutFlags.YProportional);
                    g.Children.Add(topText, 0, 1);

                    // The item is passed as the command parameter and read back from the event
                    // arguments, so each grid opens its own item.
                    var topTgr = new TapGestureRecognizer();
                    topTgr.CommandParameter = item;
                    topTgr.Tapped += (sender, e) =>
                    {
                        // Opens a generic view using the item's tile function, with the item
                        // itself as source data.
                        menuItem item2 = (menuItem)((TappedEventArgs)e).Parameter;
                        OnSwitchContent(sender, new LoadContentEventArgs() 
                        { 
                            Target = LoadContentEventArgs.SwitchTarget.GenericView, 
                            TargetFunktion = item2.KachelFunktion,
                            SourceItemData=item2
                        });
                    };

                    g.GestureRecognizers.Add(topTgr);
                }

                // The accessibility text is set only when there is something to scroll to.
                ai.AltText = AppResourceTexts.sprnachuntenscrollen;

                // Clipping is off here while the image-only variant clips; Children[1] of this
                // stack is the scroll target of the shared tap handler.
                Content = new ScrollView() { Content = slStartAndNews, IsClippedToBounds = false };
            }
            else
            {
                ai.IsVisible = false;
                Content = new ScrollView() { Content = alStartImage, IsClippedToBounds = true };
            }
        }

        /// <summary>
        /// Ladet die letztverwendeten Buttons und baut die Sicht entsprechend zusammen
        /// </summary>
        /// <param name="lastUsed"></param>
        public void BuildMostUsed(List<menuItem> lastUsed)
        {
            // A null or empty list leaves any existing panel unchanged.
            if (lastUsed != null && lastUsed.Any())
            {
                // An existing panel is reused and emptied, keeping its original height; a new
                // panel gets its height from the entry count.
                if (slTop != null)
                {
                    slTop.Children.Clear();
                }
                else
                {
                    // Height is the container height divided by (8 − count); for example 3 entries
                    // on an 800-unit container give 800 / 5 = 160.
                    slTop = new StackLayout { Orientation = StackOrientation.Vertical,Padding=0,Spacing=0, BackgroundColor = new Color(100, 100, 100, 0.8), HeightRequest = LayoutSettings.appContainerHeight / (8 - lastUsed.Count) };
                    slTop.Opacity = 0.8;
                    alStartImage.Children.Add(slTop, new Rectangle(0, 1, -1, -1), AbsoluteLayoutFlags.PositionProportional);
                }

                // Single-column grid with 2n+1 rows for n entries: an auto-height separator row
                // before each entry, a star-height entry row, and a closing auto-height row after
                // the last entry.
                Grid linksgven = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition()
                    }

                };

                // For 2 entries this loop adds rows 0 to 4: separators at 0 and 2, entries at 1
                // and 3, and the closing row at 4.
                var row = 0;
                foreach (menuItem item in lastUsed)
                {
                    linksgven.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                    linksgven.RowDefinitions.Add(new RowDefinition() { });
                    row++;
                    // The closing row is added only after the last entry.
                    if (row == lastUsed.Count)
                    {
                        linksgven.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                    }
                }
                linksgven.VerticalOptions = LayoutOptions.FillAndExpand;

                // The second pass places a separator and then the entry, advancing the row after
                // each.
                row = 0;
                foreach (menuItem item in lastUsed)
                {
                    BoxView line = LayoutSettings.getLayoutLine();
                    // The first separator is transparent, so gray lines appear only between
                    // entries.
                    line.BackgroundColor = row == 0 ? Color.Transparent : Color.Gray;
                    linksgven.Children.Add(line, 0, row);
                    row++;

                    StackLayout sl = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    TextLabel lblLinksgen = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelGemeindeStartTopUsed, null);
                    lblLinksgen.Text = item.Text;
                    lblLinksgen.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    lblLinksgen.HorizontalTextAlignment = TextAlignment.Center;

                    sl.Children.Add(lblLinksgen);
                    // The foreach variable is a new variable on each iteration, so each handler
                    // raises the event with its own entry's GUID and group order.
                    var itemtgr = new TapGestureRecognizer();
                    itemtgr.Tapped += (sender, e) =>
                    {
                        OnMenuItemClicked(sender, new MenuItemClickedEventArgs() { MenuGuid = item.KachelGid, MenuGroupReihung = item.GruppeReihung });
                    };
                    sl.GestureRecognizers.Add(itemtgr);

                    linksgven.Children.Add(sl, 0, row);
                    row++;
                    // After the last entry, row equals 2n, the closing row's index, which receives
                    // a transparent line.
                    if (row == linksgven.RowDefinitions.Count - 1)
                    {
                        BoxView line2 = LayoutSettings.getLayoutLine();
                        line2.BackgroundColor = Color.Transparent;
                        linksgven.Children.Add(line2, 0, row);
                    }
                }
                // The grid is added after it is fully built; a reused panel holds only this new
                // grid because it was cleared above.
                slTop.Children.Add(linksgven);
            }
        }

        /// <summary>
        /// Gibt die Daten der angezeigten Kartenposition der Gemeinde zurück
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            // Returns a single pin at the municipality's coordinates and title; it reads
            // gmdConfig, so loadData must have run first.
            mapViewData data = new mapViewData();
            data.Pins = new List<mapViewDataPin>();
            data.Pins.Add(new mapViewDataPin() { PinTitle = gmdConfig.Title, Latitude = gmdConfig.Latitude, Longitude = gmdConfig.Longitude });
            return data;
        }

        /// <summary>
        /// Aktualisiert die Anzeige diese Seite
        /// </summary>
        public void Refresh()
        {         
            // loadData replaces Content, so it is marshalled to the UI thread. The explore link
            // shows only for the SOLNOREN run modes.
            Device.BeginInvokeOnMainThread(()=> {
                loadData(this.gmdConfig,
                this.topItems,
                this.lastUsed,(App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell));
            } );
        }


    }
}
