/*
 * Builds a full-screen rating prompt over the main page and supplies the item template for a
 * settings-style list. showRatingOverlay assembles a dimmed grid with the app or rating image, a
 * white card with texts, stars, a store button and a "later" label, stores the root in
 * overlayRating, and inserts it into the page's AbsoluteLayout just below busyIndicator;
 * closeRatingOverlay removes that stored view and clears the field. The two exits write different
 * settings: "later" stores a date five days ahead under end_of_ratingdate, while the button turns
 * off showRatingDialog and calls App.RateApp. getSettingsListItemTemplate returns a DataTemplate
 * whose cells bind "Title" plus either "Image" or "FontAweSomeImage"/"CustomFont", depending on
 * App.ApplicationRunAs.
 */
using System;
using static Gem2Go.TerminFilter;
using ZXing.Mobile;
using Xamarin.Forms;
using Gem2Go;
using System.Collections.Generic;
using gem2go.data;
using gem2go.data.sql;
using Gem2Go.views;
using System.ComponentModel;

namespace Gem2Go.views
{
    public partial class MainPage : ContentPage
    {
        private void showRatingOverlay()
        {
            // The display is tracked before any view is built, so it is recorded even if building
            // the layout fails later.
            piwikTracker.trackAction(null, "Bewertung Overlay", null);
            // Assigning the field replaces any earlier reference, so closeRatingOverlay can only
            // remove the overlay most recently shown by this method.
            overlayRating = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            overlayRating.Spacing = 0;

            // This recognizer is attached to lblRatingLater further down. A tap postpones the
            // prompt by writing now plus five days under end_of_ratingdate for setting id 0,
            // leaves showRatingDialog untouched, and then closes the overlay.
            var tgrRating = new TapGestureRecognizer();
            tgrRating.Tapped += (s, e) => {
                SqlDatabase.setSetting(0, userSetting.SettingType.end_of_ratingdate,
                           DateTime.Now.AddDays(5));
                closeRatingOverlay();
            };

            // Outer layout of four rows: rows 0 and 3 are star-sized tinted fillers, row 1 holds
            // the image strip and row 2 the white card. The two star rows split the leftover
            // height equally, which centres the content vertically; for example, with 800 units of
            // height and 500 taken by the auto rows, each filler gets 150.
            Grid darktintratingoverlay = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
                RowDefinitions = {
                    new RowDefinition {
                        Height = GridLength.Star
                    },
                    new RowDefinition {
                        Height = GridLength.Auto
                    },
                    new RowDefinition {
                        Height = GridLength.Auto
                    },
                    new RowDefinition {
                        Height = GridLength.Star
                    }
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Black at 0.8 opacity dims the page beneath. The grid itself is transparent, so only
            // these filler rows do the dimming.
            StackLayout darktintratingoverlaytop = new StackLayout
            {
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0.8,
                Spacing = 0
            };
            darktintratingoverlay.Children.Add(darktintratingoverlaytop, 0, 0);

            // Wrapper that places the white card in row 2 of the outer grid.
            StackLayout darktintratingoverlaymain = new StackLayout
            {
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };

            // Card grid: row 1 (star) holds the texts, row 2 the store button and row 3 the
            // "later" label. Rows 0 and 4 receive no children. Padding comes from the shared
            // content and detail spacing values.
            Grid ratingOverlayGrid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(
                  LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                  LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                  LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                  LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)
                ),
                ColumnDefinitions = {
                    new ColumnDefinition {
                        Width =
                        new GridLength(1, GridUnitType.Star)
                    }
                },
                RowDefinitions = {
                    new RowDefinition {
                        Height = GridLength.Auto
                    },
                    new RowDefinition {
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                    new RowDefinition {
                        Height = GridLength.Auto
                    },
                    new RowDefinition {
                        Height = GridLength.Auto
                    },
                    new RowDefinition {
                        Height = GridLength.Auto
                    }
                },
                RowSpacing = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            darktintratingoverlaymain.Children.Add(ratingOverlayGrid);
            darktintratingoverlay.Children.Add(darktintratingoverlaymain, 0, 2);
            StackLayout darktintoverlaybottom = new StackLayout
            {
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0.8,
                Spacing = 0
            };
            darktintratingoverlay.Children.Add(darktintoverlaybottom, 0, 3);
            overlayRating.Children.Add(darktintratingoverlay);

            StackLayout ratingOverlayTopStack = new StackLayout
            {
                Spacing = 0
            };
           
            TaggedImage ratingOverlayIcon = new TaggedImage();
          
            //Logo
            switch (App.ApplicationRunAs)
            {
                case App.AppRunAs.Gem2GoSOLNOREN:
                    {
                        // SOLNOREN shows a dedicated rating image instead of the app icon.
                        ratingOverlayIcon.Source = ImageSource.FromFile(DeviceExtensions.OnPlatform("rating.png",
                          "rating.png", "Assets/rating.png"));
                        ratingOverlayIcon.HorizontalOptions = LayoutOptions.FillAndExpand;
                        ratingOverlayIcon.VerticalOptions = LayoutOptions.FillAndExpand;
                        // For SOLNOREN the image is half the container height. AspectFill may crop it
                        // to fill that area.
                        ratingOverlayIcon.HeightRequest = LayoutSettings.appContainerHeight / 2;
                        ratingOverlayIcon.Aspect = Aspect.AspectFill;
                    };
                    break;
                default:
                    {
                        // Every other variant shows the app icon at its natural size, centred,
                        // with 10 units of top padding on its strip.
                        ratingOverlayIcon.Source = ImageSource.FromFile(DeviceExtensions.OnPlatform("Icon.png",
                          "icon.png", "Assets/icon.png"));
                        ratingOverlayIcon.HorizontalOptions = LayoutOptions.Center;
                        ratingOverlayIcon.VerticalOptions = LayoutOptions.Center;
                        ratingOverlayTopStack.Padding = new Thickness(0, 10, 0, 0);
                    }
                    break;
            }
            ratingOverlayTopStack.VerticalOptions = LayoutOptions.Center;
            ratingOverlayTopStack.BackgroundColor = Color.White;
            ratingOverlayTopStack.Children.Add(ratingOverlayIcon);

            // The image strip sits in row 1 of the outer grid, not inside the card. Its white
            // background makes it join the card directly below it in row 2.
            darktintratingoverlay.Children.Add(ratingOverlayTopStack, 0, 1);
            TextLabel lblRatingHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelRatingHeader);
            lblRatingHeader.HorizontalOptions = LayoutOptions.Center;
            lblRatingHeader.HorizontalTextAlignment = TextAlignment.Center;
            // The app title is inserted into the header resource text through String.Format, and
            // the whole result is uppercased.
            lblRatingHeader.Text = String.Format(AppResourceTexts.lblRatingHeader, AppResourceTexts.appTitle).ToUpper();

            TextLabel lblRatingText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelRatingText);
            lblRatingText.HorizontalOptions = LayoutOptions.Center;
            lblRatingText.HorizontalTextAlignment = TextAlignment.Center;
            lblRatingText.Text = AppResourceTexts.lblRatingText;

