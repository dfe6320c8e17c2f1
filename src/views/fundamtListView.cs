/*
 * Shows a list of fundamt items under a filter header with three pickers: radius (Umkreis),
 * top-level category and subcategory. loadListData fetches data synchronously for the radius saved
 * in the user settings. It keeps the full item list and the category tree in fields, then builds
 * the header on the main thread. Choosing a category refills the subcategory picker, and the
 * subcategory selection filters fundamtList into Items. Choosing a radius saves it, reloads the
 * data in a background task and reapplies the current category filter, while the back button first
 * closes any open picker list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;

namespace Gem2Go.views
{
    public class fundamtListView : MasterListView
    {
        /// <summary>
        /// Optional; when it is null, reloading shows no busy state, because every use goes through
        /// the null-conditional call.
        /// </summary>
        busyIndicatorView busyView;
        /// <summary>
        /// Every item from the last successful load; Items only ever holds a filtered subset of
        /// this list.
        /// </summary>
        List<fundamtItem> fundamtList;
        /// <summary>
        /// Category tree from the response: entries whose vorgaengertypid is int.MinValue are
        /// top-level categories, and the rest hold their parent's typid in vorgaengertypid.
        /// </summary>
        List<jsonFundamtTyp> fundamtFilterList;
        List<jsonFundamtUmkreis> fundamtUmkreisList;


        /// <summary>
        /// Picker list views created in loadListData; they stay null until then, which is why
        /// OnBackButtonPressed checks them for null.
        /// </summary>
        ListView lvFundamtTyp, lvFundamtTypSub;
        ListView lvFundamtUmkreis;

        public fundamtListView(busyIndicatorView busyView = null) : base(true)
        {
            this.busyView = busyView;
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.fundamtView;
        }

        /// <summary>
        /// Consumes the back press by hiding the first visible picker list, checked in the order
        /// radius, category, subcategory; the base class handles it only when none is visible.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (lvFundamtUmkreis != null && lvFundamtUmkreis.IsVisible)
            {
                lvFundamtUmkreis.IsVisible = false;
                return true;
            }
            if (lvFundamtTyp != null && lvFundamtTyp.IsVisible)
            {
                lvFundamtTyp.IsVisible = false;
                return true;
            }
            if (lvFundamtTypSub != null && lvFundamtTypSub.IsVisible)
            {
                lvFundamtTypSub.IsVisible = false;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // The last chosen radius type is read from the settings, with 4081 passed as the
            // fallback argument, and is sent as the typ parameter.
            int lastUmkreisTyp = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.SEARCH_UMKREIS, 4081);

            // Blocks on .Result; only the first element of the response is used, and the item
            // list, the filter tree and the radius list all come from it.
            var fundamt = connection.getDataList<jsonFundamt>(data.Funktion.ToString(), new KeyValuePair<string, string>("typ", lastUmkreisTyp.ToString())).Result;
            if (fundamt != null)
            {
                fundamtList = new List<fundamtItem>();
                // Each item also gets the type data and message text of the whole response, so
                // every item carries the same Meldungstext.
                foreach (jsonFundamtListItem fundamtItem in fundamt[0].fundamt)
                {
                    fundamtItem item = new fundamtItem();
                    item.loadFromJson(connection.Gnr, true, fundamtItem);
                    item.loadTypen(fundamt[0]);
                    item.Meldungstext = fundamt[0].meldungstext;
                    fundamtList.Add(item);
                }

                fundamtFilterList = fundamt[0].filter;
                fundamtUmkreisList = fundamt[0].umkreis;

                List<ListBoxHelper.ListBoxEntry> FundamtTypen = new List<ListBoxHelper.ListBoxEntry>();
                // Only top-level categories go into the first picker, sorted by name.
                foreach (var x in fundamtFilterList.Where(w => w.vorgaengertypid == int.MinValue).OrderBy(o => o.bez))
                {
                    FundamtTypen.Add(new ListBoxHelper.ListBoxEntry() { Value = x.typid, Text = x.bez });
                }

                List<ListBoxHelper.ListBoxEntry> FundamtUmkreis = new List<ListBoxHelper.ListBoxEntry>();
                // umkreisIndex counts the entries before the first one whose typid equals the
                // saved radius, and once hatdat is set, later entries no longer count. For typids
                // 10, 20, 30 with 20 saved, the index is 1; with no match it ends equal to the
                // entry count.
                int umkreisIndex = 0;
                bool hatdat = false;
                foreach (var z in fundamtUmkreisList)
                {
                    FundamtUmkreis.Add(new ListBoxHelper.ListBoxEntry() { Value = z.typid, Text = z.bez });
                    if(!hatdat && z.typid != lastUmkreisTyp)
                        ++umkreisIndex;
                    else
                        hatdat = true;
                }


                // The header controls are created and wired in a main-thread callback that
                // captures the lists and the umkreisIndex computed above.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Grid gTitle = new Grid();
                    gTitle.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
                    gTitle.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                                   LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                                   LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                                   LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
                    // Two columns (label, picker) and three auto-sized rows: radius, category and
                    // subcategory.
                    gTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    gTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gTitle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    gTitle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    gTitle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });



                    View vFrame; TextLabel lTitle;
                    lTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    lTitle.VerticalOptions = LayoutOptions.Center;
                    lTitle.Text = AppResourceTexts.lblFundamtUmkreis;
                    gTitle.Children.Add(lTitle, 0, 0);

                    // The radius picker starts at umkreisIndex; its frame goes into the grid,
                    // while the list view itself is added to alRootLayout.
                    ListBoxHelper.getListBox(umkreisIndex, FundamtUmkreis, out vFrame, out lvFundamtUmkreis, false, lTitle.Text);
                    gTitle.Children.Add(vFrame, 1, 0);

                    alRootLayout.Children.Add(lvFundamtUmkreis);



                    lTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    lTitle.VerticalOptions = LayoutOptions.Center;
                    lTitle.Text = AppResourceTexts.lblKategorie;
                    gTitle.Children.Add(lTitle, 0 , 1);

                    // The category picker gets -1 as its start index; its real first selection is
                    // set at the end, after all handlers are attached.
                    ListBoxHelper.getListBox(-1, FundamtTypen, out vFrame, out lvFundamtTyp, false, lTitle.Text);
                    gTitle.Children.Add(vFrame, 1, 1);
                    alRootLayout.Children.Add(lvFundamtTyp);



                    lTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    lTitle.VerticalOptions = LayoutOptions.Center;
                    lTitle.Text = AppResourceTexts.lblUnterkategorie;
                    gTitle.Children.Add(lTitle, 0, 2);

                    // The subcategory picker starts with no entries and is filled by the category
                    // handler.
                    ListBoxHelper.getListBox(0, null, out vFrame, out lvFundamtTypSub, false, lTitle.Text);
                    gTitle.Children.Add(vFrame, 1, 2);

                    alRootLayout.Children.Add(lvFundamtTypSub);
                    

                    StackLayout alayout = new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0,
                                                LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
                    };

                    alayout.VerticalOptions = LayoutOptions.FillAndExpand;
                    alayout.Children.Add(gTitle);


                    // The grid sits in a bottom-padded StackLayout that is placed before the list.
                    addViewBeforeList(alayout);

                    // Rebuilds the subcategory list as an Alle entry with value 0, followed by the
                    // chosen category's children sorted by name. It then selects the Alle entry,
                    // which raises the subcategory handler and so fills Items.
                    lvFundamtTyp.ItemSelected += (s, e) =>
                    {
                        
                        int typ = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                        Items.Clear();

                        List<ListBoxHelper.ListBoxEntry> FundamtTypenUnter = new List<ListBoxHelper.ListBoxEntry>();

                        FundamtTypenUnter.Add(new ListBoxHelper.ListBoxEntry() { Value = 0, Text = AppResourceTexts.lblAlle });

                        foreach (var x in fundamtFilterList.Where(w => w.vorgaengertypid.Equals(typ)).OrderBy(o => o.bez))
                        {
                            FundamtTypenUnter.Add(new ListBoxHelper.ListBoxEntry() { Value = x.typid, Text = x.bez });
                        }

                        lvFundamtTypSub.ItemsSource = FundamtTypenUnter;

                        lvFundamtTypSub.SelectedItem = FundamtTypenUnter.FirstOrDefault();
                    };

                    // Filters fundamtList into Items, sorted by Bezeichnung. A positive typId
                    // keeps items of exactly that subcategory; 0 (Alle) keeps items whose TypId is
                    // a child of the selected category, so items typed with the top-level category
                    // itself are not listed. It reads both pickers' SelectedItem, so a category
                    // must already be selected.
                    lvFundamtTypSub.ItemSelected += (s, e) =>
                    {
                        Items.Clear();
                        int vorgaengerId = (int)((ListBoxHelper.ListBoxEntry)lvFundamtTyp.SelectedItem).Value;
                        int typId = (int)((ListBoxHelper.ListBoxEntry)lvFundamtTypSub.SelectedItem).Value;

                        if (typId > 0)
                        {
                            foreach (var x in fundamtList.Where(w => w.TypId.Equals(typId)).OrderBy(o => o.Bezeichnung))
                            {
                                Items.Add(x);
                            }
                        }
                        else
                        {
                            foreach (var x in fundamtList.Where(w => fundamtFilterList.Where(f => f.vorgaengertypid == vorgaengerId && f.typid.Equals(w.TypId)).Any()).OrderBy(o => o.Bezeichnung))
                            {
                                Items.Add(x);
                            }
                        }
                    };

                    // Stores the chosen radius, then reloads the data with it as typ on a
                    // background task while busyView shows loading.
                    lvFundamtUmkreis.ItemSelected += (s, e) =>
                     {
                         int typ = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                         SqlDatabase.setSetting<int>(connection.Gnr, userSetting.SettingType.SEARCH_UMKREIS, typ);

                        //Daten neu laden
                        bool loaded = false;
                         busyView?.setLoading(true);
                         Task.Factory.StartNew(() =>
                         {
                             // A thrown exception or a null response leaves fundamtList and the
                             // shown items unchanged.
                             try
                             {
                                 fundamt = connection.getDataList<jsonFundamt>(data.Funktion.ToString(), new KeyValuePair<string, string>("typ", typ.ToString())).Result;
                                 loaded = fundamt != null;
                             }
                             catch (Exception)
                             {
                                 loaded = false;
                             }

                             if (fundamt != null && loaded)
                             {
                                 Device.BeginInvokeOnMainThread(() =>
                                 {
                                     // fundamtList is replaced, and each new item goes into Items
                                     // only if it passes the current category and subcategory
                                     // selection. The rules match the subcategory handler, but
                                     // items keep response order, and the category tree stays the
                                     // one from the first load.
                                     Items.Clear();

                                     fundamtList = new List<fundamtItem>();
                                     foreach (jsonFundamtListItem fundamtItem in fundamt[0].fundamt)
                                     {
                                         fundamtItem ili = new fundamtItem();
                                         ili.loadFromJson(connection.Gnr, true, fundamtItem);
                                         ili.loadTypen(fundamt[0]);
                                         ili.Meldungstext = fundamt[0].meldungstext;
                                         fundamtList.Add(ili);

                                         int vorgaengerId;
                                         int typId;
                                        //Filter checken, ob wirklich angezeigt werden soll:
                                         vorgaengerId = (int)((ListBoxHelper.ListBoxEntry)lvFundamtTyp.SelectedItem).Value;
                                         typId = (int)((ListBoxHelper.ListBoxEntry)lvFundamtTypSub.SelectedItem).Value;

                                         
                                         if(typId > 0)
                                         {
                                             if(ili.TypId.Equals(typId))
                                             {
                                                 Items.Add(ili);
                                             }
                                         }
                                         else if(fundamtFilterList.Where(f => f.vorgaengertypid == vorgaengerId && f.typid.Equals(ili.TypId)).Any())
                                         {
                                             Items.Add(ili);
                                         }
                                 }
                             });
                            }

                             // Runs on the background thread right after posting the update,
                             // whether or not the reload succeeded.
                             busyView?.setLoading(false);
                         });

                     };

                    // Set only after all handlers are attached, so this selection runs the
                    // category handler and fills the list.
                    lvFundamtTyp.SelectedItem = FundamtTypen.FirstOrDefault();

                    // Selects the saved radius entry, or the first entry when none matches the
                    // saved value.
                    lvFundamtUmkreis.SelectedItem = FundamtUmkreis.FirstOrDefault(x => (int) x.Value == lastUmkreisTyp) ?? FundamtUmkreis.FirstOrDefault();
                });
            }
        }
    }
}
