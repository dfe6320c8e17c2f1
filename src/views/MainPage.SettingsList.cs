/*
 * Builds the main page's settings list and sends taps on it, and on menu tiles, into
 * MainPage_SwitchContent. buildSettingsPage fills a collection of SettingsListItem entries whose
 * presence and order depend on App.ApplicationRunAs, the kiosk flag, instanceConfig and a few App
 * values. Each entry carries in ea the navigation arguments that settingsItemTapped passes on.
 * getSetting builds one tappable row the same way from a title, an icon and arguments. menuClicked
 * raises a tapped tile's usage counter, stores it and navigates, then refreshes the most-used
 * group from GetLastUsedItems, which picks up to three tiles by counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.Collections.ObjectModel;

using gem2go.data;
using gem2go.data.sql;
using Gem2GoHttpConnection = gem2go.data.Gem2GoHttpConnection;
using CarouselView.FormsPlugin.Abstractions;

namespace Gem2Go.views
{

	public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Entries appear in the order they are added, so moving an Add call moves that row on
        /// screen. Every entry's ea is later handed unchanged to MainPage_SwitchContent by
        /// settingsItemTapped.
        /// </summary>
        SettingsView buildSettingsPage(bool isKiosk)
        {
            // An ObservableCollection lets the ListView pick up later changes to this source,
            // though every entry here is added before the view is created.
            ObservableCollection<SettingsListItem> source = new ObservableCollection<SettingsListItem>();

            // Municipality management appears only for Gem2Go and Gem2GoSOLNOREN, and only outside
            // kiosk mode.
            if (App.ApplicationRunAs == App.AppRunAs.Gem2Go || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN)
            {
                if (!isKiosk)
                {
                    // The menuItem is empty and serves only as SourceItemData. The three image
                    // paths follow DeviceExtensions.OnPlatform's argument order, and only the
                    // third one takes the Assets/ prefix.
                    source.Add(new SettingsListItem() { Title = AppResourceTexts.lblGmdVerwalten, FontAweSomeImage = FontAwesome.FAHomeHeart, Image = DeviceExtensions.OnPlatform("settingFavoriten.png", "settingFavoriten.png", "Assets/settingFavoriten.png"), ea = new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GemeindeManage, SourceItemData = new menuItem() } });
                }
            }

            // Language management is shown for the two SOLNOREN variants in kiosk mode too, since
            // this check does not test isKiosk.
            if (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
            {
                source.Add(new SettingsListItem() { Title = AppResourceTexts.lblSprachenVerw, Image = DeviceExtensions.OnPlatform("flagDeIt.png", "flagDeIt.png", "Assets/flagDeIt.png"), ea = new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.SprachenVerwalten } });
            }

            // Everything in this block needs a device used by one person, so kiosks get neither
            // push settings nor the QR scanner.
            if (!isKiosk)
            {
                // Push settings are shown when the municipality has an app, and always in the
                // SOLNOREN variants, even when instanceConfig is null.
                if ((instanceConfig != null && instanceConfig.HasApp) || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
                {
                    // Opens GenericView with TargetFunktion set to PushList_Stadt, so the page
                    // shown depends on that function rather than on its own Target value.
                    source.Add(new SettingsListItem() { Title = AppResourceTexts.lblPushVerwalten, FontAweSomeImage = FontAwesome.FABell, Image = DeviceExtensions.OnPlatform("settingErinnerung.png", "settingErinnerung.png", "Assets/settingErinnerung.png"), ea = new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, SourceItemData = new menuItem(), TargetFunktion = gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt } });
                }

                source.Add(new SettingsListItem()
                {
                    Title = AppResourceTexts.lblQrScanner,
                    FontAweSomeImage = FontAwesome.FAQrcode,
                    Image = DeviceExtensions.OnPlatform("settingQr.png", "settingQr.png", "Assets/settingQr.png"),
                    ea = new LoadContentEventArgs()
                    {
                        Target = LoadContentEventArgs.SwitchTarget.QrScanner,
                        SourceItemData = new menuItem()
                    }
                }
            );
            }

			// This entry is tied to the fixed value of IndependentGnr only. It adds a second
			// login-titled entry that opens the visitor profile (UserLogin).
			if (App.IndependentGnr == 3091)
			{
				// As with the ACO_LOGIN entry further down, the title is frmLogin, but this one's
				// TargetFunktion is UserLogin.
				source.Add(new SettingsListItem() {
					Title = AppResourceTexts.frmLogin,
					FontAweSomeImage = FontAwesome.FASignIn,
					Image = DeviceExtensions.OnPlatform ("settingAppSettings.png", "settingAppSettings.png", "Assets/settingAppSettings.png"),
					ea = new LoadContentEventArgs () {
						Target = LoadContentEventArgs.SwitchTarget.GenericView,
						SourceItemData = new menuItem (),
						TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.UserLogin
					}
				});
			}

			// App settings are added in every run mode and in kiosk mode, so the list always has
			// at least this entry and the About entry.
			source.Add(new SettingsListItem()
            {
                Title = AppResourceTexts.lblAppEinstellung,
                FontAweSomeImage = FontAwesome.FASliders,
                Image = DeviceExtensions.OnPlatform("settingAppSettings.png", "settingAppSettings.png", "Assets/settingAppSettings.png"),
                ea = new LoadContentEventArgs()
                {
                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                    SourceItemData = new menuItem(),
                    TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.AppSettings
                }
            });

            // My settings, picture credits and the login below them need a loaded configuration
            // with a positive Gnr. The null check has to come first, because HasRole is read
            // inside this block.
            if (instanceConfig != null && instanceConfig.Gnr > 0)
            {
                // A kiosk's visitors keep no settings of their own.
                if (!isKiosk)
                {
                    // MySettings has its own Target and needs no TargetFunktion. Its menuItem is
                    // left empty.
                    source.Add(new SettingsListItem()
                    {
                        Title = AppResourceTexts.lblEinstellungen,
                        FontAweSomeImage = FontAwesome.FAUserCog,
                        Image = DeviceExtensions.OnPlatform("settingAppSettings.png", "settingAppSettings.png", "Assets/settingAppSettings.png"),
                        ea = new LoadContentEventArgs()
                        {
                            Target = LoadContentEventArgs.SwitchTarget.MySettings,
                            SourceItemData = new menuItem()
                        }
                    });
                }

                // Unlike the bare menuItem entries, this one also sets KachelFunktion and Text on
                // SourceItemData to the same function and title. A view that reads the tile rather
                // than TargetFunktion therefore gets the same answer.
                source.Add(new SettingsListItem()
                {
                    Title = AppResourceTexts.lblBildnachweis,
                    FontAweSomeImage = FontAwesome.FACopyright,
                    Image = DeviceExtensions.OnPlatform("settingCopyright.png", "settingCopyright.png", "Assets/settingCopyright.png"),
                    ea = new LoadContentEventArgs()
                    {
                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                        TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.FotogalerieBildnachweis,
                        SourceItemData = new menuItem()
                        {
                            KachelFunktion = Gem2GoHttpConnection.Gem2GoFunktion.FotogalerieBildnachweis,
                            Text = AppResourceTexts.lblBildnachweis
                        }
                    }
                });

                // The ACO_LOGIN entry depends on the configuration's HasRole flag and is offered
                // in kiosk mode too.
                if (instanceConfig.HasRole)
                {
                    // The image differs from the other login entry, and both can appear together
                    // when IndependentGnr and HasRole both match.
                    source.Add(new SettingsListItem()
                    {
                        Title = AppResourceTexts.frmLogin,
                        FontAweSomeImage = FontAwesome.FASignIn,
                        Image = DeviceExtensions.OnPlatform("actionKontakt.png", "actionKontakt.png", "Assets/actionKontakt.png"),
                        ea = new LoadContentEventArgs()
                        {
                            Target = LoadContentEventArgs.SwitchTarget.GenericView,
                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.ACO_LOGIN,
                            SourceItemData = new menuItem()
                            {
                                KachelFunktion = Gem2GoHttpConnection.Gem2GoFunktion.ACO_LOGIN,
                                Text = AppResourceTexts.frmLogin
                            }
                        }
                    });
                }
            }

            // Rating is offered only when App.RateApp has been set, so a build or platform that
            // leaves it null simply has no rating row.
            if (!isKiosk && App.RateApp != null)
            {
                source.Add(new SettingsListItem()
                {
                    Title = AppResourceTexts.lblBewerten,
                    FontAweSomeImage = FontAwesome.FAStar,
                    Image = DeviceExtensions.OnPlatform("settingFavoriten.png", "settingFavoriten.png", "Assets/settingFavoriten.png"),
                    ea = new LoadContentEventArgs()
                    {
                        Target = LoadContentEventArgs.SwitchTarget.RatingOverlay
                    }
                });
            }

            // About is unconditional and always follows any rating entry.
            source.Add(new SettingsListItem()
            {
                Title = AppResourceTexts.lblAbout,
                FontAweSomeImage = FontAwesome.FAInfo,
                Image = DeviceExtensions.OnPlatform("settingAbout.png", "settingAbout.png", "Assets/settingAbout.png"),
                ea = new LoadContentEventArgs()
                {
                    Target = LoadContentEventArgs.SwitchTarget.Gem2GoImpressum,
                    SourceItemData = new menuItem()
                }
            });

            // The same check as the block above is repeated here because the privacy entry has to
            // sit after About, while the other configuration-bound entries come before it.
            if (instanceConfig != null && instanceConfig.Gnr > 0)
            {
                source.Add(new SettingsListItem()
                {
                    Title = AppResourceTexts.lblDatenschutz,
                    FontAweSomeImage = FontAwesome.FAUserSecret,
                    Image = DeviceExtensions.OnPlatform("settingCopyright.png", "settingCopyright.png", "Assets/settingCopyright.png"),
                    ea = new LoadContentEventArgs()
                    {
                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                        TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.DatenschutzListView,
                        SourceItemData = new menuItem()
                        {
                            KachelFunktion = Gem2GoHttpConnection.Gem2GoFunktion.DatenschutzListView,
                            Text = AppResourceTexts.lblDatenschutz
                        }
                    }
                });
            }

            // Help and the entries nested under it are limited to these four run modes. Any other
            // mode, such as IxraLio, gets none of them.
            if (App.ApplicationRunAs == App.AppRunAs.Gem2Go
                || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN
                || App.ApplicationRunAs == App.AppRunAs.Shell
                || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
            {
                // HelpOverlay needs no TargetFunktion or source item.
                source.Add(new SettingsListItem()
                {
                    Title = AppResourceTexts.lblHilfe,
                    FontAweSomeImage = FontAwesome.FAHandshakeO,
                    Image = DeviceExtensions.OnPlatform("settingOverlay.png", "settingOverlay.png", "Assets/settingOverlay.png"),
                    ea = new LoadContentEventArgs()
                    {
                        Target = LoadContentEventArgs.SwitchTarget.HelpOverlay
                    }
                });

                // The outer check already limits the mode to four values, and this one excludes
                // three of them. The intro therefore appears only for Gem2Go outside kiosk mode.
                // Its title is a fixed literal and is not localized.
                if (!isKiosk && App.ApplicationRunAs != App.AppRunAs.Shell && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell)
                {
                    source.Add(new SettingsListItem()
                    {
                        Title = "iRiS/Intro",
                        FontAweSomeImage = FontAwesome.FAQuestion,
                        Image = DeviceExtensions.OnPlatform("settingIntro.png", "settingIntro.png", "Assets/settingIntro.png"),
                        ea = new LoadContentEventArgs()
                        {
                            Target = LoadContentEventArgs.SwitchTarget.Intro
                        }
                    });
                }

                // Excludes both SOLNOREN variants, so FAQ appears only for Gem2Go and Shell.
                if (App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell)
                {
                    // FAQ goes through GenericView with FAQListView set both as TargetFunktion and
                    // on the tile, like the picture credits entry.
                    source.Add(new SettingsListItem()
                    {
                        Title = AppResourceTexts.lblFaq,
                        FontAweSomeImage = FontAwesome.FALightbulbO,
                        Image = DeviceExtensions.OnPlatform("settingFaq.png", "settingFaq.png", "Assets/settingFaq.png"),
                        ea = new LoadContentEventArgs()
                        {
                            Target = LoadContentEventArgs.SwitchTarget.GenericView,
                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.FAQListView,
                            SourceItemData = new menuItem()
                            {
                                KachelFunktion = Gem2GoHttpConnection.Gem2GoFunktion.FAQListView,
                                Text = AppResourceTexts.lblFaq
                            }
                        }
                    });
                }

                // Same filter as the intro entry: only Gem2Go outside kiosk mode.
                if (!isKiosk && App.ApplicationRunAs != App.AppRunAs.Shell && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell)
                {
                    // This entry's ea is a MasterDetailView.ActionLoadEventArgs of type Web rather
                    // than a LoadContentEventArgs, so ea has to accept both. It also switches its
                    // icon to the brands font through CustomFont.
                    source.Add(new SettingsListItem()
                    {
                        Title = "Facebook",
                        FontAweSomeImage = FontAwesome.FAFacebookSquare,
                        CustomFont = TextLabel.FontStyle.FontAwesomeBrands,
                        Image = DeviceExtensions.OnPlatform("settingFacebook.png", "settingFacebook.png", "Assets/settingFacebook.png"),
                        ea = new MasterDetailView.ActionLoadEventArgs()
                        {
                            TypeOfAction = MasterDetailView.ActionType.Web,
                            ActionValue = "https://www.facebook.com/example"
                        }
                    });
                }
            }

            // The header label is formatted as a list header and indented by the left content
            // spacing.
            TextLabel lblSettingsTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListHeader);
            // Only Y is proportional here, so 0.5 centres the label vertically, while X is the
            // ContentSpacingLeft value in absolute units. These attached bounds and flags take
            // effect only inside an AbsoluteLayout parent.
            AbsoluteLayout.SetLayoutBounds(lblSettingsTitle, new Rectangle(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(lblSettingsTitle, AbsoluteLayoutFlags.YProportional);
            lblSettingsTitle.Text = AppResourceTexts.lblHdrEinstellungen;
            // TranslationX applies whatever the parent is, so the label is shifted by the same
            // left spacing as a render offset.
            lblSettingsTitle.TranslationX = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft);

            // The item template comes from getSettingsListItemTemplate, which decides how Title,
            // Image and FontAweSomeImage are shown.
            SettingsView lv = new SettingsView()
            {
                Header = lblSettingsTitle,
                ItemTemplate = getSettingsListItemTemplate(),
                ItemsSource = source,
                BackgroundColor = Color.White
            };
            // Taps are handled only through settingsItemTapped. The list does not react to a
            // selection made in any other way.
            lv.ItemTapped += settingsItemTapped;
            // RowHeight is an int, so the layout height is truncated; a height of 48.7, for
            // example, gives rows of 48.
            lv.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);

            return lv;
        }

        /// <summary>
        /// Reads the tapped entry from the list's SelectedItem rather than from the event
        /// arguments.
        /// </summary>
        void settingsItemTapped(object sender, ItemTappedEventArgs se)
        {
            // Only a ListView sender is handled, and any other sender is ignored.
            if (sender is ListView)
            {
                SettingsListItem selectedItem = (SettingsListItem)((ListView)sender).SelectedItem;
                if (selectedItem != null)
                {
                    if (selectedItem.ea != null)
                    {
                        // The SettingsListItem itself is passed as the sender. The selection is
                        // cleared after navigation, so the row does not stay highlighted and
                        // tapping it again raises a new selection. An entry with a null ea does
                        // nothing and stays selected.
                        MainPage_SwitchContent(selectedItem, selectedItem.ea);
                        ((ListView)sender).SelectedItem = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a Grid with the icon in a fixed-width first column and the title in the
        /// remaining width. A one-unit-high second row holds a separator line. lcd is the
        /// navigation argument, and when it is null the row cannot be tapped.
        /// </summary>
        View getSetting(string title, string icon, EventArgs lcd)
        {
            Grid itemRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage)},
                    new ColumnDefinition {  }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem)},
                    new RowDefinition{ Height = 1 }
                }
            };

            // The image is sized by the ListImage layout, and the icon name gets the Assets/
            // prefix only for the third platform argument.
            Image itemImage = new Image() { };
            LayoutSettings.setLayoutImage(itemImage, LayoutSettings.LayoutImage.ListImage);
            itemImage.Source = ImageSource.FromFile(DeviceExtensions.OnPlatform(icon, icon, "Assets/" + icon));
            // PositionProportional with 0.5, 0.5 centres the auto-sized image inside its
            // AbsoluteLayout, which fills grid cell 0,0.
            AbsoluteLayout.SetLayoutBounds(itemImage, new Rectangle
                                 (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(itemImage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout itemImageLayout = new AbsoluteLayout() { };
            itemImageLayout.Children.Add(itemImage);
            itemRow.Children.Add(itemImageLayout, 0, 0);


            // Centring the stack vertically keeps a one-line title in the middle of the
            // ListItem-high row.
            StackLayout itemDetails = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center
            };

            TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
            // An action is given only for the third platform slot, so only there is the title font
            // reset to Default. The other platforms keep the label layout's font.
            DeviceExtensions.OnPlatform(null, null, () =>
            {
                lblTitle.CustomFont = TextLabel.FontStyle.Default;
            }, null);

            lblTitle.Text = title;
            itemDetails.Children.Add(lblTitle);
            itemRow.Children.Add(itemDetails, 1, 0);

            // Border line
            BoxView boxLine = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Black };
            // The separator goes in the second row and spans both columns so it runs under the
            // icon as well as the title.
            itemRow.Children.Add(boxLine, 0, 1);
            Grid.SetColumnSpan(boxLine, 2);

            if (lcd != null)
            {
                // lcd is stored as CommandParameter, and the handler casts
                // TappedEventArgs.Parameter back to EventArgs. The grid itself is passed to
                // MainPage_SwitchContent as the sender.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.CommandParameter = lcd;
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    MainPage_SwitchContent(itemRow, (EventArgs)((TappedEventArgs)e).Parameter);
                };
                itemRow.GestureRecognizers.Add(tapGestureRecognizer);
            }

            return itemRow;
        }

        /// <summary>
        /// The busy indicator is switched on before anything else. The tile is found by matching
        /// e.MenuGuid against KachelGid, and if there is no match nothing more happens.
        /// </summary>
        void menuClicked(object sender, MenuItemClickedEventArgs e)
        {

            busyIndicator.setLoading(true);

            var mi = instanceMenuItems.FirstOrDefault(x => x.KachelGid == e.MenuGuid);

            if (mi != null)
            {
                // The counter update and the database write run on a worker task. Navigation and
                // the refresh of the most-used group are posted back to the main thread once
                // gemeindeKachelUpdate has returned.
                Task.Factory.StartNew(() =>
                {
                    mi.LastUsed = DateTime.Now;
                    // The new counter is one more than the counter found after skipping half of
                    // the tiles in descending order. Counters of 10, 8, 5, 3 and 1 skip two tiles
                    // and give 5 + 1 = 6. With a single tile the base is 1, so the new value is 2.
                    var mymw = (instanceMenuItems.Count() > 1 ? instanceMenuItems.OrderByDescending(x => x.UsedCounter).Skip(instanceMenuItems.Count() / 2).First().UsedCounter : 1) + 1;
                    // The tile takes the larger of that value and its own counter plus one. A tile
                    // at 3 rises to 6 and so jumps into the upper half, while a tile at 10 rises
                    // to 11.
                    mi.UsedCounter = mymw > mi.UsedCounter ? mymw : mi.UsedCounter + 1;
                    SqlDatabase.gemeindeKachelUpdate(mi);


                    Device.BeginInvokeOnMainThread(() =>
                    {

                        // A tapped tile always opens GenericView, with the tile's own
                        // KachelFunktion and the tile as source data.
                        MainPage_SwitchContent(sender, new LoadContentEventArgs
                        {
                            Target = LoadContentEventArgs.SwitchTarget.GenericView,
                            TargetFunktion = mi.KachelFunktion,
                            SourceItemData = mi,

                        });


                        // The refresh runs only when the first group has MenuGroupReihung -1; that
                        // value marks it as the most-used group. A missing or empty group view
                        // skips the refresh.
                        if (menuGroupsView != null && menuGroupsView.Children.Count > 0 && ((menuGroupView)menuGroupsView.Children[0]).MenuGroupReihung == -1)
                        {
                            var myl = GetLastUsedItems();

                            var currentmyl = ((menuGroupView)menuGroupsView.Children[0]).GetMenuItems();
                            // The group is rebuilt when the number of entries differs or any
                            // position holds a different KachelGid. Same tiles in a new order
                            // count as a change.
                            bool needRefresh = currentmyl.Count != myl.Count;
                            for(int i =0; i< myl.Count && !needRefresh; i++)
                            {
                                if (currentmyl[i] != myl[i].KachelGid)
                                {
                                    needRefresh = true;
                                    break;
                                }
                            }
                            if (needRefresh)
                            {
                                if (gsv != null)
                                {
                                    // gsv, when present, is rebuilt from the same list before the
                                    // first group is cleared and filled again in GetLastUsedItems
                                    // order.
                                    gsv.BuildMostUsed(myl);
                                }

                                ((menuGroupView)menuGroupsView.Children[0]).ClearMenuItems();
                                foreach (var zz in myl)
                                {
                                    ((menuGroupView)menuGroupsView.Children[0]).AddMenuItem(zz);
                                }
                            }
                        }


                    });


                });
            }

        }

        /// <summary>
        /// Returns at most three tiles, and an empty list when instanceMenuItems is null.
        /// </summary>
        private List<menuItem> GetLastUsedItems()
        {
            if (App.ApplicationRunAs == App.AppRunAs.IxraLio)
            {
                if (instanceMenuItems == null) return new List<menuItem>();
                // For IxraLio, ties in UsedCounter are broken by Position and then by
                // GruppeReihung.
                return instanceMenuItems.OrderByDescending(x => x.UsedCounter).ThenBy(o => o.Position).ThenBy(o => o.GruppeReihung).Take(3).ToList();
            }
            else
            {
                // In other modes, tiles with the same counter keep their order in
                // instanceMenuItems, because OrderByDescending is a stable sort.
                List<menuItem> myl = instanceMenuItems != null ? instanceMenuItems.OrderByDescending(x => x.UsedCounter).Take(3).ToList() :  new List<menuItem>();

                // With a positive KioskGnr, the Amtstafel tile is pinned to the first slot
                // whatever its counter. AmtstafelMembers is used only when no Amtstafel tile
                // exists.
                if ((App.KioskGnr > 0) && (instanceMenuItems != null))
                {
                    var mAmtstafel = instanceMenuItems.FirstOrDefault(f => f.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Amtstafel);
                    if (mAmtstafel == null) mAmtstafel = instanceMenuItems.FirstOrDefault(f => f.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.AmtstafelMembers);
                    if (mAmtstafel != null)
                    {
                        myl = new List<menuItem>();
                        myl.Add(mAmtstafel);
                        // The pinned tile is excluded by KachelGid, and the two most-used
                        // remaining tiles follow it, so the list still has at most three entries.
                        // If neither kind of tile exists, the plain top three stays.
                        myl.AddRange(instanceMenuItems.Where(w => w.KachelGid != mAmtstafel.KachelGid).OrderByDescending(x => x.UsedCounter).Take(2));
                    }
                }

                return myl;
            }

        }
    }

}
