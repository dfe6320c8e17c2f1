/*
 * Shows a filterable list of resolutions, loaded as one JSON response whose first element carries
 * the items plus two filter lists, one by type and one by year. loadListData converts the items
 * into BeschluesseSolnorenItem objects and builds two labelled pickers above the list. Each
 * picker's popup list view is placed in the root layout. Any selection change in either picker
 * runs rebindBeschluesse, which rebuilds the visible Items from the full set. The back button
 * first closes an open picker popup before normal navigation, and tapping an item opens it in the
 * generic view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class beschluesseSolnorenListView : MasterListView
    {
        /// <summary>
        /// Popup list behind the type picker, and after construction also read by rebindBeschluesse
        /// for the current type filter value.
        /// </summary>
        ListView lvBeschluesseArt;
        ListView lvBeschluesseYear;
        /// <summary>
        /// Full unfiltered item set; rebindBeschluesse copies matching entries from it into Items
        /// on every selection change.
        /// </summary>
        List<BeschluesseSolnorenItem> beschluesseListItems;
        List<ListBoxHelper.ListBoxEntry> beschluesseArt;
        List<ListBoxHelper.ListBoxEntry> beschluesseYear;
        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.solnorenBeschlusssammlung; 
        }
        /// <summary>
        /// Returning true consumes the back press, so an open picker popup is closed instead of
        /// leaving the view; the type popup is checked before the year popup.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (lvBeschluesseArt!=null && lvBeschluesseArt.IsVisible)
            {
                lvBeschluesseArt.IsVisible = false;
                return true;
            }
            if (lvBeschluesseYear != null && lvBeschluesseYear.IsVisible)
            {
                lvBeschluesseYear.IsVisible = false;
                return true;
            }
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Only ItemTappedEventArgs opens content, passing the tapped item cast to itemBase and the
        /// current KachelId; other events do nothing.
        /// </summary>
        protected override void DoSwitchContent(object sender, EventArgs e)
        {
            Gem2GoHttpConnection.Gem2GoFunktion func = ItemTappedFunction();
            if (e is Xamarin.Forms.ItemTappedEventArgs)
            {
                OnSwitchContent(sender, new LoadContentEventArgs
                {
                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                    TargetFunktion = func,
                    KachelId= _loaderData.KachelId,
                    SourceItemData = (itemBase)((Xamarin.Forms.ItemTappedEventArgs)e).Item
                });
            }
        }
        protected override void loadListData(Gem2GoHttpConnection connection, MasterListView.ListLoadingData data)
        {
            // Result blocks the calling thread until the download finishes; only element 0 of the
            // returned list is used below.
            List<jsonBeschluesseSolnorenListItem> beschluesseList = connection.getDataList<jsonBeschluesseSolnorenListItem>(data.Funktion.ToString()).Result;
            Device.BeginInvokeOnMainThread(() =>
                {
                    // With a null or empty response, or no beschluesse on the first element, no
                    // pickers are built and the list stays as it was.
                    if (beschluesseList != null && beschluesseList.Any() && beschluesseList[0].beschluesse != null)
                    {
                        beschluesseListItems = new List<BeschluesseSolnorenItem>();
                        foreach (jsonBeschluesseSolnorenItem item in beschluesseList[0].beschluesse)
                        {
                            BeschluesseSolnorenItem jsonItem = new BeschluesseSolnorenItem();
                            jsonItem.loadFromJson(connection.Gnr, true, item);
                            beschluesseListItems.Add(jsonItem);
                        }
                        beschluesseArt = new List<ListBoxHelper.ListBoxEntry>();
                        foreach (jsonFilter item in beschluesseList[0].filterart)
                        {
                            beschluesseArt.Add(new ListBoxHelper.ListBoxEntry { Value = item.value, Text = item.bez });
                        }
                        // umkreisIndex counts the filter-year entries with an empty value that
                        // come before the first non-empty one, e.g. values "", "", "2020" give 2;
                        // later empty values are not counted.
                        int umkreisIndex = 0;
                        bool inMemoryFound = false;
                        beschluesseYear = new List<ListBoxHelper.ListBoxEntry>();
                        foreach (jsonFilter item in beschluesseList[0].filteryear)
                        {
                            beschluesseYear.Add(new ListBoxHelper.ListBoxEntry { Value = item.value, Text = item.bez });
                            if (!inMemoryFound && string.IsNullOrEmpty(item.value))
                                umkreisIndex++;
                            else
                                inMemoryFound = true;
                        }
                        // Queued from inside the outer main-thread callback, so the layout is
                        // built only after that callback has filled the filter lists.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Grid gli = new Grid()
                            {
                                RowSpacing = 5,
                                ColumnSpacing = 2
                            };
                            gli.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
                            gli.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                            LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                            LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                            LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));

                            gli.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            gli.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                            gli.RowDefinitions.Add(new RowDefinition());
                            gli.RowDefinitions.Add(new RowDefinition());

                            View c;
                            TextLabel l;
                            l = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            l.VerticalOptions = LayoutOptions.Center;
                            l.Text = AppResourceTexts.lblImmobilienArt + " ";
                            gli.Children.Add(l, 0, 0);
                            // The type picker is passed -1 where the year picker below is passed
                            // umkreisIndex.
                            ListBoxHelper.getListBox(-1, beschluesseArt, out c, out lvBeschluesseArt, false, l.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            gli.Children.Add(c, 1, 0);
                            alRootLayout.Children.Add(lvBeschluesseArt);
                            l = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            l.VerticalOptions = LayoutOptions.Center;
                            l.Text = AppResourceTexts.lblYear + " ";
                            gli.Children.Add(l, 0, 1);
                            ListBoxHelper.getListBox(umkreisIndex, beschluesseYear, out c, out lvBeschluesseYear, false, l.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                            gli.Children.Add(c, 1, 1);
                            alRootLayout.Children.Add(lvBeschluesseYear);

                            StackLayout sl = new StackLayout
                            {
                                Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)),
                                VerticalOptions = LayoutOptions.Center
                            };
                            sl.MinimumHeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ActionRow);
                            sl.Children.Add(gli);
                            addViewBeforeList(sl);
                            // Handlers are attached before the type selection is set on the next
                            // line, so that assignment raises ItemSelected and runs the first
                            // filtering.
                            lvBeschluesseYear.ItemSelected += rebindBeschluesse;
                            lvBeschluesseArt.ItemSelected += rebindBeschluesse;
                            lvBeschluesseArt.SelectedItem = beschluesseArt.FirstOrDefault();
                        });
                    }
                });
            return;
        }
        /// <summary>
        /// Items is cleared first, so until both pickers have a selection the list stays empty.
        /// </summary>
        void rebindBeschluesse(object o, SelectedItemChangedEventArgs e)
        {
            Items.Clear();
            // nur wenn alle auswahlen getroffen wurden
            if (lvBeschluesseYear.SelectedItem != null && lvBeschluesseArt.SelectedItem != null)
            {
                // An empty selected value disables that filter. Type must equal Abteilung exactly,
                // while the year only has to occur somewhere in Datum, e.g. year "2021" matches
                // Datum "12.03.2021".
                foreach (BeschluesseSolnorenItem item in beschluesseListItems.Where(x => (x.Abteilung == (string)((ListBoxHelper.ListBoxEntry)lvBeschluesseArt.SelectedItem).Value || (string)((ListBoxHelper.ListBoxEntry)lvBeschluesseArt.SelectedItem).Value=="") && (x.Datum.Contains((string)((ListBoxHelper.ListBoxEntry)lvBeschluesseYear.SelectedItem).Value)||(string)((ListBoxHelper.ListBoxEntry)lvBeschluesseYear.SelectedItem).Value=="")))
                {
                    Items.Add(item);
                }
            }
            // While a search is active, the search result is rebuilt from the newly filtered
            // Items.
            if (IsSearchActive)
                RebindListSource(false);
            OnBarButtonsRemove(MainPage.BarButtons.ButtonMap);
        }
        public beschluesseSolnorenListView()
            : base(true)
        {
        }
    }
}
