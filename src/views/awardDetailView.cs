/*
 * Shows point-based awards, either as one award's detail or as a grid of award tiles filtered by
 * route, with a point total and a progress bar. loadDetailData picks the mode: a tapped award
 * arrives as SourceItem and is shown alone. Otherwise the award list and its route filter are
 * fetched, and the filter's ItemSelected handler rebuilds the grid for the chosen route. Reached
 * awards not yet stored in SqlDatabase are queued on popUps and shown one at a time; each closed
 * pop-up pops the next one into alRootLayout. Tiles below the first screen get their image URL
 * only when ScrollView_Scrolled reaches them, which relies on fotoContainer holding the tiles in
 * the same order as awardList filtered by the selected route.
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
    /// State here is shared between loading, the filter handler, the scroll handler and the pop-up
    /// taps. fotoContainer and lvAwardFilter stay null until list mode has been built, so the
    /// scroll and back handlers test them before use.
    /// </summary>
    public class awardDetailView : MasterDetailView
    {
        //Store for award-items
        private List<awardItem> awardList;

        //Container for award icons
        private Grid fotoContainer;

        //Filter for Awards
        private ListView lvAwardFilter;

        //one or several pop-up windows for rewarded prizes
        private Stack<AbsoluteLayout> popUps = new Stack<AbsoluteLayout>();

        /// <summary>
        /// The scroll subscription is made for both modes. In single-award mode fotoContainer stays
        /// null, so the handler does nothing there; scrollView comes from the base view.
        /// </summary>
        public awardDetailView()
        {
            awardList = new List<awardItem>();
            scrollView.Scrolled += ScrollView_Scrolled;
        }

        /// <summary>
        /// Only tap events carry an award: the recognizer's CommandParameter arrives as
        /// TappedEventArgs.Parameter and becomes SourceItemData. The new view therefore loads with
        /// an awardItem and takes the single-award branch of loadDetailData. Any other event type
        /// is ignored.
        /// </summary>
        protected override void DoSwitchContent(object sender, EventArgs e)
        {
            if(e is TappedEventArgs)
                OnSwitchContent(sender, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.AwardviewDetail, KachelPosition = _loaderData.KachelPosition, SourceItemData = (awardItem)((TappedEventArgs)e).Parameter });
        }

        /// <summary>
        /// The filter list is an overlay in alRootLayout. While it is open, back closes it and
        /// returns true so the press counts as handled and the page stays; otherwise the base view
        /// decides.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (lvAwardFilter != null && lvAwardFilter.IsVisible)
            {
                lvAwardFilter.IsVisible = false;

                return true;
            }   

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Überschreibt die virtual method loadDetailData, um detailspeziefische Inhalte zu laden, bzw anzuzeigen.
        /// </summary>
        /// <param name="data">parameter, welche die Funktion, DetailOnrGnr und SourceItem beinhalten</param>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Single-award mode. The view is built from the awardItem alone, without a server
            // request.
            if (data.SourceItem != null && data.SourceItem is awardItem)
            {
                var awardItem = (awardItem)data.SourceItem;

                // All view changes and the SQL check are queued to the main thread with
                // Device.BeginInvokeOnMainThread.
                Device.BeginInvokeOnMainThread(new Action(delegate
                {
                    // A reached award shows its photo and its text; an unreached one gets an empty
                    // photo and shows its info text instead.
                    LoadStartElements(awardItem.reached ? awardItem.foto : "", awardItem.Title);

                    // The web view is added only when the chosen text is not empty, so an award
                    // without text shows just the header.
                    if (!string.IsNullOrEmpty(awardItem.reached ? awardItem.text : awardItem.info))
                    {
                        var StatementWebView = new WebViewRender();

                        StatementWebView.HtmlBodyContent = awardItem.reached ? awardItem.text : awardItem.info;

                        addContainer(ContainerType.FullWidth, StatementWebView);
                    }

                    // Opening a reached award stores it unless a saved entry already has the same
                    // Gnr, routesonr and onr. Stored awards no longer get a pop-up in list mode,
                    // so tapping a tile or a pop-up's info button ends up here.
                    if (awardItem.reached)
                    {
                        var savedAwards = SqlDatabase.AwardList(connection.Gnr);

                        if (savedAwards == null || !savedAwards.Any(a => a.Gnr == connection.Gnr && a.routesonr == awardItem.routesonr && a.onr == awardItem.onr))
                        {
                            SqlDatabase.AwardAdd(awardItem);
                        }
                    }
                }));
            }
            else
            {
                // List mode: the request sends DetailOnrGnr as onrgnr, and .Result blocks until
                // the response is there. Only the first returned jsonAward is used, and a null or
                // empty result leaves the view unbuilt.
                var result = connection.getDataList<jsonAward>(data.Funktion.ToString(), new KeyValuePair<string,string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

                if (result != null && result.Count > 0)
                {

                    // awardList is replaced, not appended to, so a new load drops the old items;
                    // the filter handler and the scroll handler read this same list.
                    awardList = new List<awardItem>();

                    var jawards = result[0];

                    foreach (jsonAwardItem awardJson in jawards.awards)
                    {
                        var award = new awardItem();

                        award.loadFromJson(connection.Gnr, true, awardJson);

                        awardList.Add(award);
                    }

                    // Each entry's Value is later unboxed with (int) in the selection handler and
                    // the scroll handler, so it has to hold the route number as an int.
                    List<ListBoxHelper.ListBoxEntry> awardFilter = new List<ListBoxHelper.ListBoxEntry>();

                    foreach (jsonAwardFilter jf in jawards.filter)
                    {
                        awardFilter.Add(new ListBoxHelper.ListBoxEntry { Value = jf.routesonr, Text = jf.bez });
                    }

                    Device.BeginInvokeOnMainThread(new Action(delegate
                    {
                        // SchnitzelJagd rows for this Gnr and the stored user id and name supply
                        // the points. Each row is flagged aktiv when its onrAsInt matches a filter
                        // route, or when any filter entry has the value 0, and is then written
                        // back. Example: filters 0 and 7 make every row aktiv; filters 7 and 9
                        // leave a row with onrAsInt 4 inactive.
                        var sqlSchnitzelJagdItems = SqlDatabase.SchnitzelJagdList(connection.Gnr,
                                                                                  SqlDatabase.getSetting<string>(0, userSetting.SettingType.SchnitzelJagdUserId, ""),
                                                                                  SqlDatabase.getSetting<string>(0, userSetting.SettingType.SchnitzelJagdUserName, ""));

                        if (sqlSchnitzelJagdItems != null)
                        {
                            foreach (var sqlSchnitzelJagdItem in sqlSchnitzelJagdItems)
                            {
                                sqlSchnitzelJagdItem.aktiv = awardFilter.Any(a => (int)a.Value == 0 || (int)a.Value == sqlSchnitzelJagdItem.onrAsInt);

                                SqlDatabase.SchnitzelJagdUpdate(sqlSchnitzelJagdItem);
                            }
                        }

                        // The title comes from the calling menuItem if there is one, else from the
                        // generic awards label. SourceItem is not an awardItem in this branch, so
                        // it is cast to menuItem.
                        LoadStartElements(null, data.SourceItem != null ? ((menuItem)data.SourceItem).Title : AppResourceTexts.lblAwards, coloredBackground: false);

                        // Filter bar: an auto-width column for the label and a star column for the
                        // list box view.
                        Grid grFilter = new Grid
                        {
                            BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
                            Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                                    LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
                        };

                        var stFilter = new StackLayout
                        {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
                        };

                        grFilter.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        grFilter.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                        stFilter.Children.Add(grFilter);

                        TextLabel lblFilter = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);

                        lblFilter.VerticalOptions = LayoutOptions.Center;
                        lblFilter.Text = "";

                        grFilter.Children.Add(lblFilter, 0, 0);

                        View lbAwardFilter;

                        // getListBox hands back two views through out parameters: the view placed
                        // in the bar, and the ListView lvAwardFilter. The ListView goes into
                        // alRootLayout as an overlay, and that overlay is what OnBackButtonPressed
                        // hides.
                        ListBoxHelper.getListBox(-1, awardFilter, out lbAwardFilter, out lvAwardFilter, false, AppResourceTexts.lblAwards, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);

                        grFilter.Children.Add(lbAwardFilter, 1, 0);

                        alRootLayout.Children.Add(lvAwardFilter);

                        // With one route or none there is nothing to choose, so the bar is hidden.
                        // It is still built, because its ListView drives the first selection
                        // below.
                        stFilter.IsVisible = awardFilter.Count > 1;

                        addContainer(ContainerType.FullWidth, stFilter);

                        // slDetailData is the only container rebuilt on each selection; everything
                        // above it is built once per load.
                        var slDetailData = new StackLayout();

                        addContainer(ContainerType.FullWidth, slDetailData);

                        // Each selection clears slDetailData and rebuilds, in this order: the
                        // award name and point rows, the collected-points row, the progress bar
                        // and a two-column tile grid. fotoContainer is replaced here, so the
                        // scroll handler always works on the current route's tiles.
                        lvAwardFilter.ItemSelected += new EventHandler<SelectedItemChangedEventArgs>(delegate (object s, SelectedItemChangedEventArgs e)
                        {
                            slDetailData.Children.Clear();

                            StackLayout LeftContainerOverlapAward = new StackLayout();

                            LeftContainerOverlapAward.Padding = new Thickness()
                            {
                                Left = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                Right = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                Top = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                Bottom = 0
                            };

                            StackLayout LeftContainerOverlapAwardPoints = new StackLayout();

                            LeftContainerOverlapAwardPoints.Padding = new Thickness()
                            {
                                Left = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                Right = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                Top = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                Bottom = 0
                            };

                            StackLayout LeftContainerOverlapAwardProgress = new StackLayout();

                            LeftContainerOverlapAwardProgress.Padding = new Thickness()
                            {
                                Left = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                Right = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                Top = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                Bottom = 0
                            };

                            fotoContainer = new Grid();
                            fotoContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                            fotoContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                            fotoContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                            slDetailData.Children.Add(LeftContainerOverlapAward);
                            slDetailData.Children.Add(LeftContainerOverlapAwardPoints);
                            slDetailData.Children.Add(LeftContainerOverlapAwardProgress);
                            slDetailData.Children.Add(fotoContainer);

                            // The selected entry's Value is the route number; 0 stands for all
                            // routes when points are summed below.
                            int routesonr = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;

                            int punkteGesammelt = 0;

                            var routeAwards = awardList.Where(x => x.routesonr.Equals(routesonr));

                            // If the route has no awards, the four containers stay empty and
                            // neither the points row nor the progress bar is shown.
                            if (routeAwards != null && routeAwards.Any())
                            {
                                if(sqlSchnitzelJagdItems != null)
                                {
                                    // Points count only aktiv rows of this route, or of every
                                    // route when routesonr is 0. Example: aktiv rows with 20 and
                                    // 15 points on route 7 give 35 when route 7 is selected.
                                    punkteGesammelt = sqlSchnitzelJagdItems.Where(w => w.aktiv && (w.onrAsInt == routesonr || routesonr == 0)).Sum(sum => sum.userpunkte);

                                    Grid grOverlap = new Grid();

                                    grOverlap.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                                    grOverlap.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                                    TextLabel lblPunkteGesammelt = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailAction);

                                    lblPunkteGesammelt.HorizontalOptions = LayoutOptions.Start;

                                    lblPunkteGesammelt.Text = AppResourceTexts.lblPunkteGesammelt;

                                    TextLabel lblPunkte = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailAction);

                                    lblPunkte.HorizontalOptions = LayoutOptions.End;

                                    // The singular label is used only for exactly 1 point, so 0
                                    // points takes the plural.
                                    lblPunkte.Text = punkteGesammelt + " " + (punkteGesammelt != 1 ? AppResourceTexts.lblPunkte : AppResourceTexts.lblPunkt);

                                    grOverlap.Children.Add(lblPunkteGesammelt, 0, 0);
                                    grOverlap.Children.Add(lblPunkte, 1, 0);

                                    LeftContainerOverlapAwardPoints.Children.Add(grOverlap);
                                }

                                // Saved awards are read once per selection and decide whether a
                                // reached award still needs a pop-up.
                                var savedAwards = SqlDatabase.AwardList(connection.Gnr);

                                foreach (awardItem award in awardList.Where(x => x.routesonr.Equals(routesonr)))
                                {
                                    var st = new StackLayout();

                                    TapGestureRecognizer tapAward = new TapGestureRecognizer();

                                    tapAward.CommandParameter = award;
                                    // Tapping a tile opens that award's detail and removes its
                                    // highlight frame, since opening a reached award stores it.
                                    tapAward.Tapped += delegate (object sender, EventArgs ev)
                                    {
                                        DoSwitchContent(sender, ev);

                                        st.Padding = new Thickness(0, 0, 0, 0);
                                        st.BackgroundColor = Color.Transparent;
                                    };

                                    CachedImage awardImage = new CachedImage(false, true);

                                    awardImage.GestureRecognizers.Add(tapAward);

                                    // Tiles are square and half the container width wide, so two
                                    // fit per row. A row is therefore appContainerWidth / 2 high,
                                    // and the lazy-loading math below and in ScrollView_Scrolled
                                    // relies on that.
                                    awardImage.WidthRequest = awardImage.HeightRequest = LayoutSettings.appContainerWidth / 2.0;
                                    awardImage.Aspect = Aspect.AspectFill;

                                    // Unreached awards are drawn faint. The same comparison sets
                                    // reached on the next line, and reached is what the
                                    // single-award branch reads when this tile is opened.
                                    if (punkteGesammelt < award.punkte)
                                        awardImage.Opacity = 0.1;

                                    awardImage.BackgroundColor = Color.White;

                                    award.reached = punkteGesammelt >= award.punkte;

                                    if (award.reached)
                                    {
                                        // A reached award that has not been saved gets a 3-unit
                                        // colored frame and a queued pop-up; the frame goes away
                                        // when the tile or the pop-up is tapped. This check
                                        // matches on routesonr and onr only.
                                        if (savedAwards == null || !savedAwards.Any(a => a.routesonr == award.routesonr && a.onr == award.onr))
                                        {
                                            st.Padding = new Thickness(3, 3, 3, 3);
                                            st.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.ImageBorderColor);

                                            popUps.Push(CreatePopupPanel(AppResourceTexts.lblGewonnen, award.bez, "", st, award));
                                        }
                                    }

                                    // Pixel size for the resized image request: layout units times
                                    // display density.
                                    int imgSize = (int)(awardImage.WidthRequest * LayoutSettings.appDisplayDensity);

                                    // Only tiles in the first screen get an image URL now. The
                                    // left side is how many tile rows fit in the container height;
                                    // the right side is this tile's row (count / 2, integer
                                    // division). Example: height 600 and width 360 give 600 / 180
                                    // = 3.33, so tiles 0 to 7 (rows 0 to 3) load now and tile 8
                                    // (row 4) waits for scrolling.
                                    if (LayoutSettings.appContainerHeight / (LayoutSettings.appContainerWidth / 2.0) > fotoContainer.Children.Count / 2)
                                    {
                                        awardImage.UrlSource = award.getResizedImageUrl(award.foto, imgSize, imgSize, true);
                                    }

                                    st.Children.Add(awardImage);

                                    // The child count before adding is the tile's index: column is
                                    // index % 2 and row is index / 2. Tiles therefore fill left to
                                    // right, then top to bottom, in awardList order.
                                    fotoContainer.Children.Add(st, fotoContainer.Children.Count % 2, fotoContainer.Children.Count / 2);

                                    Grid grAward = new Grid();

                                    grAward.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                                    grAward.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                                    TextLabel lblAwardBez = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);

                                    lblAwardBez.HorizontalOptions = LayoutOptions.Start;

                                    lblAwardBez.Text = award.bez;

                                    TextLabel lblAwardPunkte = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);

                                    lblAwardPunkte.HorizontalOptions = LayoutOptions.End;

                                    lblAwardPunkte.Text = award.punkte + " " + (award.punkte != 1 ? AppResourceTexts.lblPunkte : AppResourceTexts.lblPunkt);

                                    grAward.Children.Add(lblAwardBez, 0, 0);
                                    grAward.Children.Add(lblAwardPunkte, 1, 0);

                                    LeftContainerOverlapAward.Children.Add(grAward);
                                }

                                // awardMax is the highest point value among the route's awards,
                                // which is the amount needed to reach every award of the route.
                                var routeAwardsForMax = awardList.Where(x => x.routesonr.Equals(routesonr));

                                int awardMax = 0;

                                if(routeAwardsForMax != null && routeAwardsForMax.Any())
                                {
                                    awardMax = awardList.Where(x => x.routesonr.Equals(routesonr)).Max(max => max.punkte) * 1;
                                }

                                // progress is collected points divided by awardMax, capped at 1,
                                // and a route whose highest value is 0 counts as complete.
                                // Example: 30 of 50 gives 0.6, and 70 of 50 is capped to 1.
                                double progress = 0;

                                if (awardMax > 0)
                                    progress = (double)punkteGesammelt / awardMax;
                                else
                                {
                                    progress = 1;
                                }

                                if (progress > 1)
                                    progress = 1;

                                // The bar starts at 0 and animates linearly to the value over 500
                                // ms each time a route is selected.
                                var progressBar2 = new ColorProgressBar() { Progress = 0};

                                progressBar2.BarColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.ImageBorderColor);
                                
                                progressBar2.ProgressTo(progress, 500, Easing.Linear);

                                LeftContainerOverlapAwardProgress.Children.Add(progressBar2);
                            }
                        });

                        // Setting SelectedItem raises ItemSelected, which builds the first route's
                        // view and pushes its pop-ups before the code below runs. An empty list
                        // yields null, and then nothing is selected or built.
                        lvAwardFilter.SelectedItem = ((List<ListBoxHelper.ListBoxEntry>)lvAwardFilter.ItemsSource).FirstOrDefault();

                        if (lvAwardFilter.SelectedItem != null)
                        {
                            // Routes other than the selected one have no tiles yet, so their
                            // reached awards are found here. One award per routesonr is taken so
                            // that each other route is walked once.
                            int selOnr = (int)((ListBoxHelper.ListBoxEntry)lvAwardFilter.SelectedItem).Value;

                            var savedAwards = SqlDatabase.AwardList(connection.Gnr);

                            foreach (awardItem item in awardList.Where(x => !x.routesonr.Equals(selOnr)).GroupBy(x => x.routesonr).Select(g => g.First()))
                            {
                                int punkteRoute = 0;

                                if (sqlSchnitzelJagdItems != null)
                                {
                                    // Points for such a route count only aktiv rows with exactly
                                    // that onrAsInt; the rule that 0 means every route does not
                                    // apply here.
                                    punkteRoute = sqlSchnitzelJagdItems.Where(w => w.aktiv && w.onrAsInt == item.routesonr).Sum(sum => sum.userpunkte);
                                }

                                foreach (awardItem award in awardList.Where(x => x.routesonr.Equals(item.routesonr)))
                                {
                                    if (punkteRoute >= award.punkte)
                                    {
                                        // reached is set before any pop-up exists, so opening the
                                        // award from the pop-up's info button takes the
                                        // stored-on-open path of the single-award branch.
                                        award.reached = true;

                                        if (savedAwards == null || !savedAwards.Any(a => a.routesonr == award.routesonr && a.onr == award.onr))
                                        {
                                            // These pop-ups have no tile to unframe, so st is
                                            // null. They are pushed after the selected route's
                                            // pop-ups, so the stack shows them first.
                                            popUps.Push(CreatePopupPanel(AppResourceTexts.lblGewonnen, award.bez, "", null, award));
                                        }
                                    }
                                }
                            }
                        }

                        // Only the top pop-up is shown. The rest wait in popUps until the current
                        // one is closed or its info button is tapped.
                        if (popUps != null && popUps.Count > 0)
                        {
                            alRootLayout.Children.Add(popUps.Pop());
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Loads images for tiles that scrolling brings into reach. The reach is ScrollY plus the
        /// grid's top plus one container height; dividing by the row height (half the width) and
        /// rounding up gives the rows to fill. Example: ScrollY 400, top 200, height 600 and width
        /// 360 give 1200 / 180 = 6.67, so 7 rows or 14 tiles.
        /// </summary>
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (fotoContainer != null)
            {
                int fotoContainerHeight = (int)(e.ScrollY + fotoContainer.Bounds.Top + LayoutSettings.appContainerHeight);

                int imgSize = (int)((LayoutSettings.appContainerWidth / 2.0) * LayoutSettings.appDisplayDensity);

                int rows = (int)Math.Ceiling(fotoContainerHeight / (LayoutSettings.appContainerWidth / 2.0));

                // Tile i was created from the i-th award of the selected route, so the same filter
                // rebuilds the list with matching indexes. Without a selection the whole awardList
                // is used.
                var shownAwards = lvAwardFilter != null && lvAwardFilter.SelectedItem != null
                    ? awardList.Where(x => x.routesonr.Equals((int)((ListBoxHelper.ListBoxEntry)lvAwardFilter.SelectedItem).Value)).ToList()
                    : awardList;

                // The loop stops at whichever ends first: the reachable rows times two, the tiles
                // present, or the awards shown.
                for (int i = 0; i < rows * 2 && i < fotoContainer.Children.Count && i < shownAwards.Count; i++)
                {
                    // Each tile is a StackLayout whose first child is the CachedImage. An empty
                    // UrlSource marks a tile not loaded yet, so tiles that already have a URL are
                    // not set again.
                    var awardImage = (CachedImage)((StackLayout)fotoContainer.Children[i]).Children[0];

                    if (String.IsNullOrEmpty(awardImage.UrlSource))
                    {
                        awardImage.UrlSource = shownAwards[i].getResizedImageUrl(shownAwards[i].foto, imgSize, imgSize, true);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one full-screen pop-up for a won award: a half-transparent black backdrop, and on
        /// it a centered white box with a header (HeaderText and a close button) and a row with an
        /// image beside AwardBez, AwardText and an info button. st is the framed tile to reset on
        /// tap and may be null. The panel is only returned; callers push it on popUps, and it
        /// appears once popped into alRootLayout.
        /// </summary>
        private AbsoluteLayout CreatePopupPanel(string HeaderText, string AwardBez, string AwardText, StackLayout st, awardItem award)
        {
            AbsoluteLayout overlayPopUp = new AbsoluteLayout();

            // Bounds 0,0,1,1 with all flags proportional make the overlay fill its parent.
            AbsoluteLayout.SetLayoutBounds(overlayPopUp, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(overlayPopUp, AbsoluteLayoutFlags.All);

            TapGestureRecognizer CreatePopupPanel_tapSpenden = new TapGestureRecognizer();

            ActionImage ButtonClose = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FATimes, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightActionClose);

            ButtonClose.CircleSize = 35;
            ButtonClose.CustomFontSize = 32;

            TaggedImage PopupImageLabel = new TaggedImage();

            // Closing removes the tile's frame. Then, on the main thread, it hides the overlay,
            // stores the award unless a saved entry has the same Gnr, routesonr and onr, so it
            // will not pop up again, and shows the next queued pop-up.
            CreatePopupPanel_tapSpenden.Tapped += delegate
            {
                if (st != null)
                {
                    st.Padding = new Thickness(0, 0, 0, 0);
                    st.BackgroundColor = Color.Transparent;
                }

                // Task.Run only forwards the work, which is then posted back to the main thread,
                // where all view and SQL changes here take place.
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The overlay is hidden, not removed, so it stays a child of alRootLayout.
                        overlayPopUp.IsVisible = false;

                        var savedAwards = SqlDatabase.AwardList(award.Gnr);

                        if (savedAwards == null || !savedAwards.Any(a => a.Gnr == award.Gnr && a.routesonr == award.routesonr && a.onr == award.onr))
                        {
                            SqlDatabase.AwardAdd(award);
                        }

                        if (popUps != null && popUps.Count > 0)
                        {
                            alRootLayout.Children.Add(popUps.Pop());
                        }
                    });
                });
            };
            // Create overlap box

            AbsoluteLayout overlayLayoutBackground = new AbsoluteLayout();
            overlayLayoutBackground.BackgroundColor = Color.Black;

            AbsoluteLayout.SetLayoutBounds(overlayLayoutBackground, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(overlayLayoutBackground, AbsoluteLayoutFlags.All);

            // The backdrop's opacity of 0.5 dims the page behind the box.
            overlayLayoutBackground.Opacity = 0.5;

            StackLayout overlayLayoutContainer = new StackLayout();
            overlayLayoutContainer.VerticalOptions = LayoutOptions.Center;
            overlayLayoutContainer.BackgroundColor = Color.White;

            // The white box is centered by its proportional position 0.5,0.5. Its width is an
            // absolute 80% of the container width, and -1 lets its height follow its content.
            AbsoluteLayout.SetLayoutBounds(overlayLayoutContainer, new Rectangle(0.5, 0.5,
                                                                                 LayoutSettings.appContainerWidth * 0.8,
                                                                                 -1));
            AbsoluteLayout.SetLayoutFlags(overlayLayoutContainer, AbsoluteLayoutFlags.PositionProportional);

            Grid grOverlap = new Grid
            {
                BackgroundColor = LayoutSettings.getLayoutColor(
                                                   LayoutSettings.LayoutColor.BackgroundAction),
                HeightRequest =
                                                                 LayoutSettings
                                                                      .getLayoutHeight(
                                                                           LayoutSettings
                                                                               .LayoutHeight
                                                                               .DetailHeader),
                Padding =
                    new Thickness(
                        LayoutSettings
                            .getLayoutWidth(
                                LayoutSettings
                                    .LayoutWidth
                                    .ContentSpacingLeft),
                        LayoutSettings
                            .getLayoutHeight(
                                LayoutSettings
                                    .LayoutHeight
                                    .DetailSpacingTop),
                        LayoutSettings
                            .getLayoutWidth(
                                LayoutSettings
                                    .LayoutWidth
                                    .ContentSpacingRight),
                        LayoutSettings
                            .getLayoutHeight(
                                LayoutSettings
                                    .LayoutHeight
                                    .DetailSpacingBot)
                    )
            };

            grOverlap.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grOverlap.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            TextLabel lblOverlap = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);

            lblOverlap.VerticalOptions = LayoutOptions.Center;
            lblOverlap.HorizontalOptions = LayoutOptions.Start;

            lblOverlap.Text = HeaderText;

            grOverlap.Children.Add(lblOverlap, 0, 0);

            ButtonClose.GestureRecognizers.Add(CreatePopupPanel_tapSpenden);

            AbsoluteLayout.SetLayoutBounds(ButtonClose, new Rectangle(1, 0, -1, -1));
            AbsoluteLayout.SetLayoutFlags(ButtonClose, AbsoluteLayoutFlags.PositionProportional);

            ButtonClose.AltText = AppResourceTexts.sprclosewindow;

            ButtonClose.VerticalOptions = LayoutOptions.Center;
            ButtonClose.HorizontalOptions = LayoutOptions.End;

            grOverlap.Children.Add(ButtonClose, 1, 0);

            StackLayout slOverlapContent = new StackLayout();

            slOverlapContent.Padding = new Thickness(
                LayoutSettings
                    .getLayoutWidth(
                        LayoutSettings
                            .LayoutWidth
                            .ContentSpacingLeft),
                LayoutSettings
                    .getLayoutHeight(
                        LayoutSettings
                            .LayoutHeight
                            .DetailSpacingTop),
                LayoutSettings
                    .getLayoutWidth(
                        LayoutSettings
                            .LayoutWidth
                            .ContentSpacingRight),
                LayoutSettings
                    .getLayoutHeight(
                        LayoutSettings
                            .LayoutHeight
                            .DetailSpacingBot)
            );

            slOverlapContent.Orientation = StackOrientation.Horizontal;

            // The content row is as wide as the box and is split into 35% for the image and 65%
            // for the texts and info button.
            slOverlapContent.WidthRequest = LayoutSettings.appContainerWidth * 0.8;

            StackLayout slOverlapPopUpImageLabel = new StackLayout();

            slOverlapPopUpImageLabel.WidthRequest = LayoutSettings.appContainerWidth * 0.35;

            slOverlapPopUpImageLabel.VerticalOptions = LayoutOptions.Center;
            slOverlapPopUpImageLabel.HorizontalOptions = LayoutOptions.Center;

            // OnPlatform picks the image path for each platform; the third variant adds an Assets/
            // prefix.
            PopupImageLabel.Source = ImageSource.FromFile(DeviceExtensions.OnPlatform("hotButtonsAward.png", "hotButtonsAward.png", "Assets/hotButtonsAward.png"));

            PopupImageLabel.VerticalOptions = LayoutOptions.Center;
            PopupImageLabel.HorizontalOptions = LayoutOptions.Center;
            PopupImageLabel.Aspect = Aspect.AspectFit;

            slOverlapPopUpImageLabel.Children.Add(PopupImageLabel);

            slOverlapContent.Children.Add(slOverlapPopUpImageLabel);

            TextLabel lblOverlapPopUpHeaderLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);

            lblOverlapPopUpHeaderLabel.Text = AwardBez;
            lblOverlapPopUpHeaderLabel.HorizontalOptions = LayoutOptions.Center;

            TextLabel lblOverlapPopUpTextLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);

            lblOverlapPopUpTextLabel.Text = AwardText;
            lblOverlapPopUpTextLabel.HorizontalOptions = LayoutOptions.Center;

            ActionImage ButtonInfo = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAAngleRight, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularActionRight);

            ButtonInfo.CircleSize = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailHeader);

            ButtonInfo.AltText = AppResourceTexts.sprbtnmehr;

            ButtonInfo.HorizontalOptions = LayoutOptions.End;

            TapGestureRecognizer tapLabelLinkWebView = new TapGestureRecognizer();

            tapLabelLinkWebView.CommandParameter = award;
            // Info tap: removes the tile's frame, hides this pop-up, shows the next queued one,
            // then opens the award's detail through DoSwitchContent, which reads the award from
            // CommandParameter. The award is not stored here; the detail view stores it because
            // reached is already true.
            tapLabelLinkWebView.Tapped += delegate (object sender, EventArgs ev)
            {

                if (st != null)
                {
                    st.Padding = new Thickness(0, 0, 0, 0);
                    st.BackgroundColor = Color.Transparent;
                }
                
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        overlayPopUp.IsVisible = false;

                        if (popUps != null && popUps.Count > 0)
                        {
                            alRootLayout.Children.Add(popUps.Pop());
                        }

                        DoSwitchContent(sender, ev);
                    });
                });
            };

            ButtonInfo.GestureRecognizers.Add(tapLabelLinkWebView);

            StackLayout slOverlapPopUpContentLabel = new StackLayout();

            slOverlapPopUpContentLabel.WidthRequest = LayoutSettings.appContainerWidth * 0.65;

            slOverlapPopUpContentLabel.VerticalOptions = LayoutOptions.Center;
            slOverlapPopUpContentLabel.Orientation = StackOrientation.Vertical;

            slOverlapPopUpContentLabel.HorizontalOptions = LayoutOptions.End;

            slOverlapPopUpContentLabel.Children.Add(lblOverlapPopUpHeaderLabel);
            slOverlapPopUpContentLabel.Children.Add(lblOverlapPopUpTextLabel);
            slOverlapPopUpContentLabel.Children.Add(ButtonInfo);

            slOverlapContent.Children.Add(slOverlapPopUpContentLabel);

            // The backdrop is added before the box so that the box is drawn on top of it.
            overlayPopUp.Children.Add(overlayLayoutBackground);

            overlayLayoutContainer.Children.Add(grOverlap);

            // The content sits in a ScrollView so that long text stays reachable inside the box.
            var scvContent = new ScrollView();

            scvContent.Content = slOverlapContent;

            overlayLayoutContainer.Children.Add(scvContent);

            overlayPopUp.Children.Add(overlayLayoutContainer);

            return overlayPopUp;
        }
    }
}
