/*
 * Custom Xamarin.Forms controls that mostly add plain or bindable properties (border settings, a
 * PDF URI, a bar colour, alt text) for other code to read. A few carry callbacks outward: a badge
 * label raises an event on demand, a scanner view passes each ZXing result to its subscriber and
 * returns the subscriber's answer, and an AR view serialises its pins to JSON. TextLabel can also
 * shrink its font by text length and keeps the previous and new text of each assignment made
 * through it. Setting alt text on TextLabel or TaggedImage attaches accessibility settings as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using ZXing;

namespace Gem2Go
{
    public class EntryRender : Entry
    {
        /// <summary>
        /// BorderColor and ShowBorder use plain backing fields rather than BindableProperty, so
        /// changing them raises no property-changed notification and they cannot be the target of a
        /// binding.
        /// </summary>
        private Color _BorderColor = Color.Black;
        public Color BorderColor
        {
            get { return _BorderColor; }
            set { _BorderColor = value; }
        }

        private bool _ShowBorder = true;
        public bool ShowBorder
        {
            get { return _ShowBorder; }
            set { _ShowBorder = value; }
        }
    }

    public class PdfWebViewRender : WebView
    {
        /// <summary>
        /// Because Uri is bindable, each assignment goes through SetValue and raises a
        /// property-changed notification that listeners on this view can react to; it is null until
        /// set.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(PdfWebViewRender), default(string));
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }

    /// <summary>
    /// A data holder for one filter setting (name, id, active flag, value and a flag) with no
    /// behaviour of its own.
    /// </summary>
    internal class SucheFilterSetting
    {
        public string FilterName { get; set; }
        public int FilterId { get; set; }
        public bool FilterAktiv { get; set; }
        public string FilterValue { get; set; }
        public bool isVAFilter { get; set; }
    }

    public class ColorProgressBar : ProgressBar
    {
        public static BindableProperty BarColorProperty = BindableProperty.Create(nameof(BarColor), typeof(Color), typeof(ColorProgressBar), default(Color));
        public Color BarColor
        {
            get { return (Color)GetValue(BarColorProperty); }
            set { SetValue(BarColorProperty, value); }
        }
    }

    public class TextLabel : Label
    {
        public enum FontStyle
        {
            Default,
            CamptonLight,
            CamptonBold,
            OpenSansRegular,
            OpenSansBold,
            OpenSansItalic,
            FontAwesomeBrands,
            FontAwesomeRegular,
            FontAwesomeSolid,
            FontAwesomeLight
        }
        public string _oldValue;
        public string _newValue;

        /// <summary>
        /// Recalculates FontSize from CustomFontSize whenever Text changes, so longer texts get a
        /// proportionally smaller font.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Resizing runs only for Text changes and only while AutoSizeLengthDependent is set;
            // the base call below still runs for every property.
            if (this.AutoSizeLengthDependent && propertyName == TextProperty.PropertyName)
            {
                var factor = 1.0;
                // Texts of 26 characters or fewer keep their current FontSize. For example, 39
                // characters with CustomFontSize 18 gives factor 1.5 and FontSize 12.
                if (Text != null && Text.Length > 26 && CustomFontSize > 0)
                {
                    factor = Text.Length / 26.0;
                    // Because the length is above 26 here, the factor is always above 1. From 78
                    // characters on (78 / 26 = 3), FontSize is left at whatever value it already
                    // had.
                    if (factor >= 1 && factor < 3)
                    {
                        FontSize = CustomFontSize / factor;
                    }
                }
            }

            base.OnPropertyChanged(propertyName);
        }


        public readonly BindableProperty LinesProperty = BindableProperty.Create(nameof(Lines), typeof(int), typeof(TextLabel), 1);
        public int Lines
        {
            get { return (int)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }

        /// <summary>
        /// This hides Label.Text rather than overriding it, so OldValue and NewValue are recorded
        /// only for assignments made through a TextLabel-typed reference.
        /// </summary>
        public new string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                _oldValue = (string)GetValue(TextProperty);
                _newValue = value;
                SetValue(TextProperty, value);
            }
        }
        public string OldValue
        {
            get { return _oldValue; }
        }
        public string NewValue
        {
            get { return _newValue; }
        }

        public static readonly BindableProperty CustomFontProperty = BindableProperty.Create(nameof(CustomFont), typeof(FontStyle), typeof(FontAwesomeIconTextLabel), FontStyle.Default);
        public FontStyle CustomFont
        {
            get { return (FontStyle)GetValue(CustomFontProperty); }
            set { SetValue(CustomFontProperty, value); }
        }
        /// <summary>
        /// This is the base size that the length-dependent shrinking divides. It is never applied
        /// on its own, so short texts keep whatever FontSize is already set.
        /// </summary>
        public Double CustomFontSize { get; set; }
        public Boolean AutoSizeLengthDependent { get; set; }

        public static readonly BindableProperty AltTextProperty = BindableProperty.Create(nameof(AltText), typeof(string), typeof(TaggedImage), null);

        /// <summary>
        /// The setter adds the label to the accessibility tree and uses the value as its
        /// accessibility label before storing it; calling SetValue on AltTextProperty directly
        /// skips both steps.
        /// </summary>
        public string AltText
        {
            get { return (string)GetValue(AltTextProperty); }
            set
            {
                AccessibilityEffect.SetInAccessibleTree(this, true);
                AccessibilityEffect.SetAccessibilityLabel(this, value);
                SetValue(AltTextProperty, value);
            }
        }
    }

    public class BadgeLabel : TextLabel
    {
        public delegate void ValueRaisedDelegate(object sender, EventArgs e);
        public event ValueRaisedDelegate ValueRaisedChanged;
        /// <summary>
        /// Value is a plain field: RaiseValue does not change it and only notifies subscribers,
        /// with this label as sender.
        /// </summary>
        public int Value = 0;

        protected void OnValueRaisedChanged(object sender, EventArgs e)
        {
            if (ValueRaisedChanged != null)
            {
                ValueRaisedChanged(sender, e);
            }
        }
        public void RaiseValue()
        {
            OnValueRaisedChanged(this, EventArgs.Empty);
        }
    }

    public class FontAwesomeIconTextLabel : TextLabel
    {
        public Object Tag { get; set; }
    }

    public class QrScanRender : View
    {

        public delegate Boolean ScanResult(object sender, ZXing.Result res);
        public event ScanResult OnScanResult;
        public List<BarcodeFormat> Formats;

        /// <summary>
        /// Returns the subscriber's answer for the scanned result, or false when nobody is
        /// subscribed. With several subscribers, only the last one's return value comes back.
        /// </summary>
        public Boolean ScanResultHandle(ZXing.Result res)
        {
            if (this.OnScanResult != null)
            {
                return OnScanResult(this, res);
            }
            return false;
        }
    }

    public class WikitudeRender : View
    {
        /// <summary>
        /// Serialises the pins as indented JSON, or returns an empty string when the list is null
        /// or empty.
        /// </summary>
        public String JsonPins
        {
            get
            {
                if (pins != null && pins.Any())
                {
                    return Newtonsoft.Json.JsonConvert.SerializeObject(pins, Newtonsoft.Json.Formatting.Indented);
                }
                return "";
            }
        }

        public delegate void PinClickCallback(Object sender, EventArgs e);
        /// <summary>
        /// PinClick is a public delegate field rather than an event, so any holder can replace or
        /// invoke it.
        /// </summary>
        public PinClickCallback PinClick;
        public List<mapViewDataPin> pins;
    }

    public class TaggedImage : Image
    {
        public static readonly BindableProperty AltTextProperty = BindableProperty.Create(nameof(AltText), typeof(string), typeof(TaggedImage), null);

        public object Tag { get; set; }
        /// <summary>
        /// Uses the same pattern as TextLabel.AltText: the accessibility effects are attached on
        /// every set, before the value is stored.
        /// </summary>
        public string AltText
        {
            get { return (string)GetValue(AltTextProperty); }
            set
            {
                AccessibilityEffect.SetInAccessibleTree(this, true);
                AccessibilityEffect.SetAccessibilityLabel(this, value);
                SetValue(AltTextProperty, value);
            }
        }


    }
}
