using Xamarin.Forms;

namespace Gem2Go
{
    /// <summary>
    /// A cached image shown in a circle: BorderColor draws the ring, FillColor the circle behind
    /// the picture (the platform renderer draws both).
    /// </summary>
    public class CircledImage : CachedImage
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CircledImage), default(Color));
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(CircledImage), default(Color));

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
    }
}
