/*
 * Shows language choices, each with a flag, a name and a divider line, and switches the app
 * language when a different entry is picked. LoadListData fills the bound collection and
 * preselects the active language. The selection handler changes App's language, then on a
 * background task resets stored municipality configurations and rebuilds the favourites. When that
 * work finishes, it raises UpdateFavs on the main thread. The busy indicator is turned off once
 * the view is built and turned on during a reload; this class turns it off again only if the
 * reload throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;

using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;

namespace Gem2Go.views
{
    class SprachenListView : ViewContainer
    {
        /// <summary>
        /// Raised with a null sender in kiosk mode, or with the rebuilt favourites collection as
        /// the sender otherwise. EventArgs is always null.
        /// </summary>
        public delegate void UpdateFavoritenDelegate(object sender, EventArgs e);
        public event UpdateFavoritenDelegate UpdateFavs;

        private busyIndicatorView busyLoader;
        /// <summary>
        /// Bound as ItemsSource, so Clear and Add in LoadListData change the list on screen
        /// directly.
        /// </summary>
        private ObservableCollection<languageItem> LangugesList;

        AbsoluteLayout alLanguagesView;
        ListView lvLanguages;
        public SprachenListView(busyIndicatorView biv)
        {
            this.LangugesList = new ObservableCollection<languageItem>();
            this.busyLoader = biv;
            this.alLanguagesView = new AbsoluteLayout();

            this.Content = this.alLanguagesView;

            lvLanguages = new ListView();

            lvLanguages.ItemSelected += LvLanguage_ItemSelected;

            lvLanguages.RowHeight = (int) LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
            lvLanguages.ItemsSource = LangugesList;
            // Each row is a grid of three columns (flag image, title, icon width) over two rows.
            // The second row, one unit high, holds the divider that spans all three columns.
            lvLanguages.ItemTemplate = new DataTemplate(() =>
            {
                //----------------------------bild-title-line------------------//
                Grid grid = new Grid {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) },
                        new ColumnDefinition(),
                        new ColumnDefinition { Width = (int) LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) } },
                    RowDefinitions = {
                        new RowDefinition ( ),
                        new RowDefinition { Height = 1 } }
                };


                TaggedImage img = new TaggedImage();
                LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);

                img.SetBinding(Image.SourceProperty, "Image");
                // Inside its AbsoluteLayout the image sits at the left edge, centred vertically at
                // proportional Y 0.5, at its natural size.
                AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.YProportional);

                grid.Children.Add(new AbsoluteLayout { Children = { img } }, 0, 0);

                //stack welches title nd untertitel erhält.
                StackLayout slTotitle = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };

                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem, null);

                // Attached before the binding, so every text the binding sets, including the
                // first, also updates the image's alt text: the resource prefix, a space, then the
                // language name, for example Italiano.
                lblTitle.PropertyChanged += (sender, ev) =>
                {
                    if (ev.PropertyName == Label.TextProperty.PropertyName)
                    {
                        img.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text;
                    }
                };

                lblTitle.SetBinding(Label.TextProperty, "Language");

                slTotitle.Children.Add(lblTitle);

                grid.Children.Add(slTotitle, 1, 0);



                //line unter jedem list item 
                BoxView bvBottomLine = new BoxView();
                bvBottomLine.HeightRequest = 1;
                bvBottomLine.VerticalOptions = LayoutOptions.Center;
                bvBottomLine.BackgroundColor = Color.Black;
                grid.Children.Add(bvBottomLine, 0, 1);
                Grid.SetColumnSpan(bvBottomLine, 3);


                return new ListBoxHelper.ViewCellLang { View = grid };
            });


            StackLayout slSpreadLanguages = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0,
                                        LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0),
                Children = { lvLanguages }
            };

            AbsoluteLayout.SetLayoutBounds(slSpreadLanguages, new Rectangle(.0, .0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(slSpreadLanguages, AbsoluteLayoutFlags.All);

            this.alLanguagesView.Children.Add(slSpreadLanguages);

            // The indicator is cleared as soon as the layout exists; the entries are filled later
            // by LoadListData.
            busyLoader.setLoading(false);
        }

        /// <summary>
        /// Only Italian and German are handled. Picking the language that is already current, or
        /// any other code, leaves languageChange false and nothing more runs. Setting SelectedItem
        /// in LoadListData also raises this event, but since that item matches the current language
        /// it triggers no reload.
        /// </summary>
        private void LvLanguage_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender != null && sender is ListView && (((ListView)sender).SelectedItem as languageItem) != null)
            {
                bool languageChange = false;

                if (((languageItem)((ListView)sender).SelectedItem).LangId == LanguageCode.it && App.CurrentLanguage != App.Language.Italian)
                {
                    App.ChangeLanguage(App.Language.Italian);
                    languageChange = true;
                }
                else if (((languageItem)((ListView)sender).SelectedItem).LangId == LanguageCode.de && App.CurrentLanguage != App.Language.German)
                {
                    App.ChangeLanguage(App.Language.German);
                    languageChange = true;
                }

                if (languageChange)
                {
                    GemeindeData Data = new GemeindeData();

                    busyLoader.setLoading(true);
                    // The refresh runs off the main thread; every UI call inside it is posted back
                    // through BeginInvokeOnMainThread.
                    Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                        // With a kiosk municipality number, only that one stored configuration is
                        // reset, and no list is fetched.
                        if (App.KioskGnr > 0)
                        {
                            UpdateGmdKonfig(App.KioskGnr);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.UpdateFavs(null,null);
                            });
                        }
                        else
                        {
                            // Gemeindeliste holen               
                            List<gemeindeListItem> gmdList = await Data.UpdateGemeindeList();
                            // Gemeindeliste speichern
                            SqlDatabase.gemeindeListItemBulkUpdate(gmdList);
                            // Gemeindeliste reload
                            FavoritenView.gemeinden = gmdList;
                            // Favorites holen
                            ObservableCollection<gemeindeFavorite> Favorites
                                = new ObservableCollection<gemeindeFavorite>(
                                    (from gmd in gmdList join fav in SqlDatabase.gemeindeFavoriteGetList() on gmd.Gnr equals fav.Gnr
                                    select getFavoriteFromGemeindeItem(gmd, fav.LastUsed))
                                 .OrderByDescending(x => x.LastUsed));

                            // Favorites comes from an inner join of the fetched list with the
                            // stored favourites on Gnr. A stored favourite whose Gnr is missing
                            // from the fetched list is dropped, and the most recently used comes
                            // first. Each remaining one has its configuration reset.
                            foreach (var item in Favorites)
                            {
                                UpdateGmdKonfig(item.Gnr);
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.UpdateFavs(Favorites, null);
                            });

                        }
                        }
                        catch (Exception)
                        {
                            // Any failure while fetching, saving or resetting lands here. The
                            // indicator is switched off and UpdateFavs is not raised.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                busyLoader.setLoading(false);
                            });
                        }
                    });
                }
            }
        }


        /// <summary>
        /// A municipality with no stored configuration is skipped. Otherwise its LastModifyDate is
        /// set to DateTime.MinValue, which is earlier than any real date, and the record is saved
        /// back.
        /// </summary>
        private static void UpdateGmdKonfig(int Gnr)
        { 
            gemeindeKonfig gmdKonfig = SqlDatabase.gemeindeKonfigGet(Gnr);
            if (gmdKonfig != null)
            {
                gmdKonfig.LastModifyDate = DateTime.MinValue;
                SqlDatabase.gemeindeKonfigUpdate(gmdKonfig);
            }
        }


        /// <summary>
        /// Keeps at most one of the three service flags, in the precedence app, then Amtswege, then
        /// Mapfinder. For example, with HasApp false, HasAmtswege true and HasMapfinder true, the
        /// favourite gets HasAmtswege true and HasMapfinder false.
        /// </summary>
        private gemeindeFavorite getFavoriteFromGemeindeItem(gemeindeListItem gmd, DateTime lastUsed)
        {
            return new gemeindeFavorite
            {
                Gnr = gmd.Gnr,
                Name = gmd.Name,
                HasApp = gmd.HasApp,
                HasAmtswege = gmd.HasAmtswege && !gmd.HasApp,
                HasMapfinder = gmd.HasMapfinder && !gmd.HasAmtswege && !gmd.HasApp,
                LastUsed = lastUsed,
                FavImage = gmd.FavImage,
                nachbarn = gmd.nachbarn // --- Hat schon Nachbarschaftszeitschrift
            };
        }

        /// <summary>
        /// Rebuilds the entries from scratch on each call. Only the two listed run modes get
        /// entries, German first and Italian second. In any other mode the list stays empty and the
        /// selection becomes null.
        /// </summary>
        internal void LoadListData()
        {
            this.LangugesList.Clear();

            if (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
            {
                languageItem deItem = new languageItem  {
                    Language = "Deutsch",
                    Image = DeviceExtensions.OnPlatform("flagDE.png", "flagDE.png", "Assets/flagDE.png"),
                    LangId = LanguageCode.de,
                    IsActive = false
                };
                LangugesList.Add(deItem);

                languageItem itItem = new languageItem  {
                    Language = "Italiano",
                    Image = DeviceExtensions.OnPlatform("flagIT.png", "flagIT.png", "Assets/flagIT.png"),
                    LangId = LanguageCode.it,
                    IsActive = false
                };
                LangugesList.Add(itItem);

                // At most one entry is marked active. If the current language is neither, none is
                // marked and the selection below becomes null.
                if (App.CurrentLanguage == App.Language.German)
                {
                    deItem.IsActive = true;
                }
                else if (App.CurrentLanguage == App.Language.Italian)
                {
                    itItem.IsActive = true;
                }
            }

            this.lvLanguages.SelectedItem = this.LangugesList.Where(x => x.IsActive).FirstOrDefault();
        }
    }
}
