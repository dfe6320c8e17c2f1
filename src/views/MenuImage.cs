/*
 * Builds a square menu tile: an absolute layout sized from the menu-image layout width, holding
 * one cached image centered at 71% of that width, with its URL requested at that pixel size.
 * Border and fill colors are bindable properties, set last in the constructor.
 */
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class MenuImage : AbsoluteLayout
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CircledImage), default(Xamarin.Forms.Color));
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(CircledImage), default(Xamarin.Forms.Color));

        private Color borderColor { get; set; }
        private Color fillColor { get; set; }
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }

        public MenuImage(string url, Color borderColor, Color fillColor, string AltText)
        {
            var r = new ImageSourceValueConverter();
            var i = new CachedImage(false, true);

            var width = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.MenuImage);
            // The cast truncates toward zero, so a width of 140 gives an image of (int)99.4 = 99.
            var imgWidth = (int)(width * 0.71);

            WidthRequest = width;
            HeightRequest = width;

            i.WidthRequest = imgWidth;
            i.HeightRequest = imgWidth;
            // The size is read back from the requests just set, so the fetched image matches the
            // displayed size.
            i.UrlSource = r.getResizedImageUrl(url, (int)i.WidthRequest, (int)i.HeightRequest, true);

            AbsoluteLayout.SetLayoutBounds(i, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            // Only position is proportional, so 0.5, 0.5 centers the image while its size stays
            // AutoSize.
            AbsoluteLayout.SetLayoutFlags(i, AbsoluteLayoutFlags.PositionProportional);

            i.AltText = AltText;

            this.Children.Add(i);

            this.BorderColor = borderColor;
            this.FillColor = fillColor;
        }
        /// <summary>
        /// This leaves no child image, default colors and no size request.
        /// </summary>
        public MenuImage() {}

    }


}
