/*
 * Fetches a tile's list of official procedures from the server and turns each record into an
 * amtswegeItem. When the records span two or more categories, it builds a category picker above
 * the list. In that case the full set is kept in a field, and the picker's selection handler
 * copies the matching entries into Items. The request waits for its result on the calling thread,
 * and every view change is queued onto the main thread. The picker's list view is stored so the
 * back button can close it first. If the first record has a provider logo, a tappable "service by"
 * banner is added below the list.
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
    public class amtswegeListView : MasterListView
    {
        /// <summary>
        /// Full converted item set, filled only when a category picker is built. The selection
        /// handler filters it into Items. It stays null when there is a single category, and in
        /// that case the handler is never attached.
        /// </summary>
        private List<amtswegeItem> List;
        /// <summary>
        /// Picker list view created by ListBoxHelper, null until a category filter exists. Whether
        /// it is visible decides what the back button does.
        /// </summary>
        private ListView lvKat;

        public amtswegeListView() : base(false)
        {

        }

        /// <summary>
        /// Hides an open category picker instead of navigating back. Returning true tells
        /// Xamarin.Forms the press was handled. Default back navigation runs only when the picker
        /// is absent or hidden.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (lvKat != null && lvKat.IsVisible)
            {
                lvKat.IsVisible = false;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.ACO_AMTSWEGE_DETAIL;
        }

        /// <summary>
        /// Sends the tile guid and position. .Result waits for the request to finish before the
        /// rest runs. A null reply leaves the page untouched.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, MasterListView.ListLoadingData data)
        {
            List<jsonAmtswegeListItem> amtswegelist;

            amtswegelist = connection.getDataList<jsonAmtswegeListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            if (amtswegelist != null)
            {
                List<ListBoxHelper.ListBoxEntry> katFilter = null;
                // selval stays 0 in this method, so the preselect step below falls through to the
                // first picker entry, the "all" option.
                int selval = 0;

                // Filter anlegen
                if (amtswegelist != null && amtswegelist.Count > 0)
                {

                    // Groups records by the pair of category number and name. The anonymous type
                    // compares by value, so records sharing both fall into one group. Groups are
                    // sorted by name. Example: records with (3,"B"), (1,"A"), (3,"B") give two
                    // groups, ordered A then B. One number paired with two different names yields
                    // two groups.
                    var categoryGroups = amtswegelist.GroupBy(x => new
                       {
                           typoonr = x.typoonr,
                           typobez = x.typobez,
                       })
                      .OrderBy(o => o.Key.typobez);



                    // A picker is built only for at least two categories. With one category,
                    // katFilter stays null and records go straight into Items.
                    if (categoryGroups != null && categoryGroups.Count() > 1)
                    {

                        katFilter = new List<ListBoxHelper.ListBoxEntry>();
                        // Value 0 marks "all". The selection handler treats typ 0 as no filter and
                        // shows every item for it.
                        katFilter.Add(new ListBoxHelper.ListBoxEntry { Value = 0, Text = AppResourceTexts.lblAlle });


                        foreach (var group in categoryGroups)
                        {
                            // Each category adds its number as the value and its name as the text,
                            // in the name order set above.
                            katFilter.Add(new ListBoxHelper.ListBoxEntry { Value = group.Key.typoonr, Text = group.Key.typobez });
                        }

                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    bool hasData = (amtswegelist != null && amtswegelist.Count > 0);
                    if (hasData)
                    {
                        List = new List<amtswegeItem>();

                        foreach (jsonAmtswegeListItem item in amtswegelist)
                        {
                            amtswegeItem appItem = new amtswegeItem();
                            appItem.loadFromJson(connection.Gnr, true, item);
                            // Without a picker, items go straight into the bound Items. With one,
                            // they are held in List and reach Items only through the selection
                            // handler.
                            if (katFilter == null)
                            {
                                Items.Add(appItem);
                            }
                            else
                            {
                                List.Add(appItem);
                            }
                        }

                        if (katFilter != null)
                        {
                            Grid filter;
                            StackLayout frmFilter;
                            TextLabel lblFilter;

                            filter = new Grid();
                            filter.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
                            filter.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));

                            filter.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            filter.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star});

                            lblFilter = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            lblFilter.VerticalOptions = LayoutOptions.Center;
                            lblFilter.Text = AppResourceTexts.lblKategorie;
                            filter.Children.Add(lblFilter, 0, 0);

                            View vp;
                            // ListBoxHelper returns the visible field in vp and the choice list in
                            // lvKat through out parameters. The label text is passed in alongside
                            // the entries.
                            ListBoxHelper.getListBox(-1, katFilter, out vp, out lvKat, false, lblFilter.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            filter.Children.Add(vp, 1, 0);

                            // lvKat is added to the root layout rather than to the filter grid, so
                            // it can show over the page. OnBackButtonPressed hides it again.
                            alRootLayout.Children.Add(lvKat);

                            frmFilter = new StackLayout
                            {
                                Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
                            };
                            frmFilter.MinimumHeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ActionRow);
                            frmFilter.Children.Add(filter);
                            addViewBeforeList(frmFilter);

                            // The handler is attached before SelectedItem is set below, so the
                            // initial selection already fills Items. Example: choosing an entry
                            // with Value 3 clears Items and re-adds only items whose TypoOnr
                            // equals 3, in their original order.
                            lvKat.ItemSelected += (s, e) => {

                                // filtering
                                int typ = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                                // Clearing first makes a new choice replace the shown entries
                                // instead of appending to them.
                                Items.Clear();


                                foreach (amtswegeItem x in List.Where(x => (typ == 0 || x.TypoOnr.Equals(typ))))
                                {
                                    Items.Add(x);
                                }
                            };

                            // setItemSelected
                            ListBoxHelper.ListBoxEntry entry = null;
                            if (selval > 0)
                            {
                                // Looks up a preselected category by value. The cast relies on
                                // ItemsSource being the List of ListBoxEntry.
                                entry = ((List<ListBoxHelper.ListBoxEntry>)lvKat.ItemsSource).FirstOrDefault(x => (int)x.Value == selval);
                            }
                            if (entry == null)
                            {
                                // Falls back to the first entry, the "all" option that was added
                                // first.
                                entry = ((List<ListBoxHelper.ListBoxEntry>)lvKat.ItemsSource).FirstOrDefault();
                            }
                            // Setting SelectedItem raises ItemSelected, so the handler above runs
                            // and fills Items with every entry.
                            lvKat.SelectedItem = entry;
                        }


                    }

                    bool hasProviderLogo = false;

                    // Only the first record's providerlogo and providerurl are used, for the whole
                    // list.
                    if (hasData && amtswegelist[0].providerlogo != null)
                    {
                        StackLayout pStack;
                        Grid pGrid;
                        TapGestureRecognizer tgr;
                        TextLabel lblService;
                        ImageSourceValueConverter imgConverter;
                        CachedImage customLogo;

                        pStack = new StackLayout();

                        pGrid = new Grid
                        {
                            ColumnSpacing = 0,
                            BackgroundColor = Color.White
                        };

                        pGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        pGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                        tgr = new TapGestureRecognizer();
                        // A tap passes a Web action carrying the provider URL to OnSwitchContent.
                        // The arguments are read back from CommandParameter.
                        tgr.CommandParameter = new MasterDetailView.ActionLoadEventArgs { TypeOfAction = MasterDetailView.ActionType.Web, ActionValue = amtswegelist[0].providerurl };
                        tgr.Tapped += (s, e) => OnSwitchContent(s, (MasterDetailView.ActionLoadEventArgs)tgr.CommandParameter);
                        pGrid.GestureRecognizers.Add(tgr);

                        lblService = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        lblService.Text = AppResourceTexts.lblServiceVon;
                        lblService.VerticalOptions = LayoutOptions.Center;
                        lblService.Margin = new Thickness(5, 0, 0, 0);
                        pGrid.Children.Add(lblService, 0, 0);


                        imgConverter = new ImageSourceValueConverter();

                        customLogo = new CachedImage(false, true);
                        // setLayoutImage must run before the next lines read WidthRequest and
                        // HeightRequest. Those sizes set the stack's minimum height and the
                        // resized logo URL.
                        LayoutSettings.setLayoutImage(customLogo, LayoutSettings.LayoutImage.ExtLogo);
                        pStack.MinimumHeightRequest = customLogo.HeightRequest;

                        customLogo.UrlSource = imgConverter.getResizedImageUrl(amtswegelist[0].providerlogo, (int)customLogo.WidthRequest, (int)customLogo.HeightRequest, false);
                        customLogo.Margin = new Thickness(5, 0, 5, 0);
                        pGrid.Children.Add(customLogo, 1, 0);
                        pStack.Children.Add(pGrid);

                        pStack.HorizontalOptions = LayoutOptions.EndAndExpand;

                        if (!hasProviderLogo)
                        {
                            // A rectangle of (1,1) with PositionProportional pins the banner to
                            // the bottom-right corner. The -1 sizes are Xamarin.Forms AutoSize.
                            AbsoluteLayout.SetLayoutBounds(pStack, new Rectangle(1, 1, -1, -1));
                            AbsoluteLayout.SetLayoutFlags(pStack, AbsoluteLayoutFlags.PositionProportional);
                            addViewAfterList(pStack);
                            hasProviderLogo = true;
                        }
                    }
                });
            }

        }
    }
}
