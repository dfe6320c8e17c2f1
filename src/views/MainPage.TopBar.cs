/*
 * Builds the main page's top bar as a white stack holding an absolute-layout row and a separator
 * line beneath it. The row has a padded back-button container at the left edge and a centred
 * title. For MenuBar it also has a settings container at the right edge with two overlapping cog
 * icons. Both button containers get the same tapBarEvent recognizer. For bar types other than
 * MenuBar and IndivBar, the title is bound to instanceConfig's HeaderTitle, so it follows that
 * property.
 */
using System;
using Xamarin.Forms;
using System.ComponentModel;
using gem2go.data.sql;

namespace Gem2Go.views
{
	public partial class MainPage : ContentPage
	{
		/// <summary>
		/// Builds the top bar: back button at the left, title centred, and a settings button at the
		/// right only for MenuBar. Assigns HeaderTitle or imgSetting and imgSettingActive
		/// as a side effect, depending on barType.
		/// </summary>
		View getTopBar (TopBarType barType, string headerText = null)
		{
			var container = new AbsoluteLayout () {
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var iconBackButton = new IconImage (DeviceExtensions.OnPlatform<string> ("iconBackWhite.png", "iconBackWhite.png", "Assets/iconBackWhite.png"), FontAwesome.FALongArrowLeft, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeRegularBackButton, TapImageType.BackButton);
			// x is absolute 0 and y is proportional .5, so the icon sits at the left and is
			// centred vertically; -1 width and height let it size itself.
			AbsoluteLayout.SetLayoutBounds (iconBackButton, new Rectangle (0, .5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (iconBackButton, AbsoluteLayoutFlags.YProportional);
			iconBackButton.AltText = AppResourceTexts.sprback;

			var containerBackButton = new AbsoluteLayout () {
				Padding = new Thickness (LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, 0, 0)
			};
			// The container has a fixed width from BotTopButtonContainer and a proportional height
			// of 1, so the tap area covers the full bar height, not only the icon.
			AbsoluteLayout.SetLayoutBounds (containerBackButton, new Rectangle (0, 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.BotTopButtonContainer), 1));
			AbsoluteLayout.SetLayoutFlags (containerBackButton, AbsoluteLayoutFlags.HeightProportional);
			containerBackButton.Children.Add (iconBackButton);

			// The same tapBarEvent instance is also added to the settings container further down.
			containerBackButton.GestureRecognizers.Add (tapBarEvent);

			var labelLayouType = new StackLayout () {
				Orientation = StackOrientation.Horizontal
			};

			if (barType == TopBarType.MenuBar || barType == TopBarType.IndivBar) {
				var label = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelInstanceHeader);
				label.VerticalOptions = LayoutOptions.Center;
				// A custom header text is used only for IndivBar and only when it is non-empty;
				// otherwise, and always for MenuBar, the menu text is shown.
				label.Text = barType == TopBarType.IndivBar && !String.IsNullOrEmpty(headerText) ? headerText : AppResourceTexts.lblMenu;
				label.AltText = label.Text;
				
				labelLayouType.Children.Add (label);
			}else {
				// HeaderTitle is reassigned only in this branch; MenuBar and IndivBar bars leave
				// the field as it was.
				HeaderTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelInstanceHeader);
				HeaderTitle.VerticalOptions = LayoutOptions.Center;
				HeaderTitle.AutoSizeLengthDependent = true;
				HeaderTitle.BindingContext = instanceConfig;
				// The Text value is copied into AltText, so the accessibility text follows the
				// bound title. The handler is attached before SetBinding, so the first value the
				// binding writes is copied as well.
				HeaderTitle.PropertyChanged += (object sender, PropertyChangedEventArgs ev) => {
					if (ev.PropertyName == Label.TextProperty.PropertyName) {
						HeaderTitle.AltText = HeaderTitle.Text;
					}
				};
				HeaderTitle.SetBinding (Label.TextProperty, "HeaderTitle");
				labelLayouType.Children.Add (HeaderTitle);
			}
			// The proportional position (.5, .5) centres the label stack both ways, whatever the
			// back and settings containers occupy.
			AbsoluteLayout.SetLayoutBounds (labelLayouType, new Rectangle (.5, .5, -1, -1));
			AbsoluteLayout.SetLayoutFlags (labelLayouType, AbsoluteLayoutFlags.PositionProportional);

			container.Children.Add (containerBackButton);
			container.Children.Add (labelLayouType);

			if (barType == TopBarType.MenuBar) {
				var containerSettingsButton = new AbsoluteLayout () {
					Padding = new Thickness (0, 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingRight), 0)
				};
				// A proportional x of 1 puts this fixed-width, full-height container flush against
				// the right edge.
				AbsoluteLayout.SetLayoutBounds (containerSettingsButton, new Rectangle (1, 0, LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.BotTopButtonContainer), 1));
				AbsoluteLayout.SetLayoutFlags (containerSettingsButton, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.HeightProportional);

				imgSetting = new IconImage (DeviceExtensions.OnPlatform<string> ("iconSettings.png", "iconSettings.png", "Assets/iconSettings.png"), FontAwesome.FACog, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightSettingIcon, TapImageType.SettingsButton);
				AbsoluteLayout.SetLayoutBounds (imgSetting, new Rectangle (1, .5, -1, -1));
				AbsoluteLayout.SetLayoutFlags (imgSetting, AbsoluteLayoutFlags.PositionProportional);
				imgSetting.AltText = AppResourceTexts.spropensettings;


				// This icon uses the same bounds as imgSetting, so the two are stacked on top of
				// each other. Both are added here, and nothing in this method hides either one.
				imgSettingActive = new IconImage (DeviceExtensions.OnPlatform<string> ("iconSettingsActive.png", "iconSettingsActive.png", "Assets/iconSettingsActive.png"), FontAwesome.FACog, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightSettingIconAktiv, TapImageType.SettingsButton);
				AbsoluteLayout.SetLayoutBounds (imgSettingActive, new Rectangle (1, .5, -1, -1));
				AbsoluteLayout.SetLayoutFlags (imgSettingActive, AbsoluteLayoutFlags.PositionProportional);
				imgSettingActive.AltText = AppResourceTexts.sprclosesettings;
				containerSettingsButton.Children.Add (imgSetting);
				containerSettingsButton.Children.Add (imgSettingActive);
				containerSettingsButton.GestureRecognizers.Add (tapBarEvent);

				container.Children.Add (containerSettingsButton);
			}
			var containerStack = new StackLayout () {
				BackgroundColor = Color.White,
				Spacing = 0,
			};

			containerStack.Children.Add (container);
			// The separator line sits under the bar row.
			containerStack.Children.Add (LayoutSettings.getLayoutLine ());
			return containerStack;
		}
	}
}