            TextLabel lblRatingStars = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelRatingSolidStar);
            // Five Font Awesome star glyphs in a fixed amber colour. They are only decoration and
            // have no tap handling.
            lblRatingStars.TextColor = Color.FromRgb(255, 195, 0);
            lblRatingStars.Text = FontAwesome.FAStar + FontAwesome.FAStar + FontAwesome.FAStar + FontAwesome.FAStar + FontAwesome.FAStar;
            lblRatingStars.HorizontalOptions = LayoutOptions.Center;

            StackLayout stlRatingOverlaybots = new StackLayout();
            stlRatingOverlaybots.Spacing = 15;
            stlRatingOverlaybots.Children.Add(lblRatingHeader);
            stlRatingOverlaybots.Children.Add(lblRatingText);
            stlRatingOverlaybots.Children.Add(lblRatingStars);
            ratingOverlayGrid.Children.Add(stlRatingOverlaybots, 0, 1);

            // The font size scales with the container width: a width of 640 gives 30 and a width
            // of 1280 gives 60.
            FilterButton btnRatingAppRating = new FilterButton(AppResourceTexts.lblRatingBewerten, 0, false)
            {
                CornerRadius = 15,
                BorderColor = Color.Gray,
                BackgroundColor = Color.FromRgb(111, 111, 111),
                TextColor = Color.White,
                FontSize = LayoutSettings.appContainerWidth / 640 * 30,
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(50, 15, 50, 15)
            };
            // Only Android gets CenterAndExpand; the other platforms keep the button's default
            // horizontal options.
            if (Device.RuntimePlatform == "Android")
            {
                btnRatingAppRating.HorizontalOptions = LayoutOptions.CenterAndExpand;
            }
            // The button's width request is half the container width.
            btnRatingAppRating.WidthRequest = LayoutSettings.appContainerWidth / 2;
            btnRatingAppRating.Text = AppResourceTexts.lblRatingBewerten;

            // Taking the store route ends the prompt for good by setting showRatingDialog to
            // false. RateApp is invoked through a null-conditional, so when it is unset no store
            // opens, but the setting is still written and the overlay still closes.
            btnRatingAppRating.Clicked += (s, e) =>
            {
                piwikTracker.trackAction(null, "Bewertung Weiterleitung zum Store", null);
                SqlDatabase.setSetting(0, userSetting.SettingType.showRatingDialog, false);
                //Open store
                App.RateApp?.Invoke();
                closeRatingOverlay();
            };

            ratingOverlayGrid.Children.Add(btnRatingAppRating, 0, 2);

