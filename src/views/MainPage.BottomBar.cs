/*
 * Builds the page's bottom button bar and holds static state shared by every MainPage instance.
 * getBotBar puts side-by-side containers into one AbsoluteLayout: the logo on the left, then
 * map/home, search/reminder, an optional notification-center or language-switch slot, and the menu
 * on the right. Each container is placed by a proportional X position, and which buttons exist
 * depends on App.ApplicationRunAs, App.KioskGnr, the platform and
 * Gem2GoHttpConnection.IfVersionId. Every container gets the same tapBarEvent recognizer, and the
 * images are kept in page fields so their visibility and the badge value can be changed after
 * construction. preloadCustomFonts inserts an off-screen row of labels into the page content.
 */
using System;
using Xamarin.Forms;
using gem2go.data;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using gem2go.data.sql;
using System.Collections.ObjectModel;
using System.Threading;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Internals;
using Syncfusion.SfRating.XForms;

namespace Gem2Go.views
{
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Static, so one configuration object is shared by all MainPage instances and exists
		/// before any page is built.
		/// </summary>
		public static gemeindeKonfig instanceConfig = new gemeindeKonfig();

		/// <summary>
		/// Static collection shared across pages; as an ObservableCollection it raises change
		/// notifications to anything bound to it.
		/// </summary>
		public static ObservableCollection<notificationItem> notifications = new ObservableCollection<notificationItem>();

		public static bool nachrichtenDienstLoading = false;

		/// <summary>
		/// Registered on MainPage with default false and two-way binding, so a bound source also
		/// receives changes made on the page.
		/// </summary>
		public static readonly BindableProperty RemovePanGestureRecognizerProperty =
			BindableProperty.Create<MainPage, bool>(p => p.RemovePanGestureRecognizer, false, BindingMode.TwoWay);

		private class SettingsView: ListView{}

		/// <summary>
		/// Both wait handles start null, so code that waits on or signals them needs them assigned
		/// first or it throws NullReferenceException.
		/// </summary>
		private static AutoResetEvent arePushTagSync = null;
		private static AutoResetEvent areIdleTimer = null;
		/// <summary>
		/// Static counters starting at zero, so their values carry over between page instances.
		/// </summary>
		public static int nextFotoTimer = 0;
		public static int idleTimeout = 0;

		static bool KioskEndTask = false;


		/// <summary>
		/// Creates one TextLabel with the text "dummy" for each FontStyle value except
		/// OpenSansRegular, so each of those fonts is used once in the visual tree.
		/// </summary>
		private void preloadCustomFonts()
		{
			StackLayout slytest = new StackLayout (){
				Orientation = StackOrientation.Horizontal,
			};

			foreach (TextLabel.FontStyle fs in Enum.GetValues(typeof(TextLabel.FontStyle))) {
				if (fs != TextLabel.FontStyle.OpenSansRegular) {
					slytest.Children.Add (new TextLabel(){CustomFont = fs, Text = "dummy"});
				}
			}

			// No layout flags are set, so these bounds are absolute: y -50 puts the row above the
			// top edge, width -1 lets it size itself and height 1 keeps it one unit tall. Insert
			// at index 0 puts it under every other child, and the cast there throws
			// InvalidCastException if Content is not an AbsoluteLayout.
			AbsoluteLayout.SetLayoutBounds (slytest, new Rectangle (0, -50, -1, 1));

			((AbsoluteLayout)this.Content).Children.Insert(0, slytest);
		}

		/// <summary>
		/// Acts like a hardware back press by running the page's OnBackButtonPressed path; the
		/// boolean result is discarded.
		/// </summary>
		private void cmOrToggleMapH()
		{
			this.SendBackButtonPressed ();
		}

