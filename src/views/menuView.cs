/*
 * Builds the top of a municipality's tile page: a white stack with no spacing that holds a
 * fixed-height top bar and a line under it. The bar is an absolute layout with the back image at
 * its left edge and the title centered. Tapping the image raises OnGoBack, and showPageByItem
 * raises OnSwitchContent with a tile. Both navigations are therefore handed to the ViewContainer
 * events rather than done here.
 */
using System;
using Xamarin.Forms;
using gem2go.data.sql;

namespace Gem2Go.views
{
    /// <summary>
    /// A municipality's tile page: a top bar with a back button (leftTopButton) and the
    /// municipality's title; showPageByItem opens the page of a tile through SwitchContent.
    /// </summary>
    public class menuView : ViewContainer
    {
        public TaggedImage leftTopButton;

        public menuView(gemeindeKonfig config)
        {
            leftTopButton = new TaggedImage
            {
                Source = ImageSource.FromFile(DeviceExtensions.OnPlatform<string>("iconBackWhite.png", "iconBackWhite.png", "Assets/iconBackWhite.png")),
                AltText = AppResourceTexts.sprback
            };
            LayoutSettings.setLayoutImage(leftTopButton, LayoutSettings.LayoutImage.TopBotBarImage);
            TapGestureRecognizer tapBack = new TapGestureRecognizer();
            // The tap's event args are passed on unchanged to OnGoBack.
            tapBack.Tapped += (s, e) => OnGoBack(e);
            leftTopButton.GestureRecognizers.Add(tapBack);
            // Only Y is proportional, so x 0 is an absolute left edge and y .5 centers the button
            // vertically. Width and height of -1 let it keep its own size, and the bar's left
            // padding keeps it off the screen edge.
            AbsoluteLayout.SetLayoutBounds(leftTopButton, new Rectangle(0, .5, -1, -1));
            AbsoluteLayout.SetLayoutFlags(leftTopButton, AbsoluteLayoutFlags.YProportional);

            TextLabel title = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelInstanceHeader);
            // A null config gives a null title, so the bar shows only the back button.
            title.Text = config != null ? config.HeaderTitle : null;
            // Both coordinates are proportional, so the title is centered in the whole bar
            // regardless of the button's width.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(.5, .5, -1, -1));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout topBar = new AbsoluteLayout
            {
                HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.TopBottomBar),
                Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, 0, 0),
                Children = { leftTopButton, title }
            };

            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0,
                Children = { topBar, LayoutSettings.getLayoutLine() }
            };
        }

        /// <summary>
        /// Opens the page of tile mi, as a tap on it in the menu does.
        /// </summary>
        public void showPageByItem(menuItem mi)
        {
            // mi is dereferenced, so a null tile throws here. Its KachelFunktion picks what the
            // generic view loads, and the tile itself goes along as the source data.
            OnSwitchContent(this, new LoadContentEventArgs
            {
                Target = LoadContentEventArgs.SwitchTarget.GenericView,
                TargetFunktion = mi.KachelFunktion,
                SourceItemData = mi
            });
        }
    }
}