            // The bold detail label style, tinted the same grey as the button background, makes
            // this read as the secondary choice.
            TextLabel lblRatingLater = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
            lblRatingLater.HorizontalOptions = LayoutOptions.Center;
            lblRatingLater.HorizontalTextAlignment = TextAlignment.Center;
            lblRatingLater.TextColor = Color.FromRgb(111, 111, 111);
            lblRatingLater.Text = AppResourceTexts.lblRatingLater;
            lblRatingLater.GestureRecognizers.Add(tgrRating);
            ratingOverlayGrid.Children.Add(lblRatingLater, 0, 3);

            // Position (0,0) is absolute while width and height are proportional, so the overlay
            // covers the whole page. It is then inserted at busyIndicator's current index, which
            // places it beneath the busy indicator in drawing order.
            AbsoluteLayout.SetLayoutBounds(overlayRating, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(overlayRating, AbsoluteLayoutFlags.SizeProportional);

            ((AbsoluteLayout)this.Content).Children.Insert(((AbsoluteLayout)this.Content).Children.IndexOf(busyIndicator), overlayRating);
        }

        /// <summary>
        /// The null check lets this run when no overlay is shown; in that case it only leaves the
        /// field null.
        /// </summary>
        private void closeRatingOverlay()
        {
            if (overlayRating != null)
            {
                ((AbsoluteLayout)this.Content).Children.Remove(overlayRating);
            }
            overlayRating = null;
        }

        /// <summary>
        /// The factory lambda runs once per cell the list creates. Column 0 has the fixed ListImage
        /// width and column 1 takes the rest. Row 0 holds the content and row 1, with a height of
        /// 1, holds the separator line.
        /// </summary>
        private DataTemplate getSettingsListItemTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid grdListItem = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) },
                        new ColumnDefinition { }
                    },
                    Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                    0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0),
                    RowDefinitions =
                    {
                        new RowDefinition { },
                        new RowDefinition { Height = 1 }
                    }
                };
                // The title label is created before the branch because both branches subscribe to
                // its PropertyChanged to keep the image's alt text in step.
                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                AbsoluteLayout alImgContainer = new AbsoluteLayout();

                // Both SOLNOREN variants show a bound image from "Image". All other variants show a
                // Font Awesome glyph bound from "FontAweSomeImage", with its font from
                // "CustomFont".
                if (App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNOREN ||
                    App.ApplicationRunAs == App.AppRunAs.Gem2GoSOLNORENShell)
                {
                    TaggedImage imgCircle = new TaggedImage();
                    LayoutSettings.setLayoutImage(imgCircle, LayoutSettings.LayoutImage.ListImage);
                    imgCircle.SetBinding(Image.SourceProperty, "Image");
                    AbsoluteLayout.SetLayoutBounds(imgCircle, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(imgCircle, AbsoluteLayoutFlags.PositionProportional);
                    alImgContainer.Children.Add(imgCircle);

                    // Each time the bound title text changes, the image's alt text is rebuilt as
                    // sprbildfor, a space, and the title.
                    lblTitle.PropertyChanged += delegate (object sender, PropertyChangedEventArgs ev)
                    {
                        if (ev.PropertyName == TextLabel.TextProperty.PropertyName)
                            imgCircle.AltText =
                                AppResourceTexts.sprbildfor + " " + lblTitle.Text;
                    };
                }
                else
                {
                    // The icon is a text label: the glyph comes from "FontAweSomeImage" and its
                    // font from "CustomFont" on the bound item.
                    FontAwesomeIconTextLabel img = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightSettings);
                    img.SetBinding(TextLabel.CustomFontProperty, "CustomFont");
                    img.SetBinding(TextLabel.TextProperty, "FontAweSomeImage");
                    AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.PositionProportional);
                    alImgContainer.Children.Add(img);

                    // Same alt-text sync as the SOLNOREN branch, applied to the glyph label.
                    lblTitle.PropertyChanged += delegate (object sender, PropertyChangedEventArgs ev)
                    {
                        if (ev.PropertyName == TextLabel.TextProperty.PropertyName)
                            img.AltText =
                                AppResourceTexts.sprbildfor + " " + lblTitle.Text;
                    };
                }

                grdListItem.Children.Add(alImgContainer, 0, 0);

                // The binding is set after the PropertyChanged handlers are subscribed, so the
                // first bound title already updates the alt text.
                lblTitle.SetBinding(TextLabel.TextProperty, "Title");
                lblTitle.VerticalOptions = LayoutOptions.CenterAndExpand;
                // Only the third platform slot carries an action, which resets the title font to
                // Default; on the other slots nothing changes.
                DeviceExtensions.OnPlatform(
                  null,
                  null,
                  () => { lblTitle.CustomFont = TextLabel.FontStyle.Default; },
                  null
                );
                grdListItem.Children.Add(lblTitle, 1, 0);

                // A 1-unit black line forms the separator. It is placed in row 1 and spans both
                // columns, so it runs under both the icon and the title.
                BoxView lineView = new BoxView
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Black
                };
                grdListItem.Children.Add(lineView, 0, 1);
                Grid.SetColumnSpan(lineView, 2);

                // A new ViewCell wraps the grid each time the template is instantiated.
                return new ViewCell { View = grdListItem };
            });
        }
    }
}
