/*
 * Builds the notification center screen: a horizontal carousel of notification cards above a
 * vertical column of menu buttons that carry count badges. loadDetailData first blocks until new
 * notifications are fetched into the shared MainPage.notifications list. It then builds the UI on
 * the main thread and starts three background tasks: one computes badge counts and hands them to
 * SetNavigationBadgeLabel, one starts the auto-scroll loop in MenuAnimation, and one moves the
 * carousel to a notification named in the start parameters. Card taps go through UpdateList, which
 * removes the item from the shared list, rebinds the carousel and reports the item to the server
 * or local database. scrollTaskRunning is shared state: the scroll task sets it, and any tap or
 * pan on a menu item clears it, which ends the animation loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CarouselView.FormsPlugin.Abstractions;

namespace Gem2Go.views
{
    public class nachrichtencenterView : MasterDetailView
    {
		private CarouselIndicators indicatior;
		private CarouselViewControl carousel;
		private ScrollView scroll;
		/// <summary>
		/// Set true by the scroll task in loadDetailData and cleared by taps and pans on menu
		/// items; MenuAnimation only schedules further steps while it is true.
		/// </summary>
		public bool scrollTaskRunning = false;
		/// <summary>
		/// Its preferred size sizes the highlight image on each card, and PreferedHeight also
		/// drives the carousel and card heights.
		/// </summary>
		private ImageSourceValueConverter imageSrcConverter;
		/// <summary>
		/// Kept so UpdateList and the push test tap can call the server after loadDetailData has
		/// returned.
		/// </summary>
		private gem2go.data.Gem2GoHttpConnection con;
		/// <summary>
		/// A single recognizer shared by every menu item; each GetMenuItem call subscribes one more
		/// PanUpdated handler to it.
		/// </summary>
		private PanGestureRecognizer panGesture = new PanGestureRecognizer();
		/// <summary>
		/// Filled by the badge task in loadDetailData; the notifications badge shows
		/// allgemeineInfoCount plus detailCount.
		/// </summary>
		public int allgemeineInfoCount, detailCount, strassenCount, interessenCount;
		/// <summary>
		/// Badge containers returned through GetMenuItem's out parameter and looked up by
		/// SetNavigationBadgeLabel; alStrassen is not assigned when the street button is not added.
		/// </summary>
		public AbsoluteLayout alInteresse, alBenachrichtigungen, alStrassen;

		/// <summary>
		/// The preferred width leaves 20 units of margin, for example a container width of 360
		/// gives images 340 wide.
		/// </summary>
		public nachrichtencenterView()
        {
			this.imageSrcConverter = new ImageSourceValueConverter() 
			{
				PreferedWidth = (int)LayoutSettings.appContainerWidth - 20,
				PreferedHeight = (int)LayoutSettings.getLayoutHeight (LayoutSettings.LayoutHeight.ImageHighLight),
			};
		}

		/// <summary>
		/// Runs the whole screen setup; the tasks started at the end depend on fields (scroll,
		/// carousel) that the main-thread block assigns later.
		/// </summary>
		protected override void loadDetailData(gem2go.data.Gem2GoHttpConnection connection, DetailLoadingData data)
		{
			con = connection;
			// The badge task only increments these counters, so they are zeroed before it starts.
			allgemeineInfoCount = strassenCount = interessenCount = 0;

			//Neue Nachrichten laden, wenn Funktion 136 (also aus dem Menü) die Nachrichten angezeigt werden sollen.
			MainPage.GetNewNotifications (con, data.Funktion == gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.NachrichtencenterView, true).Wait();

			// UI construction is queued on the main thread; the blocking wait above means the
			// notification list is already loaded when it runs.
			Device.BeginInvokeOnMainThread (() => {

				LoadStartElements(null, AppResourceTexts.lblNachrichten, null, true, false);

				// The built-in indicators are off and arrows are shown for paging between cards.
				this.carousel = new CarouselViewControl
				{
					Orientation = CarouselViewOrientation.Horizontal,
					InterPageSpacing = 5,
					ShowIndicators = false,
					Position = 0,
					ShowArrows = true,
					ArrowsBackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundSearch),
					ArrowsTintColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.IconColor),
					ArrowsTransparency = 1,

					HeightRequest = (Int32)(this.imageSrcConverter.PreferedHeight * (LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ImageHighLight))),
					WidthRequest = (Int32)LayoutSettings.appContainerWidth,
					BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundSearch),
				};

				// Each card is a three-row grid: a header bar with title and close icon, the
				// highlight image with a menu-style icon overlaid, and a detail area with texts
				// and an action button. The card height is 2.5 times the image height.
				DataTemplate itemTemplate = new DataTemplate(() =>
					{
						Grid gridContainer = new Grid() {
							BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundSearch),
							ColumnSpacing = 0,
							RowSpacing = 0,
							RowDefinitions = {
								new RowDefinition () { Height = GridLength.Auto},
								new RowDefinition () { Height = GridLength.Auto},
								new RowDefinition () { Height = GridLength.Star },
							},
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,

							Padding = new Thickness(10,10,10,10),
							WidthRequest = (Int32)LayoutSettings.appContainerWidth,
							HeightRequest = (Int32)(this.imageSrcConverter.PreferedHeight * 2.5),
						};

						// A single star column; the title and the close icon share cell 0,0, and
						// the icon's End alignment pins it to the right over the centred title.
						Grid gridHeaderline = new Grid()
						{
							BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.IconColor),
							HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailHeader),
							Padding = new Thickness(5, 0,0,0),

							ColumnDefinitions = {
								new ColumnDefinition { Width = GridLength.Star },
							}
						};

						TextLabel headerLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
						// Long headers are cut at the end so they do not push the close icon out
						// of the bar.
						headerLabel.LineBreakMode = LineBreakMode.TailTruncation;
						headerLabel.TextColor = Color.White;
						headerLabel.VerticalOptions = LayoutOptions.Center;
						headerLabel.HorizontalOptions = LayoutOptions.Center;
						headerLabel.SetBinding(Label.TextProperty, "Header");
						gridHeaderline.Children.Add(headerLabel, 0, 0);

						// The close icon calls UpdateList with gelesen false, so the item is
						// removed from the carousel and, for server notifications, reported as
						// deleted instead of read.
						TapGestureRecognizer gesture = new TapGestureRecognizer();
						gesture.Tapped += (object sender, EventArgs ev) => {
							this.UpdateList(ev, false);
						};
						// UpdateList casts the tap parameter to notificationItem, so the bound
						// Item value has to be of that type; a failed cast is swallowed by
						// UpdateList's catch.
						gesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item");

						FontAwesomeIconTextLabel closeIcon = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightActionClose);
						// The icon takes 95 percent of the header height, for example a 40 unit
						// header gives a 38 unit icon, and the same value is used for its width
						// and height.
						closeIcon.CustomFontSize = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailHeader) * 0.95;
						closeIcon.Text = FontAwesome.FATimes;
						closeIcon.WidthRequest = closeIcon.CustomFontSize;
						closeIcon.HeightRequest = closeIcon.CustomFontSize;
						closeIcon.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.IconColor);
						closeIcon.GestureRecognizers.Add(gesture);
						closeIcon.AltText = AppResourceTexts.sprrempve;

						closeIcon.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

						AbsoluteLayout.SetLayoutBounds (closeIcon, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutFlags (closeIcon,AbsoluteLayoutFlags.PositionProportional);
						closeIcon.VerticalOptions = LayoutOptions.Center;
						closeIcon.HorizontalOptions = LayoutOptions.End;

						gridHeaderline.Children.Add(closeIcon, 0, 0);

						gridContainer.Children.Add(gridHeaderline, 0, 0);

						// Overlays the bound menu icon, centred, on top of the highlight image.
						AbsoluteLayout al = new AbsoluteLayout();
						CachedImage headerImage = new CachedImage(false, true)
						{
							HeightRequest = (Int32)(this.imageSrcConverter.PreferedHeight),
							WidthRequest = (Int32)(this.imageSrcConverter.PreferedWidth),
							Aspect = Aspect.AspectFill,
						};
						// The shared converter requests images at the preferred width and height
						// computed in the constructor.
						headerImage.SetBinding (CachedImage.CacheUrlSource, "Image", BindingMode.OneWay,
								this.imageSrcConverter, null);
						headerImage.VerticalOptions = LayoutOptions.Start;

						AbsoluteLayout.SetLayoutBounds(headerImage, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutFlags(headerImage, AbsoluteLayoutFlags.PositionProportional);
						al.Children.Add(headerImage);

						MenuImage mig = new MenuImage();

						CachedImage ci = new CachedImage(false, true);

						// The inner icon is 71 percent of the circle, for example a 100 unit menu
						// image holds a 71 unit icon.
						int size = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.MenuImage);
						int imgSize = (int)(size * 0.71);
						mig.WidthRequest = size;
						mig.HeightRequest = size;

                        ci.WidthRequest = imgSize;
                        ci.HeightRequest = imgSize;

						// A separate converter so the icon is requested at its own smaller size,
						// not at the highlight image size.
						ImageSourceValueConverter converter = new ImageSourceValueConverter()
						{
							PreferedWidth = imgSize,
							PreferedHeight = imgSize
						}; 

						ci.SetBinding (CachedImage.CacheUrlSource, "MenuIcon", BindingMode.OneWay,
								converter, null);

						AbsoluteLayout.SetLayoutBounds (ci, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));//.5,.5 -> damit wird eingezeichnet.
						AbsoluteLayout.SetLayoutFlags (ci, AbsoluteLayoutFlags.PositionProportional);

						mig.Children.Add(ci);

						// Border and fill colours come from the bound notification, so each card's
						// icon circle can differ.
						mig.SetBinding (MenuImage.BorderColorProperty, "BorderColor");
						mig.SetBinding (MenuImage.FillColorProperty, "BackgroundColor");

						AbsoluteLayout.SetLayoutBounds (mig, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutFlags (mig, AbsoluteLayoutFlags.PositionProportional);
						al.Children.Add(mig);

						AbsoluteLayout.SetLayoutBounds (al, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutFlags (al,AbsoluteLayoutFlags.PositionProportional);

						gridContainer.Children.Add(al, 0, 1);

						// The star row holds the texts and takes the remaining height; the auto
						// row below keeps the action button at the bottom.
						Grid gridDetail = new Grid() {
							BackgroundColor = Color.White,
							ColumnSpacing = 0,
							RowSpacing = 0,
							RowDefinitions = {
								new RowDefinition () { Height = new GridLength(1,GridUnitType.Star) },
								new RowDefinition () { Height = GridLength.Auto },
							},
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,

						};

						// Four auto rows in fixed order: header info, title, date and body text,
						// each hidden through its own visibility binding.
						Grid gridDetailStacks = new Grid()
						{
							Padding = new Thickness(5, 5, 5, 0),
							BackgroundColor = Color.White,

							ColumnSpacing = 0,
							RowSpacing = 0,
							VerticalOptions = LayoutOptions.Center,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							RowDefinitions = {
								new RowDefinition () { Height = GridLength.Auto },
								new RowDefinition () { Height = GridLength.Auto },
								new RowDefinition () { Height = GridLength.Auto },
								new RowDefinition () { Height = GridLength.Auto },
							}
						};

						TextLabel lblHeaderInfo = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelNotificationTitle);
						lblHeaderInfo.Lines = 2;
						lblHeaderInfo.SetBinding(Label.TextProperty, "HeaderInfo");
						lblHeaderInfo.SetBinding(Label.IsVisibleProperty, "HeaderInfosVisible");
						gridDetailStacks.Children.Add(lblHeaderInfo, 0, 0);

						TextLabel lblTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelNotificationSubTitle);
						lblTitle.Lines = 2;
						lblTitle.SetBinding(Label.TextProperty, "Title");
						lblTitle.SetBinding(Label.IsVisibleProperty, "BezeichnungVisible");
						gridDetailStacks.Children.Add(lblTitle, 0, 1);

						TextLabel lblDate = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelNotificationDate);
						lblDate.SetBinding(Label.TextProperty, "SubTitle");
						lblDate.SetBinding(Label.IsVisibleProperty, "DatumVisible");
						gridDetailStacks.Children.Add(lblDate, 0, 2);

						//VerticalCenter
						StackLayout sl = new StackLayout();
						sl.VerticalOptions = LayoutOptions.Center;
						sl.HorizontalOptions = LayoutOptions.Center;

						TextLabel lblText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelNotificationText);
						lblText.SetBinding(Label.TextProperty, "Text");
						lblText.SetBinding(Label.IsVisibleProperty, "DetailTextVisible");
						sl.Children.Add(lblText);
						gridDetailStacks.Children.Add(sl, 0,3);

						StackLayout linkFrame = new StackLayout();
						linkFrame.BackgroundColor = Color.White;
						linkFrame.VerticalOptions = LayoutOptions.FillAndExpand;
						linkFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
						linkFrame.Padding = new Thickness(0, 0, 0, 10);
						// The border is 2 on iOS and 5 on other platforms.
						ExtendedFrame externalLink = new ExtendedFrame()
						{
							OutlineColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.ActionForeground),								
							BorderWidth = Device.RuntimePlatform == Device.iOS ? 2 : 5,
							Padding = new Thickness(10, 5, 10, 5),
						};
						TextLabel label = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelNotificationTitle);
						label.Text = AppResourceTexts.lblEntdecken;
						externalLink.Content = label;

						// When the screen was opened from the menu, the button leads to the menu
						// view and is always visible. Otherwise it marks the item as read and
						// opens its target, and its visibility follows the item's IsVisible.
						if (data.Funktion == gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.NachrichtencenterView)
						{						
							// The menu variant gets 20 units of bottom padding instead of 10.
							linkFrame.Padding = new Thickness(0, 0, 0, 20);
							TapGestureRecognizer webGesture = new TapGestureRecognizer();
							webGesture.Tapped += (object sender, EventArgs ev) => {
								this.OnSwitchContent(sender, new LoadContentEventArgs()
									{
										Target = LoadContentEventArgs.SwitchTarget.MenuView
									});
							};
							webGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item");
							externalLink.GestureRecognizers.Add(webGesture);
							label.Text = AppResourceTexts.lblEntdecken;
							linkFrame.IsVisible = true;
							label.AltText = AppResourceTexts.sprjetztentdecken;
						}
						else
						{
							// UpdateList runs before DoSwitchContent, so the item is removed from
							// the list and reported as read before navigation starts. The list
							// change itself is only queued on the main thread.
							TapGestureRecognizer gestureDoSwitch = new TapGestureRecognizer();
							gestureDoSwitch.Tapped += (object sender, EventArgs ev) => {
								this.UpdateList(ev, true);

								this.DoSwitchContent(sender, ev);
							};
							gestureDoSwitch.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item");
							externalLink.GestureRecognizers.Add(gestureDoSwitch);

							linkFrame.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
							label.Text = AppResourceTexts.lblNachrichtencenterMehr;
							label.AltText = AppResourceTexts.sprbtnmehr;
						}
						externalLink.VerticalOptions = LayoutOptions.End;
						externalLink.HorizontalOptions = LayoutOptions.Center;
						linkFrame.Children.Add(externalLink);
						gridDetail.Children.Add(gridDetailStacks, 0, 0);
						gridDetail.Children.Add(linkFrame, 0, 1);

						gridContainer.Children.Add(gridDetail, 0, 2);

						return gridContainer;
					});

				((BindableObject)this.carousel).BindingContext = new gem2go.data.sql.notificationItem() { };
				this.carousel.ItemTemplate = itemTemplate;
				// For the independent Gnr only items whose onrAsInt and onrGnrAsInt are both not
				// Int32.MinValue, or whose DataRecordId is positive, are shown. An item with
				// onrAsInt 5 but onrGnrAsInt Int32.MinValue and DataRecordId 0 is hidden; for
				// every other Gnr the full list is bound.
				this.carousel.ItemsSource = ((App.IndependentGnr == connection.Gnr) ? MainPage.notifications.Where(w => (w.onrAsInt != Int32.MinValue && w.onrGnrAsInt != Int32.MinValue) || w.DataRecordId > 0) : MainPage.notifications);

				var carouselContainer = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0,

					Children = {
						new StackLayout(){
							VerticalOptions = LayoutOptions.StartAndExpand,
							WidthRequest = (Int32)LayoutSettings.appContainerWidth,
							HeightRequest = (Int32)(this.imageSrcConverter.PreferedHeight * (LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ImageHighLight))),
							BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundSearch),
							IsVisible = true,
							Children = { this.carousel }
						},
					}

				};
					
				// Holds the menu buttons; its Width is the end point of the MenuAnimation scroll
				// loop.
				scroll = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, Orientation = ScrollOrientation.Vertical, IsClippedToBounds = true, BackgroundColor = Color.White };
				StackLayout mainLayout = new StackLayout() { Spacing = 0 };
				mainLayout.Orientation = StackOrientation.Vertical;
				StackLayout mianButtonView = new StackLayout() {
					Spacing = 0,
					Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 
						LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.MenuGroupTop),
						LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
						LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.MenuGroupBot))
				};
				mianButtonView.Orientation = StackOrientation.Vertical;

				var gridMenuButtons = new Grid();
				gridMenuButtons.ColumnDefinitions.Add(new ColumnDefinition());
				gridMenuButtons.ColumnDefinitions.Add(new ColumnDefinition());
				gridMenuButtons.ColumnDefinitions.Add(new ColumnDefinition());
				gridMenuButtons.RowSpacing = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.MenuGroupBot);

				// The notifications badge starts with allgemeineInfoCount plus detailCount; the
				// badge task overwrites it through SetNavigationBadgeLabel.
				mianButtonView.Children.Add(GetMenuItem(AppResourceTexts.nachrichtendienstBenachrichtigungen, FontAwesome.FABell, 
					gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.pushreminder,
					allgemeineInfoCount + detailCount, out alBenachrichtigungen));

				// The street button exists only outside the independent Gnr and when the instance
				// config enables street push.
				if(App.IndependentGnr != connection.Gnr && MainPage.instanceConfig.HasStrassenPush)
				mianButtonView.Children.Add(GetMenuItem(AppResourceTexts.nachrichtendienstStrasse, FontAwesome.FARoad, 
					gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.PushList_Quartier,
					strassenCount, out alStrassen));

				mianButtonView.Children.Add(GetMenuItem(AppResourceTexts.nachrichtendienstInteressen, FontAwesome.FAStar, 
					gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.pushtags,
					interessenCount, out alInteresse));
				
				// Archive and push test pass a count of 0, so their badges stay hidden; their
				// containers are local and never updated later.
				AbsoluteLayout alArchiv;
				mianButtonView.Children.Add(GetMenuItem(AppResourceTexts.nachrichtendienstArchiv, FontAwesome.FACopy, 
					gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.NotificationListView,
					0, out alArchiv));

				AbsoluteLayout alPushTestT;
				mianButtonView.Children.Add(
				GetMenuItem(AppResourceTexts.lblPushTesten, FontAwesome.FAVial, 
					gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.PushTesten,
					0, out alPushTestT));

				mainLayout.Children.Add(mianButtonView);
				scroll.Content = mainLayout; 
				StackLayout myLayout = new StackLayout ();
				myLayout.Orientation = StackOrientation.Vertical;
				myLayout.Children.Add (carouselContainer);
				myLayout.Children.Add (scroll);

				// The carousel sits above the scrolling menu column in one vertical stack.
				this.Content = myLayout;
				this.OnBarButtons(MainPage.BarButtons.ButtonHome, true);

			});

			//Badge-Zähler laden
			new Task(async () =>
			{
				// Builds the badge counts from the server interest list, the tile's push details
				// and the locally saved push tags. Any exception ends the task silently and leaves
				// the badges as built.
				try
				{
					// The list starts empty and stays empty when the server returns null or
					// nothing, so the loops below handle that case.
					List<gem2go.data.sql.pushInteressenItem> interessenItems = new List<gem2go.data.sql.pushInteressenItem>();
					List<gem2go.data.json.jsonInteressenItem> jsonInteressen = await connection.getDataList<gem2go.data.json.jsonInteressenItem>("interessenlist", null);
					if (jsonInteressen != null && jsonInteressen.Any())
					{
						foreach (gem2go.data.json.jsonInteressenItem jsonInteresse in jsonInteressen)
						{
							gem2go.data.sql.pushInteressenItem interesse = new gem2go.data.sql.pushInteressenItem();
							interesse.loadFromJson(connection.Gnr, false, jsonInteresse);
							interessenItems.Add(interesse);
						}
					}

					// Push details are requested for this tile's guid, the connection's Gnr and
					// the tile position.
					List<gem2go.data.json.jsonGemeindePushListItem> gemeindePush = await connection.getDataList<gem2go.data.json.jsonGemeindePushListItem>("getgemeindepush", new KeyValuePair<string, string>[]
						{
							new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
							new KeyValuePair<string, string>("gnrs", connection.Gnr.ToString()),
							new KeyValuePair<string, string>("position", data.KachelPosition.ToString()),
						});

					// Saved tags are read for the instance config's Gnr, while the requests above
					// use the connection's Gnr.
					List<gem2go.data.sql.pushTags> savedTags = gem2go.data.SqlDatabase.gemeindePushList(MainPage.instanceConfig.Gnr);

					List<gem2go.data.sql.pushItem> pushItems = new List<gem2go.data.sql.pushItem>();
					// When no interest item is marked standard, a default-constructed pushItem is
					// added so the tag loop below also checks tags for that item's kachelGid.
					if (interessenItems == null || !interessenItems.Any(a => a.IsStandard))
						pushItems.Add(new gem2go.data.sql.pushItem());

					if (gemeindePush != null && gemeindePush.Any())
					{
						// Only the first returned entry's kacheldetail is used.
						foreach (gem2go.data.json.jsonPushListItem detail in gemeindePush[0].kacheldetail)
						{
							gem2go.data.sql.pushItem pushItem = new gem2go.data.sql.pushItem();
							pushItem.loadFromJson(connection.Gnr, false, detail);
							// The display name gets the info-object prefix text placed before it.
							pushItem.bez = string.Concat(AppResourceTexts.lblPushInfoObjekt, pushItem.bez);
							pushItems.Add(pushItem);
						}
					}

					// A push item counts once if a saved tag has Onr 0, empty TypoOnr and HnrId,
					// and the same KachelGid. A tag with FunktionTypId 3 adds to
					// allgemeineInfoCount, one with 0 adds to interessenCount.
					foreach (gem2go.data.sql.pushItem p in pushItems)
					{
						gem2go.data.sql.pushTags tag = savedTags.Where(x => x.Onr == 0 && string.IsNullOrEmpty(x.TypoOnr) && x.KachelGid == p.kachelGid && string.IsNullOrEmpty(x.HnrId)).FirstOrDefault();
						if (tag != null)
						{
							if (tag.FunktionTypId > 0)
								allgemeineInfoCount++;
							else
								interessenCount++;
						}
					}

					// Standard interests match tags whose TypoOnr is null; other interests match
					// tags whose TypoOnr equals their onr. Each matched interest adds one.
					foreach (gem2go.data.sql.pushInteressenItem p in interessenItems)
					{
						if (savedTags.Where(x => x.Onr == 0 && x.FunktionTypId <= 0 && x.TypoOnr == (p.IsStandard ? null : p.onr) && string.IsNullOrEmpty(x.HnrId)).FirstOrDefault() != null)
							interessenCount++;
					}

					// && binds tighter than ||, so a tag counts if Onr is positive, or if
					// FunktionTypId is positive and either TypoOnr is set or HnrId, StrassenName
					// and Hausnummer are all set.
					detailCount = savedTags.Where(x => x.Onr > 0 || x.FunktionTypId > 0 && (x.TypoOnr != null || x.HnrId != null && x.StrassenName != null && x.Hausnummer != null)).Count();

					// Street counting only happens when a street was saved locally for this Gnr.
					gem2go.data.sql.pushStrassenSaveItem savedItem = gem2go.data.SqlDatabase.gemeindeStrassenItemGet(connection.Gnr);
					if (savedItem != null)
					{
						// Queries the street register by the saved street name and house-number
						// onr.
						List<gem2go.data.json.jsonPushStrassen> pushStrassen = await connection.getDataList<gem2go.data.json.jsonPushStrassen>(gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.getStrassenRegister.ToString(), new KeyValuePair<string, string>[]
							{
								new KeyValuePair<string, string>("search", savedItem.StrBezeichnung),
								new KeyValuePair<string, string>("detailonr", savedItem.HnrOnr),
							});

						// Narrows the first result's street list to the single matching street,
						// preferring an onr match and falling back to a name match.
						if (pushStrassen != null && pushStrassen.Count > 0 && pushStrassen[0].strassen != null && pushStrassen[0].strassen.FirstOrDefault(x => x.onr == savedItem.onr || x.bez == savedItem.StrBezeichnung) != null)
						{
							gem2go.data.json.jsonMuellkalenderStrassen strasse = pushStrassen[0].strassen.FirstOrDefault(x => x.onr == savedItem.onr);
							if (strasse == null)
								strasse = pushStrassen[0].strassen.FirstOrDefault(x => x.bez == savedItem.StrBezeichnung);
							if (strasse != null)
							{
								pushStrassen[0].strassen.Clear();
								pushStrassen[0].strassen.Add(strasse);
							}
						}

						// The street tag must have TypoOnr exactly "" (null does not match) and a
						// non-empty HnrId.
						gem2go.data.sql.pushTags strassenTag = savedTags.FirstOrDefault(x => x.TypoOnr == "" && !string.IsNullOrEmpty(x.HnrId));
						// The count requires exactly one entry in the outer result list, not
						// exactly one street.
						if (savedItem != null && pushStrassen != null && pushStrassen.Count == 1 && strassenTag != null)
							strassenCount++;
					}

					// Non-negative totals make SetNavigationBadgeLabel replace the badge values
					// instead of incrementing them.
					SetNavigationBadgeLabel(gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.pushreminder, true, allgemeineInfoCount + detailCount);
					SetNavigationBadgeLabel(gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.PushList_Quartier, true, strassenCount);
					SetNavigationBadgeLabel(gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.pushtags, true, interessenCount);
				}
				catch (Exception)
				{
				}
			}).Start();

			// Index into the filtered list of the notification named by the start parameter; 0
			// means no repositioning. With Onrs "12,15" only "12" is looked up, together with
			// OnrGnr.
			int selectedIndex = 0;
			if (data.SourceItem != null && data.SourceItem is App.AppStartParameter && !string.IsNullOrEmpty(((App.AppStartParameter)data.SourceItem).Onrs))
			{
				string Onr = ((App.AppStartParameter)data.SourceItem).Onrs.Split(new char[] { ',' })[0];
				int OnrGnr = ((App.AppStartParameter)data.SourceItem).OnrGnr;
				if (MainPage.notifications.Where(w => (w.onrAsInt != Int32.MinValue && w.onrGnrAsInt != Int32.MinValue) || w.DataRecordId > 0).Any(a => a.onr.Equals(Onr) && a.onrGnrAsInt == OnrGnr))
				{
					selectedIndex = MainPage.notifications.Where(w => (w.onrAsInt != Int32.MinValue && w.onrGnrAsInt != Int32.MinValue) || w.DataRecordId > 0).ToList()
						.IndexOf(MainPage.notifications.FirstOrDefault(a => a.onr.Equals(Onr) && a.onrGnrAsInt == OnrGnr));
				}
			}

			// Waits up to 10 times 500 ms for scroll to exist and be laid out (Width is negative
			// before layout), then 2.5 s more, and starts the back-and-forth scroll across its
			// width.
			new Task(async () =>
			{
				scrollTaskRunning = true;
				int scrollRetry = 10;
				while (scrollRetry > 0 && (scroll == null || scroll.Width < 0))
				{
					await Task.Delay(500);
					scrollRetry--;
				}
				await Task.Delay(2500);
				MenuAnimation(0, (int)scroll.Width);
			}).Start();

			// Polls up to 10 times every 500 ms until the carousel has items; once the index fits,
			// Retry is set to 0 so the loop ends after setting Position on the main thread. An
			// index of 0 skips the loop, because the carousel already starts at 0.
			new Task(async () =>
			{
				int Retry = 10;
				while (selectedIndex > 0 && Retry >0)
				{
					if(selectedIndex > 0 && this.carousel != null && carousel.ItemsSource != null && carousel.ItemsSource.Cast<object>().Count() >= selectedIndex && this.carousel.Position != selectedIndex)
					{
						Retry = 0;
				        Device.BeginInvokeOnMainThread(()=> { this.carousel.Position = selectedIndex; });
					}
					await Task.Delay(500); 
					Retry--;
				}
			}).Start();
		}

		/// <summary>
		/// Mirrors the selected carousel position into the indicator when an indicator is present.
		/// </summary>
		private void Carousel_PositionSelected(object sender, SelectedPositionChangedEventArgs e)
		{
			if (this.indicatior != null)
			{
				this.indicatior.Position = (int)e.SelectedPosition;
			}
		}

		/// <summary>
		/// Handles taps from a card's "more" button. Items with a positive DataRecordId open the
		/// tile with the same KachelGid from the local tile list of the item's Gnr, and nothing
		/// happens when no such tile exists. Other items are passed to the target view directly.
		/// </summary>
		protected override void DoSwitchContent(object sender, EventArgs e)
		{
			if (e is TappedEventArgs)
			{
				var selectedItem = (gem2go.data.sql.notificationItem)((TappedEventArgs)e).Parameter;

				if (selectedItem.DataRecordId > 0) 
				{	                    
					List<gem2go.data.sql.menuItem> menuItems = gem2go.data.SqlDatabase.gemeindeKachelGetList(selectedItem.Gnr);
					if (menuItems != null && menuItems.Any(a => a.KachelGid == selectedItem.Kachelgid)) //0-Error when neu notification after date change
					{
						OnSwitchContent(sender, new LoadContentEventArgs()
					        {
					            Target = LoadContentEventArgs.SwitchTarget.GenericView,
					            TargetFunktion = selectedItem.KachelFunktion,
					            SourceItemData = menuItems.FirstOrDefault(a => a.KachelGid == selectedItem.Kachelgid)
					        });
					}
				}
				else
				{
					OnSwitchContent(sender, new LoadContentEventArgs()
				        {
				            Target = LoadContentEventArgs.SwitchTarget.GenericView,
				            TargetFunktion = selectedItem.KachelFunktion,
				            SourceItemData = selectedItem
				        });
				}                   
			}
		}

		/// <summary>
		/// Removes the tapped notification from the shared list and rebinds the carousel on the
		/// main thread. It then, on the calling thread, clears the local "new" tile entry, stores
		/// the info-update version, or reports the item as read (gelesen true) or deleted. Every
		/// exception is swallowed.
		/// </summary>
		private void UpdateList(EventArgs e, bool gelesen)
		{
			try
			{
		    if (e is TappedEventArgs)
		    {
		        var selectedItem = (gem2go.data.sql.notificationItem)((TappedEventArgs)e).Parameter;

				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
				        // This counts the filtered list before the removal. When no item passes
				        // the filter, the full list is rebound and the carousel returns to the
				        // start.
				        if (MainPage.notifications.Where(w => (w.onrAsInt != Int32.MinValue && w.onrGnrAsInt != Int32.MinValue) || w.DataRecordId > 0).Count() <= 0 )
				        {
				            //Nachrichtendienst Interessen
				            MainPage.notifications.Remove(selectedItem);
				            carousel.ItemsSource = MainPage.notifications;
				            carousel.Position = 0;
				        }
				        else
				        {
							// The index is taken in the full list and moved back one, so removing
							// the item at index 3 shows position 2. Removing index 0 stays at 0.
							int selIdx = MainPage.notifications.IndexOf(selectedItem);
							MainPage.notifications.Remove(selectedItem);
							if (selIdx > 0) selIdx--;
							if (MainPage.notifications.Any(w => (w.onrAsInt != Int32.MinValue && w.onrGnrAsInt != Int32.MinValue) || w.DataRecordId > 0))
							{
								// The carousel is resized to the card height, 2.5 times the image
								// height, when it is rebound.
								this.carousel.HeightRequest = (Int32)(this.imageSrcConverter.PreferedHeight * 2.5);
								this.carousel.WidthRequest = (Int32)LayoutSettings.appContainerWidth;
								carousel.ItemsSource = MainPage.notifications.Where(w => (w.onrAsInt != Int32.MinValue && w.onrGnrAsInt != Int32.MinValue) || w.DataRecordId > 0);
								// Setting Position can throw for an index the rebound list does
								// not have; the fallback is position 0.
								try
								{ 
					                carousel.Position = selIdx > 0 ? selIdx : 0;
								}
								catch (Exception)
								{
						            carousel.Position = 0;
						        }
						    }
				            else
				            {
				                //Nachrichtendienst Interessen

								this.carousel.HeightRequest = (Int32)(this.imageSrcConverter.PreferedHeight * 2.5);
								this.carousel.WidthRequest = (Int32)LayoutSettings.appContainerWidth;
				                carousel.ItemsSource = MainPage.notifications;
				                carousel.Position = 0;
				            }
				        }
				    }
				    catch (Exception)
				    {
				    }
				    // Runs after every removal, including when the rebinding above threw.
				    MainPage.SetBadge(false);

				});
		        
		        // Tile-based notifications are cleared by deleting the matching "new" tile record
		        // from the local database, with no server call.
		        if (selectedItem.DataRecordId > 0) 
		        {	                    
			        //liste updaten
					List<gem2go.data.sql.menuItem> newMenuItems = gem2go.data.SqlDatabase.gemeindeKachelGetListNew(selectedItem.Gnr);
			        if (newMenuItems != null && newMenuItems.Any(a => a.DataRecordId == selectedItem.DataRecordId)) //0-Error when neu notification after date change
			        {
					    var filtered = newMenuItems.FirstOrDefault(a => a.DataRecordId == selectedItem.DataRecordId);
					    if (filtered != null)
					    {
					        gem2go.data.SqlDatabase.gemeindeKachelDelNew(filtered);
					    }
			        }
				}
				else
				{
			        // An info-update item (empty MsgId, onrAsInt 0, an external link) stores the
			        // current interface version as a setting. A non-numeric IfVersion makes
			        // TryParse store 0.
			        if (selectedItem.MsgId == Guid.Empty && selectedItem.onrAsInt == 0 && !string.IsNullOrEmpty(selectedItem.ExternalLink)) //Info-Update
		            {
						int ifVersion = 0;
						int.TryParse(gem2go.data.Gem2GoHttpConnection.IfVersion, out ifVersion);
						gem2go.data.SqlDatabase.setSetting<int>(0, gem2go.data.sql.userSetting.SettingType.ifAppVersion, ifVersion);
			        }
			        else if (gelesen)
			        {
			        	try
			        	{
					    	con.setPushGelesen(selectedItem.MsgId, selectedItem.onrAsInt > 0 ? selectedItem.onrAsInt : Int32.MinValue);
						}catch (Exception)
						{
				        }
			        }
			        else
			        {
			        	try
			        	{
					    	con.setPushGeloescht(selectedItem.MsgId, selectedItem.onrAsInt > 0 ? selectedItem.onrAsInt : Int32.MinValue);
				        }
				        catch (Exception)
				        {
				        }
				    }
				}
			}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds one menu button: an icon in a menu circle, a badge circle with a count, an
		/// optional caption and a tap handler. The badge container comes back through alMenuBadge,
		/// and SetNavigationBadgeLabel expects its last child to be the BadgeLabel.
		/// </summary>
		private StackLayout GetMenuItem(string Text, string FontawesomeText, 
			gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion TargetFunktion, 
			int Count, out AbsoluteLayout alMenuBadge )
		{
            MenuImage mi = new MenuImage();

			FontAwesomeIconTextLabel ftl = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightSettings);
			ftl.Text = FontawesomeText;
			ftl.AltText = Text;

			int size = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.MenuImage);
			mi.WidthRequest = size;
			mi.HeightRequest = size;

			AbsoluteLayout.SetLayoutBounds (ftl, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (ftl,AbsoluteLayoutFlags.PositionProportional);

			mi.Children.Add(ftl);

			AbsoluteLayout alWholeItem = new AbsoluteLayout ();

			//Badge Count
			alMenuBadge = new AbsoluteLayout ();

			CircledImage bi = new CircledImage();
			bi.FillColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BadgeColor); 
			LayoutSettings.setLayoutImage(bi, LayoutSettings.LayoutImage.BadgeIcon); 

			AbsoluteLayout.SetLayoutBounds (bi, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (bi,AbsoluteLayoutFlags.PositionProportional);

			BadgeLabel bl = new BadgeLabel();
			// Counts above 9 show as "9+", for example 12 gives "9+".
			bl.Text = (Count > 9) ? "9+" : Count.ToString();
			bl.Value = Count;
			bl.TextColor = Color.White;
			bl.CustomFont = TextLabel.FontStyle.OpenSansBold;
			bl.HorizontalTextAlignment = TextAlignment.Center;
			bl.VerticalTextAlignment = TextAlignment.Center;
			// The font scales with container width: 640 gives 21 times 0.875, which is 18.375, and
			// 320 gives 9.1875.
			bl.CustomFontSize = LayoutSettings.appContainerWidth / 640 * 21 * 0.875;
			bl.HeightRequest = bi.HeightRequest;
			bl.WidthRequest = bi.WidthRequest;

			AbsoluteLayout.SetLayoutBounds (bl, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (bl,AbsoluteLayoutFlags.PositionProportional);

			// The badge sits three quarters across the top edge of the item, over the icon's upper
			// right.
			AbsoluteLayout.SetLayoutBounds (alMenuBadge, new Rectangle(0.75, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (alMenuBadge,AbsoluteLayoutFlags.PositionProportional);

			AbsoluteLayout.SetLayoutBounds (alWholeItem, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags (alWholeItem, AbsoluteLayoutFlags.All);

			AbsoluteLayout.SetLayoutBounds (mi, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (mi,AbsoluteLayoutFlags.PositionProportional);

			alWholeItem.Children.Add(mi);
			// The circle is added before the label so the label is the last child, which
			// SetNavigationBadgeLabel depends on.
			alMenuBadge.Children.Add(bi);
			alMenuBadge.Children.Add(bl);

			alWholeItem.Children.Add(alMenuBadge);
			// A zero count hides the badge until SetNavigationBadgeLabel sets a positive value.
			alMenuBadge.IsVisible = Count > 0;

			TextLabel lbl = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelMenuItem);
			lbl.TextColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.MenuColor);
			lbl.Text = Text;

			StackLayout slMenu = new StackLayout();
			// Each button is a third of the container width.
			slMenu.WidthRequest = LayoutSettings.appContainerWidth / 3;
			slMenu.Children.Add(alWholeItem);

			if(!string.IsNullOrEmpty(Text))
				slMenu.Children.Add(lbl);

			// Captured separately per button; it blocks a second push test while one runs and is
			// reset after the background work ends or when starting it throws.
			bool pushclicked = false;
		    TapGestureRecognizer gesture = new TapGestureRecognizer();
		        gesture.Tapped += (object sender, EventArgs ev) => {
                    // Any tap on a menu item stops the auto-scroll loop for good, because nothing
                    // in this class sets the flag again except the startup scroll task.
                    scrollTaskRunning = false;
                    if(TargetFunktion == gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.PushTesten)
                    {
                        if(!pushclicked)
                        {
                            pushclicked = true;
                            try
                            {
                                Device.BeginInvokeOnMainThread(()=>{
                                    // IsPushEnabled is read on the main thread. The background
                                    // task calls testPush only when push is enabled, so disabled
                                    // push leaves testResult null and shows the error dialog.
                                    bool isPushEnabled = App.IsPushEnabled();
                                    Task.Factory.StartNew(()=>{
                                        if(MainPage.piwikTracker != null)
                                            MainPage.piwikTracker.trackAction(null, "Aktion, Push testen", null);
                                        List<gem2go.data.json.jsonStatusResponse> testResult = ((isPushEnabled) ? con.testPush().Result : null);
                                        // A null or empty result, or a first entry without
                                        // success, counts as failure.
                                        if(testResult == null || testResult.Count == 0 || (testResult != null && testResult.Count > 0 && !testResult[0].success))
                                        {
                                            Device.BeginInvokeOnMainThread(()=>{
                                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgPushTestError, App.MessageBoxButtons.Ok, null);		
                                            });                                            
                                        }
                                        else
                                        {
                                            // On Android with SDK 23 or higher and KioskGnr 0, the
                                            // battery optimization prompt is shown as well as the
                                            // success message, and Yes opens the system setting.
                                            if(Device.RuntimePlatform != Device.iOS)
                                            {
                                                Device.BeginInvokeOnMainThread(()=>{
                                                    //AOS_MARSH - Samsung Galaxy ovr devices dont prompt for Permission, hence showing alert
                                                    if(App.KioskGnr == 0 && Device.RuntimePlatform == Device.Android && App.SDKVersion() >= 23)
                                                    {
                                                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitelHinweis, 
                                                            string.Format(AppResourceTexts.lblBatteryOptimization, AppResourceTexts.appTitle ), 
                                                            App.MessageBoxButtons.Yes|App.MessageBoxButtons.No,
                                                            (obj, mbr) => {
                                                            if(mbr.ButtonClicked == App.MessageBoxButtons.Yes)
                                                            {
                                                                App.RedirectToBatteryOptimization();
                                                            }
                                                        });
                                                    }
                                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitelHinweis, AppResourceTexts.dlgPushTestSuccess, App.MessageBoxButtons.Ok, null);		
                                                });                                            

                                            }
                                            else
                                            {
                                                // iOS gets its own success text.
                                                Device.BeginInvokeOnMainThread(()=>{
                                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitelHinweis, AppResourceTexts.dlgPushTestSuccessIos, App.MessageBoxButtons.Ok, null);		
                                                });                                            
                                            }
     
                                        }
                                    }).ContinueWith((t)=>{
                                        pushclicked = false;
                                    });
                                });
                                                      
                            }
                            catch(Exception){
                                pushclicked = false;
                                Device.BeginInvokeOnMainThread(()=>{
                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgPushTestError, App.MessageBoxButtons.Ok, null);		
                                });
                            }
                        }
                    }
                    else
                    {
    		            // Other buttons open the generic view with a new menuItem that carries
    		            // only the target function.
    		            OnSwitchContent(sender, new LoadContentEventArgs()
    		            {
    		                Target = LoadContentEventArgs.SwitchTarget.GenericView,
    		                SourceItemData = new gem2go.data.sql.menuItem() {
    		                    KachelFunktion = TargetFunktion,
    		                },
    		                TargetFunktion = TargetFunktion
    		            });
				    }
                    };
			slMenu.GestureRecognizers.Add(gesture);
            // Each call subscribes another handler to the shared recognizer, so one pan event runs
            // every handler. On iOS each handler removes the recognizer from its own button.
            panGesture.PanUpdated +=(s, e) => {
                scrollTaskRunning = false;
                if(Device.RuntimePlatform == Device.iOS)
                {
                    slMenu.GestureRecognizers.Remove(panGesture);            
                }
                };
            slMenu.GestureRecognizers.Add(panGesture);

			return slMenu;
		}
		/// <summary>
		/// Updates one of the three known badges on the main thread. A totalCount of 0 or more
		/// replaces the value; the default Int32.MinValue adds or subtracts one depending on add.
		/// Other functions, or a missing container, change nothing.
		/// </summary>
		public void SetNavigationBadgeLabel(gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion TargetFunktion, bool add, int totalCount = Int32.MinValue)
		{
			//Get AbsoluteLayout from Badge in Functionbutton and set badge count
			Device.BeginInvokeOnMainThread (() => {

				BadgeLabel bl = null;
				AbsoluteLayout al = null;

				switch (TargetFunktion) {
				
				case gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.pushtags:
				
					if (alInteresse != null) {
						al = alInteresse;

						// The badge label is found only as the last child of the container, as
						// arranged in GetMenuItem.
						if (alInteresse.Children.Last () is BadgeLabel)
							bl = (BadgeLabel)(alInteresse.Children.Last ());
					}
					break;

				case gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.PushList_Quartier:
					
					if (alStrassen != null) {
						al = alStrassen;

						if (alStrassen.Children.Last () is BadgeLabel)
							bl = (BadgeLabel)(alStrassen.Children.Last ());
					}
					break;

				case gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.pushreminder:
				
					if (alBenachrichtigungen != null) {
						al = alBenachrichtigungen;

						if (alBenachrichtigungen.Children.Last () is BadgeLabel)
							bl = (BadgeLabel)(alBenachrichtigungen.Children.Last ());
					}
					break;
				}
						
            if (bl != null)
            {
                if (totalCount >= 0)
                {
                    bl.Value = totalCount;
                }
                else
                {
                    if (add)
                        bl.Value += 1;
                    else
                        bl.Value -= 1;
                }
                
                // The value never goes below 0, so value 0 with add false gives -1 and then 0.
                if (bl.Value < 0)
                    bl.Value = 0;

                bl.Text = (bl.Value > 9) ? "9+" : bl.Value.ToString();
                if (al != null)
                {
                    // A zero value hides the badge, and ForceLayout makes the container remeasure
                    // for the new text.
                    al.IsVisible = bl.Value > 0;
                        al.ForceLayout();
                }
            }
			});
		}

        /// <summary>
        /// Scrolls the menu horizontally in 0.5 unit steps about every 10 ms from x toward width.
        /// It pauses 2 s at the end, walks back to 0 with width 0 as the direction marker, pauses
        /// again and repeats. Each step is queued on the main thread instead of called directly, so
        /// the stack does not grow. A width of 300 takes 600 steps per direction.
        /// </summary>
        public void MenuAnimation(double x, double width)
        {
            try{
                if(scrollTaskRunning && scroll != null)
                {
                    if(x < width)
                    {
                        Device.BeginInvokeOnMainThread(async ()=>{
                            await scroll.ScrollToAsync(x, 0, false);
                            await Task.Delay(10);
                            // The end is checked against the current scroll width truncated to
                            // int, not the width passed in.
                            if(x+0.5 >= (int)scroll.Width)
                            {
                                await Task.Delay(2000);
                                MenuAnimation((int)scroll.Width, 0);
                            }
                            else
                            {
                                MenuAnimation(x+0.5, width);
                            }
                        });                        
                    }
                    else if(x > width)
                    {
                        Device.BeginInvokeOnMainThread(async ()=>{
                            await scroll.ScrollToAsync(x, 0, false);
                            await Task.Delay(10);
                            // The backward walk stops once the next step would reach 0 or below,
                            // then restarts forward from 0.
                            if(x-0.5 > 0.0)
                            {                            
                                MenuAnimation(x-0.5, 0.0);
                            }
                            else
                            {
                                await Task.Delay(2000);
                                MenuAnimation(0, (int)scroll.Width);
                            }
                        });

                    }
                    else
                    {
                        // When x equals width (for example a width of 0 before layout), the loop
                        // only waits 2 s and retries with the current scroll width.
                        Device.BeginInvokeOnMainThread(async ()=>{
                            await Task.Delay(2000);
                            MenuAnimation(0, (int)scroll.Width);
                        });
                    }
                }

            }
            catch(Exception){
                
            }
        }

    }
}
