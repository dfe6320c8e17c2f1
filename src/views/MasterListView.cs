using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;

namespace Gem2Go.views
{
	/// <summary>
	/// Base of the list views: a caption, an optional search bar, the views a list puts before it,
	/// and the list of Items (or of GroupItems, grouped). LoadListData loads the list through
	/// loadListData on a worker thread; a tapped row opens ItemTappedFunction() for the tapped item.
	/// </summary>
	public abstract class MasterListView : ViewContainer
	{
		#region Variablen

		public class ListLoadingData
		{
			public Gem2GoHttpConnection.Gem2GoFunktion Funktion { get; set; }

			public Guid KachelGuid { get; set; }

			public int KachelId { get; set; }

			public int KachelPosition { get; set; }

			public int GelbeSeiteTypId { get; set; }

			public int GelbeSeiteBranchenId { get; set; }

			public int NotDienstTyp { get; set; }

			public int TypoId { get; set; }

			public int TypId { get; set; }

			public string KatId { get; set; }

			public string Capiton { get; set; }

			public bool ShowAdditionalFilter { get; set; }

			/// <summary>
			/// Items the list shows without asking the server: the routes of a route category, the
			/// nodes of a topic, the notices of a notice-board category, a scavenger hunt.
			/// </summary>
			public object ListItems { get; set; }

			public Color RoutesColor { get; set; }
		}

		/// <summary>
		/// What the list asks MainPage for: the tile it was opened from, whose icon stands in for
		/// rows without an image of their own.
		/// </summary>
		public class DefaultImageRequestEventArgs : EventArgs
		{
			public int KachelId { get; set; }

			public Gem2GoHttpConnection.Gem2GoFunktion KachelFunktion { get; set; }
		}

		public delegate menuItem RequestCurrentMenuItemDelegate(object sender, DefaultImageRequestEventArgs e);

		/// <summary>
		/// Asks for the menu tile of the list (answered by MainPage).
		/// </summary>
		public event RequestCurrentMenuItemDelegate OnRequestCurrentMenuItem;

		/// <summary>
		/// The picture column of a row: a round image (Default), a photo, the place of a ranking
		/// (the row's Image text) or none.
		/// </summary>
		public enum eListImageTyp
		{
			Default,
			Foto,
			Ranking,
			None
		}

		protected ListLoadingData _loaderData { get; private set; }

		public ObservableCollection<itemBase> Items { get; private set; }

		public ObservableCollection<groupItem> GroupItems { get; private set; }

		protected ImageSourceValueConverter imageSrcConverter;

		protected AbsoluteLayout alRootLayout;

		/// <summary>
		/// The caption of the list (ListLoadingData.Capiton); shown when there is one.
		/// </summary>
		protected StackLayout headerTitleSearch;

		/// <summary>
		/// Whether "no entries" is shown when the loaded list is empty.
		/// </summary>
		protected bool ShowEmptyLabel { get; set; } = true;

		private bool useItemAnimation;

		private bool useGroups;

		private bool listLoaded;

		private string defaultImage;

		private Gem2GoHttpConnection connection;

		private StackLayout slRoot;

		private StackLayout slBeforeList;

		private TextLabel lblHeaderTitle;

		private TextLabel lblEmpty;

		private ListView lvList;

		private StackLayout slSearchView;

		private EntryRender entrySearch;

		/// <summary>
		/// The drop-down lists of the reminder block; back closes an open one first.
		/// </summary>
		private List<ListView> lvPushLists = new List<ListView>();

		#endregion

		/// <param name="useItemAnimation">true: rows of the fixed list-row height that fade in when
		/// they appear; false: every row as high as its content.</param>
		public MasterListView(bool useItemAnimation)
		{
			this.useItemAnimation = useItemAnimation;

			imageSrcConverter = new ImageSourceValueConverter{ PreferedWidth = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage), PreferedHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListImage) };

			Items = new ObservableCollection<itemBase>();
			GroupItems = new ObservableCollection<groupItem>();
			Items.CollectionChanged += (s, e) => updateEmptyLabel();
			GroupItems.CollectionChanged += (s, e) => updateEmptyLabel();