		/// <summary>
		/// Builds a new bar on each call and overwrites the image and layout fields, so after a
		/// second call the fields point at the second bar.
		/// </summary>
		private View getBotBar()
		{
			AbsoluteLayout al1, alb;

			alb = new AbsoluteLayout ()
			{
				BackgroundColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.BackgroundBottom),
			};
			al1 = new AbsoluteLayout ()
			{
				Padding = new Thickness (LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, 0, 0),
			};
			// Each image carries its own TapImageType tag, and this same tapBarEvent recognizer
			// goes on every container below.
			al1.GestureRecognizers.Add (tapBarEvent);
			var logo = new TaggedImage ()
			{
				Source = ImageSource.FromFile (DeviceExtensions.OnPlatform ("tbiLogo.png", "tbiLogo.png", "Assets/tbiLogo.png")),
				Tag = TapImageType.Icon,
			};
			LayoutSettings.setLayoutImage (logo, LayoutSettings.LayoutImage.TopBotBarImage);
			// YProportional with y 0.5 centres the logo vertically; x 0 is absolute and, with the
			// left padding, keeps it at the left edge.
			AbsoluteLayout.SetLayoutBounds (logo, new Rectangle (0, 0.5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (logo, AbsoluteLayoutFlags.YProportional);
			// sprshowfavorit is used only for a non-kiosk build not run as Shell, CompanyGreen or
			// Company; every other combination gets sprshowstartseite.
			if (App.KioskGnr == 0 && App.ApplicationRunAs != App.AppRunAs.Shell && App.ApplicationRunAs != App.AppRunAs.CompanyGreen && App.ApplicationRunAs != App.AppRunAs.Company) {
				logo.AltText = AppResourceTexts.sprshowfavorit;
			} else {
				logo.AltText = AppResourceTexts.sprshowstartseite;
			}
			al1.Children.Add (logo);
			// Width is an absolute BotTopButtonContainer value; height 1 with HeightProportional
			// means the full bar height.
			AbsoluteLayout.SetLayoutBounds (al1, new Rectangle (0, 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.BotTopButtonContainer), 1));
			AbsoluteLayout.SetLayoutFlags (al1, AbsoluteLayoutFlags.HeightProportional);
			alb.Children.Add (al1);	

			alBotBarMapHome = new AbsoluteLayout ()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			alBotBarMapHome.GestureRecognizers.Add (tapBarEvent);

			// The inactive and active map images share one centre point; keeping both in fields
			// lets other code show one and hide the other.
			imgBotBarMap = new IconImage (DeviceExtensions.OnPlatform ("tbiKarte.png", "tbiKarte.png", "Assets/tbiKarte.png"), FontAwesome.FAMap, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularBottomBar, TapImageType.MapButton);
			imgBotBarMap.AltText = AppResourceTexts.sprshowmap;
			AbsoluteLayout.SetLayoutBounds (imgBotBarMap, new Rectangle (0.5, 0.5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (imgBotBarMap, AbsoluteLayoutFlags.PositionProportional);
			alBotBarMapHome.Children.Add (imgBotBarMap);

			imgBotBarMapActive = new IconImage (DeviceExtensions.OnPlatform ("tbiKarteAktiv.png", "tbiKarteAktiv.png", "Assets/tbiKarteAktiv.png"), FontAwesome.FAMap, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeSolidBottomBar, TapImageType.MapButton);
			imgBotBarMapActive.AltText = AppResourceTexts.sprclosemap;
			AbsoluteLayout.SetLayoutBounds (imgBotBarMapActive, new Rectangle (0.5, 0.5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (imgBotBarMapActive, AbsoluteLayoutFlags.PositionProportional);
			alBotBarMapHome.Children.Add (imgBotBarMapActive);

			// True below IfVersionId 300, on WPF, and on kiosk builds not run as Gem2GoSOLNOREN or
			// its Shell variant. With IfVersionId at least 300 off WPF, it is false exactly when a
			// container is added at X 0.75 below, so slots spread as 0, 0.25, 0.5, 0.75, 1 instead
			// of 0, 0.33, 0.66, 1.
			bool threeButtonLayout = Gem2GoHttpConnection.IfVersionId < 300 || Device.RuntimePlatform == "WPF"
				|| (App.KioskGnr > 0 && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNOREN && App.ApplicationRunAs != App.AppRunAs.Gem2GoSOLNORENShell);

			// With XProportional the child's x is (parentWidth - childWidth) * X; a 400-wide bar
			// and 60-wide container give 85 at 0.25 and 112.2 at 0.33.
			AbsoluteLayout.SetLayoutBounds (alBotBarMapHome, new Rectangle (threeButtonLayout ? 0.33 : 0.25, 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.BotTopButtonContainer), 1));
			AbsoluteLayout.SetLayoutFlags (alBotBarMapHome, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.HeightProportional);

			alb.Children.Add (alBotBarMapHome);

			// The home image joins the map slot, at the same centre point, only in the Gem2Go and
			// Gem2GoSOLNOREN modes and their Shell variants.
			if (App.ApplicationRunAs == App.AppRunAs.Gem2Go || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Shell || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)  
			{
				imgBotBarHome = new IconImage (DeviceExtensions.OnPlatform ("tbiHome.png", "tbiHome.png", "Assets/tbiHome.png"), FontAwesome.FAHome, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularBottomBar, TapImageType.HomeButton);
				imgBotBarHome.AltText = AppResourceTexts.sprshowstartseite;
				AbsoluteLayout.SetLayoutBounds (imgBotBarHome, new Rectangle (0.5, 0.5, -1, -1));
				AbsoluteLayout.SetLayoutFlags (imgBotBarHome, AbsoluteLayoutFlags.PositionProportional);
				alBotBarMapHome.Children.Add (imgBotBarHome);
			}

			alBotBarSearchNotifications = new AbsoluteLayout ()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			alBotBarSearchNotifications.GestureRecognizers.Add (tapBarEvent);

			imgBotBarSearch = new IconImage (DeviceExtensions.OnPlatform ("tbiLupe.png", "tbiLupe.png", "Assets/tbiLupe.png"), FontAwesome.FASearch, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularBottomBar, TapImageType.SearchButton);
			imgBotBarSearch.AltText = AppResourceTexts.sprshowsearch;

			AbsoluteLayout.SetLayoutBounds (imgBotBarSearch, new Rectangle (0.5, 0.5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (imgBotBarSearch, AbsoluteLayoutFlags.PositionProportional);
			alBotBarSearchNotifications.Children.Add (imgBotBarSearch);

			imgBotBarSearchActive = new IconImage (DeviceExtensions.OnPlatform ("tbiLupeAktiv.png", "tbiLupeAktiv.png", "Assets/tbiLupeAktiv.png"), FontAwesome.FASearchMinus, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeSolidBottomBar, TapImageType.SearchButton);
			imgBotBarSearchActive.AltText = AppResourceTexts.sprclosesearch;
			AbsoluteLayout.SetLayoutBounds (imgBotBarSearchActive, new Rectangle (0.5, 0.5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (imgBotBarSearchActive, AbsoluteLayoutFlags.PositionProportional);
			alBotBarSearchNotifications.Children.Add (imgBotBarSearchActive);

			// Same slot rule as the map container: 0.66 in the three-button spread, 0.5 otherwise.
			AbsoluteLayout.SetLayoutBounds (alBotBarSearchNotifications, new Rectangle (threeButtonLayout ? 0.66 : 0.5, 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.BotTopButtonContainer), 1));
			AbsoluteLayout.SetLayoutFlags (alBotBarSearchNotifications, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.HeightProportional);

			alb.Children.Add (alBotBarSearchNotifications);

			// TalroNo, TVBRalsaZa and KioskMode builds get no reminder button; its slot then holds
			// only the two search images.
			if (App.ApplicationRunAs != App.AppRunAs.TalroNo && App.ApplicationRunAs != App.AppRunAs.IxraLio && App.ApplicationRunAs != App.AppRunAs.KioskMode) 
			{
				// Stacked on the same centre as the two search images, so all three lie inside one
				// tappable container.
				imgBotBarNotification = new IconImage (DeviceExtensions.OnPlatform ("tbiReminder.png", "tbiReminder.png", "Assets/tbiReminder.png"), FontAwesome.FABell, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularBottomBar, TapImageType.NotificationButton);
				imgBotBarNotification.AltText = AppResourceTexts.sprshowerinnerung;

				AbsoluteLayout.SetLayoutBounds (imgBotBarNotification, new Rectangle (0.5, 0.5, -1, -1));
				AbsoluteLayout.SetLayoutFlags (imgBotBarNotification, AbsoluteLayoutFlags.PositionProportional);

				alBotBarSearchNotifications.Children.Add (imgBotBarNotification);
			}

			// feature nachrichtencenter
			if (Device.RuntimePlatform != "WPF" && Gem2GoHttpConnection.IfVersionId>=300 && App.KioskGnr == 0)
			{
				// This slot exists only off WPF, with IfVersionId at least 300 and no kiosk
				// number.
				var albNot = new AbsoluteLayout ()
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
				};

				albNot.GestureRecognizers.Add (tapBarEvent);

				imgBotBarNotificationCenter = new IconImage (DeviceExtensions.OnPlatform ("tbiNotification.png", "tbiNotification.png", "Assets/tbiNotification.png"), FontAwesome.FAEnvelope, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularBottomBar, TapImageType.NotificationCenter);
				imgBotBarNotificationCenter.AltText = AppResourceTexts.sprshownachrichtencenter;

				AbsoluteLayout.SetLayoutBounds (imgBotBarNotificationCenter, new Rectangle (0.5, 0.5, -1, -1));
				AbsoluteLayout.SetLayoutFlags (imgBotBarNotificationCenter, AbsoluteLayoutFlags.PositionProportional);
				albNot.Children.Add (imgBotBarNotificationCenter);

				imgBotBarNotificationCenter.IsVisible = false; // first show in thread server connect

				alBadge = new AbsoluteLayout ();

				// setLayoutImage runs on the circle before the label reads its HeightRequest and
				// WidthRequest, so the label takes the circle's set size.
				CircledImage balkreis = new CircledImage () {
					FillColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BadgeColor),
				};
				LayoutSettings.setLayoutImage (balkreis, LayoutSettings.LayoutImage.BadgeIcon);
				AbsoluteLayout.SetLayoutBounds (balkreis, new Rectangle (0.5,0.5,-1,-1));
				AbsoluteLayout.SetLayoutFlags (balkreis, AbsoluteLayoutFlags.PositionProportional);

				// Font size scales with container width against a 640 base: a width of 1280 gives
				// 1280 / 640 * 21 * 0.875 = 36.75.
				lblBadge = new BadgeLabel () {
					TextColor = Color.White,
					CustomFont = TextLabel.FontStyle.OpenSansBold,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					CustomFontSize = LayoutSettings.appContainerWidth / 640 * 21 * 0.875,
					HeightRequest = balkreis.HeightRequest,
					WidthRequest = balkreis.WidthRequest,
				};
				// When the badge value rises while the last view container shows a
				// nachrichtencenterView, the Nachrichtencenter view is switched to again; in any
				// other view nothing happens. Last() throws on an empty viewContainers.
				lblBadge.ValueRaisedChanged += delegate {
					if (viewContainers.Last () != null && viewContainers.Last ().Content != null) {
						if (viewContainers.Last ().Content is nachrichtencenterView) {
							MainPage_SwitchContent (this, new LoadContentEventArgs {
								Target = LoadContentEventArgs.SwitchTarget.GenericView,
								TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Nachrichtencenter });
						}
					}
				};

				AbsoluteLayout.SetLayoutBounds (lblBadge, new Rectangle (0.5,0.5,-1,-1));
				AbsoluteLayout.SetLayoutFlags (lblBadge, AbsoluteLayoutFlags.PositionProportional);

				// X 1 with PositionProportional pins the badge to the right edge of the slot,
				// beside the centred envelope image.
				AbsoluteLayout.SetLayoutBounds (alBadge, new Rectangle (1,0.5,-1,-1));
				AbsoluteLayout.SetLayoutFlags (alBadge, AbsoluteLayoutFlags.PositionProportional);

				alBadge.Children.Add (balkreis);
				alBadge.Children.Add (lblBadge);

				// The badge starts hidden.
				alBadge.IsVisible = false;

				albNot.Children.Add (alBadge);

				// Width is absolute: 5% of appContainerHeight plus 1.7 badge widths. For example,
				// a height of 800 and a badge 20 wide give 40 + 34 = 74.
				AbsoluteLayout.SetLayoutBounds (albNot, new Rectangle (0.75, 0, LayoutSettings.appContainerHeight*0.05 + balkreis.WidthRequest*1.7, 1));
				AbsoluteLayout.SetLayoutFlags (albNot, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.HeightProportional);
				// Mindestbreite ist nicht zu schaffen vom layoutsettings, weil logo noch nicht breite gesetzt ist 
				alb.Children.Add (albNot);
			}
			else if (App.KioskGnr > 0) 
			{
				// Among kiosk builds, only the Gem2GoSOLNOREN modes get a language-switch slot at
				// X 0.75; other kiosk builds leave it empty.
				if (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN || App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell) 
				{
					AbsoluteLayout albLng = new AbsoluteLayout () {
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					albLng.GestureRecognizers.Add (tapBarEvent);

					imgBotBarSwitchLang = new TaggedImage () {
						Source = ImageSource.FromFile (DeviceExtensions.OnPlatform ("tbilangswitch.png", "tbilangswitch.png", "Assets/tbilangswitch.png")),
						Tag = TapImageType.SwitchLanguage,
					};
					LayoutSettings.setLayoutImage (imgBotBarSwitchLang, LayoutSettings.LayoutImage.TopBotBarImage);
					AbsoluteLayout.SetLayoutBounds (imgBotBarSwitchLang, new Rectangle (0.5, 0.5, -1, -1));
					AbsoluteLayout.SetLayoutFlags (imgBotBarSwitchLang, AbsoluteLayoutFlags.PositionProportional);
					imgBotBarSwitchLang.AltText = AppResourceTexts.sprlangchange;
					albLng.Children.Add (imgBotBarSwitchLang);

					// The slot width comes from the WidthRequest that setLayoutImage set above, so
					// that call must stay before this line.
					AbsoluteLayout.SetLayoutBounds (albLng, new Rectangle (0.75, 0, imgBotBarSwitchLang.WidthRequest, 1));
					AbsoluteLayout.SetLayoutFlags (albLng, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.HeightProportional);

					alb.Children.Add (albLng);
				}
			}

			// al1 is reused for the right-hand menu slot; the left container is already a child of
			// alb and stays in the bar.
			al1 = new AbsoluteLayout ()
			{
				Padding = new Thickness (0, 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingRight), 0),

			};
			al1.GestureRecognizers.Add (tapBarEvent);

			// Both menu images use the same file and icon and differ only in AltText, so switching
			// between them changes only the accessible label.
			imgMenu = new IconImage (DeviceExtensions.OnPlatform ("tbiMenu.png", "tbiMenu.png", "Assets/tbiMenu.png"), FontAwesome.FABars, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularBottomBar, TapImageType.MenuButton);
			imgMenu.AltText = AppResourceTexts.sprshowmenu;
			AbsoluteLayout.SetLayoutBounds (imgMenu, new Rectangle (1, 0.5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (imgMenu, AbsoluteLayoutFlags.PositionProportional);
			al1.Children.Add (imgMenu);

			imgMenuActive = new IconImage (DeviceExtensions.OnPlatform ("tbiMenu.png", "tbiMenu.png", "Assets/tbiMenu.png"), FontAwesome.FABars, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularBottomBar, TapImageType.MenuButton);
			imgMenuActive.AltText = AppResourceTexts.sprclosemenu;
			AbsoluteLayout.SetLayoutBounds (imgMenuActive, new Rectangle (1, 0.5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (imgMenuActive, AbsoluteLayoutFlags.PositionProportional);
			al1.Children.Add (imgMenuActive);

			// X 1 gives (parentWidth - childWidth) * 1, so the container touches the right edge,
			// and the right padding keeps the icon off the border.
			AbsoluteLayout.SetLayoutBounds (al1, new Rectangle (1, 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.BotTopButtonContainer), 1));
			AbsoluteLayout.SetLayoutFlags (al1, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.HeightProportional);

			alb.Children.Add (al1);

			return alb;
		}

		/// <summary>
		/// Shows an OK-only note with the beacon-scanner text and does nothing with the dialog's
		/// result.
		/// </summary>
		private void showBeaconScannerNote()
		{
			App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, AppResourceTexts.lblBeaconScannerDisable, App.MessageBoxButtons.Ok); 	
		}

	}
}
