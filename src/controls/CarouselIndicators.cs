using Xamarin.Forms;

namespace Gem2Go
{
    /// <summary>
    /// The row of page dots under a carousel: the dot at Position is shown fully, the others
    /// dimmed.
    /// </summary>
    public class CarouselIndicators : StackLayout
    {
        private int _position;

        public CarouselIndicators()
        {
            Orientation = StackOrientation.Horizontal;
        }

        public int Position
        {
            get { return _position; }
            set
            {
                _position = value;
                for (int i = 0; i < Children.Count; i++)
                    Children[i].Opacity = (i == value ? 1.0 : 0.5);
            }
        }
    }
}
