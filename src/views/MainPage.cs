/*
 * MainPage builds the app's main screen entirely in code and manages a tap-through help overlay on
 * top of it. The constructor first reads the kiosk setting and updates the rating counters. It
 * then stacks a hidden user-agent web view, a root grid and a busy indicator in one
 * AbsoluteLayout, whose child order sets which layer draws on top. The root grid holds a main
 * layout whose first row shares the page content with a menu layer and whose second row holds the
 * bottom bar. showHelpOverlay slides a numbered image in just under the busy indicator, and each
 * tap either advances it or calls closeHelpOverlay, which removes it and makes the bar icons
 * visible again.
 */
namespace Gem2Go.views
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	using Xamarin.Forms;
	using Xamarin.Forms.PlatformConfiguration;
	using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
	using Xamarin.Forms.Xaml;

	using gem2go.data;
	using gem2go.data.sql;
	using gem2go.data.json;

	using ZXing.Common;

	public partial class MainPage : ContentPage
	{
		#region GEMEINDE CONFIG 

		/// <summary>
		/// Reads instanceConfig.Domain on every access, so nothing is cached here and the value
		/// follows whatever configuration instanceConfig currently holds.
		/// </summary>
		public static string instanceRootDomain
		{
			get
			{
				return instanceConfig.Domain;
			}
		}
		private jsonKiosk kiosk;
		private List<gem2go.data.sql.menuGroup> instanceMenuGroups;
		private List<gem2go.data.sql.menuItem> instanceMenuItems;
		private List<gem2go.data.sql.menuItem> instanceTopItems;
		private Gem2GoHttpConnection instanceHttpConnection;


		#endregion GEMEINDE CONFIG

		/// <summary>
		/// The constructor sets this to true before it builds any layout.
		/// </summary>
		private bool isInitialContentLoading = false;
			
		private TextLabel HeaderTitle;

		#region Tracking

		public static PiwikTracking piwikTracker;

		#endregion

		private busyIndicatorView busyIndicator;

		#region UI Navigation

		/// <summary>
		/// Backed by RemovePanGestureRecognizerProperty, so it can be bound or styled like any
		/// other bindable property; the constructor sets it to false as its last step.
		/// </summary>
		public bool RemovePanGestureRecognizer
		{
			get { return (bool)GetValue(RemovePanGestureRecognizerProperty); }
			set { SetValue(RemovePanGestureRecognizerProperty, value); }
		}

		private StackLayout menuGroupsView;

		private GemeindeStartView gsv;

		private List<MainPageViewContainer> viewContainers;
		private Grid rootGrid;
		private AbsoluteLayout mainContainer;

		private MainPageViewContainer mainLayout;
		private MainPageViewContainer innerLayout;
		private MainPageViewContainer menuLayout;

		private WebViewRender wvrUA;
		private IntroPage introPage;

		private TaggedImage overlayImage = null;
		private StackLayout overlayRating = null;
		#endregion

		private FavoritenView favoritenLayout;


		#region Misc

		private Task gemeindeSwitchLoaderTask;

		#endregion

		private AutoResetEvent areKioskGuard;

		#region PNS
		private Task taskPushTagSync;
		private bool pushNeedResync = false;
		private bool pushNeedReset = false;
		private bool isInitialRegister = true;
		#endregion

		#region GLOBAL GESTURES

		private TapGestureRecognizer tgrGlobalKlick;

		private Task taskIdleTimer;
		private Task taskGuard;
		#endregion
		// Content Type

		private TapGestureRecognizer tapBarEvent;
		// Bottom Bar

		private IconImage imgBotBarMap;
		private IconImage imgBotBarSearch;
		private IconImage imgBotBarMapActive;
		private IconImage imgBotBarSearchActive;
		private IconImage imgBotBarHome;
		private IconImage imgBotBarNotification;
		private static IconImage imgBotBarNotificationCenter;

		// Menu
		private IconImage imgMenu;
		private IconImage imgMenuActive;
		private IconImage imgSetting;
		private IconImage imgSettingActive;
		private TaggedImage imgBotBarSwitchLang;

		// Bottom Bar
		private AbsoluteLayout alBotBarMapHome;
		private AbsoluteLayout alBotBarSearchNotifications;

		private static AbsoluteLayout alBadge;
		private static BadgeLabel lblBadge;


		private bool _userTapped = false;


		#region CONSTRUCTOR

		public MainPage()
		{
			// Keeps content out of the notch and home-indicator areas on iOS; other platforms
			// ignore this call.
			On<iOS>().SetUseSafeArea(true);

			piwikTracker = new PiwikTracking(false);


			// Must run before InitRating, because InitRating checks App.KioskGnr; a stored value
			// of 0 (the default) means no kiosk.
			App.KioskGnr = SqlDatabase.getSetting<int>(0, userSetting.SettingType.KioskMode, 0);
			InitRating();
			// INIT MAIN CONTENT FLOW FOR CONTROLLED PAGE LOADING
			this.isInitialContentLoading = true;
			// Bindings in this page resolve against instanceConfig, so setting HeaderTitle on it
			// below updates any bound title.
			BindingContext = instanceConfig;
			BackgroundColor = Color.Black;

			this.rootGrid = new Grid();
			AbsoluteLayout.SetLayoutBounds(rootGrid,
				new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(rootGrid,
				AbsoluteLayoutFlags.All);

			this.busyIndicator = new busyIndicatorView();
			AbsoluteLayout.SetLayoutBounds(busyIndicator,
				new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(busyIndicator,
				AbsoluteLayoutFlags.All);

			// Hidden web view with DetectUserAgentData switched on; it is added to the root first
			// so it sits beneath every other layer.
			wvrUA = new WebViewRender { DetectUserAgentData = true, HtmlBodyContent = "UserAgent?", IsVisible = false };

			// Child order is draw order: the web view at the bottom, the grid in the middle and
			// the busy indicator on top, covering everything.
			var root = new AbsoluteLayout();
			root.Children.Add(wvrUA);
			root.Children.Add(this.rootGrid);
			root.Children.Add(this.busyIndicator);
			root.BackgroundColor = Color.White;

			Content = root;


			// The first two platform slots get null, so the font warm-up only runs for the
			// platform in the third slot.
			DeviceExtensions.OnPlatform(null, null, () =>
			{
				var preLoadFontsPanel = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
				};


				// Adds one dummy TextLabel for each FontStyle value except Default; the panel sits
				// at y = -50 and is inserted at index 0, below all other children.
				foreach (var font in Enum.GetValues(typeof(TextLabel.FontStyle)))
				{

					if (((TextLabel.FontStyle)font) != TextLabel.FontStyle.Default)
						preLoadFontsPanel.Children.Add(new TextLabel { CustomFont = (TextLabel.FontStyle)font, Text = "dummy" });
				}
				AbsoluteLayout.SetLayoutBounds(preLoadFontsPanel, new Rectangle(0, -50, -1, 1));
				((AbsoluteLayout)Content).Children.Insert(0, preLoadFontsPanel);

			}, null);
			// Sets the busy indicator to its intro state while the rest of the layout is built.
			this.busyIndicator.setIntro();



			// Set to defaults..
			instanceConfig.HeaderTitle = AppResourceTexts.appTitle;

			// One shared recognizer, so every view that attaches it ends up in TapEvent_Tapped.
			this.tapBarEvent = new TapGestureRecognizer();
			this.tapBarEvent.Tapped += TapEvent_Tapped;

			this.viewContainers = new List<MainPageViewContainer>();

			// ---> Base Layout
			this.mainLayout = new MainPageViewContainer
			{
				ContentType = MainPageViewContainer.ViewContentType.MainLayout,
				Content = new Grid
				{
					RowDefinitions = {
// CONTENT   ROW
						new RowDefinition
						{
						},
// BOTTOM BAR ROW
						new RowDefinition
						{
							Height = new GridLength(LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.TopBottomBar)),
						},
					},
					RowSpacing = 0,
				}
			};


			// --> Inner Layout

			this.innerLayout = new MainPageViewContainer
			{
				BackgroundColor = Color.White,
				ContentType = MainPageViewContainer.ViewContentType.InnerLayout,
				ParkPosition = MainPageViewContainer.ViewParking.Right,
				Content = new Grid
				{
					RowDefinitions = {
						// HEADER ROW
						new RowDefinition
						{
							// The header row uses the same TopBarType height as the main layout's
							// bottom bar row, so the top and bottom bars match.
							Height = new GridLength(LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.TopBottomBar))
						},
						// CONTENT ROW
						new RowDefinition
						{
						}
					},
					RowSpacing = 0,
				}
			};


			// --> Menu layout

			this.menuLayout = new MainPageViewContainer
			{
				IsClippedToBounds = true,
				BackgroundColor = Color.White,
				ContentType = MainPageViewContainer.ViewContentType.Menu,
				ParkPosition = MainPageViewContainer.ViewParking.Right,
				Content = new Grid
				{
					RowDefinitions = {
						// HEADER ROW
						new RowDefinition
						{
							// Same header height as the inner layout, so the menu's top bar lines
							// up with the inner top bar.
							Height = new GridLength(LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.TopBottomBar))
						},
						// CONTENT ROW
						new RowDefinition
						{
						}
					},
					RowSpacing = 0,
				}
			};


			// --> Root device view
			// Root layout has all layouts laying on it.
			// ... Attach Layers
			this.mainContainer = new AbsoluteLayout();

			// Bounds (0,0,1,1) with All flags make the inner layout fill the whole main container.
			AbsoluteLayout.SetLayoutBounds(
				this.innerLayout,
				new Rectangle(0, 0, 1, 1)
			);
			AbsoluteLayout.SetLayoutFlags(
				this.innerLayout,
				AbsoluteLayoutFlags.All
			);
			mainContainer.Children.Add(innerLayout);

			((Grid)this.mainLayout.Content).Children.Add(mainContainer, 0, 0);
			((Grid)this.mainLayout.Content).Children.Add(this.menuLayout, 0, 0);



			// The menu layer is added to the same cell (0,0) after mainContainer, so it draws
			// above the content and is kept out of view by its Right parking position.
			this.rootGrid.Children.Add(mainLayout);


			// Menu groups are stacked in this layout, which is placed inside a ScrollView that is
			// not clipped to its bounds.
			this.menuGroupsView = new StackLayout();

			Xamarin.Forms.ScrollView sv = new Xamarin.Forms.ScrollView
			{
				Content = this.menuGroupsView,
				IsClippedToBounds = false,
				BackgroundColor = Color.White
			};

			//  ... Fill in  Menu
			((Grid)this.menuLayout.Content).Children.Add(
				new MainPageViewContainer
				{
					Content = sv,
					ContentType = MainPageViewContainer.ViewContentType.Menu,
					ParkPosition = MainPageViewContainer.ViewParking.Visible
				}, 0, 1);


			//  ... Fill in  Settings
			((Grid)this.menuLayout.Content).Children.Add(
				new MainPageViewContainer
				{
					Content = buildSettingsPage(false),
					ContentType = MainPageViewContainer.ViewContentType.Menu,
					ParkPosition = MainPageViewContainer.ViewParking.Right
				}, 0, 1);

			// --> TOP BARS
			//.... Menu Top Bar

			((Grid)this.menuLayout.Content).Children.Add(getTopBar(TopBarType.MenuBar), 0, 0);

			//.... Inner   Top Bar
			((Grid)this.innerLayout.Content).Children.Add(getTopBar(TopBarType.GemeindeBar), 0, 0);


			//.... Either or
			((Grid)this.mainLayout.Content).Children.Add(this.getBotBar(), 0, 1);



			// Runs last, after all layers and bars exist.
			this.RemovePanGestureRecognizer = false;

		}



		#endregion

		#region initalize all children
		//**************************************************************************
		//** 
		//** INITIALIZE CONTROLS
		//** 
		//**************************************************************************

		public void InitRating()
		{
			// Counting only happens outside kiosk mode and while rating is enabled (default true).
			// For example, a stored AppStartCount of 3 becomes 4, and AppOpenedNotRatedCount is
			// set back to 0.
			if (App.KioskGnr <= 0)
			{
				if (SqlDatabase.getSetting<bool>(0, userSetting.SettingType.RateAppEnabled, true))
				{
					int appStartCount = SqlDatabase.getSetting<int>(0, userSetting.SettingType.AppStartCount, 0);
					appStartCount++;
					SqlDatabase.setSetting<int>(0, userSetting.SettingType.AppStartCount, appStartCount);
					SqlDatabase.setSetting<int>(0, userSetting.SettingType.AppOpenedNotRatedCount, 0);
				}
			}
		}

		/// <summary>
		/// Replaces the settings layer: it removes the first MainPageViewContainer whose Content is
		/// a SettingsView, then adds a fresh one, parked Right, in menu row 1. The constructor
		/// builds the first settings page with isKiosk false.
		/// </summary>
		public void updateSettingsPage(bool isKiosk = false)
		{
			//Remove Setting
			((Grid)this.menuLayout.Content).Children.Remove(((Grid)this.menuLayout.Content).Children.Where(x => x as MainPageViewContainer != null).Where(x => (x as MainPageViewContainer).Content as SettingsView != null).FirstOrDefault());

			//Add Settingspage
			((Grid)this.menuLayout.Content).Children.Add(
				new MainPageViewContainer
				{
					Content = buildSettingsPage(isKiosk),
					ContentType = MainPageViewContainer.ViewContentType.Menu,
					ParkPosition = MainPageViewContainer.ViewParking.Right
				}, 0, 1);
		}

		#endregion

		#region HELPOVERLAY 

		/// <summary>
		/// Only opacity changes, so the hidden icons keep their layout space. Each icon is
		/// null-checked because it may not have been created yet.
		/// </summary>
		private void HideBotBarMenu(bool Hide)
		{
			if (imgBotBarMap != null)
				imgBotBarMap.Opacity = Hide ? 0 : 1;

			if (imgBotBarSearch != null)
				imgBotBarSearch.Opacity = Hide ? 0 : 1;

			if (imgBotBarNotificationCenter != null)
				imgBotBarNotificationCenter.Opacity = Hide ? 0 : 1;

			if (imgMenu != null)
				imgMenu.Opacity = Hide ? 0 : 1;
		}

		/// <summary>
		/// Can be called again while an overlay is showing; the field then points to the new image
		/// and any earlier image stays in the layout.
		/// </summary>
		private void showHelpOverlay(bool blacked = false)
		{
			// Captured by the tap handler below, so the current image number carries over between
			// taps.
			int overlayNumber = 1;
			// SOLNOREN or its Shell variant in Italian starts at overlay_it1.png, the other
			// numbered variants start at overlay1.png, and every other variant uses overlay.png.
			// The third platform path has an Assets/ prefix.
			overlayImage = new TaggedImage
			{
				Source = 
				((App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell) && App.CurrentLanguage == App.Language.Italian) ? ImageSource.FromFile(DeviceExtensions.OnPlatform<string>("overlay_it" + overlayNumber + ".png", "overlay_it" + overlayNumber + ".png", "Assets/overlay_it" + overlayNumber + ".png")) : 
					((App.ApplicationRunAs == App.AppRunAs.Gem2Go || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell) ? ImageSource.FromFile(DeviceExtensions.OnPlatform<string>("overlay" + overlayNumber + ".png", "overlay" + overlayNumber + ".png", "Assets/overlay" + overlayNumber + ".png")) : ImageSource.FromFile(DeviceExtensions.OnPlatform<string>("overlay.png", "overlay.png", "Assets/overlay.png"))),
				Aspect = Aspect.Fill,
				AltText = AppResourceTexts.sproverlayclose
			};
			
			// The black backing is forced for the SOLNOREN variants and is optional for the rest.
			if (blacked || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
			{
				overlayImage.BackgroundColor = Color.Black;
			}
			// At 0.9 opacity the page underneath stays faintly visible.
			overlayImage.Opacity = 0.9;

			// Bar icons are hidden only outside the SOLNOREN variants, so they do not show through
			// the first image.
			if (App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell) { HideBotBarMenu(true); }
			AbsoluteLayout.SetLayoutBounds(overlayImage, new Rectangle(0, 0, 1, 1));
			// SizeProportional stretches the size to the whole page while keeping the position
			// absolute at 0,0. Inserting at the busy indicator's index puts the overlay directly
			// below it, so the indicator still draws on top.
			AbsoluteLayout.SetLayoutFlags(overlayImage, AbsoluteLayoutFlags.SizeProportional);
			((AbsoluteLayout)Content).Children.Insert(((AbsoluteLayout)Content).Children.IndexOf(busyIndicator), overlayImage);


			// Stores ShowOverlayOnStartup as true every time the overlay is shown.
			gem2go.data.SqlDatabase.setSetting<bool>(0, gem2go.data.sql.userSetting.SettingType.ShowOverlayOnStartup, true);

			TapGestureRecognizer overlayTapGesture = new TapGestureRecognizer();
			overlayTapGesture.Tapped += (s, e) =>
			{
				// The handler's UI changes are posted to the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{

					// The Gem2Go, SOLNOREN and SOLNORENShell variants page through images 1 to 4,
					// and the tap that would go past 4 closes the overlay. Every other variant
					// shows the single unnumbered image, so its first tap closes it.
					if (overlayNumber >= 4 || ((App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN && App.ApplicationRunAs != App.AppRunAs.Gem2Go) && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell))
					{
						// The overlay field is cleared there, so no further taps on this image can
						// happen.
						closeHelpOverlay();
					}
					else
					{
						// On non-SOLNOREN variants the bar icons were hidden for the first image
						// only, so from the second image on they are visible again.
						HideBotBarMenu(false);
						// For example, the first tap moves from 1 to 2 and loads overlay2.png; the
						// tap made while image 4 is showing closes the overlay instead.
						overlayNumber++;
						// The Italian images apply only to the SOLNOREN variants. Any other variant
						// that reaches this branch uses the numbered default images.
						overlayImage.Source =
				((App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell) && App.CurrentLanguage == App.Language.Italian) ? ImageSource.FromFile(DeviceExtensions.OnPlatform<string>("overlay_it" + overlayNumber + ".png", "overlay_it" + overlayNumber + ".png", "Assets/overlay_it" + overlayNumber + ".png")) :
						ImageSource.FromFile(DeviceExtensions.OnPlatform<string>("overlay" + overlayNumber + ".png", "overlay" + overlayNumber + ".png", "Assets/overlay" + overlayNumber + ".png"));
						// The close hint text is set again with every new image.
						overlayImage.AltText = AppResourceTexts.sproverlayclose;
					}

				});
			};
			// Taps anywhere on the full-page image drive this sequence.
			overlayImage.GestureRecognizers.Add(overlayTapGesture);
		}

		/// <summary>
		/// Because of the null check, extra calls are harmless, and the icons are shown again even
		/// when no overlay exists.
		/// </summary>
		private void closeHelpOverlay()
		{
			if (overlayImage != null)
			{
				((AbsoluteLayout)Content).Children.Remove(overlayImage);
				// Clearing the field lets the null check above skip the removal on any later call.
				overlayImage = null;
			}
			HideBotBarMenu(false);
		}

		#endregion
	}
}
