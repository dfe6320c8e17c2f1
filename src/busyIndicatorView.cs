/*
 * Full-screen overlay that shows an activity indicator either with a wait label or with an intro
 * image. setLoading debounces requests: showing is delayed 250 ms and hiding 1000 ms. An opposite
 * call within that time signals the pending AutoResetEvent, so the delayed change is dropped.
 * setIntro shows the intro image at once and cancels a pending hide; the later hide also releases
 * the intro image source.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Gem2Go
{
    public class busyIndicatorView : ContentView
    {
        ActivityIndicator activityIndicator;
        TextLabel lblText;
        TaggedImage imgIntro;
        DateTime dtVisibleSince;

        public bool IsLoading { get; private set; }

        /// <summary>
        /// Static, so setLoading calls on all instances are serialized by one lock, while each
        /// instance keeps its own pair of events.
        /// </summary>
        static object lockHelper = new object();
        /// <summary>
        /// Events for the delayed show and hide. Each is non-null from the start of its delay task
        /// until the opposite request clears it, and setting it cancels that task's change.
        /// </summary>
        AutoResetEvent areWaitDelayStart = null;
        AutoResetEvent areWaitDelayEnd = null;
        public void setLoading(bool isLoading)
        {
            // Applies the visible or hidden state and is invoked only on the main thread from the
            // delay tasks. Opacity goes to 0.75 while loading and 0 otherwise, animated over 250
            // ms when animations are on.
            Func<bool, bool> setLoader = visible =>
            {
                if (visible)
                {
                    activityIndicator.Color = Color.White;
                    lblText.TextColor = Color.White;
                    dtVisibleSince = DateTime.Now;
                }
                if (!App.IsAnimationEnabled())
                    Opacity = (isLoading ? 0.75 : 0);
                else
                    this.FadeTo((isLoading ? 0.75 : 0), 250, null);
                BackgroundColor = Color.Black;
                IsVisible = visible;
                activityIndicator.IsVisible = visible;
                activityIndicator.IsRunning = visible;

                // Keeps the indicator and label as visible children and hides every other child,
                // the intro image included. The overlay itself is hidden through IsVisible when
                // not loading.
                foreach (View v in ((AbsoluteLayout)Content).Children)
                {
                    v.IsVisible = (v == activityIndicator) || (v == lblText);
                }
                return false;
            };
            lock (lockHelper)
            {
                if (isLoading)
                {
                    // A show request cancels a pending hide by signalling its event, whose WaitOne
                    // then returns true.
                    if (areWaitDelayEnd != null)
                        areWaitDelayEnd.Set();
                    areWaitDelayEnd = null;
                    // No new task is started while a show is already pending or done. The task
                    // waits 250 ms and shows the overlay only if no hide signal arrived. Example:
                    // setLoading(true) followed by setLoading(false) 100 ms later leaves the
                    // overlay hidden.
                    if (areWaitDelayStart == null)
                    {
                        areWaitDelayStart = new AutoResetEvent(false);
                        Task.Factory.StartNew(() => {
                            // Reads the field, not a captured copy, so a request that already
                            // cleared it skips the show.
                            if (areWaitDelayStart != null && areWaitDelayStart.WaitOne(250) == false)
                                Device.BeginInvokeOnMainThread(() => { setLoader(true); });
                        });
                    }
                }
                else
                {
                    // A hide request cancels a pending show the same way.
                    if (areWaitDelayStart != null)
                        areWaitDelayStart.Set();
                    areWaitDelayStart = null;
                    if (areWaitDelayEnd == null)
                    {
                        areWaitDelayEnd = new AutoResetEvent(false);
                        Task.Factory.StartNew(() =>
                        {
                            // After 1000 ms without a new show request, the overlay is hidden, the
                            // intro image released and a garbage collection requested.
                            if (areWaitDelayEnd != null && areWaitDelayEnd.WaitOne(1000) == false)
                                Device.BeginInvokeOnMainThread(() => {
                                    setLoader(false);
                                    imgIntro.Source = null;
                                    GC.Collect();
                                });
                        });
                    }
                }
            }

            // Set at once, so it reflects the latest request rather than what is currently on
            // screen.
            IsLoading = isLoading;
        }

        public void setIntro()
        {
            // Unlike setLoading, this uses no delay and no lock; it cancels a pending hide
            // directly.
            imgIntro.Source = ImageSource.FromFile(DeviceExtensions.OnPlatform("intro.png", "intro.png", "Assets/intro.png"));
            if (areWaitDelayEnd != null)
                areWaitDelayEnd.Set();
            areWaitDelayEnd = null;

            dtVisibleSince = DateTime.Now;
            IsLoading = true;
            IsVisible = true;
            lblText.TextColor = Color.Black;
            activityIndicator.Color = Color.Black;
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;
            // White background only when App.ApplicationRunAs is Gem2Go and black otherwise; text
            // and indicator are black either way.
            BackgroundColor = (App.ApplicationRunAs != App.AppRunAs.Gem2Go ? Color.Black : Color.White);
            if (!App.IsAnimationEnabled())
                Opacity = 1.0;
            else
                this.FadeTo(1.0, 250, null);

            // Shows the indicator over the intro image and hides the wait label.
            foreach (View v in ((AbsoluteLayout)Content).Children)
            {   
                v.IsVisible = (v == activityIndicator) || (v == imgIntro);  // oder ist das Laden-Bild aktiv
            }
        }

        public busyIndicatorView()
        {
            
            activityIndicator = new ActivityIndicator
            {
                IsVisible = false,
                IsRunning = false
            };
            
            // Placement differs per platform action: one stretches the indicator across the full
            // width at mid-height, the other centres it at its natural size. A size of -1 means
            // automatic size.
            DeviceExtensions.OnPlatform(null, null,
                () =>
                {
                    AbsoluteLayout.SetLayoutBounds(activityIndicator,
                        new Rectangle(0.0, 0.5, 1.0, -1));
                    AbsoluteLayout.SetLayoutFlags(activityIndicator,
                        AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);
                },
                () =>
                {
                    AbsoluteLayout.SetLayoutBounds(activityIndicator,
                        new Rectangle(0.5, 0.5, -1, -1));
                    AbsoluteLayout.SetLayoutFlags(activityIndicator,
                        AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
                });

            lblText = new TextLabel
            {
                IsVisible = false,
                CustomFont = TextLabel.FontStyle.CamptonLight
            };
            lblText.Text = AppResourceTexts.lblWait;
            UpdateTextLabel();

            // Places the label at the horizontal centre and at 75 % of the height.
            AbsoluteLayout.SetLayoutBounds(lblText,
                new Rectangle(0.5, 0.75, -1, -1));
            AbsoluteLayout.SetLayoutFlags(lblText,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

            imgIntro = new TaggedImage
            {
                IsVisible = false,
                Aspect = Aspect.AspectFit
            };

            imgIntro.AltText = AppResourceTexts.sprloading;


            // The intro image fills the whole overlay.
            AbsoluteLayout.SetLayoutBounds(imgIntro,
                new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(imgIntro,
                AbsoluteLayoutFlags.All);

            // Children are added in this order, so the indicator is drawn on top of the intro
            // image.
            AbsoluteLayout layout = new AbsoluteLayout();
            layout.Children.Add(lblText);
            layout.Children.Add(imgIntro);
            layout.Children.Add(activityIndicator);
            this.Content = layout;
        }

        /// <summary>
        /// Rereads lblWait from AppResourceTexts into the label; the constructor calls it as well.
        /// </summary>
        public void UpdateTextLabel()
        {
            lblText.Text = AppResourceTexts.lblWait;
        }

    }

}
