/*
 * Holds one of the MainPage's sliding panels and moves it sideways between an on-screen position
 * and parking spots one container width to the left or right. viewMove does the moving: it sets or
 * animates the translation, records the new ParkPosition, switches visibility and restores bar
 * buttons when the panel comes back. LayoutChildren reapplies the parked offset on each layout
 * pass, so a parked panel stays off-screen after a relayout. When the first content set is a
 * ViewContainer, the panel slides into view once that content reports it has loaded. The nested
 * IntroVisual colours the container from a stored municipality configuration.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;

namespace Gem2Go.views
{
    /// <summary>
    /// View-Container für die Komponenten im MainPage Layout (Content, Menu, InnerLayout, ItemLayout)
    /// Die Komponenten können parallel als ein Block über Move-Methode bewegt werden
    /// Park Positionen werden gespeichert und beim Aktivieren wieder hergestellt
    /// </summary>
    internal class MainPageViewContainer : ContentView
    {

        public Boolean ViewStackClearParents { get; set; }

        /// <summary>
        /// The look of the municipality the layout shows (MainPage's main layout, on a switch).
        /// </summary>
        public IntroVisual Intro { get; }

        public MainPageViewContainer()
        {
            // IntroVisual keeps a reference to this container so UpdateVisual can change its
            // background colour later.
            Intro = new IntroVisual(this);
        }
        public ViewContentType ContentType { get; set; } = ViewContentType.Unspecified;
        /// <summary>
        /// Visible is the default, so a new container counts as on-screen until viewMove parks it.
        /// </summary>
        public ViewParking ParkPosition { get; set; } = ViewParking.Visible;

        //
        //  Verschieben der Views
        //
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            // Without this, a layout pass after parking would not put the panel back at its parked
            // offset; e.g. with appContainerWidth 400, a Left-parked panel is set to -400 and a
            // Right-parked one to 400.
            if (ParkPosition != ViewParking.Visible)
            {
                TranslationX = (ParkPosition == ViewParking.Left ? -1 : 1) * LayoutSettings.appContainerWidth;            
            }
            base.LayoutChildren(x, y, width, height);
        }

        public new View Content
        {
            get
            {
                return base.Content;
            }
            set
            {
                // The handler is attached only when no content was set before, so later
                // replacements do not subscribe, and their load events are not handled here.
                if (base.Content == null && value is ViewContainer)
                {
                    ((ViewContainer)value).ContentLoaded += MainViewViewContainer_ContentLoaded;

                }
                base.Content = value;
            }
        }

        private void MainViewViewContainer_ContentLoaded(object sender, EventArgs e )
        {
            // Loaded content brings the panel into view with animation, and hide=true makes it
            // visible again if an earlier park hid it.
            viewMove(ViewParking.Visible, true, true);
        }

        public Task<bool> viewMove(ViewParking destination, Boolean animate = true, Boolean hide = true)
        {
            Task<bool> animation = null;

            // With animations off, a task that finishes at once is used, so callers can still
            // await a Task<bool>.
            bool AnimationDisabled = !App.IsAnimationEnabled();
            if (AnimationDisabled)
            {
                animation = DelayTaskAsync(0);
            }


            switch (destination)
            {
                case ViewParking.Right:
                    if (AnimationDisabled)
                    {
                        this.TranslationX = LayoutSettings.appContainerWidth;
                        this.TranslationY = 0; // zurücksetzen falls bei vorheriger Animation abgebrochen
                    }
                    else
                    {
                        // animate=false still calls TranslateTo, but with duration 0, so the move
                        // still yields the TranslateTo task.
                        animation = this.TranslateTo(LayoutSettings.appContainerWidth, 0, (uint)(animate ? 250 : 0));
                    }
                    break;
                case ViewParking.Left:
                    if (AnimationDisabled)
                    {
                        this.TranslationX = -LayoutSettings.appContainerWidth;
                        this.TranslationY = 0; // zurücksetzen falls bei vorheriger Animation abgebrochen
                    }
                    else
                    {
                        animation = this.TranslateTo(-LayoutSettings.appContainerWidth, 0, (uint)(animate ? 250 : 0));
                    }
                    break;
                case ViewParking.Visible:

                    // Visibility is switched on via the main thread, so when hide is true a panel
                    // hidden by an earlier park becomes visible again.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (hide)
                        {
                            this.IsVisible = true;
                        }
                    });

                    if (AnimationDisabled)
                    {
                        this.TranslationX = 0;
                        this.TranslationY = 0; // zurücksetzen falls bei vorheriger Animation abgebrochen
                    }
                    else
                    {
                        animation = this.TranslateTo(0, 0, (uint)(animate ? 250 : 0));
                    }
                    break;

                // Any other value is positioned like Visible, but IsVisible is left unchanged and
                // the button restore below does not run, since ParkPosition will not equal
                // Visible.
                default:
                    if (AnimationDisabled)
                    {
                        this.TranslationX = 0;
                        this.TranslationY = 0; // zurücksetzen falls bei vorheriger Animation abgebrochen
                    }
                    else
                    {
                        animation = this.TranslateTo(0, 0, (uint)(animate ? 250 : 0));
                    }
                    break;
            }

            if (animation != null)
            {
                // Hiding waits for the move to finish: the continuation sets IsVisible to false on
                // the main thread and passes on the move's result, so a panel parked to a side
                // disappears only after it has slid out.
                if (destination != ViewParking.Visible & hide)
                {
                    animation = animation.ContinueWith((t) =>
                    {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.IsVisible = false;
                        });
                        return t.Result;
                    });
                }
            }

            // ParkPosition changes at once, before any animation completes, so LayoutChildren and
            // later callers already see the destination.
            ParkPosition = destination;

            /*
             *  restore buttons when View moved to visible and contains a ViewContainer
             */
            
            if (ParkPosition == ViewParking.Visible &&
                Content is ViewContainer
                ) 
            {
                ((ViewContainer)Content).RestoreBarButtons();
            }
            
            return animation;
        }

        /// <summary>
        /// Returns true after the delay; viewMove calls it with 0 to get an awaitable result when
        /// nothing animates.
        /// </summary>
        public async Task<bool> DelayTaskAsync(int milliSeconds)
        {
            await Task.Delay(milliSeconds);
            return true;
        }

        public class IntroVisual
        {
            private readonly MainPageViewContainer container;

            internal IntroVisual(MainPageViewContainer container)
            {
                this.container = container;
            }

            /// <summary>
            /// Gives the container the background colour of municipality gnr, as its stored
            /// configuration names it; without one (not stored yet, no colour) it stays as it is.
            /// </summary>
            public void UpdateVisual(int gnr)
            {
                gemeindeKonfig konfig = SqlDatabase.gemeindeKonfigGet(gnr);
                if (konfig != null && konfig.GetBackgroundColor != Color.Transparent)
                {
                    container.BackgroundColor = konfig.GetBackgroundColor;
                }
            }
        }

        public enum ViewContentType
        {
            Unspecified = 0,
            MainLayout = 1,
            InnerLayout = 2,
            FavoritenLayout = 3,
            GemeindeStart = 4,
            Menu = 5,
            Content = 6,
            Foto = 7
        }

        public enum ViewParking
        {
            /// <summary>
            /// Visible is 0, the enum's default value.
            /// </summary>
            Visible = 0,
            Right,
            Left
        }

    }

}