			alRootLayout = new AbsoluteLayout();

			slRoot = new StackLayout { Spacing = 0, BackgroundColor = Color.White };
			AbsoluteLayout.SetLayoutBounds (slRoot, new Rectangle (0.0, 0.0, 1.0, 1.0));
			AbsoluteLayout.SetLayoutFlags (slRoot, AbsoluteLayoutFlags.All);
			alRootLayout.Children.Add (slRoot);

			// Caption
			lblHeaderTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
			lblHeaderTitle.TextColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.TextColor2);
			headerTitleSearch = new StackLayout {
				Spacing = 0,
				IsVisible = false,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundTitle2),
				Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)),
				Children = { lblHeaderTitle }
			};
			slRoot.Children.Add (headerTitleSearch);

			slSearchView = new StackLayout { IsVisible = false, Spacing = 0 };
			slSearchView.Children.Add (getSearchBar ());
			slRoot.Children.Add (slSearchView);

			slBeforeList = new StackLayout { Spacing = 0 };
			slRoot.Children.Add (slBeforeList);

			lvList = new ListView { VerticalOptions = LayoutOptions.FillAndExpand, SeparatorVisibility = SeparatorVisibility.None, ItemsSource = Items };
			if (useItemAnimation)
				lvList.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
			else
				lvList.HasUnevenRows = true;

			lvList.GroupHeaderTemplate = new DataTemplate(() =>
			{
				var lblHeader = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListHeader);
				lblHeader.SetBinding (Label.TextProperty, "Title");
				return new ListBoxHelper.ViewCellHeaderItem { View = new StackLayout { BackgroundColor = Color.White, Children = { lblHeader } } };
			});

			lblEmpty = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
			lblEmpty.Text = AppResourceTexts.lblNoEntries;
			lblEmpty.IsVisible = false;
			lvList.Footer = new StackLayout { Padding = new Thickness(0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), 0, 0), Children = { lblEmpty } };

			// A tap opens the row; the selection is taken back so that the row can be tapped again.
			lvList.ItemTapped += (object sender, ItemTappedEventArgs e) => DoSwitchContent (sender, e);
			lvList.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
			{
				if (e.SelectedItem != null)
					((ListView)sender).SelectedItem = null;
			};

			slRoot.Children.Add (new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0),
				Children = { lvList }
			});

			Content = alRootLayout;

			IsClippedToBounds = true;
		}

		#region overridables

		/// <summary>
		/// The function a tapped row opens.
		/// </summary>
		protected abstract Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction();

		/// <summary>
		/// Loads the list; runs on a worker thread and fills Items (or GroupItems) on the main
		/// thread.
		/// </summary>
		protected abstract void loadListData(Gem2GoHttpConnection connection, ListLoadingData data);

		protected virtual bool ListHasSubtitle()
		{
			return true;
		}

		protected virtual eListImageTyp ListPicturesTyp()
		{
			return eListImageTyp.Default;
		}

		/// <summary>
		/// A tapped row opens ItemTappedFunction() with the tapped item.
		/// </summary>
		protected virtual void DoSwitchContent (object sender, EventArgs e)
		{
			if (e is ItemTappedEventArgs && ((ItemTappedEventArgs)e).Item is itemBase)
			{
				OnSwitchContent(sender, new LoadContentEventArgs()
				{
					Target = LoadContentEventArgs.SwitchTarget.GenericView,
					TargetFunktion = ItemTappedFunction(),
					KachelId = _loaderData.KachelId,
					KachelGid = _loaderData.KachelGuid,
					KachelPosition = _loaderData.KachelPosition,
					SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item
				});
			}
		}

		/// <summary>
		/// The row: picture (ListPicturesTyp), Title, SubTitle (ListHasSubtitle), the distance
		/// (yellow pages) and the name of the municipality, over a line.
		/// </summary>
		protected virtual DataTemplate getDataTemplate()
		{
			return new DataTemplate(() =>
			{
				eListImageTyp imageTyp = ListPicturesTyp();

				Grid grdCont = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
				grdCont.ColumnDefinitions = new ColumnDefinitionCollection {
					new ColumnDefinition { Width = imageTyp != eListImageTyp.None ? LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) : 0 },
					new ColumnDefinition ()
				};
				grdCont.RowDefinitions = new RowDefinitionCollection {
					new RowDefinition (),
					new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
				};

				var lblTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListItem);

				if (imageTyp == eListImageTyp.Ranking)
				{
					var lblRank = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListRankingItem);
					lblRank.HorizontalOptions = LayoutOptions.Center;
					lblRank.VerticalOptions = LayoutOptions.Center;
					lblRank.SetBinding (Label.TextProperty, "Image");
					grdCont.Children.Add (lblRank, 0, 0);
				}
				else if (imageTyp != eListImageTyp.None)
				{
					CachedImage img;
					if (imageTyp == eListImageTyp.Foto)
					{
						img = new CachedImage { Aspect = Aspect.AspectFill };
						LayoutSettings.setLayoutImage (img, LayoutSettings.LayoutImage.ListImage);
					}
					else
					{
						img = new CircledImage ();
						LayoutSettings.setLayoutImage (img, LayoutSettings.LayoutImage.ListImage);
					}
					img.SetBinding (CachedImage.CacheUrlSource, "Image", BindingMode.OneWay, converter: new DefaultImageConverter(this));
					AbsoluteLayout.SetLayoutBounds (img, new Rectangle (0.0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
					AbsoluteLayout.SetLayoutFlags (img, AbsoluteLayoutFlags.YProportional);
					lblTitle.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs ev) =>
					{
						if (ev.PropertyName == Label.TextProperty.PropertyName)
						{
							img.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text;
						}
					};
					grdCont.Children.Add (new AbsoluteLayout { Children = { img } }, 0, 0);
				}

				StackLayout slCont = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };

				lblTitle.SetBinding (Label.TextProperty, "Title");
				slCont.Children.Add (lblTitle);

				if (ListHasSubtitle())
				{
					var lblSubTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListSubItem);
					lblSubTitle.SetBinding (Label.TextProperty, "SubTitle");
					lblSubTitle.SetBinding (Label.IsVisibleProperty, "SubTitleVisible");
					slCont.Children.Add (lblSubTitle);
				}

				// The distance the yellow pages compute for their rows, as the place list shows it.
				if (Items.OfType<gelbeseiteItem> ().Any (i => !string.IsNullOrEmpty (i.Distance)))
				{
					var lblDistance = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListSubItem);
					lblDistance.SetBinding (Label.TextProperty, "Distance");
					slCont.Children.Add (lblDistance);
				}

				var lblGemeinde = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListSubItemItalic);
				lblGemeinde.SetBinding (Label.TextProperty, "GemeindeName");
				lblGemeinde.SetBinding (Label.IsVisibleProperty, "GemeindeNameVisible");
				slCont.Children.Add (lblGemeinde);

				grdCont.Children.Add (slCont, 1, 0);

				var line = LayoutSettings.getLayoutLine ();
				grdCont.Children.Add (line, 0, 1);
				Grid.SetColumnSpan (line, grdCont.ColumnDefinitions.Count);

				return new ListBoxHelper.ViewCellListItem { View = grdCont };
			});
		}

		public override bool OnBackButtonPressed ()
		{
			// Back first closes an open reminder list, then the search bar, and only then leaves
			// the page.
			ListView lvOpen = lvPushLists.FirstOrDefault (lv => lv.IsVisible);
			if (lvOpen != null)
			{
				lvOpen.IsVisible = false;
				return true;
			}
			if (slSearchView.IsVisible)
			{
				toggleSearch ();
				return true;
			}

			return base.OnBackButtonPressed ();
		}

		#endregion

		#region Loading

		public void LoadListData(Gem2GoHttpConnection connection, ListLoadingData data, bool isRefresh = false)
		{
			this.connection = connection;
			this._loaderData = data;

			if (isRefresh)
			{
				Items.Clear ();
				GroupItems.Clear ();
			}

			if (!string.IsNullOrEmpty (data.Capiton))
			{
				lblHeaderTitle.Text = data.Capiton;
				headerTitleSearch.IsVisible = true;
			}

			// The tile the list belongs to gives the picture of rows without one.
			if (OnRequestCurrentMenuItem != null)
			{
				menuItem currentMenuItem = OnRequestCurrentMenuItem (this, new DefaultImageRequestEventArgs { KachelId = data.KachelId, KachelFunktion = data.Funktion });
				if (currentMenuItem != null)
					defaultImage = currentMenuItem.Image;
			}

			if (lvList.ItemTemplate == null)
			{
				DataTemplate template = getDataTemplate ();
				lvList.ItemTemplate = !useItemAnimation ? template : new DataTemplate(() =>
				{
					object cell = template.CreateContent ();
					if (cell is ViewCell && ((ViewCell)cell).View != null)
					{
						View cellView = ((ViewCell)cell).View;
						((ViewCell)cell).Appearing += (s, e) =>
						{
							cellView.Opacity = 0;
							cellView.FadeTo (1, 250);
						};
					}
					return cell;
				});
			}

			// Loading runs on a worker thread; an exception only reports loadSuccess = false. The
			// result is raised on the main thread, after the items the loading queued there.
			new Task(() => {

				bool loaded = false;

				try
				{
					loadListData(connection, data);
					loaded = true;

				} catch (Exception) {}

				Device.BeginInvokeOnMainThread(() => {
					listLoaded = true;
					updateEmptyLabel ();

					if (loaded)
						OnBarButtons (MainPage.BarButtons.ButtonSearch, true);

					this.OnContentLoaded (new ContentLoadedEventArgs() {
						loadSuccess = loaded,
						connection = connection,
						data = data
					});
				});

			}).Start();
		}

		/// <summary>
		/// Shows GroupItems grouped (useGroups) or Items, as far as they match the search.
		/// </summary>
		protected void RebindListSource(bool useGroups)
		{
			this.useGroups = useGroups;
			lvList.IsGroupingEnabled = useGroups;

			if (!IsSearchActive)
			{
				lvList.ItemsSource = useGroups ? (IEnumerable)GroupItems : Items;
			}
			else if (useGroups)
			{
				List<groupItem> groups = new List<groupItem>();
				foreach (groupItem group in GroupItems)
				{
					groupItem found = new groupItem(group.Title);
					foreach (itemBase item in group.Where (matchesSearch))
						found.Add (item);
					if (found.Any ())
						groups.Add (found);
				}
				lvList.ItemsSource = groups;
			}
			else
			{
				lvList.ItemsSource = Items.Where (matchesSearch).ToList ();
			}

			updateEmptyLabel ();
		}

		/// <summary>
		/// The items the list shows now (the search applied).
		/// </summary>
		protected IEnumerable<itemBase> CurrentListItems
		{
			get { return (useGroups ? GroupItems.SelectMany (g => g) : Items).Where (matchesSearch); }
		}

		private void updateEmptyLabel()
		{
			lblEmpty.IsVisible = ShowEmptyLabel && listLoaded && !CurrentListItems.Any ();
		}

		#endregion

		#region Views around the list

		/// <summary>
		/// Puts a view above the list, below those added before.
		/// </summary>
		protected void addViewBeforeList(View view)
		{
			slBeforeList.Children.Add (view);
		}

		protected void RemoveViewBeforeList(View view)
		{
			slBeforeList.Children.Remove (view);
		}

		/// <summary>
		/// Puts a view over the list, placed by its AbsoluteLayout bounds in the whole view.
		/// </summary>
		protected void addViewAfterList(View view)
		{
			alRootLayout.Children.Insert (alRootLayout.Children.IndexOf (slRoot) + 1, view);
		}

		/// <summary>
		/// The reminder block of a calendar: the day and time of the reminder (showPush) and a
		/// switch that subscribes the push of this calendar (funktionTypId with the category typoOnr
		/// or the address hnrId). Without a category or an address there is nothing to subscribe
		/// yet, and the block has no switch.
		/// </summary>
		protected AbsoluteLayout getReminderPushSettings(bool showPush, int funktionTypId, string typoOnr, string hnrId = null, string strassenName = null, string hausnummer = null)
		{
			// Two row Grid with three columns: icon, reminder settings, switch
			Grid grdEventSettings = new Grid { ColumnSpacing = 0, RowSpacing = 3 };
			grdEventSettings.ColumnDefinitions.Add (new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListIcon) });
			grdEventSettings.ColumnDefinitions.Add (new ColumnDefinition());
			grdEventSettings.ColumnDefinitions.Add (new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListSwitch) });

			AbsoluteLayout alActionArea = new AbsoluteLayout {
				BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
				HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ActionRow)
			};

			AbsoluteLayout.SetLayoutBounds (grdEventSettings, new Rectangle (0, 0.5, 1, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (grdEventSettings, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
			alActionArea.Children.Add (grdEventSettings);

			AbsoluteLayout alEventIcon = new AbsoluteLayout ();

			CircledImage imgRemind = new CircledImage();
			imgRemind.BorderColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.IconColor);
			imgRemind.AltText = AppResourceTexts.spriconfor + " " + AppResourceTexts.sprremindsetting;
			LayoutSettings.setLayoutImage(imgRemind, LayoutSettings.LayoutImage.ActionGridButton);
			AbsoluteLayout.SetLayoutBounds (imgRemind, new Rectangle (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (imgRemind, AbsoluteLayoutFlags.PositionProportional);
			alEventIcon.Children.Add (imgRemind);

			var imgFont = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightActionGridIcon);
			imgFont.Text = FontAwesome.FACalendar;
			AbsoluteLayout.SetLayoutBounds (imgFont, new Rectangle (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (imgFont, AbsoluteLayoutFlags.PositionProportional);
			alEventIcon.Children.Add (imgFont);

			StackLayout stCalendar = new StackLayout{ VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start};
			stCalendar.Children.Add (alEventIcon);
			grdEventSettings.Children.Add (stCalendar, 0, 1, 0, 2);

			// The stored subscription of this calendar, or a new one.
			pushTags pushTag = null;
			if (!string.IsNullOrEmpty (typoOnr) || !string.IsNullOrEmpty (hnrId))
			{
				pushTag = SqlDatabase.gemeindePushList (connection.Gnr).FirstOrDefault (x => x.FunktionTypId == funktionTypId && x.TypoOnr == typoOnr && x.HnrId == hnrId)
					?? new pushTags {
						Gnr = connection.Gnr,
						KachelGid = _loaderData.KachelGuid,
						FunktionTypId = funktionTypId,
						TypoOnr = typoOnr,
						HnrId = hnrId,
						StrassenName = strassenName,
						Hausnummer = hausnummer,
						Bez = _loaderData.Capiton
					};
			}

			ListView lvPushDay = null, lvPushTimeHour = null, lvPushTimeMinute = null;
			PushSwitch psw = null;

			if (showPush)
			{
				View vwCtrl;

				StackLayout slDay = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 5, 0, 5) };
				List<ListBoxHelper.ListBoxEntry> lboxEntriesDay = new List<ListBoxHelper.ListBoxEntry>
				{
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateCurrent, Value = 0},
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateOneDay, Value = -1},
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateTwoDay, Value = -2},
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateFiveDay, Value = -5},
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateWeek, Value = -7}
				};
				ListBoxHelper.getListBox (1, lboxEntriesDay, out vwCtrl, out lvPushDay, false, AppResourceTexts.sprremindtime, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
				slDay.Children.Add(vwCtrl);
				grdEventSettings.Children.Add (slDay, 1, 0);

				StackLayout slTime = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 5, 0, 5) };
				List<ListBoxHelper.ListBoxEntry> lboxEntriesHour = new List<ListBoxHelper.ListBoxEntry> ();
				for (int i = 0; i < 24; i++)
				{
					lboxEntriesHour.Add (new ListBoxHelper.ListBoxEntry {Value = i, Text = i.ToString ("D2")});
				}
				ListBoxHelper.getListBox (DateTime.Now.Hour, lboxEntriesHour, out vwCtrl, out lvPushTimeHour, false, AppResourceTexts.sprremindhour, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
				slTime.Children.Add(vwCtrl);

				var lbl = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailAction);
				lbl.Text = ":";
				slTime.Children.Add (lbl);

				List<ListBoxHelper.ListBoxEntry> lboxEntriesMin = new List<ListBoxHelper.ListBoxEntry> ();
				for (int i = 0; i < 4; i++)
				{
					lboxEntriesMin.Add (new ListBoxHelper.ListBoxEntry {Value = i * 15, Text = (i * 15).ToString ("D2")});
				}
				ListBoxHelper.getListBox (0, lboxEntriesMin, out vwCtrl, out lvPushTimeMinute, false, AppResourceTexts.sprremindminute, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
				slTime.Children.Add(vwCtrl);

				lbl = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailAction);
				lbl.LineBreakMode = LineBreakMode.NoWrap;
				lbl.Text = AppResourceTexts.lblClock;
				slTime.Children.Add(lbl);

				grdEventSettings.Children.Add (slTime, 1, 1);

				// The drop-down lists open over the page.
				foreach (ListView lv in new[] { lvPushDay, lvPushTimeHour, lvPushTimeMinute })
				{
					alRootLayout.Children.Add (lv);
					lvPushLists.Add (lv);
				}

				// A stored reminder presets its day and time; its push date is relative to
				// 2000-01-01.
				if (pushTag != null && pushTag.DataRecordId > 0)
				{
					DateTime dtPush = pushTag.PushDate.ToLocalTime ();
					int dayOffset = (int)Math.Floor (dtPush.Subtract (new DateTime (2000, 1, 1)).TotalDays);
					selectEntry (lvPushDay, dayOffset);
					selectEntry (lvPushTimeHour, dtPush.Hour);
					selectEntry (lvPushTimeMinute, dtPush.Minute);
				}
			}

			if (pushTag != null)
			{
				// A stored subscription shows as Off (checked), a new one as On (unchecked); a tap
				// subscribes or ends it.
				psw = new PushSwitch { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Tag = pushTag, IsSwitchOn = pushTag.DataRecordId > 0 ? itemBase.SwitchStatus.Off : itemBase.SwitchStatus.On };
				psw.OnSwitchStatusChanged += (s, e) =>
				{
					pushTags tagPush = (pushTags)((PushSwitch)s).Tag;

					// The day before the base date 2000-01-01 at the chosen time, e.g. one day
					// before at 18:30 gives 1999-12-31 18:30 local, stored as UTC.
					if (lvPushDay != null && lvPushDay.SelectedItem != null && lvPushTimeHour.SelectedItem != null && lvPushTimeMinute.SelectedItem != null)
					{
						DateTime dtLocal = new DateTime (2000, 1, 1, (int)((ListBoxHelper.ListBoxEntry)lvPushTimeHour.SelectedItem).Value, (int)((ListBoxHelper.ListBoxEntry)lvPushTimeMinute.SelectedItem).Value, 0, DateTimeKind.Local);
						tagPush.PushDate = dtLocal.AddDays ((int)((ListBoxHelper.ListBoxEntry)lvPushDay.SelectedItem).Value).ToUniversalTime ();
					}

					OnSwitchContent (s, new MasterDetailView.ActionLoadEventArgs () { ActionValue = tagPush, TypeOfAction = e.NewState ? MasterDetailView.ActionType.PushTagAdd : MasterDetailView.ActionType.PushTagDel });
				};
				grdEventSettings.Children.Add (psw, 2, 3, 0, 2);

				// A changed day or time stores a subscribed reminder again with the new time.
				EventHandler<SelectedItemChangedEventArgs> updatePush = (s, e) =>
				{
					if (psw.IsSwitchOn == itemBase.SwitchStatus.Off)
						psw.UpdatePush ();
				};
				foreach (ListView lv in new[] { lvPushDay, lvPushTimeHour, lvPushTimeMinute }.Where (lv => lv != null))
				{
					lv.ItemSelected += updatePush;
				}
			}

			return alActionArea;
		}

		private static void selectEntry(ListView lv, int value)
		{
			ListBoxHelper.ListBoxEntry entry = ((List<ListBoxHelper.ListBoxEntry>)lv.ItemsSource).FirstOrDefault (x => (int)x.Value == value);
			if (entry != null)
				lv.SelectedItem = entry;
		}

		#endregion

		#region Searchbar

		/// <summary>
		/// The search bar is open and has a text; the list then shows only the matching items.
		/// </summary>
		protected bool IsSearchActive
		{
			get { return slSearchView.IsVisible && !string.IsNullOrEmpty (entrySearch.Text); }
		}

		private View getSearchBar()
		{
			Grid grdSearch = new Grid{
				RowSpacing=0, ColumnSpacing=0
			};
			grdSearch.ColumnDefinitions.Add(new ColumnDefinition());
			grdSearch.ColumnDefinitions.Add(new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) });
			grdSearch.Padding = new Thickness (LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0);

			entrySearch = new EntryRender();
			entrySearch.TextColor = Color.Black;
			entrySearch.Placeholder = AppResourceTexts.suchenNach;
			entrySearch.VerticalOptions = LayoutOptions.CenterAndExpand;
			entrySearch.TextChanged += (s, e) => RebindListSource (useGroups);
			grdSearch.Children.Add(entrySearch, 0, 0);

			AbsoluteLayout alActions = new AbsoluteLayout();
			FontAwesomeIconTextLabel imgClear = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge);
			imgClear.Text = FontAwesome.FATimesCircle;
			imgClear.AltText = AppResourceTexts.sprcleartextfield;
			AbsoluteLayout.SetLayoutBounds (imgClear, new Rectangle (1.0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (imgClear, AbsoluteLayoutFlags.PositionProportional);
			alActions.Children.Add(imgClear);
			TapGestureRecognizer tgrSearchClear = new TapGestureRecognizer();
			tgrSearchClear.Tapped += (s, e) =>
			{
				entrySearch.Text = "";

				Device.BeginInvokeOnMainThread(() =>
				{
					entrySearch.Focus();
				});
			};
			alActions.GestureRecognizers.Add(tgrSearchClear);
			grdSearch.Children.Add(alActions, 1, 0);

			StackLayout slSearch = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };
			slSearch.Children.Add(grdSearch);
			slSearch.Children.Add(LayoutSettings.getLayoutLine());
			slSearch.MinimumHeightRequest = LayoutSettings.getLayoutHeight (LayoutSettings.LayoutHeight.SearchStack);

			return slSearch;
		}

		/// <summary>
		/// Opens or closes the search bar; both start with an empty search, so the whole list shows.
		/// </summary>
		public bool toggleSearch()
		{
			slSearchView.IsVisible = !slSearchView.IsVisible;
			entrySearch.Text = "";

			if (slSearchView.IsVisible)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					entrySearch.Focus();
				});
				OnBarButtons(MainPage.BarButtons.ButtonSearchActive, true);
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					entrySearch.Unfocus();
				});
				OnBarButtonsRemove(MainPage.BarButtons.ButtonSearchActive);
			}

			RebindListSource (useGroups);

			return slSearchView.IsVisible;
		}

		private bool matchesSearch(itemBase item)
		{
			if (!IsSearchActive)
				return true;

			CompareInfo compare = CultureInfo.CurrentCulture.CompareInfo;
			return (item.Title != null && compare.IndexOf (item.Title, entrySearch.Text, CompareOptions.IgnoreCase) >= 0)
				|| (item.SubTitle != null && compare.IndexOf (item.SubTitle, entrySearch.Text, CompareOptions.IgnoreCase) >= 0);
		}

		#endregion

		/// <summary>
		/// The row picture: the item's Image, or the tile's icon where the item has none.
		/// </summary>
		private class DefaultImageConverter : IValueConverter
		{
			private MasterListView listView;

			public DefaultImageConverter(MasterListView listView)
			{
				this.listView = listView;
			}

			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				if (string.IsNullOrEmpty (value as string))
					value = listView.defaultImage;

				return ((IValueConverter)listView.imageSrcConverter).Convert (value, targetType, parameter, culture);
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				throw new NotSupportedException();
			}
		}
	}
}
