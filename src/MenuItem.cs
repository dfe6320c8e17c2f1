/*
 * A ContentView taking an image and a text label; its LayoutChildren override calls the base
 * layout with the same bounds.
 */
using Xamarin.Forms;

namespace Gem2Go
{
    public class MenuItem : ContentView
    {
        public MenuItem(CachedImage image, TextLabel text)
        {
            AbsoluteLayout absoluteLayout = new AbsoluteLayout ();
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
        }
    }
}
