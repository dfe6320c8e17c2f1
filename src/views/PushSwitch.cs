/*
 * A tappable checkbox-style control that shows a three-state push status (On, Off, Locked) as a
 * Font Awesome icon and reports taps through OnSwitchStatusChanged. The constructor wires up a tap
 * recognizer and a PropertyChanged handler. Any change to IsSwitchOn, whether from a tap or from
 * outside, redraws the icon, its colour and its accessibility text. When Item is null the control
 * toggles itself. Otherwise a tap only raises the event, and the status changes only if other code
 * sets IsSwitchOn.
 */
using System;
using Xamarin.Forms;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class PushSwitch : ContentView
    {
        TaggedImage img;
        public object Value;
        /// <summary>
        /// Defaults to On, which matches the visuals the constructor sets by hand.
        /// </summary>
        public static readonly BindableProperty IsSwitchOnProperty =
            BindableProperty.Create(nameof(IsSwitchOn), typeof(itemBase.SwitchStatus), typeof(PushSwitch), itemBase.SwitchStatus.On);
        public static readonly BindableProperty ItemProperty =
            BindableProperty.Create(nameof(Item), typeof(object), typeof(PushSwitch), null);

        public itemBase.SwitchStatus IsSwitchOn
        {
            get { return (itemBase.SwitchStatus)GetValue(IsSwitchOnProperty); }
            set { SetValue(IsSwitchOnProperty, value); }
        }

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); ; }
        }
        public object Tag { get; set; }

        TapGestureRecognizer tgr;

        public delegate void SwitchStatusChanged(object sender, PushSwitchSwitchedEventArgs e);
        public event SwitchStatusChanged OnSwitchStatusChanged;

        /// <summary>
        /// AltText is the spoken prefix for the icon; a null value falls back to the resource text
        /// sprpush.
        /// </summary>
        public PushSwitch(String AltText = null)
        {
            if (AltText == null)
            {
                AltText = AppResourceTexts.sprpush;
            }
            tgr = new TapGestureRecognizer();
            tgr.Tapped += (sender, e) =>
            {
                // Locked ignores taps entirely, so there is no toggle and no event.
                if (this.IsSwitchOn != itemBase.SwitchStatus.Locked)
                {
                    // Read before any toggle, so NewState is true if the status was On at the
                    // moment of the tap and false if it was Off.
                    var state = IsSwitchOn == itemBase.SwitchStatus.Off ? false : true;
                    // With an Item bound, the status is left as it is and only the event reports
                    // the tap.
                    if (this.Item == null)
                    {
                        IsSwitchOn = (IsSwitchOn == itemBase.SwitchStatus.Off ? itemBase.SwitchStatus.On : itemBase.SwitchStatus.Off);
                    }
                    if (OnSwitchStatusChanged != null)
                    {
                        this.OnSwitchStatusChanged(this, new PushSwitchSwitchedEventArgs() { NewState = state });
                    }
                }
            };
            this.GestureRecognizers.Add(tgr);
            var pushImg = new FontAwesomeIconTextLabel();
            pushImg.CustomFont = TextLabel.FontStyle.FontAwesomeRegular;
            pushImg.CustomFontSize = 32;
            img = new TaggedImage()
            {
                WidthRequest = 30,
                HeightRequest = 30
            };
            AbsoluteLayout.SetLayoutBounds(pushImg, new Rectangle(0, .5, -1, -1));
            AbsoluteLayout.SetLayoutFlags(pushImg, AbsoluteLayoutFlags.YProportional);
            Content = new AbsoluteLayout()
            {
                Children =
                {
                    pushImg
                }
            };

            // On maps to an empty square, and Off and Locked to a checked square. Locked is drawn
            // black and gets no suffix; On is announced with spraktivieren and Off with
            // sprdeaktivieren.
            this.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == IsSwitchOnProperty.PropertyName)
                    {
                        pushImg.Text = (IsSwitchOn == itemBase.SwitchStatus.Locked ? FontAwesome.FACheckSquare : (IsSwitchOn == itemBase.SwitchStatus.On ? FontAwesome.FASquare : FontAwesome.FACheckSquare));
                        pushImg.TextColor = (IsSwitchOn == itemBase.SwitchStatus.Locked ? Color.Black : LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.IconColor));
                        pushImg.AltText = AltText + " " + (IsSwitchOn == itemBase.SwitchStatus.Locked ? "" : (IsSwitchOn == itemBase.SwitchStatus.On ? AppResourceTexts.spraktivieren : AppResourceTexts.sprdeaktivieren));
                    }
                };
            // Set directly because assigning On below equals the property default, so
            // Xamarin.Forms raises no PropertyChanged and the handler would not draw the first
            // state.
            pushImg.Text = FontAwesome.FASquare;
            pushImg.TextColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.IconColor);
            pushImg.AltText = AltText + " " + AppResourceTexts.spraktivieren;
            IsSwitchOn = itemBase.SwitchStatus.On;
        }

        /// <summary>
        /// Raises the event twice, first with the current state and then with its inverse (On gives
        /// true, then false). A Locked status raises nothing, and IsSwitchOn is never changed here.
        /// </summary>
        public void UpdatePush()
        {
            if (this.IsSwitchOn != itemBase.SwitchStatus.Locked)
            {
                var state = IsSwitchOn == itemBase.SwitchStatus.Off ? false : true;
                if (OnSwitchStatusChanged != null)
                {
                    this.OnSwitchStatusChanged(this, new PushSwitchSwitchedEventArgs() { NewState = state });
                    this.OnSwitchStatusChanged(this, new PushSwitchSwitchedEventArgs() { NewState = !state });
                }
            }
        }
    }
}
