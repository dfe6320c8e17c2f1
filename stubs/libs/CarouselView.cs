// Stand-in for the CarouselView.FormsPlugin package, which no registry serves here: only the members the app calls.
using System.Collections;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal
    }

    public class CarouselViewControl : View
    {
        public CarouselViewOrientation Orientation { get; set; }

        public int InterPageSpacing { get; set; }

        public bool ShowIndicators { get; set; }

        // Index of the page shown.
        public int Position { get; set; }

        public bool ShowArrows { get; set; }

        public Color ArrowsBackgroundColor { get; set; } = Color.Default;

        public Color ArrowsTintColor { get; set; } = Color.Default;

        public float ArrowsTransparency { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource { get; set; }
    }
}
