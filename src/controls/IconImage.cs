using Xamarin.Forms;

namespace Gem2Go
{
    /// <summary>
    /// A bar icon: the Font Awesome glyph iconText, styled by the IconTextLabelLayout mode. Tag
    /// tells the shared tap handler which button it is. image names the picture file the glyph
    /// stands in for (per platform); the glyph is what is shown.
    /// </summary>
    public class IconImage : FontAwesomeIconTextLabel
    {
        public IconImage(string image, string iconText, LayoutSettings.IconTextLabelLayout layout, object tag)
        {
            LayoutSettings.getFontAwesomeIconsLabel(layout, this);
            Text = iconText;
            Tag = tag;
        }
    }
}
