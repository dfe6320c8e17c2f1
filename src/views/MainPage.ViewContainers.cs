/*
 * Manages the main page's navigation stack, viewContainers, together with the gestures and
 * bottom-bar buttons that drive it. addViewContainer pushes a container and places it in one of
 * three layouts by content type. removeViewContainer and cleanViewContainer pop or trim the stack,
 * and cleanViewContainer never touches index 0. Taps and swipes route to MainPage_SwitchContent,
 * SendBackButton or the topmost view, and SetBarButtons derives button visibility from flag sets.
 * The _userTapped flag, set by showSettings, blocks taps while the settings panel slides.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;


namespace Gem2Go.views
{
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Checks with a HEAD request that the target is served as application/pdf before switching
		/// to a PDF view. ActionValue is either a FileData or a plain URL string.
		/// </summary>
		private void OpenPDFViewer(MasterDetailView.ActionLoadEventArgs ale)
		{
			busyIndicator.setLoading(true);
			// StartNew with an async lambda finishes its outer task at the first await and nothing
			// awaits it, so the method returns at once. All UI work below is queued back with
			// BeginInvokeOnMainThread.
			Task.Factory.StartNew(async () =>
			{
				try
				{
					// A null ActionValue gives a null url, and new Uri(null) throws, so the catch
					// block shows the load-error dialog.
					string url = ((ale.ActionValue?.GetType() == typeof(MasterDetailView.FileData)) ? ((MasterDetailView.FileData)ale.ActionValue).FileUrl : ((string)ale.ActionValue));
					const string mediaType = "application/pdf";
					bool isPdf = false;

					HttpClient client = new HttpClient();
					// HEAD returns only headers, so the file body is not downloaded just to read
					// its Content-Type.
					var req = new HttpRequestMessage(HttpMethod.Head, new Uri(url));
					var res = await client.SendAsync(req);

					// Only a success status with a Content-Type counts, and the media type must
					// equal the constant exactly; a 404, or a 200 with text/html, leaves isPdf
					// false.
					if (res.IsSuccessStatusCode && res.Content.Headers.ContentType != null)
					{
						if (res.Content.Headers.ContentType.MediaType == mediaType)
						{
							isPdf = true;
						}
					}

					// Switching content and showing dialogs touch the UI, so both go to the main
					// thread.
					Device.BeginInvokeOnMainThread(() =>
					{
						if (isPdf)
						{
							dateiItem dateiLink = new dateiItem();
							// A Web action carries the URL string itself; any other action is cast
							// to FileData so its name and size travel with the link. The empty
							// item created above is always replaced.
							if (ale.TypeOfAction == MasterDetailView.ActionType.Web)
							{
								dateiLink = new dateiItem { datei = (string)ale.ActionValue };
							}
							else
							{
								dateiLink = new dateiItem { dateibez = ((MasterDetailView.FileData)ale.ActionValue).FileBez, datei = ((MasterDetailView.FileData)ale.ActionValue).FileUrl, dateisize = ((MasterDetailView.FileData)ale.ActionValue).FileSize };
							}

							// A document of the kiosk playlist opens in the menu PDF view, which
							// leaves the idle timer running, and all others in the PDF view.
							MainPage_SwitchContent(this, new LoadContentEventArgs { TargetFunktion = ale is kioskView.KioskLoadEventArgs ? Gem2GoHttpConnection.Gem2GoFunktion.menuePdfView : Gem2GoHttpConnection.Gem2GoFunktion.PdfView, Target = LoadContentEventArgs.SwitchTarget.GenericView, SourceItemData = dateiLink });
						}
						else
						{
							// The error text for a non-PDF target depends on whether the app runs
							// with a kiosk number above zero.
							if (App.KioskGnr > 0)
							{
								App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, "Link kann im Kioskmodus nicht geöffnet werden", App.MessageBoxButtons.Ok, null);
							}
							else
							{
								App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, "Datei kann nicht geöffnet werden", App.MessageBoxButtons.Ok, null);
							}
						}
					});
				}
				catch (Exception)
				{
					// Any failure, whether from the network, a bad URL or a failed cast, ends in
					// the generic load-error dialog.
					Device.BeginInvokeOnMainThread(() =>
					{
						App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, null);
					});
				}
				finally
				{
					// The dialogs above are only queued, so the indicator can be cleared before
					// they appear.
					busyIndicator.setLoading(false);
				}
			});
		}

		/// <summary>
		/// Clears instanceHttpConnection before reloading the current instanceConfig.Gnr, so the
		/// earlier connection is not used by the switch. The callback refreshes gsv when it exists
		/// and then resets the busy indicator and its label.
		/// </summary>
		private void reloadGmdConfig(FavoritenView.GemeindeSwitchMode mode)
        {
            instanceHttpConnection = null;
            MainPage_OnGemeindeSwitch(instanceConfig.Gnr, mode, () => {
                if (gsv != null)
                {
                    gsv.Refresh();
                }
                busyIndicator.setLoading(false);
                busyIndicator.UpdateTextLabel();
            }, null);
        }

		/// <summary>
		/// Debug helper that writes one line per stack entry: the prefix plus the content type
		/// name, or "null".
		/// </summary>
		private void printViewContainerInfo(string info)
		{
			foreach (MainPageViewContainer mpvc in viewContainers)
			{
				System.Diagnostics.Debug.WriteLine(info + ": " + ((mpvc.Content != null) ? mpvc.Content.GetType().Name : "null"));
			}
		}

		#region " Layout and Animation "

		/// <summary>
		/// Pan updates are never consumed here, because this always returns false.
		/// </summary>
		public bool SetMovement(PanUpdatedEventArgs e)
		{
			return false;
		}

		/// <summary>
		/// Returns true only when the swipe was consumed. dx is start minus current, so a leftward
		/// swipe gives positive dx. In kiosk mode every gesture resets the idle timer unless the
		/// kiosk view is on top, or, when there is no kiosk, the photo view is on top.
		/// </summary>
		public bool GestureMovement(Point firstTouch, Point currentTouch, float velocityX, float velocityY)
		{
			if (App.KioskGnr > 0)
			{
				if (((!(rootGrid.Children.Last() is kioskView)) && kiosk != null) || ((!(rootGrid.Children.Last() is fotoView)) && kiosk == null))
				{
					resetIdleTimer();
				}
			}

			double dx, dy;
			dx = firstTouch.X - currentTouch.X;
			dy = firstTouch.Y - currentTouch.Y;

			// When the news center is the topmost content, any gesture stops its auto-scroll and
			// is not treated as navigation.
			if (viewContainers?.Count > 0)//Stop scrolling of News when swipe is performed
			{
				if (viewContainers.Last().Content != null)
				{
					if (viewContainers.Last().Content is nachrichtencenterView)
					{
						(viewContainers.Last().Content as nachrichtencenterView).scrollTaskRunning = false;
						return false;
					}
				}
			}

			// Horizontal speeds below 5 in either direction are ignored.
			if (Math.Abs(velocityX) < 5)
			{
				return false;
			}

			// The swipe must travel more than a fifth of the container width and be more
			// horizontal than vertical. For example, a width of 500 needs |dx| > 100 with |dy| <
			// |dx|.
			if ((Math.Abs(dx) > LayoutSettings.appContainerWidth / 5) && (Math.Abs(dy) < Math.Abs(dx)))
			{
				// A leftward swipe counts only if it started in the rightmost tenth of the
				// container, or if an intro, photo or kiosk view is present.
				if (dx > 0)
				{
					if (firstTouch.X > LayoutSettings.appContainerWidth * 0.9
						|| introPage != null
						|| (rootGrid.Children.Last() is fotoView)
						|| (rootGrid.Children.Last() is kioskView))
					{
						// The intro page takes the swipe only while it is still a child of the
						// page layout.
						if (introPage != null && ((AbsoluteLayout)base.Content).Children.Contains(introPage))
						{
							introPage.SwipeGesture(false);
						}
						else
						{
							// The photo view steps with switchFoto(true). The kiosk view swallows
							// the swipe without acting on it.
							if (rootGrid.Children.Last() is fotoView)
							{
								((fotoView)rootGrid.Children.Last()).switchFoto(true);
								return true; 
							}

							if (rootGrid.Children.Last() is kioskView)
							{
								return true;
							}

							// Otherwise the swipe opens the menu, unless the menu is already
							// visible; in that case the method falls through to false.
							if (menuLayout.ParkPosition != MainPageViewContainer.ViewParking.Visible)
                            {
								MainPage_SwitchContent(null, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.MenuView });
								return true;
							}
						}
					}
				}
				else
				{
					// This mirrors the leftward case: the swipe must start in the leftmost tenth,
					// or an intro, photo or kiosk view must be present.
					if (firstTouch.X < LayoutSettings.appContainerWidth * 0.1
						|| introPage != null
						|| (rootGrid.Children.Last() is fotoView)
						|| (rootGrid.Children.Last() is kioskView))
					{
						if (introPage != null && ((AbsoluteLayout)base.Content).Children.Contains(introPage))
						{
							introPage.SwipeGesture(true);
						}
						else
						{
							if (rootGrid.Children.Last() is fotoView)
							{
								((fotoView)rootGrid.Children.Last()).switchFoto(false);
								return true;
							}

							if (rootGrid.Children.Last() is kioskView)
							{
								return true;
							}

							// Back navigation measures against base.Width, not appContainerWidth,
							// so a swipe inside one band but not the other falls through to false.
							if (firstTouch.X < base.Width * 0.1)
							{
								SendBackButton();
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Pushes a container and places it in the layout. Only one Menu entry is kept: older ones
		/// are removed from the list, though not from any layout. A Menu container is not added to
		/// any layout here.
		/// </summary>
		private void addViewContainer(MainPageViewContainer content)
		{
			if (content.ContentType == MainPageViewContainer.ViewContentType.Menu)
			{
				viewContainers.RemoveAll(x => x.ContentType == MainPageViewContainer.ViewContentType.Menu);
			}

			viewContainers.Add(content);

			if (content.ContentType == MainPageViewContainer.ViewContentType.Menu)
			{
				// The menu shows the home and notification buttons except in the three listed run
				// modes.
				if (App.ApplicationRunAs != App.AppRunAs.KioskMode && App.ApplicationRunAs != App.AppRunAs.TalroNo && App.ApplicationRunAs != App.AppRunAs.IxraLio)
				{
					SetBarButtons(null, new ViewContainer.BarButtonEventArgs { addButton = false, barButtons = BarButtons.ButtonHome | BarButtons.ButtonNotification });
				}
			}
			else
			{
				ViewContainer vc = null;
				// An InnerLayout grid holds its ViewContainer at child index 1, and the cast
				// throws if that child is anything else. The found view's navigation and
				// bar-button events are wired to this page.
				if (content.ContentType == MainPageViewContainer.ViewContentType.InnerLayout && content.Content is Grid)
				{
					vc = (ViewContainer)((Grid)content.Content).Children[1];
				}
				else if (content.Content is ViewContainer)
				{
					vc = (ViewContainer)content.Content;
				}

				if (vc != null)
				{
					vc.SwitchContent += new ViewContainer.SwitchContentDelegate(MainPage_SwitchContent);
					vc.SetBarButtons += new ViewContainer.BarButtonDelegate(SetBarButtons);
				}
				else if (content.ContentType == MainPageViewContainer.ViewContentType.Content)
				{
					// Plain content with no ViewContainer clears every bar button.
					SetBarButtons(null, new ViewContainer.BarButtonEventArgs { addButton = false, barButtons = BarButtons.None });
				}

				// A Foto goes to column 1, row 0 of the main layout grid and spans two rows.
				// Content goes to row 1, column 0 of the inner grid. Every other type fills
				// mainContainer through proportional bounds (0,0,1,1).
				if (content.ContentType == MainPageViewContainer.ViewContentType.Foto)
				{
					((Grid)mainLayout.Content).Children.Add(content, 1, 0);
					Grid.SetRowSpan(content, 2);
				}
				else if (content.ContentType != MainPageViewContainer.ViewContentType.Content)
				{
					AbsoluteLayout.SetLayoutBounds(content, new Rectangle(0, 0, 1, 1));
					AbsoluteLayout.SetLayoutFlags(content, AbsoluteLayoutFlags.All);
					mainContainer.Children.Add(content);
				}
				else
				{
					((Grid)innerLayout.Content).Children.Add(content, 0, 1);
				}
			}
		}

		/// <summary>
		/// Defaults to the topmost entry; Last() throws on an empty stack. MainLayout and Menu
		/// entries leave only the list and stay in their layouts.
		/// </summary>
		private void removeViewContainer(MainPageViewContainer vc = null)
		{
			if (vc == null)
				vc = viewContainers.Last();

			viewContainers.Remove(vc);
			if (vc.ContentType != MainPageViewContainer.ViewContentType.MainLayout && vc.ContentType != MainPageViewContainer.ViewContentType.Menu)
			{
				if (vc.ContentType != MainPageViewContainer.ViewContentType.Content)
				{
					mainContainer.Children.Remove(vc);
				}
				else
				{
                    // Leaving this list clears the subscription through
                    // subscribeForSchnitzeljagd(null).
                    if (vc.Content is schnitzeljagdListView)
                    {
                        App.subscribeForSchnitzeljagd(null);
                    }
                    if (vc.Content is reviewObjektDetailView)
                    {
                        // Leaving the review detail re-reads the rasterCard setting, defaulting to
                        // true, back into HttpRequest.EnableCaching.
                        HttpRequest.EnableCaching = SqlDatabase.getSetting(0, userSetting.SettingType.rasterCard, true);
                    }
                    ((Grid)innerLayout.Content).Children.Remove(vc);
				}
			}
		}

        /// <summary>
        /// Index 0 is never removed. With keepStartAndMenu, GemeindeStart and Menu entries stay. x
        /// is not incremented after a removal because later entries shift down. For example, [Fav,
        /// Start, Menu, Detail] with true keeps Start and Menu and removes Detail. With false it
        /// removes all three.
        /// </summary>
        private void cleanViewContainer(bool keepStartAndMenu)
		{
			int x = 1;//skip rootGemeinde
			while (x < viewContainers.Count)
			{
				if ((viewContainers[x].ContentType == MainPageViewContainer.ViewContentType.GemeindeStart
					|| viewContainers[x].ContentType == MainPageViewContainer.ViewContentType.Menu)
					&& keepStartAndMenu)
				{
					x++;//next viewContainer
				}
				else
				{
					if (viewContainers[x].ContentType != MainPageViewContainer.ViewContentType.Menu)
					{
						if (viewContainers[x].ContentType == MainPageViewContainer.ViewContentType.Foto)
						{
							((Grid)mainLayout.Content).Children.Remove(viewContainers[x]);
						}
						else if (viewContainers[x].ContentType != MainPageViewContainer.ViewContentType.Content)
						{
							mainContainer.Children.Remove(viewContainers[x]);
						}
						else
						{
							((Grid)innerLayout.Content).Children.Remove(viewContainers[x]);
						}
					}
					else
					{
						// A Menu entry is parked right and the menu icon reset, instead of being
						// removed from a layout.
						viewContainers[x].viewMove(MainPageViewContainer.ViewParking.Right, true, true);
						imgMenuActive.IsVisible = false;
						imgMenu.IsVisible = true;
					}
					removeViewContainer(viewContainers[x]);
				}
			}

			// With the stack trimmed, the bar buttons are cleared and the root is shown. The
			// exception is a FavoritenLayout root, which is parked left if it is visible. The
			// inner and menu layouts are parked right.
			SetBarButtons(null, new ViewContainer.BarButtonEventArgs { addButton = false, barButtons = BarButtons.None });

			if (viewContainers.Count > 0)
			{
				if (viewContainers[0].ContentType != MainPageViewContainer.ViewContentType.FavoritenLayout)
				{
					viewContainers[0].viewMove(MainPageViewContainer.ViewParking.Visible, true, true);
				}
				else if (viewContainers[0].ParkPosition == MainPageViewContainer.ViewParking.Visible)
				{
					viewContainers[0].viewMove(MainPageViewContainer.ViewParking.Left, true, false);
				}
			}
			innerLayout.viewMove(MainPageViewContainer.ViewParking.Right, true, true);
			menuLayout.viewMove(MainPageViewContainer.ViewParking.Right, true, true);

			// If the FavoritenLayout is the only entry left, it is brought back into view.
			if (viewContainers.Count == 1 && viewContainers[0].ContentType == MainPageViewContainer.ViewContentType.FavoritenLayout)
			{
				viewContainers[0].viewMove(MainPageViewContainer.ViewParking.Visible, true, true);
			}
		}
        #endregion

        #region " Buttons "

        /// <summary>
        /// Map and search each have a normal and an active image, and an active flag implies the
        /// base flag. With addButton, a button already shown stays shown; otherwise only the flags
        /// decide. For example, with map visible and {addButton=true, SearchActive}, map stays
        /// normal and search shows as active.
        /// </summary>
        private void SetBarButtons(object sender, ViewContainer.BarButtonEventArgs e)
		{
			bool btnMap = imgBotBarMap.IsVisible || imgBotBarMapActive.IsVisible;
			bool btnSearch = imgBotBarSearch.IsVisible || imgBotBarSearchActive.IsVisible;

			if ((e.barButtons & BarButtons.ButtonMapActive) == BarButtons.ButtonMapActive)
			{
				e.barButtons |= BarButtons.ButtonMap;
			}

			if ((e.barButtons & BarButtons.ButtonSearchActive) == BarButtons.ButtonSearchActive)
			{
				e.barButtons |= BarButtons.ButtonSearch;
			}

			btnMap = (btnMap && e.addButton) || (e.barButtons & BarButtons.ButtonMap) == BarButtons.ButtonMap;
			imgBotBarMap.IsVisible = btnMap && ((e.barButtons & BarButtons.ButtonMapActive) != BarButtons.ButtonMapActive);
			imgBotBarMapActive.IsVisible = btnMap && ((e.barButtons & BarButtons.ButtonMapActive) == BarButtons.ButtonMapActive);

			btnSearch = (btnSearch && e.addButton) || (e.barButtons & BarButtons.ButtonSearch) == BarButtons.ButtonSearch;
			imgBotBarSearch.IsVisible = btnSearch && ((e.barButtons & BarButtons.ButtonSearchActive) != BarButtons.ButtonSearchActive);
			imgBotBarSearchActive.IsVisible = btnSearch && ((e.barButtons & BarButtons.ButtonSearchActive) == BarButtons.ButtonSearchActive);

			if (imgBotBarHome != null)
			{
				// Home appears only when a Gnr is loaded.
				imgBotBarHome.IsVisible = ((e.barButtons & BarButtons.ButtonHome) != 0) && (instanceConfig.Gnr != 0);
			}

			if (imgBotBarNotification != null)
			{
				// Notification appears only outside kiosk mode, and only when the config has an
				// app or, in the two listed run modes, a Gnr is loaded.
				imgBotBarNotification.IsVisible = ((App.KioskGnr == 0) && ((e.barButtons & BarButtons.ButtonNotification) != 0)) && (instanceConfig.HasApp || (instanceConfig.Gnr != 0 && (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)));
			}
		}

        #endregion

        /// <summary>
        /// Taps are ignored while _userTapped is set. The sender is either the image or an
        /// AbsoluteLayout whose first visible child is used. That image's Tag, cast to
        /// TapImageType, picks the action.
        /// </summary>
        private void TapEvent_Tapped(object sender, EventArgs e)
        {
            if (_userTapped) return;


            object imgSender = null;
            if (sender is TaggedImage)
            {
                imgSender = sender as TaggedImage;
            }

            if (sender is AbsoluteLayout)
            {
                // If the first visible child is neither image type, imgSender stays null and the
                // tap does nothing.
                imgSender = (sender as AbsoluteLayout).Children.Where(x => x.IsVisible).FirstOrDefault() as TaggedImage;
                if (imgSender == null)
                {
                    imgSender = (sender as AbsoluteLayout).Children.Where(x => x.IsVisible).FirstOrDefault() as IconImage;
                }
            }

            if (imgSender != null)
            {
                resetIdleTimer();
                TapImageType imageType = (TapImageType)(imgSender.GetType() == typeof(IconImage) ? (imgSender as IconImage).Tag : (imgSender as TaggedImage).Tag);

                switch (imageType)
                {
                    case TapImageType.Icon:
                        {
                            //Do not switch to favorites view when its search mode is visible
                            MainPageViewContainer viewCont = viewContainers.Last();
                            // While the favorites search panel is open, the icon only triggers
                            // back navigation, which leaves the favorites in place.
                            if (viewCont != null && viewCont.Content is FavoritenView && (viewCont.Content as FavoritenView).slSearchView != null && (viewCont.Content as FavoritenView).slSearchView.IsVisible)
                            {
                                SendBackButton();
                                return;
                            }
                            //empty the favorites, settings and everything else (when it is the visible menu with other gemeinde)
                            cleanViewContainer(false);
                            break;
                        }
                    case TapImageType.SwitchLanguage:
                        {
                            // No new language view is pushed if the top grid already contains a
                            // SprachenListView.
                            bool addnewView = true;
                            var lastViewCont = viewContainers.Last();

                            //Only when it is not the language selection itself
                            if (lastViewCont != null && lastViewCont.Content is Grid && ((Grid)lastViewCont.Content).Children != null)
                            {
                                if (((Grid)lastViewCont.Content).Children.Any(a => a is SprachenListView))
                                {
                                    addnewView = false;
                                }
                            }

                            if (addnewView)
                                MainPage_SwitchContent(this, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.SprachenVerwalten });

                            break;
                        }
                    case TapImageType.NotificationCenter:
                        {
                            MainPage_SwitchContent(this, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Nachrichtencenter });
                            break;
                        }
                    case TapImageType.BackButton:
                        {
                            SendBackButton();
                            break;
                        }
                    case TapImageType.MenuButton:
                        {
                            // The menu button toggles. When the menu is visible, the entry below
                            // the top is made visible before going back; otherwise the menu opens.
                            if (menuLayout.ParkPosition == MainPageViewContainer.ViewParking.Visible)
                            {
                                MainPageViewContainer vcPrev = (viewContainers.Count >= 2) ? viewContainers[viewContainers.Count - 2] : null;
                                if (vcPrev != null)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        vcPrev.IsVisible = true;
                                    });
                                }

                                SendBackButton();
                            }
                            else
                            {
                                MainPage_SwitchContent(imgSender, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.MenuView });
                            }
                            break;
                        }
                    case TapImageType.NotificationButton:
                        {
                            MainPage_SwitchContent(this, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.NotificationListView });
                            break;
                        }
                    case TapImageType.HomeButton:
                        {
                            // Clears everything above the root, then reloads the current Gnr
                            // without the welcome screen.
                            cleanViewContainer(false);
                            MainPage_OnGemeindeSwitch(instanceConfig.Gnr, FavoritenView.GemeindeSwitchMode.LoadGemeindeWithoutWelcome, null, null);
                            break;
                        }
                    case TapImageType.SettingsButton:
                        {
                            // The active settings image being visible means the panel is open, so
                            // the tap closes it.
                            showSettings(!imgSettingActive.IsVisible);
                            break;
                        }
                    case TapImageType.SearchButton:
                        {
                            // Search is dispatched on the topmost content's type. For an
                            // InnerLayout entry, the view at grid child 1 is checked.
                            MainPageViewContainer viewCont = viewContainers.Last();
                            if (viewCont.Content is MasterListView)
                            {
                                (viewCont.Content as MasterListView).toggleSearch();
                            }

                            if (viewCont.Content is MasterDetailView)
                            {
                                (viewCont.Content as MasterDetailView).toggleSearch();
                                break;
                            }

                            if (viewCont.Content is GemeindeStartView)
                            {
                                MainPage_SwitchContent(this, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Textsuche });
                                break;
                            }


                            // In the text search list the search button acts as back.
                            if (viewCont.Content is textSearchListView)
                            {
                                SendBackButton();
                                break;
                            }

                            if (viewCont.Content is FavoritenView)
                            {
                                (viewCont.Content as FavoritenView).toggleSearch();
                                break;
                            }

                            if (viewCont.Content is mapView)
                            {
                                (viewCont.Content as mapView).toggleSearch();
                                break;
                            }


                            if (viewCont.ContentType == MainPageViewContainer.ViewContentType.InnerLayout)
                            {

                                if (viewCont.Content != null && viewCont.Content is Grid && ((Grid)viewCont.Content).Children[1] is FavoritenView)
                                {
                                    ((FavoritenView)((Grid)viewCont.Content).Children[1]).toggleSearch();
                                    break;
                                }


                                if (viewCont.Content != null && viewCont.Content is Grid && ((Grid)viewCont.Content).Children[1] is MasterListView)
                                {
                                    ((MasterListView)((Grid)viewCont.Content).Children[1]).toggleSearch();
                                    break;
                                }


                            }
                            break;
                        }
                    case TapImageType.MapButton:
                        {
                            // Finds the topmost ViewContainer, either directly or as grid child 1.
                            // If it is already the map, back closes the map. Otherwise the map
                            // opens with the data that the current view supplies.
                            ViewContainer vc = null;
                            MainPageViewContainer viewCont = viewContainers.Last();
                            if (viewCont.Content is Grid)
                            {
                                vc = (ViewContainer)((Grid)viewCont.Content).Children[1];
                            }

                            if (viewCont.Content is ViewContainer)
                            {
                                vc = (ViewContainer)viewCont.Content;
                            }

                            if (vc != null && vc is mapView)
                            {
                                SendBackButton();
                                break;
                            }

                            mapViewData vcMapData = vc.getOnMapClickData();

                            MainPage_SwitchContent(imgSender, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.MapView, MapData = vcMapData });
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Swaps the settings icons and slides the second MainPageViewContainer of the menu grid
        /// in, or parks it left. _userTapped blocks taps until the viewMove task completes and the
        /// continuation clears it.
        /// </summary>
        private void showSettings(bool show)
        {
            imgSetting.IsVisible = !show;
            imgSettingActive.IsVisible = show;

            MainPageViewContainer mpvc = (MainPageViewContainer)((Grid)menuLayout.Content).Children.Where(x => x is MainPageViewContainer).Skip(1).FirstOrDefault();

            _userTapped = true;

            mpvc.viewMove(show ? MainPageViewContainer.ViewParking.Visible : MainPageViewContainer.ViewParking.Left, true, true).ContinueWith((t) =>
                {
                    // ... do after viewMove is complete
                    _userTapped = false;
                    return t.Result;
                });
        }
    }
}
