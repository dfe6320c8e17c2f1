/*
 * Shows an official notice board in one of two modes, chosen by the source item. Opened from a
 * menu item, it requests all notices of the tile as a slideshow and keeps those that have a photo
 * in itemData. It lays them out as a two-column image grid, with an optional category picker and a
 * search box that both narrow that same list. Opened any other way, it requests one notice by
 * detail number and shows its file action, HTML texts and display period. Tapping a tile opens
 * either the notice's file in kiosk mode or a generic view for that notice. FillList sets image
 * URLs for the first screenful, and in preview mode further rows get URLs as the view scrolls.
 */
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;

using data = gem2go.data;

namespace Gem2Go.views
{
    public class amtstafelDetailView : MasterDetailView
    {
        /// <summary>
        /// Kachellist with filter for Amtstafel-Kachel
        /// </summary>
        private List<data.sql.amtstafelItem> itemData = new List<data.sql.amtstafelItem>();
        /// <summary>
        /// Images for Amtstafel-Kachel
        /// </summary>
        private Grid fotoContainer;
        /// <summary>
        /// Lowercased, trimmed search input; an empty value means no text filter.
        /// </summary>
        private string searchText = "";
        /// <summary>
        /// Selected category number; the default 0 equals the value of the 'all' entry and turns
        /// the category filter off.
        /// </summary>
        private int selTypoOnr;
        /// <summary>
        /// Category picker list; it is placed in the root layout rather than the action grid, and
        /// it stays null unless the gallery builds a picker.
        /// </summary>
        private ListView lvAmtstafelFilter;
        /// <summary>
        /// Only in preview mode is lazy loading attached to scrolling.
        /// </summary>
        public amtstafelDetailView(bool IsVorschau = false)
        {
            if (IsVorschau)
            {
                scrollView.Scrolled += ScrollView_Scrolled;
            }
        }
        public override bool OnBackButtonPressed()
        {
            // While the category list is visible, Back hides it and reports the press as handled
            // instead of leaving the page.
            if (lvAmtstafelFilter != null && lvAmtstafelFilter.IsVisible)
            {
                lvAmtstafelFilter.IsVisible = false;
                return true;
            }
            return base.OnBackButtonPressed();
        }
        protected override void DoSwitchContent(object sender, System.EventArgs e)
        {
            // Only tile taps are handled; their parameter is the notice item that FillList stored
            // as CommandParameter.
            if (e is TappedEventArgs)
            {
                // When a kiosk number is set, the notice's file is opened directly instead of a
                // detail page.
                if (App.KioskGnr > 0)
                {
                    data.sql.amtstafelItem image = (data.sql.amtstafelItem)((TappedEventArgs)e).Parameter;
                    OnSwitchContent(sender, new ActionLoadEventArgs
                    {
                        TypeOfAction = ActionType.File,
                        ActionValue = new FileData { FileUrl = image.Datei, FileSize = image.DateiSize, FileBez = image.DateiBez,
                                FileExtension = image.DateiExtension }
                    });
                }
                else
                {
                    // Otherwise the tapped notice becomes the source item of a generic view loaded
                    // with the AmtstafelWithoutList function.
                    OnSwitchContent(sender, new LoadContentEventArgs
                    {
                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                        SourceItemData = (data.sql.itemBase)((TappedEventArgs)e).Parameter,
                        TargetFunktion = data.Gem2GoHttpConnection.Gem2GoFunktion.AmtstafelWithoutList
                    });
                }
            }
        }
        /// <summary>
        /// load Amtstafel images
        /// </summary>
        /// <param name="connection">Http-Connection</param>
        /// <param name="data">loading data</param>
        protected override void loadDetailData(data.Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // A menu item as source selects the gallery mode; any other or missing source loads a
            // single notice by detail number.
            if (data.SourceItem != null && data.SourceItem is data.sql.menuItem)
            {
                // Requests the tile's notices with isslideshow set to true and blocks on .Result
                // until they arrive.
                List<data.json.jsonAmtstafelListItem> amtstafellist = connection.getDataList<data.json.jsonAmtstafelListItem>(data.Funktion.ToString(),
                    new KeyValuePair<string, string>("kachelid", ((data.sql.menuItem)data.SourceItem).KachelId.ToString()), new KeyValuePair<string, string>("isslideshow", "true")).Result;
                if (amtstafellist != null && amtstafellist.Count > 0)
                {
                    List<ListBoxHelper.ListBoxEntry> filterList = new List<ListBoxHelper.ListBoxEntry>();
                    foreach (data.json.jsonAmtstafelListItem foto in amtstafellist)
                    {
                        // Notices without a photo are dropped entirely, so they appear neither in
                        // the grid nor in search results.
                        if (!string.IsNullOrEmpty(foto.foto))
                        {
                            data.sql.amtstafelItem image = new data.sql.amtstafelItem();
                            image.loadFromJson(connection.Gnr, false, foto);
                            if (foto.typolist != null)
                            {
                                foreach(data.json.jsonTypoListItem typo in foto.typolist)
                                {
                                    ListBoxHelper.ListBoxEntry lbe = new ListBoxHelper.ListBoxEntry { Text = typo.bez, Value = typo.onrAsInt };
                                    // Categories are deduplicated by number across all notices,
                                    // and the first name seen is kept; two notices both tagged 5
                                    // add one entry.
                                    if (!filterList.Any(a=>a.Value.Equals(typo.onrAsInt)))
                                        filterList.Add(lbe);
                                }
                            }
                            itemData.Add(image);
                        }
                    }
                    // The 'all' entry with value 0 is put first only when at least two categories
                    // exist; a single category gets no such entry.
                    if (filterList.Count > 1)
                        filterList.Insert(0, new ListBoxHelper.ListBoxEntry {
                            Value = 0,
                            Text = AppResourceTexts.lblAlle});
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        // The layout is built only on the first load; later calls go straight to
                        // FillList.
                        if (fotoContainer == null)
                        {
                            fotoContainer = new Grid();
                            fotoContainer.ColumnDefinitions.Add(new ColumnDefinition());
                            fotoContainer.ColumnDefinitions.Add(new ColumnDefinition());
                            fotoContainer.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundTitle2);
                            LoadStartElements(null, ((data.sql.menuItem)data.SourceItem).Title, null, false, false);
                            Grid actionGrid = new Grid { BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
                                    Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                    LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))};
                            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            actionGrid.ColumnDefinitions.Add(new ColumnDefinition());
                            StackLayout actionStack = new StackLayout { BackgroundColor = Color.White,
                                Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))};
                            actionStack.Children.Add(actionGrid);
                            // The picker appears only with more than two entries. After the insert
                            // above, that means at least two real categories plus 'all':
                            // categories 3 and 7 give three entries and a picker, while one
                            // category gives a single entry and none.
                            if (filterList != null && filterList.Count > 2)
                            {
                                View listBoxContainer = null;
                                TextLabel filterTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                                filterTitle.VerticalOptions = LayoutOptions.Center;
                                filterTitle.Text = AppResourceTexts.lblKategorie;
                                actionGrid.Children.Add(filterTitle, 0, 0);
                                // getListBox returns both the container placed beside the label
                                // and the list view, which is added to the root layout.
                                ListBoxHelper.getListBox(-1, filterList, out listBoxContainer, out lvAmtstafelFilter, false, filterTitle.Text,
                                    false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                                actionGrid.Children.Add(listBoxContainer, 1, 0);
                                alRootLayout.Children.Add(lvAmtstafelFilter);
                                addContainer(ContainerType.FullWidth, actionStack, true, false);
                                actionGrid.MinimumHeightRequest = filterTitle.CustomFontSize;
                                // Choosing a category reapplies both filters to the full itemData,
                                // combining the stored search text with the new category; value 0
                                // shows every notice that matches the text.
                                lvAmtstafelFilter.ItemSelected += (s, e) => 
                                {
                                    selTypoOnr = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                                    FillList(
                                    itemData.Where(w => (w.Bezeichnung.ToLower().Contains(searchText) || string.IsNullOrEmpty(searchText)) &&
                                    ((w.Typolist!=null && w.Typolist.Any(a=>a.onrAsInt.Equals(selTypoOnr))) || selTypoOnr == 0)));
                                };
                            }
                            addContainer(ContainerType.FullWidth, fotoContainer, false, true);
                            // The search button is enabled only in the gallery mode.
                            OnBarButtons(MainPage.BarButtons.ButtonSearch, true);
                        }
                        // Runs on every load and shows all notices unfiltered, even if a search or
                        // category was set before.
                        FillList(itemData);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        // An empty or failed gallery request still shows the menu title, with a
                        // no-entries label.
                        LoadStartElements(null, ((data.sql.menuItem)data.SourceItem).Title, null, false);
                        TextLabel label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                        label.Text = AppResourceTexts.lblNoEntries;
                        label.Margin = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0,
                            LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0);
                        addContainer(ContainerType.Content, label);
                    });
                }
            }
            else
            {
                // Single-notice mode: the request uses the detail number and onrgnr, and only the
                // first returned entry is used.
                List<data.json.jsonAmtstafelListItem> amtstafellist = connection.getDataList<data.json.jsonAmtstafelListItem>(data.Funktion.ToString(),
                    new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()), new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
                if (amtstafellist != null && amtstafellist.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        bool hasContents = false;
                        data.sql.amtstafelItem item = new data.sql.amtstafelItem();
                        item.loadFromJson(connection.Gnr, false, amtstafellist[0]);
                        if (!string.IsNullOrEmpty(item.Datei))
                        {
                            addActionBarItem(ActionType.File, new FileData { FileUrl = item.Datei, FileSize = item.DateiSize, FileBez = item.DateiBez,
                                FileExtension = item.DateiExtension }, AppResourceTexts.lblFile);
                        }
                        // The fourth argument is true only when no file action was added.
                        LoadStartElements(null, item.Title, null, (!hasActionBarItems()), false);
                        addActionsGrid();
                        if (!string.IsNullOrEmpty(item.KurzText) || !string.IsNullOrEmpty(item.Text))
                        {
                            hasContents = true;
                            if (!string.IsNullOrEmpty(item.KurzText))
                            {
                                WebViewRender html = new WebViewRender() { NoBounces = true };
                                // On iOS NoWebViewResize is set and both layout options fill and
                                // expand; other platforms keep the defaults.
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    html.NoWebViewResize = true;
                                    html.VerticalOptions = LayoutOptions.FillAndExpand;
                                    html.HorizontalOptions = LayoutOptions.FillAndExpand;
                                }
                                html.HtmlBodyContent = item.KurzText;
                                addContainer(ContainerType.FullWidth, html);
                            }
                            if (!string.IsNullOrEmpty(item.Text))
                            {
                                WebViewRender html = new WebViewRender() { NoBounces = true };
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    html.NoWebViewResize = true;
                                    html.VerticalOptions = LayoutOptions.FillAndExpand;
                                    html.HorizontalOptions = LayoutOptions.FillAndExpand;
                                }
                                html.HtmlBodyContent = item.Text;
                                addContainer(ContainerType.FullWidth, html);
                            }
                        }
                        // SubTitle is shown as the display period; a separator line comes before
                        // it only when a short text or body text was added.
                        string dates = item.SubTitle;
                        if (!string.IsNullOrEmpty(dates))
                        {
                            if (hasContents)
                            {
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                            }
                            hasContents = true;
                            TextLabel blockHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                            blockHeader.Text = AppResourceTexts.blockHdrAushaengezeitraum;
                            addContainer(ContainerType.Content, blockHeader);
                            TextLabel text = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                            text.Text = dates;
                            addContainer(ContainerType.Content, text);
                        }
                    });
                }
                else
                {
                    // Unlike the gallery branch, no header is loaded here; only the no-entries
                    // label is added.
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        TextLabel label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                        label.Text = AppResourceTexts.lblNoEntries;
                        addContainer(ContainerType.Content, label);
                    });
                }
            }
        }
        protected override void EntrySearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null input counts as empty; lowercasing matches the lowercased Bezeichnung in the
            // filter, so search ignores case.
            searchText = e.NewTextValue != null ? e.NewTextValue.ToLower().Trim() : "";
            searchText = searchText == null ? "" : searchText;
            // A notice passes when its Bezeichnung contains the text (or the text is empty) and it
            // carries the selected category (or the selection is 0). A notice with a null Typolist
            // passes only when the selection is 0.
            FillList(itemData.Where(w => (w.Bezeichnung.ToLower().Contains(searchText) || string.IsNullOrEmpty(searchText)) &&
                                    ((w.Typolist != null && w.Typolist.Any(a => a.onrAsInt.Equals(selTypoOnr))) || selTypoOnr == 0)));
        }
        /// <summary>
        /// load Images into view
        /// </summary>
        /// <param name="filteredItemData">Images to show</param>
        private void FillList(IEnumerable<data.sql.amtstafelItem> filteredItemData)
        {
            // Queued on the main thread because it rebuilds grid children; fotoContainer must
            // already have been created by the first gallery load.
            Device.BeginInvokeOnMainThread(() => 
            {
                // Clearing first makes Children.Count the index of the next tile, and the URL
                // check and placement below depend on that.
                fotoContainer.Children.Clear();
                if (filteredItemData != null)
                {
                    foreach(data.sql.amtstafelItem image in filteredItemData)
                    {
                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                        // DoSwitchContent and the scroll loader both read the item back from here.
                        tapGestureRecognizer.CommandParameter = image;
                        tapGestureRecognizer.Tapped += (object sender, System.EventArgs e) => {
                            DoSwitchContent(sender, e);
                        };
                        CachedImage cImage = new CachedImage(false, true);
                        cImage.GestureRecognizers.Add(tapGestureRecognizer);
                        // Two tiles per row, each half the container width; the height is 1.41
                        // times the width, giving a portrait tile.
                        cImage.WidthRequest = LayoutSettings.appContainerWidth / 2d;
                        cImage.Aspect = Aspect.AspectFill;
                        cImage.HeightRequest = (LayoutSettings.appContainerWidth / 2d) * 1.41;
                        // Pixel width for the image request: 200 units at density 2 gives 400.
                        int width = (int)(cImage.WidthRequest * LayoutSettings.appDisplayDensity);
                        // URLs are set only for rows that fit within one container height measured
                        // in tile widths. A width of 400 and a height of 700 give 3.5, so rows 0
                        // to 3 (the first 8 tiles) get URLs, and later tiles are left without one
                        // here.
                        if ((LayoutSettings.appContainerHeight / (LayoutSettings.appContainerWidth / 2d)) > (fotoContainer.Children.Count / 2))
                        {
                            // The first screen requests the pixel width by twice that width with
                            // the flag false; scroll loading uses a square size with true instead.
                            cImage.UrlSource = image.getResizedImageUrl(image.Foto, width, width*2, false);
                            cImage.AltText = image.Bezeichnung;
                        }
                        // The column is the count modulo 2 and the row is the count halved, so
                        // tiles fill left to right; the fifth tile (count 4) lands at column 0,
                        // row 2.
                        fotoContainer.Children.Add(cImage, fotoContainer.Children.Count%2, fotoContainer.Children.Count/2);
                    }
                }
            });
        }
        /// <summary>
        /// lazy load for images, only visible images are loaded
        /// </summary>
        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // bot_end is the lowest content position currently visible: the scroll offset plus the
            // grid's top plus one container height.
            int bot_end = (int)(e.ScrollY + fotoContainer.Bounds.Top + LayoutSettings.appContainerHeight);
            // Square pixel size for lazily loaded images: half the container width scaled by
            // display density.
            int image_size = (int)((LayoutSettings.appContainerWidth / 2d) * LayoutSettings.appDisplayDensity);
            // Rows are counted in tile widths. With ScrollY 500, grid top 100 and height 700,
            // bot_end is 1300; a width of 400 gives 1300/200 = 6.5, rounded up to 7 rows, so the
            // first 14 tiles are checked.
            int grid_rows_to_load = (int)System.Math.Ceiling(bot_end / (LayoutSettings.appContainerWidth / 2d));
            for (int i = 0; i < grid_rows_to_load*2 && i < fotoContainer.Children.Count; i++)
            {
                // Only tiles without a URL are filled. Each tile's notice is taken from the tap
                // gesture parameter set in FillList, so filtered lists match too.
                if (string.IsNullOrEmpty(((CachedImage)fotoContainer.Children[i]).UrlSource))
                {
                    data.sql.amtstafelItem tileItem = (data.sql.amtstafelItem)((TapGestureRecognizer)fotoContainer.Children[i].GestureRecognizers[0]).CommandParameter;
                    ((CachedImage)fotoContainer.Children[i]).UrlSource = tileItem.getResizedImageUrl(tileItem.Foto, image_size, image_size, true);
                }
            }
        }
    }
}
