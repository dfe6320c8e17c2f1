using Xamarin.Forms;

namespace Gem2Go
{
    /// <summary>
    /// A frame whose border (OutlineColor) has a width, which the platform renderer draws.
    /// BorderRadius is the corner radius of the frame.
    /// </summary>
    public class ExtendedFrame : Frame
    {
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(ExtendedFrame), 1.0);

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public float BorderRadius
        {
            get { return CornerRadius; }
            set { CornerRadius = value; }
        }
    }
}
