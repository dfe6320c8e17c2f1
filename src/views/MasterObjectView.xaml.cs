/*
 * Shows a list of point-of-interest categories fetched from the server, lets the user narrow it by
 * municipality and by theme, and supplies map pins for the points that match. loadListData fetches
 * the categories once, derives both filters from the flattened points, and builds all controls on
 * the main thread. Each filter's change handler rebuilds Items from that same fetched list,
 * combining its own choice with the other filter's last value held in selFilterVal and
 * selFilterValThema. The municipality choice is stored as a user setting; when no setting exists,
 * the nearest municipality is looked up asynchronously and selected. getOnMapClickData reads the
 * same two fields to pick pins, and getDataTemplate defines how each category row looks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data.sql;
using gem2go.data;
using CarouselView.FormsPlugin.Abstractions;

namespace Gem2Go.views
{
    /// <summary>
    /// Relies on inherited members (Items, alRootLayout, _loaderData, addViewBeforeList) that the
    /// methods below read and fill.
    /// </summary>
    public class poiListView : MasterListView
    {
        /// <summary>
        /// Drop-down list of municipalities; stays null until loadListData builds a municipality
        /// filter, which is why OnBackButtonPressed checks it for null.
        /// </summary>
        ListView lvPoisFilter;
        /// <summary>
        /// Selected municipality number; 0 means all municipalities, and it also stays 0 when no
        /// municipality filter exists.
        /// </summary>
        int selFilterVal;
        /// <summary>
        /// Selected theme category id; 0 means all themes. The municipality handler and
        /// getOnMapClickData both read it, so the two filters combine.
        /// </summary>
        int selFilterValThema;

        public poiListView() : base(true)
        {
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            // Tapping a row in a category-level list opens the category detail; any other loader
            // function opens the single POI view.
            if (_loaderData.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PoiKategorie)
                return Gem2GoHttpConnection.Gem2GoFunktion.PoiKategorieDetail;

            return Gem2GoHttpConnection.Gem2GoFunktion.PoiView;
        }

        protected override bool ListHasSubtitle()
        {
            return false;
        }

        public override bool OnBackButtonPressed()
        {
            // While the municipality drop-down is shown, Back only hides it and returns true so
            // the page stays; otherwise the base class decides.
            if (lvPoisFilter != null && lvPoisFilter.IsVisible)
            {
                lvPoisFilter.IsVisible = false;

                return true;
            }

            return base.OnBackButtonPressed();
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // .Result blocks this call until the request completes; four values from the loading
            // data are sent as named parameters.
            var poilist = connection.getDataList<gem2go.data.json.jsonPoiKatListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("typ", data.TypId.ToString()),
                new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            // A null result leaves the page with no filter controls and no items.
            if (poilist != null)
            {
                // Flat set of all points from all categories, skipping categories whose pois list
                // is null; both filters take their options from this set.
                var allpois = poilist.Where(w => w.pois != null).SelectMany(s => s.pois);
                List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
                TerminFilter filterThemaTyp = null;
                List<TerminFilter.FilterButton> filterButtonsThemaTyp = new List<TerminFilter.FilterButton>();
                // Stays 0 unless a municipality filter is built; then it holds the stored setting,
                // where -1 means no choice has been stored yet.
                int lastUsedGnr = 0;

                if (allpois != null && allpois.Count() > 0)
                {
                    var allthemen = allpois.Where(w => w.themen != null).SelectMany(s => s.themen);

                    if (data.ShowAdditionalFilter)
                    {
                        if (allthemen != null && allthemen.Count() > 0)
                        {
                            // One button per distinct (katid, bez) pair, sorted by name; e.g.
                            // themes (4, Sport), (4, Sport) and (7, Kultur) give the all-button,
                            // then Kultur with 7 and Sport with 4.
                            var alist = allthemen.GroupBy(x => new { x.katid, x.bez }).OrderBy(o => o.Key.bez);

                            if(alist != null && alist.Count() > 0)
                            {
                                filterThemaTyp = new TerminFilter();

                                // Value 0 is the all-themes choice, which every filter expression
                                // treats as no restriction.
                                filterButtonsThemaTyp.Add(new TerminFilter.FilterButton(AppResourceTexts.lblAlle, 0));

                                foreach (var item in alist)
                                    filterButtonsThemaTyp.Add(new TerminFilter.FilterButton(item.Key.bez, Convert.ToInt32(item.Key.katid)));
                            }
                        }
                    }

                    //nur anzeigen, wenn betrieb und relevante gemeinden vorhanden sind
                    if (App.IsShell(connection.Gnr))
                    {
                        // The municipality filter appears only when the shell check passes and the
                        // points span at least two distinct gnr/ortname pairs; points from a
                        // single municipality produce no filter.
                        var group = allpois.GroupBy(x => new { x.gnr, x.ortname }).OrderBy(o => o.Key.ortname);

                        if (group != null && group.Count() > 1)
                        {
                            lastUsedGnr = gem2go.data.SqlDatabase.getSetting<int>(connection.Gnr, gem2go.data.sql.userSetting.SettingType.LastUsedPostitionGemeinde, -1);
                            gmdFilter = new List<ListBoxHelper.ListBoxEntry>();

                            // The first entry, value 0, stands for all municipalities and is the
                            // fallback selection.
                            gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = 0, Text = AppResourceTexts.lblAlle });

                            foreach (var item in group)
                                gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = item.Key.gnr, Text = item.Key.ortname });
                        }
                    }
                }

                // Holds the municipality label in column 0 and its selector in column 1; the
                // auto-height row is defined only when that filter exists.
                Grid g = new Grid { BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction), Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                g.ColumnDefinitions.Add(new ColumnDefinition());

                if (gmdFilter != null)
                    g.RowDefinitions = new RowDefinitionCollection() { new RowDefinition { Height = GridLength.Auto } };

                // Wrapper around g, added above the list at the end only when the municipality
                // filter was built.
                var sl = new StackLayout { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
                sl.VerticalOptions = LayoutOptions.FillAndExpand;

                Grid gridMainThemaTyp = new Grid() { ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() { Width = GridLength.Star } }, ColumnSpacing = 0 };

                sl.Children.Add(g);

                bool gridInitalized = false;

                // Control creation and the first filling of Items are posted to the main thread;
                // Items stays empty until this callback runs.
                Device.BeginInvokeOnMainThread(() =>
                {
                    //initialisierung des Gemeinde-Filters
                    if (gmdFilter != null)
                    {
                        View v;
                        TextLabel lGmdFilter = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);

                        lGmdFilter.VerticalOptions = LayoutOptions.Center;
                        lGmdFilter.Text = AppResourceTexts.lblGemeinde;

                        //Label für Filter in Zelle schreiben
                        g.Children.Add(lGmdFilter, 0, 0);

                        //Gemeinde Filter holen
                        ListBoxHelper.getListBox(-1, gmdFilter, out v, out this.lvPoisFilter, false, lGmdFilter.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);

                        //Gemeinde Filter in Zelle schreiben
                        g.Children.Add(v, 1, 0);

                        //Gemeinde Filter Listen Control einfügen
                        this.alRootLayout.Children.Add(this.lvPoisFilter);

                        // Keeps the filter row at least as tall as the label's font size.
                        g.MinimumHeightRequest = lGmdFilter.CustomFontSize;

                        gridInitalized = true;

                        // Each selection stores the choice as a setting and rebuilds Items from
                        // the fetched poilist. Assigning SelectedItem below fires this handler, so
                        // it also performs the first fill of the list.
                        this.lvPoisFilter.ItemSelected += (s, e) =>
                        {
                            // Entries in this list hold municipality numbers as values, with 0 for
                            // all.
                            int gnr = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;

                            //merken wenn wert gültig
                            selFilterVal = gnr;

                            gem2go.data.SqlDatabase.setSetting(connection.Gnr, gem2go.data.sql.userSetting.SettingType.LastUsedPostitionGemeinde, gnr);

                            this.Items.Clear();

                            // A category is kept if any of its pois matches the municipality and
                            // any poi matches the theme; the two tests may be met by different
                            // pois. Categories without a pois list are skipped.
                            foreach (var item in poilist.Where(w => w.pois != null && w.pois.Any(a => a.gnr == selFilterVal || selFilterVal == 0) && w.pois.Any(a => selFilterValThema == 0 || (a.themen != null && a.themen.Any(b => Convert.ToInt32(b.katid) == selFilterValThema)))))
                            {
                                // Each kept category becomes a poiKat; if any of its points has
                                // real coordinates, the map button is shown.
                                var poikat = new gem2go.data.sql.poiKat();
                                poikat.loadFromJson(connection.Gnr, true, item);
                                SetGemeindename(gmdFilter, poikat);
                                this.Items.Add(poikat);

                                if (poikat.pois != null)
                                {
                                    if (poikat.pois.Any(x => !double.IsNaN(x.Latitude) && !double.IsNaN(x.Longitude)))
                                        OnBarButtons(MainPage.BarButtons.ButtonMap);
                                }
                            }
                        };

                        // Initial selection is the stored municipality if it is still in the list,
                        // otherwise the first entry (all).
                        ListBoxHelper.ListBoxEntry selGmd = null;

                        if (lastUsedGnr > 0)
                        {
                            if (gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                                selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvPoisFilter.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedGnr);
                        }

                        if (selGmd == null)
                            selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvPoisFilter.ItemsSource).FirstOrDefault();

                        this.lvPoisFilter.SelectedItem = selGmd;

                        if (lastUsedGnr == -1)
                        {
                            // With no stored choice, the nearest municipality among the filter
                            // values is searched for. A result of -1 becomes 0; in that case, or
                            // when the result is not in the list, selGmd keeps the entry already
                            // chosen above.
                            GetNearestGemeindeForFilter(gmdFilter.Select(s => (int)s.Value), (s, foundGnr) =>
                            {
                                lastUsedGnr = foundGnr != -1 ? foundGnr : 0;

                                if (lastUsedGnr > 0)
                                {
                                    if (gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                                        selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvPoisFilter.ItemsSource).FirstOrDefault(a => (int)a.Value == lastUsedGnr);
                                }

                                if (selGmd == null)
                                    selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvPoisFilter.ItemsSource).FirstOrDefault();

                                // When the chosen entry differs from the current one, ItemSelected
                                // fires and stores it as the setting, so later loads no longer see
                                // -1.
                                this.lvPoisFilter.SelectedItem = selGmd;

                            }, true);
                        }
                    }
                    else //wenn kein gemeinde filter dann pois übernehmen
                    {
                        // Without a municipality filter every category is listed unfiltered,
                        // including categories whose pois list is null.
                        foreach (var item in poilist)
                        {
                            var poikat = new gem2go.data.sql.poiKat();
                            poikat.loadFromJson(connection.Gnr, true, item);
                            SetGemeindename(gmdFilter, poikat);
                            this.Items.Add(poikat);

                            if (poikat.pois != null)
                            {
                                if (poikat.pois.Any(x => !double.IsNaN(x.Latitude) && !double.IsNaN(x.Longitude)))
                                    OnBarButtons(MainPage.BarButtons.ButtonMap);
                            }
                        }
                    }

                    //initalisierung des Themen-Filters
                    if (filterThemaTyp != null)
                    {
                        // filterThemaTyp is non-null only when ShowAdditionalFilter is set and at
                        // least one theme exists.
                        View vFilterThemaTyp;

                        //FilterButtons zur Typ Auswahl holen
                        filterThemaTyp.GetTerminFilter(filterButtonsThemaTyp, out vFilterThemaTyp, 0);

                        var sThemaTypView = new ScrollView() { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = ScrollOrientation.Horizontal};
                        var slThemaTyp = new StackLayout() { Padding = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal};

                        //Detail-Ansicht mit Überschrift und Liste initalisieren
                        slThemaTyp.Children.Add(vFilterThemaTyp);

                        gridMainThemaTyp.Children.Add(sThemaTypView, 0, 0);

                        // The theme row is passed to addViewBeforeList before sl, which is passed
                        // only at the end of this callback.
                        this.addViewBeforeList(gridMainThemaTyp);

                        // The scroll content is assigned in a separate main-thread dispatch queued
                        // from a background task, so it is set only after this main-thread
                        // callback has finished.
                        System.Threading.Tasks.Task.Run(()=> { Device.BeginInvokeOnMainThread(() => { sThemaTypView.Content = slThemaTyp; }); });

                        // Casts the filter view to Grid and doubles its minimum height for the
                        // scrolling row; the cast throws if GetTerminFilter returns another view
                        // type.
                        gridMainThemaTyp.MinimumHeightRequest = ((Grid)vFilterThemaTyp).MinimumHeightRequest * 2;

                        // Same rebuild as the municipality handler, but using the new theme id.
                        // E.g. with selFilterVal 0 and selKatId 7, every category with at least
                        // one point tagged 7 is kept. Categories with null pois drop out here,
                        // although the unfiltered list showed them.
                        filterThemaTyp.FilterChanged += (s, e) =>
                        {
                            var selKatId = (int)filterThemaTyp.SelectedValue;

                            selFilterValThema = selKatId;

                            this.Items.Clear();

                            foreach (var item in poilist.Where(w => w.pois != null && w.pois.Any(a => a.gnr == selFilterVal || selFilterVal == 0) 
                                && w.pois.Any(a => selKatId == 0 || (a.themen != null && a.themen.Any(b => Convert.ToInt32(b.katid) == selKatId)))))
                            {
                                var poikat = new gem2go.data.sql.poiKat();
                                poikat.loadFromJson(connection.Gnr, true, item);
                                SetGemeindename(gmdFilter, poikat);
                                this.Items.Add(poikat);

                                if (poikat.pois != null)
                                {
                                    if (poikat.pois.Any(x => !double.IsNaN(x.Latitude) && !double.IsNaN(x.Longitude)))
                                        OnBarButtons(MainPage.BarButtons.ButtonMap);
                                }
                            }
                        };
                    }

                    // True only when the municipality filter was built above.
                    if(gridInitalized)
                        this.addViewBeforeList(sl);
                });
            }
        }

        public override mapViewData getOnMapClickData()
        {
            var retval = new mapViewData();
            retval.Pins = new List<mapViewDataPin>();

            // Pins are filtered per point, not per category as in the list: each point must match
            // both filters itself. The municipality is compared through onrGnrAsInt here instead
            // of gnr.
            foreach (var item in this.Items.Where(x => ((poiKat)x).pois != null).Select(x=>((poiKat)x).pois.Where(w=> (w.onrGnrAsInt == this.selFilterVal || this.selFilterVal == 0) 
                            && (this.selFilterValThema == 0 || (w.themen != null && w.themen.Any(a => Convert.ToInt32(a.katid) == this.selFilterValThema))))))
            {
                foreach (var d in item) {
                    // Caps the map at 50 pins; later points are skipped while the loop keeps
                    // running. E.g. two categories with 30 located points each give all 30 of the
                    // first plus 20 of the second, in Items order. Points with NaN coordinates are
                    // left out.
                    if (retval.Pins.Count < 50 && !double.IsNaN(d.Latitude) && !double.IsNaN(d.Longitude))
                    {
                        // Clicking a pin opens the single POI view in the generic view, with the
                        // point itself as source data.
                        retval.Pins.Add(new mapViewDataPin
                        {
                            Latitude = d.Latitude,
                            Longitude = d.Longitude,
                            PinTitle = d.Title,
                            PinFoto = d.foto,
                            PinIcon = d.mapIcon,
                            PinIconDesc = d.mapIconDesc,
                            ClickInfo = d.text,
                            ClickActionData = new LoadContentEventArgs()
                            {
                                TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.PoiView,
                                SourceItemData = d,
                                Target = LoadContentEventArgs.SwitchTarget.GenericView
                            }
                        });
                    }
                }
            }

            return retval;
        }

        protected override DataTemplate getDataTemplate()
        {
            // Each row has a circular image in a fixed-width left column and the title in the
            // remaining column.
            return new DataTemplate(() =>
            {
                //Cell für Liste defnieren
                var grid = new Grid { ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) }, new ColumnDefinition() } };

                CircledImage img = new CircledImage();

                LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);

                // Fill and border colour both come from the item's Farbe, and the image URL comes
                // from Image.
                img.SetBinding(CircledImage.FillColorProperty, new Binding("Farbe", BindingMode.OneWay));
                img.SetBinding(CircledImage.BorderColorProperty, new Binding("Farbe", BindingMode.OneWay));
                img.SetBinding(CachedImage.CacheUrlSource, new Binding("Image", BindingMode.OneWay));
                // Width and height of -1 let the image size itself; the proportional Y of 0.5
                // centres it vertically within the AbsoluteLayout.
                AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0.5, -1, -1));
                AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.YProportional);

                //Image linsk in die Zelle
                grid.Children.Add(new AbsoluteLayout() { Children = { img } }, 0, 0);

                //Label geliefert bekommen und Zelle muss mittig zentriert werden
                var lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                // Keeps the image's alternative text in step with the bound title, including when
                // a recycled cell receives a new item.
                lbl.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs ev) =>
                {
                    if (ev.PropertyName == Label.TextProperty.PropertyName)
                        img.AltText = AppResourceTexts.sprbildfor + " " + lbl.Text;
                };
                lbl.VerticalOptions = LayoutOptions.CenterAndExpand;

                //Binding setzen
                lbl.SetBinding(Label.TextProperty, new Binding("Title"));

                //Label in die Zelle einfügen
                grid.Children.Add(lbl, 1, 0);

                return new ViewCell { View = grid };
            });
        }
    }
}
