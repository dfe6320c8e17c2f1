/*
 * Runs a kiosk slideshow: it cycles through a playlist's timelines and shows item images in one or
 * two panes, over an optional background image and under an overlay that appears periodically. The
 * constructor and SwitchPlaylist build or refresh the layers, and LoadDetailData does the first
 * load. After that, every IdleTimer call counts down the overlay and each line's timer. When a
 * line's timer reaches zero, a background task advances that line, fetches items over HTTP when a
 * new timeline item starts, and shows images on the main thread. The end of the last timeline, or
 * a failed load, clears initialize and sets MainPage.idleTimeout to 1.
 */
using CarouselView.FormsPlugin.Abstractions;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Gem2Go.views
{
    /// <summary>
    /// Layering inside the root layout, from bottom to top: alBgImg, alImgView holding the panes,
    /// and alImgOverlay. UI changes made from the background task are posted with
    /// Device.BeginInvokeOnMainThread.
    /// </summary>
    public class kioskView : ViewContainer
    {

        /// <summary>
        /// Walked in order by LoadDetailData; the position of currentTimeline in this list decides
        /// which timeline comes next.
        /// </summary>
        public List<jsonKioskTimeline> kioskTimelines;
        /// <summary>
        /// A non-empty hintergrundfoto makes the pane container transparent, shows the background
        /// layer and adds padding around the panes.
        /// </summary>
        jsonKioskPlaylist currentPlayList;
        /// <summary>
        /// Used by LoadTimelineItem both to fetch items and to supply the Gnr passed to
        /// kioskItem.loadFromJson.
        /// </summary>
        gem2go.data.Gem2GoHttpConnection instanceHttpConnection;

        /// <summary>
        /// Parent of every KioskLine's al; SetTimelineLayout sets its padding and the bounds of the
        /// panes inside it.
        /// </summary>
        AbsoluteLayout alImgView;

        /// <summary>
        /// Top layer, hidden until LoadOverlay shows it. A tap raises OnFotoClicked with a null
        /// argument.
        /// </summary>
        AbsoluteLayout alImgOverlay;
        /// <summary>
        /// Created only when the kiosk has a positive overlayTimeout, so null means this view has
        /// no overlay; SwitchPlaylist relies on that.
        /// </summary>
        CachedImage overlayImage;
        /// <summary>
        /// Added to the overlay together with the municipality name only when fullscreenOverlay is
        /// set.
        /// </summary>
        CachedImage StartImage;
        StackLayout slGemeindeName;

        /// <summary>
        /// Inserted at index 0 of the root, so it draws beneath the panes and the overlay.
        /// </summary>
        AbsoluteLayout alBgImg;
        CachedImage bgImage;
        /// <summary>
        /// The constructor always creates two lines. The layout code also handles further entries,
        /// but it gives them no items and never shows more than the first two.
        /// </summary>
        public List<KioskLine> lines;

        /// <summary>
        /// Null means LoadDetailData starts again at the first timeline; SwitchPlaylist resets it
        /// to null.
        /// </summary>
        jsonKioskTimeline currentTimeline;

        /// <summary>
        /// IdleTimer does nothing until a LoadDetailData pass completes and sets this. It is
        /// cleared when the last timeline ends or a load fails.
        /// </summary>
        public bool initialize = false;

        // Set while LoadDetailData's background load runs, so IdleTimer starts no second one.
        bool loading = false;

        /// <summary>
        /// Its nextOverlayTimeout is decremented in place as the overlay countdown and reset after
        /// each overlay phase.
        /// </summary>
        jsonKiosk kiosk;

        /// <summary>
        /// Builds every layer and shows the overlay at once if the countdown is already due. It
        /// loads no items, so the panes stay empty until LoadDetailData runs. CurrentPlayList is
        /// dereferenced and must not be null; kiosk may be null, in which case no overlay is built.
        /// </summary>
        public kioskView(Gem2GoHttpConnection instanceHttpConnection, jsonKioskPlaylist CurrentPlayList, jsonKiosk kiosk)
        {
            lines = new List<KioskLine>();
            lines.Add(new KioskLine());
            lines.Add(new KioskLine());
            this.instanceHttpConnection = instanceHttpConnection;

            this.kioskTimelines = CurrentPlayList.timeline;
            currentPlayList = CurrentPlayList;
            this.kiosk = kiosk;

            this.BackgroundColor = Color.Transparent;

            this.alImgView = new AbsoluteLayout();
            // A transparent pane container lets the background photo show through; with no photo
            // the panes sit on black.
            if (!string.IsNullOrEmpty(this.currentPlayList.hintergrundfoto))
            {
                this.alImgView.BackgroundColor = Color.Transparent;
            }
            else
            {
                this.alImgView.BackgroundColor = Color.Black;
            }
                
            this.alImgView.VerticalOptions = LayoutOptions.FillAndExpand;
            this.alImgView.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Bounds (0,0,1,1) with AbsoluteLayoutFlags.All make the view fill its parent
            // proportionally.
            AbsoluteLayout.SetLayoutBounds(this.alImgView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this.alImgView, AbsoluteLayoutFlags.All);


            alImgOverlay = new AbsoluteLayout();
            alImgOverlay.BackgroundColor = Color.Transparent;
            alImgOverlay.VerticalOptions = LayoutOptions.FillAndExpand;
            alImgOverlay.HorizontalOptions = LayoutOptions.FillAndExpand;
            AbsoluteLayout.SetLayoutBounds(alImgOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(alImgOverlay, AbsoluteLayoutFlags.All);
            alImgOverlay.IsVisible = false;

            // Sizes the overlay, start and background image URLs to the app container.
            var converter = new ImageSourceValueConverter() { PreferedWidth = (int)LayoutSettings.appContainerWidth, PreferedHeight = (int)LayoutSettings.appContainerHeight };

            if (kiosk != null && kiosk.overlayTimeout > 0)
            {
                this.overlayImage = new CachedImage(false, true)
                {
                    Aspect = Aspect.Fill
                };
                this.overlayImage.UrlSource = converter.getResizedImageUrl(kiosk.overlayFoto, converter.PreferedWidth, converter.PreferedHeight, true);
                this.overlayImage.AltText = "";

                this.StartImage = new CachedImage(false, true)
                {
                    Aspect = Aspect.Fill
                };
                this.StartImage.UrlSource = converter.getResizedImageUrl(MainPage.instanceConfig.StartImage, converter.PreferedWidth, converter.PreferedHeight, true);
                this.StartImage.AltText = "";

                this.slGemeindeName = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand };
                var lblGemeindeName = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelKioskGemeindeName, null);
                lblGemeindeName.Text = MainPage.instanceConfig.HeaderTitle;
                this.slGemeindeName.Children.Add(lblGemeindeName);

                AbsoluteLayout.SetLayoutBounds(StartImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(StartImage, AbsoluteLayoutFlags.SizeProportional);

                // Width and height of -1 let the label stack size itself; the proportional
                // position places it horizontally centred, a quarter of the way down.
                AbsoluteLayout.SetLayoutBounds(slGemeindeName, new Rectangle(0.5, 0.25, -1, -1));
                AbsoluteLayout.SetLayoutFlags(slGemeindeName, AbsoluteLayoutFlags.PositionProportional);

                AbsoluteLayout.SetLayoutBounds(overlayImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(overlayImage, AbsoluteLayoutFlags.SizeProportional);

                // In fullscreen mode the start image and name lie under the overlay image.
                // Otherwise the overlay image is alone, and LoadOverlay can slide it in from the
                // bottom.
                if (kiosk.fullscreenOverlay)
                {
                    alImgOverlay.Children.Add(StartImage);
                    alImgOverlay.Children.Add(slGemeindeName);
                }
                // Added last so it draws above StartImage and the name.
                alImgOverlay.Children.Add(overlayImage);
                
                   
            }

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                if (OnFotoClicked != null)
                    OnFotoClicked(this, (KioskLoadEventArgs)tgr.CommandParameter);
            };
            // The overlay tap always passes null to OnFotoClicked handlers.
            tgr.CommandParameter = null;
            alImgOverlay.GestureRecognizers.Add(tgr);

            AbsoluteLayout alCtr = new AbsoluteLayout();
            alCtr.Children.Add(this.alImgView);
            alCtr.Children.Add(alImgOverlay);

            this.Content = alCtr;

            // Each pane fills alImgView for now; SetTimelineLayout later splits the area for
            // two-pane layouts.
            foreach (var l in lines)
            {
                l.al = new AbsoluteLayout();
                l.al.VerticalOptions = LayoutOptions.FillAndExpand;
                l.al.HorizontalOptions = LayoutOptions.FillAndExpand;
                AbsoluteLayout.SetLayoutBounds(l.al, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(l.al, AbsoluteLayoutFlags.All);
                this.alImgView.Children.Add(l.al);
            }

            alBgImg = new AbsoluteLayout();
            // The background image is created even without a photo, so SwitchPlaylist can later
            // give it a URL.
            this.bgImage = new CachedImage(false, true)
            {
                Aspect = Aspect.Fill
            };
            if (!string.IsNullOrEmpty(this.currentPlayList.hintergrundfoto))
            {
                this.bgImage.BackgroundColor = this.currentPlayList.getColor();
                this.bgImage.UrlSource = converter.getResizedImageUrl(this.currentPlayList.hintergrundfoto, converter.PreferedWidth, converter.PreferedHeight, true);
                this.bgImage.AltText = "";
            }

            AbsoluteLayout.SetLayoutBounds(this.bgImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this.bgImage, AbsoluteLayoutFlags.SizeProportional);
            alBgImg.Children.Add(this.bgImage);

            AbsoluteLayout.SetLayoutBounds(alBgImg, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(alBgImg, AbsoluteLayoutFlags.All);
            // The background layer is visible only when the playlist has a photo.
            alBgImg.IsVisible = !string.IsNullOrEmpty(this.currentPlayList.hintergrundfoto);

            ((AbsoluteLayout)this.Content).Children.Insert(0, alBgImg);

            // With initial set, LoadOverlay does not decrement the countdown; it only shows the
            // overlay if the countdown is already due.
            LoadOverlay(true);
        }
        public delegate void FotoClicked(object sender, EventArgs e);
        /// <summary>
        /// Raised on taps on the overlay or on a pane image. The argument is a KioskLoadEventArgs
        /// for PDF items and null otherwise.
        /// </summary>
        public event FotoClicked OnFotoClicked = null;

        /// <summary>
        /// Swaps in another playlist without rebuilding the view. It updates the background, resets
        /// currentTimeline and calls LoadDetailData(true), so the first timeline of the new
        /// playlist is laid out and every line's item is loaded.
        /// </summary>
        public void SwitchPlaylist(jsonKioskPlaylist CurrentPlayList, jsonKiosk kiosk)
        {
            this.kioskTimelines = CurrentPlayList.timeline;
            currentPlayList = CurrentPlayList;
            // The overlay is built with the view: a kiosk that asks for one the view was built
            // without leaves the view on the kiosk it was built for.
            if (overlayImage != null || kiosk == null || kiosk.overlayTimeout <= 0)
                this.kiosk = kiosk;
            if (!string.IsNullOrEmpty(this.currentPlayList.hintergrundfoto))
            {
                this.alImgView.BackgroundColor = Color.Transparent;
            }
            else
            {
                this.alImgView.BackgroundColor = Color.Black;
            }
                

            if (!string.IsNullOrEmpty(this.currentPlayList.hintergrundfoto))
            {
                var converter = new ImageSourceValueConverter() { PreferedWidth = (int)LayoutSettings.appContainerWidth, PreferedHeight = (int)LayoutSettings.appContainerHeight };
                string source = converter.getResizedImageUrl(this.currentPlayList.hintergrundfoto, converter.PreferedWidth, converter.PreferedHeight, true);
                // Comparing the resized URL leaves an unchanged background image as it is.
                if (bgImage.UrlSource != source)
                {
                    this.bgImage.BackgroundColor = this.currentPlayList.getColor();
                    this.bgImage.UrlSource = source;
                    this.bgImage.AltText = "";
                }
            }
            
            this.alBgImg.IsVisible = !string.IsNullOrEmpty(this.currentPlayList.hintergrundfoto);

            currentTimeline = null;
            LoadOverlay(true);
            // initial skips advancing lines and loads every line's timeline item.
            LoadDetailData(true);
        }

        /// <summary>
        /// While LoadOverlay reports an active overlay, the line timers pause. Otherwise each
        /// positive nextTimer is decremented, and reaching zero flags the line for its next item.
        /// For example, a duration of 3 flags the line on the third call after it was set. A timer
        /// of 0 or -1 never counts. The loading flag keeps a second LoadDetailData from starting
        /// while one runs.
        /// </summary>
        public void IdleTimer()
        {
            GC.Collect();
            if (initialize)
                if (!LoadOverlay())
                {
                    foreach (var item in lines)
                    {
                        if (item.nextTimer > 0)
                            if (--item.nextTimer == 0)
                                item.loadNextItem = true;
                    }

                    if (lines.Any(a => a.loadNextItem) && !loading)
                        LoadDetailData();
                }
        }

        /// <summary>
        /// Drives the overlay countdown and returns true while the overlay phase is active. Each
        /// non-initial call decrements nextOverlayTimeout; for example, a value of 1 becomes 0 and
        /// the overlay appears. Values 0 through -4 return true. Below -5 the countdown restarts
        /// from overlayTimeout and the overlay is hidden. Without a kiosk or with no positive
        /// overlayTimeout, the method always returns false.
        /// </summary>
        private bool LoadOverlay(bool initial = false)
        {
            var firstStart = initial;
            if (kiosk != null && kiosk.overlayTimeout > 0)
            {
                if (!firstStart)
                    kiosk.nextOverlayTimeout--;

                if (kiosk.nextOverlayTimeout <= 0 && kiosk.nextOverlayTimeout > -5)
                {
                    // The show is started only when the overlay is hidden, so later calls in the
                    // same phase do not restart the slide.
                    if (!alImgOverlay.IsVisible)
                        Device.BeginInvokeOnMainThread(() => {

                            // A slide-in applies only to non-fullscreen overlays after the first
                            // call with animation enabled. The image starts one container height
                            // below and moves up over 1000 ms.
                            if (!kiosk.fullscreenOverlay 
                                && !firstStart 
                                && App.IsAnimationEnabled())
                                overlayImage.TranslationY = LayoutSettings.appContainerHeight;

                            alImgOverlay.IsVisible = true;
                            alImgOverlay.ForceLayout();

                            if (!kiosk.fullscreenOverlay 
                                && !firstStart 
                                && App.IsAnimationEnabled())
                            {
                                try
                                {
                                    overlayImage.TranslateTo(0, 0, 1000, Easing.Linear);
                                }
                                catch (Exception ex)
                                {
                                    // If the animation call throws, the image is placed at its
                                    // final position directly.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (overlayImage != null && alImgOverlay != null)
                                        { 
                                            overlayImage.TranslationY = 0;
                                            alImgOverlay.IsVisible = true;
                                            alImgOverlay.ForceLayout();
                                        }

                                    });
                                }
                            }

                        });
                            


                    return true;
                }
                else if (kiosk.nextOverlayTimeout < -5)

                {
                    // Resetting here starts the next countdown, so the overlay returns after
                    // overlayTimeout further calls.
                    kiosk.nextOverlayTimeout = kiosk.overlayTimeout;

                    Device.BeginInvokeOnMainThread(() => {

                        // The overlay image slides back down and the layer is hidden once that
                        // animation completes. Without animation, or in fullscreen mode, the layer
                        // is hidden at once.
                        if (!kiosk.fullscreenOverlay && App.IsAnimationEnabled() && overlayImage != null)
                        { 
                            try
                            {
                                overlayImage.TranslateTo(0, LayoutSettings.appContainerHeight, 1000, Easing.Linear).ContinueWith(t =>
                                     Device.BeginInvokeOnMainThread(() =>
                                     {
                                         if (alImgOverlay != null)
                                         { 
                                             alImgOverlay.IsVisible = false;
                                             alImgOverlay.ForceLayout();
                                         }

                                     })   
                                );
                            }
                            catch (Exception ex)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (alImgOverlay != null)
                                    {
                                        alImgOverlay.IsVisible = false;
                                        alImgOverlay.ForceLayout();
                                    }

                                });  
                            }
                            
                        } else
                        {
                            if (alImgOverlay != null)
                            {
                                alImgOverlay.IsVisible = false;
                                alImgOverlay.ForceLayout();
                            }
                        }

                    });
                }
            }

            // False lets IdleTimer count the line timers down.
            return false;
        }


        public class LoadContentKioskEventArgs : LoadContentEventArgs
        {
            public jsonKioskPlaylist CurrentPlayList { get; set; }
        }

        /// <summary>
        /// Passed to OnFotoClicked for PDF items; isKiosk defaults to true.
        /// </summary>
        public class KioskLoadEventArgs : MasterDetailView.ActionLoadEventArgs
        {
            public Boolean isKiosk = true;
        }

        /// <summary>
        /// Sets loading before the task starts, so an IdleTimer call in between starts no second
        /// pass. The task advances the flagged lines and moves to the next timeline once both lines
        /// are Stopped. It then fetches items for lines that need a reload and shows the next image
        /// on each flagged line.
        /// </summary>
        public void LoadDetailData(bool initial = false)
        {
            loading = true;
            Task.Factory.StartNew(() =>
            {
                if (currentTimeline == null)
                {
                    // An empty timeline list gives null here; SetTimelineLayout then throws, and
                    // the continuation treats that as a failed load.
                    currentTimeline = kioskTimelines.FirstOrDefault();
                    SetTimelineLayout();
                }
                if (!initial)
                {
                    NextTimelineItem(lines);
                }

                // A single running line keeps the timeline going; only when every line is Stopped
                // does the view move on.
                if (lines.All(a => a.eStatus == KioskLine.Status.Stopped))
                {
                    //next timeline
                    var ct = kioskTimelines.Skip(kioskTimelines.IndexOf(currentTimeline) + 1).FirstOrDefault();
                    if (ct == null)
                    {
                        // Clearing initialize halts IdleTimer's countdown until a later pass sets
                        // it again.
                        this.initialize = false;
                        MainPage.idleTimeout = 1;//sorgt für den restart der Timeline!
                        return;
                    }
                    else
                    {
                        currentTimeline = ct;
                        SetTimelineLayout();
                    }
                }

                foreach (var item in lines)
                {
                    // On an initial pass every line is loaded. LoadTimelineItem skips lines that
                    // have no current timeline item.
                    if (initial || item.eLoadTimelineItem == KioskLine.LoadTimelineItem.Yes)
                    {
                        LoadTimelineItem(item);
                    }
                }

                foreach (var item in lines)
                {
                    // SetTimeLineItem sets loadNextItem for any non-null list, so a newly laid-out
                    // timeline shows its first images in this same pass.
                    if (item.loadNextItem)
                    {
                        ShowKioskItem(item);
                    }
                    item.loadNextItem = false;
                }

                // The first completed pass enables IdleTimer's countdown.
                if (!this.initialize)
                    this.initialize = true;
            }).ContinueWith(t =>
            {
                // The flag is cleared whether the task succeeded or failed.
                loading = false;
                // A failed load restarts the timeline, as its end does.
                if (t.Exception != null)
                {
                    this.initialize = false;
                    MainPage.idleTimeout = 1;
                }
            });
        }

        /// <summary>
        /// For each flagged line that has items, it moves to the next kiosk item. Past the last
        /// item it moves to the next timeline item and asks for a reload. Past the last timeline
        /// item it rewinds to the first one and marks the line Stopped. A line whose KioskItems is
        /// null only has its reload request cleared.
        /// </summary>
        private void NextTimelineItem(List<KioskLine> lines)
        {
            foreach (var item in lines)
            {
                // Cleared first, so only lines that moved past their last item are reloaded.
                item.eLoadTimelineItem = KioskLine.LoadTimelineItem.No;

                if (item.KioskItems != null)
                    if (item.loadNextItem)
                    {
                        // IndexOf returns -1 for a null current item, so Skip(0) picks the first
                        // item. With items [a, b] and b current, Skip(2) yields null.
                        item.CurrentKioskItem = item.KioskItems.Skip(item.KioskItems.IndexOf(item.CurrentKioskItem) + 1).FirstOrDefault();
                        if (item.CurrentKioskItem == null)
                        {
                            var cti = item.currentTimelineItemList.Skip(item.currentTimelineItemList.IndexOf(item.currentTimelineItem) + 1).FirstOrDefault();

                            if (cti == null)
                            {
                                item.currentTimelineItem = item.currentTimelineItemList.FirstOrDefault();
                                item.eStatus = KioskLine.Status.Stopped;
                            }
                            else
                            {
                                if (cti != item.currentTimelineItem)
                                {
                                    item.currentTimelineItem = cti;
                                }
                            }

                            // This is also set for a Stopped line, so while the other line still
                            // runs, this line reloads its first timeline item and keeps cycling.
                            item.eLoadTimelineItem = KioskLine.LoadTimelineItem.Yes;
                        }
                        else
                        {
                            // Each kiosk item stays for the timeline item's duration, counted in
                            // IdleTimer calls.
                            item.nextTimer = item.currentTimelineItem.duration;
                        }

                    }
            }
        }

        /// <summary>
        /// A null list turns the line off completely: Stopped, no reload, nextTimer -1, which never
        /// fires. A non-null list starts the line running on its first item and asks for it to be
        /// loaded and shown; an empty one leaves the line Stopped, so the other line decides when
        /// the timeline ends.
        /// </summary>
        public void SetTimeLineItem(List<jsonKioskTimelineItem> timelineitem, KioskLine line)
        {
            line.currentTimelineItemList = timelineitem;
            line.currentTimelineItem = line.currentTimelineItemList != null ? line.currentTimelineItemList.FirstOrDefault() : null;
            line.nextTimer = line.currentTimelineItem != null ? line.currentTimelineItem.duration : -1;
            line.eStatus = (line.currentTimelineItem != null ? KioskLine.Status.Running : KioskLine.Status.Stopped);
            line.eLoadTimelineItem = timelineitem != null ? KioskLine.LoadTimelineItem.Yes : KioskLine.LoadTimelineItem.No;
            line.loadNextItem = timelineitem != null;
        }

        /// <summary>
        /// Assigns timeline items to the lines for the current timeline's layout type; the
        /// assignments are made immediately. The pane geometry is then rearranged on the main
        /// thread. The default layout puts every item on the first line, gives the other lines a
        /// null list, and lets the first pane fill the area.
        /// </summary>
        private void SetTimelineLayout()
        {
            var layoutTypId = currentTimeline.layouttypid;

            switch (layoutTypId)
            {
                case (int)gem2go.data.json.LayoutType.TimelineTwoLinesVertical:
                case (int)gem2go.data.json.LayoutType.TimelineTwoLinesVerticalAfterHorizontal:

                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (i == 0)
                        {
                            // The first pane shows MEDIUM items, plus items whose positiontypid is
                            // int.MinValue. The second pane takes only LARGE_RIGHT items. An empty
                            // list here leaves its line Stopped.
                            SetTimeLineItem(currentTimeline.timelineitem.Where(w => w.positiontypid == (int)gem2go.data.json.kachelgruppen_position.MEDIUM || w.positiontypid == int.MinValue).ToList(), lines[i]);
                        }
                        else if (i == 1)
                        {
                            SetTimeLineItem(currentTimeline.timelineitem.Where(w => w.positiontypid == (int)gem2go.data.json.kachelgruppen_position.LARGE_RIGHT).ToList(), lines[i]);
                        }
                        else
                        {
                            // Lines beyond the second get a null list, so they are turned off
                            // entirely.
                            SetTimeLineItem(null, lines[i]);
                        }
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.alImgView.Padding = new Thickness(0, 0, 0, 0);
                        if (!string.IsNullOrEmpty(this.currentPlayList.hintergrundfoto))
                        {
                            // Padding frames the panes inside the background photo. For example, a
                            // container height of 1080 gives a top padding of (int)113.4 = 113.
                            // The bottom padding is 5 for the vertical layout and 50 otherwise.
                            this.alImgView.Padding = new Thickness(50, (int)(LayoutSettings.appContainerHeight * 0.105), 50, currentTimeline.layouttypid == (int)gem2go.data.json.LayoutType.TimelineTwoLinesVertical ? 5 : 50);
                        }

                        AbsoluteLayout.SetLayoutBounds(this.alImgView, new Rectangle(0, 0, 1, 1));
                        AbsoluteLayout.SetLayoutFlags(this.alImgView, AbsoluteLayoutFlags.All);

                        for (int i = 0; i < lines.Count; i++)
                        {
                            lines[i].al.Children.Clear();
                            // Leaves a 5-unit gap between the panes: below the first pane, and
                            // above the second except in the vertical layout.
                            lines[i].al.Padding = new Thickness(0, i == 1 && currentTimeline.layouttypid != (int)gem2go.data.json.LayoutType.TimelineTwoLinesVertical ? 5 : 0, 0 , i == 0 ? 5 : 0);
                                
                            if(currentTimeline.layouttypid == (int)gem2go.data.json.LayoutType.TimelineTwoLinesVertical)
                                AbsoluteLayout.SetLayoutBounds(lines[i].al, new Rectangle(i == 0 ? 0 : 1, i == 0 ? 0 : 1, i == 0 ? 1 : 0.56, 0.5));
                            else
                                AbsoluteLayout.SetLayoutBounds(lines[i].al, new Rectangle(0, i == 0 ? 0 : 1, 1, 0.5));
                            
                            AbsoluteLayout.SetLayoutFlags(lines[i].al, AbsoluteLayoutFlags.All);
                            // Only the first two panes are shown.
                            lines[i].al.IsVisible = i < 2;
                        }
                        
                        this.alImgView.ForceLayout();
                    });
                    break;
                default:
                    for (int i = 0; i < lines.Count; i++)
                    {
                        // Only the first line gets items, so only it can keep the timeline from
                        // ending.
                        SetTimeLineItem(i == 0 ? currentTimeline.timelineitem : null, lines[i]);
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.alImgView.Padding = new Thickness(0, 0, 0, 0);
                        if (!string.IsNullOrEmpty(this.currentPlayList.hintergrundfoto))
                        {
                            this.alImgView.Padding = new Thickness(50, (int)(LayoutSettings.appContainerHeight * 0.105), 50, 50);
                        }

                        AbsoluteLayout.SetLayoutBounds(this.alImgView, new Rectangle(0, 0, 1, 1));
                        AbsoluteLayout.SetLayoutFlags(this.alImgView, AbsoluteLayoutFlags.All);

                        for (int i = 0; i < lines.Count; i++)
                        {
                            lines[i].al.Children.Clear();
                            lines[i].al.IsVisible = i == 0;
                            lines[i].al.Padding = new Thickness(0, 0 , 0, 0);
                            AbsoluteLayout.SetLayoutBounds(lines[i].al, new Rectangle(0, 0, 1, 1));
                            AbsoluteLayout.SetLayoutFlags(lines[i].al, AbsoluteLayoutFlags.All);
                        }
                        this.alImgView.ForceLayout();
                    });
                    break;
            }
        }

        /// <summary>
        /// Reads the item and the pane before posting to the main thread, so later changes to the
        /// line do not affect this display. A null item leaves the pane's current image in place.
        /// </summary>
        private void ShowKioskItem(KioskLine line)
        {
            gem2go.data.sql.kioskItem itemToShow = line.CurrentKioskItem;
            var gridLayout = line.al;
            Device.BeginInvokeOnMainThread(() =>
            {
 
                if (itemToShow != null)
                {
                    if (line.curImage != null)
                        line.curImage = null;
                    // A new image is built on each show, so any earlier gesture recognizer and
                    // CommandParameter are discarded with the old image.
                    line.curImage = new CachedImage(true, false)
                    {
                        Aspect = Aspect.AspectFit
                    };
                    line.curImage.WidthRequest = LayoutSettings.appContainerWidth;
                    line.curImage.HeightRequest = LayoutSettings.appContainerHeight;
                    // The URL is requested at physical pixel size; for example, a 1920x1080
                    // container at density 2 asks for 3840x2160.
                    line.curImage.UrlSource = itemToShow.getResizedImageUrl(itemToShow.Foto, (int)(LayoutSettings.appContainerWidth * LayoutSettings.appDisplayDensity), (int)(LayoutSettings.appContainerHeight * LayoutSettings.appDisplayDensity), false);
                    if (!string.IsNullOrEmpty(itemToShow.AltBez))
                        line.curImage.AltText = itemToShow.AltBez;

                    AbsoluteLayout.SetLayoutBounds(line.curImage, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(line.curImage, AbsoluteLayoutFlags.All);

                    line.tgr = new TapGestureRecognizer();
                    line.tgr.Tapped += (s, e) =>
                    {
                        if (OnFotoClicked != null)
                            OnFotoClicked(this, (KioskLoadEventArgs)line.tgr.CommandParameter);
                    };
                    // Only items whose file extension ends in .pdf, compared without regard to
                    // case, give a tap a file action.
                    if (!string.IsNullOrEmpty(itemToShow.Datei)
                        && !string.IsNullOrEmpty(itemToShow.DateiExtension)
                        && itemToShow.DateiExtension.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                    {
                        line.tgr.CommandParameter = new KioskLoadEventArgs()
                        {
                            TypeOfAction = MasterDetailView.ActionType.File,
                            ActionValue = new MasterDetailView.FileData()
                            {
                                FileBez = itemToShow.Bezeichnung,
                                FileUrl = itemToShow.Datei,
                                FileSize = "unknown",
                                FileExtension = itemToShow.DateiExtension
                            }
                        };
                    }
                    else
                    {
                        // Other items tap through with a null argument.
                        line.tgr.CommandParameter = null;
                    }
                    line.curImage.GestureRecognizers.Add(line.tgr);

                    // Clearing first leaves exactly one image in the pane.
                    gridLayout.Children.Clear();
                    gridLayout.Children.Insert(0, line.curImage);
                    gridLayout.ForceLayout();
                }
            });
        }

        /// <summary>
        /// Restarts the line's timer and fetches the timeline item's entries, blocking on the HTTP
        /// task inside the background pass. The function type id is turned into the request name
        /// through KachelGruppeItem.getFunktion. An exception from the fetch ends the pass and
        /// triggers the restart in LoadDetailData's continuation.
        /// </summary>
        private void LoadTimelineItem(KioskLine line)
        {
            if (line.currentTimelineItem != null)
            {
                line.nextTimer = line.currentTimelineItem.duration;
                var kachelGruppe = new gem2go.data.json.jsonGmdKonfig.KachelGruppeItem();
                kachelGruppe.funktiontypid = line.currentTimelineItem.funktiontypid;
                var values = instanceHttpConnection.getDataList<jsonKioskItem>(kachelGruppe.getFunktion.ToString(), new KeyValuePair<string, string>("isslideshow", "true"), new KeyValuePair<string, string>("detailonr", line.currentTimelineItem.detailonr.ToString()), new KeyValuePair<string, string>("onrgnr", line.currentTimelineItem.onrgnr.ToString())).Result;
                // A positive nrofentries caps the list; for example, 5 keeps the first 5 of 12
                // results. Zero or less keeps them all.
                if (line.currentTimelineItem.nrofentries > 0 && values != null)
                {
                    values = values.Take(line.currentTimelineItem.nrofentries).ToList();
                }
                // With no results, KioskItems and CurrentKioskItem keep their previous values.
                if (values != null && values.Any())
                {
                    var kioskItems = new List<gem2go.data.sql.kioskItem>();
                    foreach (var item in values)
                    {
                        // Entries without a photo are dropped. If every entry lacks one, the list
                        // is empty, CurrentKioskItem becomes null and the pane keeps its old
                        // image.
                        if (!string.IsNullOrEmpty(item.foto))
                        {
                            var si = new gem2go.data.sql.kioskItem();
                            si.loadFromJson(instanceHttpConnection.Gnr, false, item);
                            kioskItems.Add(si);
                        }
                    }
                    line.KioskItems = kioskItems;
                    line.CurrentKioskItem = line.KioskItems.FirstOrDefault();
                }

            }
        }

    }
}
