using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gem2go.data;
using gem2go.data.json;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class fotoView : ViewContainer
    {
        Gem2GoHttpConnection instanceHttpConnection;
        /// <summary>
        /// Holds the photo images. Index 0 is the newest photo, and any further children are older
        /// images still fading out.
        /// </summary>
        AbsoluteLayout alImgView;
        ActionImage imgClose;
        /// <summary>
        /// The most recently loaded image. switchFoto reads its Scale and refuses to switch while
        /// it is zoomed in.
        /// </summary>
        CachedImage curImage;
        TextLabel lblFotoCopyright;
        TextLabel lblFotoBez;
        /// <summary>
        /// One recognizer is shared by the close button and, in slideshow mode, by every photo. A
        /// tap on any of them raises OnFotoClicked.
        /// </summary>
        TapGestureRecognizer tgr;

        public List<gem2go.data.sql.fotogalerieItem> GalerieItems { get; set; }
        /// <summary>
        /// Must be an element of GalerieItems when switchFoto runs, because its index in that list
        /// is the starting point.
        /// </summary>
        gem2go.data.sql.fotogalerieItem CurrentItem { get; set; }

        /// <summary>
        /// When true, no close button is built, switchFoto wraps forward from the last photo to the
        /// first, and the photos themselves take taps.
        /// </summary>
        public bool IsIdleTimerSlideshow { get; set; }

        public event FotoClicked OnFotoClicked;
        public event FotoZoomed OnFotoZoomed;

        public delegate void FotoClicked(object sender, EventArgs e);
        public delegate void FotoZoomed(object sender, bool zoomedIn);

        public fotoView(Gem2GoHttpConnection instanceHttpConnection, bool runAsIdleTimerSlideshow = false)
        {
            this.instanceHttpConnection = instanceHttpConnection;
            this.IsIdleTimerSlideshow = runAsIdleTimerSlideshow;

            this.BackgroundColor = Color.Black;

            tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                if (OnFotoClicked != null)
                    OnFotoClicked(this, e);
            };

            // alImgView fills the whole view. The close button and the overlay are added after it,
            // so they are drawn above the photos.
            alImgView = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutBounds(alImgView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(alImgView, AbsoluteLayoutFlags.All);
            var contentLayout = new AbsoluteLayout();
            contentLayout.Children.Add(alImgView);
            this.Content = contentLayout;

            if (!IsIdleTimerSlideshow)
            {
                imgClose = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FATimes, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightActionClose);
                imgClose.CircleSize = 47;
                imgClose.GestureRecognizers.Add(tgr);
                imgClose.AltText = AppResourceTexts.sprclosefullscreen;
                // Proportional position near the top-right corner (0.95 across, 0.03 down), with
                // the button at its own size.
                AbsoluteLayout.SetLayoutBounds(imgClose, new Rectangle(0.95, 0.03, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(imgClose, AbsoluteLayoutFlags.PositionProportional);
                ((AbsoluteLayout)this.Content).Children.Add(imgClose);
            }

            this.lblFotoCopyright = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFotoOverlay);
            this.lblFotoCopyright.VerticalOptions = LayoutOptions.FillAndExpand;
            this.lblFotoCopyright.HorizontalOptions = LayoutOptions.StartAndExpand;
            this.lblFotoCopyright.IsVisible = false;

            this.lblFotoBez = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFotoOverlay);
            this.lblFotoBez.VerticalOptions = LayoutOptions.FillAndExpand;
            this.lblFotoBez.HorizontalOptions = LayoutOptions.StartAndExpand;
            this.lblFotoBez.IsVisible = false;

            var lsl = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Black,
                Opacity = 0.5,
                Children = { lblFotoBez, lblFotoCopyright }
            };

            // Proportional bounds give the semi-transparent caption stack the full size of the
            // view, anchored at its bottom edge.
            AbsoluteLayout.SetLayoutBounds(lsl, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(lsl, AbsoluteLayoutFlags.All);
            ((AbsoluteLayout)this.Content).Children.Add(lsl);
        }

        public void switchFoto(bool forward)
        {
            // Does nothing without a list, or while the current photo is zoomed in (Scale above
            // 1), so a swipe made while zoomed does not change the photo.
            if (GalerieItems == null ||
                (curImage != null && curImage.Scale > 1)) return;

            int curIndex = GalerieItems.IndexOf(CurrentItem);
            // If CurrentItem is not found in GalerieItems, for example because the list was
            // replaced, an exception is raised.
            if (curIndex < 0) throw new Exception("--should not happen / check code--");
            curIndex += forward ? 1 : -1;
            // In slideshow mode, stepping forward from the last photo wraps to index 0. Stepping
            // back from index 0 gives -1, which the range check ignores. Otherwise both ends
            // simply stop: forward on the last of 5 photos gives 5, and nothing is loaded.
            if (IsIdleTimerSlideshow)
            {
                if (curIndex == GalerieItems.Count)
                    curIndex = 0;
            }

            if (curIndex >= 0 && curIndex < GalerieItems.Count)
                LoadDetailData(GalerieItems[curIndex]);
        }

        public void LoadDetailData(gem2go.data.sql.fotogalerieItem fotoItem)
        {
            CurrentItem = fotoItem;
            // The removal is queued to the main thread after the fade. When this method runs on
            // the main thread, the removal therefore runs after the new image is inserted at index
            // 0: [old] becomes [new, old], and the cleanup removes everything from index 1 on,
            // leaving [new].
            if (alImgView.Children.Count > 0)
            {
                // swipe animation fade out first child in alImgView.Children → remove after animation finished
                alImgView.Children[0].FadeTo(0, (uint)(App.IsAnimationEnabled() ? 250 : 0))
                    .ContinueWith(x =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        while (alImgView.Children.Count > 1)
                            alImgView.Children.RemoveAt(1);
                    });
                });
            }

            // The new photo starts invisible. It fades in only once loaded, then reports the
            // finished load through OnContentLoaded.
            curImage = new CachedImage(true, !IsIdleTimerSlideshow);
            curImage.Aspect = Aspect.AspectFit;
            curImage.AfterLoading += (s1, e1) =>
            {
                curImage.FadeTo(1, (uint)(App.IsAnimationEnabled() ? 250 : 0));
                OnContentLoaded(null);
            };
            curImage.WidthRequest = LayoutSettings.appContainerWidth;
            curImage.HeightRequest = LayoutSettings.appContainerHeight;
            // Requests the container size in physical pixels. For example, a 360 x 640 container
            // at density 3 asks for 1080 x 1920.
            curImage.UrlSource = fotoItem.getResizedImageUrl(fotoItem.Foto,
                (int)(LayoutSettings.appContainerWidth * LayoutSettings.appDisplayDensity),
                (int)(LayoutSettings.appContainerHeight * LayoutSettings.appDisplayDensity), false);

            // AltBez gives the first alt text. A non-empty altbez from fotoinfo replaces it later.
            if (!string.IsNullOrEmpty(fotoItem.AltBez))
                curImage.AltText = fotoItem.AltBez;
            curImage.OnFotoZoomed += new CachedImage.FotoZoomed(CurImage_OnFotoZoomed);
            curImage.OnOrientationChanged += CurImage_OnOrientationChanged;

            AbsoluteLayout.SetLayoutBounds(curImage, new Rectangle(0.5, 0.5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(curImage, AbsoluteLayoutFlags.All);
            // Slideshow mode has no close button, so a tap on the photo raises OnFotoClicked
            // instead.
            if (this.IsIdleTimerSlideshow) curImage.GestureRecognizers.Add(tgr);

            curImage.Opacity = 0;
            alImgView.Children.Insert(0, curImage);

            lblFotoBez.IsVisible = false;
            lblFotoCopyright.IsVisible = false;

            ((AbsoluteLayout)this.Content).ForceLayout();

            // Only URLs containing getimage, in any letter case, get an info request. The URL is
            // sent escaped as the fotourl parameter.
            if (fotoItem.Foto.ToLower().Contains("getimage"))
            {
                Task.Factory.StartNew(async () =>
                {
                    var fotoInfo = await instanceHttpConnection.getDataList<jsonFotoInfo>("fotoinfo", new KeyValuePair<string, string>("fotourl", Uri.EscapeDataString(fotoItem.Foto)));

                    // The labels and alt text are changed on the main thread. A null or empty
                    // response leaves the labels hidden.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (fotoInfo != null && fotoInfo.Any())
                        {
                            if (lblFotoBez != null && !string.IsNullOrEmpty(fotoInfo[0].bez))
                            {
                                lblFotoBez.Text = (fotoInfo[0].bez);
                                lblFotoBez.IsVisible = true;
                            }
                            if (lblFotoCopyright != null && !string.IsNullOrEmpty(fotoInfo[0].copyright))
                            {
                                this.lblFotoCopyright.Text = (!fotoInfo[0].copyright.StartsWith("©") ? "© " : "") + fotoInfo[0].copyright;
                                this.lblFotoCopyright.IsVisible = true;
                            }
                            if (curImage != null && !string.IsNullOrEmpty(fotoInfo[0].altbez))
                                curImage.AltText = fotoInfo[0].altbez;
                        }
                        ((AbsoluteLayout)this.Content).ForceLayout();
                    });
                });
            }
        }

        void CurImage_OnOrientationChanged(object sender, double width, double height)
        {
            // Only on iOS: empties the image layer, resets its bounds and loads the current photo
            // again. Because the layer is empty, the reload skips the fade-out. Listeners are then
            // told the view is not zoomed.
            if (Device.RuntimePlatform == "iOS" && alImgView != null && curImage != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    alImgView.Children.Clear();
                    AbsoluteLayout.SetLayoutBounds(alImgView, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(alImgView, AbsoluteLayoutFlags.All);

                    LoadDetailData(CurrentItem);
                    if (this.OnFotoZoomed != null)
                        OnFotoZoomed(this, false);
                });
            }
        }

        /// <summary>
        /// Re-raises the image's zoom change with this view as the sender.
        /// </summary>
        void CurImage_OnFotoZoomed(object sender, bool zoomedIn)
        {
            if (this.OnFotoZoomed != null)
                OnFotoZoomed(this, zoomedIn);
        }
    }
}
