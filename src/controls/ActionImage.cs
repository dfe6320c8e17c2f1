using Xamarin.Forms;

namespace Gem2Go
{
    /// <summary>
    /// A round action button: a filled circle (sized and coloured by the LayoutImage mode) with a
    /// Font Awesome glyph (styled by the IconTextLabelLayout mode) centred on it. AltText names the
    /// whole button for screen readers.
    /// </summary>
    public class ActionImage : AbsoluteLayout
    {
        private CircledImage circle;
        private FontAwesomeIconTextLabel icon;
        private string _altText;

        public ActionImage(LayoutSettings.LayoutImage layoutImage, string iconText, LayoutSettings.IconTextLabelLayout layoutIconText)
        {
            circle = new CircledImage();
            LayoutSettings.setLayoutImage(circle, layoutImage);
            // The circle is only the background of the button; the button itself carries the name.
            circle.AltText = null;
            AbsoluteLayout.SetLayoutBounds(circle, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(circle, AbsoluteLayoutFlags.PositionProportional);
            Children.Add(circle);

            icon = LayoutSettings.getFontAwesomeIconsLabel(layoutIconText);
            icon.Text = iconText;
            icon.HorizontalTextAlignment = TextAlignment.Center;
            icon.VerticalTextAlignment = TextAlignment.Center;
            AbsoluteLayout.SetLayoutBounds(icon, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(icon, AbsoluteLayoutFlags.PositionProportional);
            Children.Add(icon);
        }

        /// <summary>
        /// The diameter of the circle.
        /// </summary>
        public double CircleSize
        {
            get { return circle.WidthRequest; }
            set { circle.WidthRequest = circle.HeightRequest = value; }
        }

        /// <summary>
        /// The size of the glyph.
        /// </summary>
        public double CustomFontSize
        {
            get { return icon.CustomFontSize; }
            set { icon.CustomFontSize = value; }
        }

        /// <summary>
        /// The glyph shown (a FontAwesome constant).
        /// </summary>
        public string FAText
        {
            get { return icon.Text; }
            set { icon.Text = value; }
        }

        public string AltText
        {
            get { return _altText; }
            set
            {
                AccessibilityEffect.SetInAccessibleTree(this, !string.IsNullOrEmpty(value));
                AccessibilityEffect.SetAccessibilityLabel(this, value);
                _altText = value;
            }
        }
    }
}
