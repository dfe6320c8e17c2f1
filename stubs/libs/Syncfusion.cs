// Stand-in for the Syncfusion packages (Syncfusion.Licensing, SfChart and SfRating for Xamarin.Forms),
// which no registry serves here: only the members the app calls.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        // Kept as given; nothing is validated.
        internal static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        public IList<ChartSeries> Series { get; } = new List<ChartSeries>();

        public ChartAxis PrimaryAxis { get; set; }

        public RangeAxisBase SecondaryAxis { get; set; }

        public IList<ChartBehavior> ChartBehaviors { get; } = new List<ChartBehavior>();

        public Thickness ChartPadding { get; set; }
    }

    public abstract class ChartSeries
    {
        public IEnumerable ItemsSource { get; set; }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }

        public double Opacity { get; set; } = 1;

        public Color Color { get; set; } = Color.Default;
    }

    public class SplineAreaSeries : ChartSeries
    {
        public Color StrokeColor { get; set; } = Color.Default;
    }

    public class ChartAxisTitle
    {
        public string Text { get; set; }

        public double FontSize { get; set; }
    }

    public abstract class ChartAxis
    {
        public ChartAxisTitle Title { get; } = new ChartAxisTitle();

        public bool ShowTrackballInfo { get; set; }
    }

    public abstract class RangeAxisBase : ChartAxis
    {
    }

    public class NumericalAxis : RangeAxisBase
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }
    }

    public abstract class ChartBehavior
    {
    }

    public class ChartTrackballBehavior : ChartBehavior
    {
        public bool ShowLabel { get; set; }
    }
}

namespace Syncfusion.SfRating.XForms
{
    /// <summary>
    /// Only Standard exists in this stub; Syncfusion's Precision also has Half and Exact.
    /// </summary>
    public enum Precision
    {
        Standard
    }

    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class SfRatingSettings
    {
        public Color RatedStroke { get; set; } = Color.Default;

        public Color UnRatedStroke { get; set; } = Color.Default;

        public Color RatedFill { get; set; } = Color.Default;

        public Color UnRatedFill { get; set; } = Color.Default;
    }

    public class SfRating : View
    {
        double value;

        /// <summary>
        /// ItemCount starts at 0 in this stub, unlike Syncfusion's SfRating, which defaults to five
        /// items.
        /// </summary>
        public int ItemCount { get; set; }

        public double ItemSize { get; set; }

        public Precision Precision { get; set; }

        public SfRatingSettings RatingSettings { get; set; }

        public event EventHandler<ValueEventArgs> ValueChanged;

        public double Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                ValueChanged?.Invoke(this, new ValueEventArgs(value));
            }
        }
    }
}
