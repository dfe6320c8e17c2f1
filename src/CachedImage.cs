/*
 * Shows a remote image through a file cache on the device and can let the user zoom and pan it.
 * When UrlSource changes, an existing cache file is shown at once and the instance joins a queue
 * shared by all instances. One background loop takes queued images, asks the server for a newer
 * file with If-Modified-Since, stores any new image and sets Source from the cache file on the
 * main thread. Cache names already checked this run are remembered, so repeated URLs skip the
 * request. Pinch, pan and double tap change Scale and the anchor point, and OnFotoZoomed reports
 * the result.
 */
using Gem2Go.views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using System.Net.Http;
using System.Net;
using FileInfo = gem2go.data.FileInfo;

namespace Gem2Go
{
    public class CachedImage : Image
    {
        /// <summary>
        /// Set the first time the queue runs empty, so the ClearCache call on the native file layer
        /// happens at most once per process.
        /// </summary>
        private static bool cacheCleared = false;

        /// <summary>
        /// Queue of instances waiting for the loader, shared by every CachedImage; all access goes
        /// through lock(imageLoaders).
        /// </summary>
        private static List<CachedImage> imageLoaders = new List<CachedImage>();
        /// <summary>
        /// Non-null while the loader loop is active. processImageQueu uses it to start at most one
        /// loop, and the loop sets it back to null when it finds the queue empty.
        /// </summary>
        private static Task imageLoaderTask = null;

        /// <summary>
        /// Cache file names whose server copy was already checked during this run, guarded by
        /// lock(imagesTested). A name is removed again when reading its cached file fails, which
        /// lets the next UrlSource change queue a new check.
        /// </summary>
        private static HashSet<string> imagesTested = new HashSet<string>();

        public string UrlSource
        {
            get
            {
                string retValue = (string)this.GetValue(CacheUrlSource);
                // Relative paths get the instance root domain in front: "img/a.png" becomes
                // MainPage.instanceRootDomain + "/img/a.png", while values starting with "http"
                // pass through unchanged. A null stored value comes back as an empty string,
                // because concatenating "" with null yields "".
                return (!string.IsNullOrEmpty(retValue) && !retValue.StartsWith("http") ? MainPage.instanceRootDomain + "/" : "") + retValue;
            }
            set
            {
                this.SetValue(CacheUrlSource, value);
            }
        }

        public string AltText
        {
            get
            {
                return (string)this.GetValue(AltTextProperty);
            }
            set
            {
                // Only a non-empty text puts the image into the accessibility tree, with the text
                // as its label. Bindings write AltTextProperty through SetValue directly, so these
                // two calls run only when the CLR setter is used.
                AccessibilityEffect.SetInAccessibleTree(this, !string.IsNullOrEmpty(value));
                AccessibilityEffect.SetAccessibilityLabel(this, value);
                this.SetValue(AltTextProperty, value);
            }
        }

        /// <summary>
        /// Backing store for UrlSource; CachedImage_PropertyChanged compares against its
        /// PropertyName to start loading.
        /// </summary>
        public static readonly BindableProperty CacheUrlSource =
          BindableProperty.Create(
            nameof(UrlSource), typeof(string), typeof(CachedImage),
            default(string));

        public static readonly BindableProperty AltTextProperty =
            BindableProperty.Create(
            nameof(AltText), typeof(string), typeof(TaggedImage),
            default(string));

        /// <summary>
        /// Raised when a load pass for this image finishes. The loader loop raises it on the main
        /// thread; CachedImage_PropertyChanged raises it synchronously when the cached file exists
        /// and was already checked. Having a subscriber also makes the loop post to the main thread
        /// even when nothing changed.
        /// </summary>
        public event AfterLoadingEvent AfterLoading;

        public delegate void AfterLoadingEvent(object sender, EventArgs e);

        public string GetFilename
        {
            get
            {
                return System.Text.RegularExpressions.Regex.Replace(UrlSource.ToString(), @"[^\w]", "_") + "." + "img";
            }
        }

        /// <summary>
        /// zoomedIn is true when the photo ends up enlarged beyond MIN_SCALE.
        /// </summary>
        public delegate void FotoZoomed(object sender, bool zoomedIn);


        public CachedImage(bool EnableZoom = false, bool EnableDoubleTap = true)
        {
            AltText = AppResourceTexts.sprbild; // default text, kann vom CodeBehind überschrieben werden
            // The handler reacts only to UrlSource changes, so every later assignment of UrlSource
            // starts a cache lookup.
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(CachedImage_PropertyChanged);
            this.EnableZoom = EnableZoom;
            if (EnableZoom)
            {
                PinchGestureRecognizer pinchGesture = new PinchGestureRecognizer();
                pinchGesture.PinchUpdated += OnPinchUpdated;
                GestureRecognizers.Add(pinchGesture);
                
                // On iOS the pan recognizer stays out of GestureRecognizers until the image is
                // zoomed in (see OnTapped and OnPinchUpdated). On other platforms it stays
                // attached all the time.
                pan = new PanGestureRecognizer();
                pan.PanUpdated += OnPanUpdated;
                
                if (Device.RuntimePlatform != Device.iOS)
                    GestureRecognizers.Add(pan);
                
                if (EnableDoubleTap)
                {
                    var tapGestureRecognizer = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 2
                    };
                    tapGestureRecognizer.Tapped += OnTapped;

                    GestureRecognizers.Add(tapGestureRecognizer);
                }
                // Starts from an unzoomed, centred state. Panning later works by moving
                // AnchorX/AnchorY, not the translation.
                Scale = 1;
                TranslationX = TranslationY = 0;
                AnchorX = AnchorY = 0.5;
            }
        }

        const double MIN_SCALE = 1;
        const double MAX_SCALE = 4;
        /// <summary>
        /// During a pinch the scale may overshoot both limits by 15 %, giving a range of 0.85 to
        /// 4.6. On completion it springs back into 1 to 4.
        /// </summary>
        const double OVERSHOOT = 0.15;

        /// <summary>
        /// Read in OnSizeAllocated and OnMeasure; setting it after construction does not add or
        /// remove the gesture recognizers.
        /// </summary>
        public bool EnableZoom;
        /// <summary>
        /// StartScale is Scale when a pinch begins; LastScale is the last accepted e.Scale, used to
        /// drop sudden jumps.
        /// </summary>
        double StartScale, LastScale;
        /// <summary>
        /// Pan start position, measured as a distance from the right/bottom edge and derived from
        /// the anchor.
        /// </summary>
        double LastX, LastY;
        /// <summary>
        /// False until the first size allocation with zoom enabled, so OnOrientationChanged fires
        /// only for later resizes.
        /// </summary>
        bool initialLoaded = false;
        PanGestureRecognizer pan;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width != -1 && EnableZoom)
            {   // sonst beim ImageLoading => Scale + Offset => Workaround für iOS
                // The first real allocation only marks the image as laid out; every later one
                // reports the new size through OnOrientationChanged.
                if (initialLoaded)
                    OnOrientationChanged?.Invoke(this, width, height);
                initialLoaded = true;
            }
        }

        /// <summary>
        /// Carries the new width and height passed to OnSizeAllocated.
        /// </summary>
        public delegate void OrientationChanged(object sender, double Width, double Height);

        public event FotoZoomed OnFotoZoomed;
        public event OrientationChanged OnOrientationChanged;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Each measure pass with zoom enabled resets scale, translation and anchor, so any
            // zoom is discarded whenever the layout remeasures the image.
            if (EnableZoom)
            {   // sonst beim ImageLoading => Scale + Offset => Workaround für iOS
                Scale = 1;
                TranslationX = TranslationY = 0;
                AnchorX = AnchorY = 0.5;
            }
            return base.OnMeasure(widthConstraint, heightConstraint);
        }

        private void OnTapped(object sender, EventArgs e)
        {
            // Double tap toggles the zoom. When enlarged, it animates back to scale 1 and
            // translation 0 over 250 ms (0 ms with animations off). Otherwise it zooms straight to
            // MAX_SCALE. Neither animation is awaited, so both run together.
            if (Scale > MIN_SCALE)
            {
                this.ScaleTo(1, (uint)(App.IsAnimationEnabled() ? 250 : 0), Easing.CubicInOut);
                this.TranslateTo(0, 0, (uint)(App.IsAnimationEnabled() ? 250 : 0), Easing.CubicInOut);
                // Geste (für Pan) zunächst entfernen, sonst startet bei Berührung sofort eine Verschiebung des Fotos
                if (Device.RuntimePlatform == Device.iOS)
                    GestureRecognizers.Remove(pan);
                OnFotoZoomed?.Invoke(this, false);
            }
            else
            {
                // The anchor is re-centred first, because panning may have left it anywhere in
                // 0..1.
                AnchorX = AnchorY = 0.5;
                this.ScaleTo(MAX_SCALE, (uint)(App.IsAnimationEnabled() ? 250 : 0), Easing.CubicInOut);
                if (Device.RuntimePlatform == Device.iOS)
                    GestureRecognizers.Add(pan);
                OnFotoZoomed?.Invoke(this, true);
            }
        }

        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // Panning moves the scale anchor instead of translating. Started stores the
                    // anchor as a distance from the right/bottom edge, and Running turns that
                    // distance plus the finger offset back into an anchor. Example: Width 400 and
                    // AnchorX 0.5 give LastX 200; dragging right by 100 gives AnchorX 1 - 300/400
                    // = 0.25, so the enlarged image shifts right with the finger.
                    LastX = (1 - AnchorX) * Width;
                    LastY = (1 - AnchorY) * Height;
                    break;

                case GestureStatus.Running:

                    // Clamping to 0..1 keeps the image covering the view: at 0 the scaled left
                    // edge stays at the view's left edge, and at 1 the right edge stays at the
                    // view's right edge.
                    AnchorX = Clamp(1 - (LastX + e.TotalX) / Width, 0, 1);
                    AnchorY = Clamp(1 - (LastY + e.TotalY) / Height, 0, 1);


                    break;
            }
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    // Scaling pivots on the pinch origin, which Xamarin reports in relative 0..1
                    // coordinates, the same range as the anchor.
                    LastScale = e.Scale;
                    StartScale = Scale;
                    AnchorX = e.ScaleOrigin.X;
                    AnchorY = e.ScaleOrigin.Y;
                    break;
                case GestureStatus.Running:
                    // Skips negative values and any step that differs from the last accepted one
                    // by more than 30 % of it. With LastScale 1.0, an e.Scale of 1.4 is ignored
                    // while 1.2 is applied.
                    if (e.Scale < 0 || Math.Abs(LastScale - e.Scale) > ((LastScale * 1.30) - (LastScale)))
                        break;
                    LastScale = e.Scale;
                    // e.Scale is the relative change since the previous update, so its excess over
                    // 1 is weighted by the scale at gesture start: Scale 2, StartScale 2 and
                    // e.Scale 1.05 give 2 + 0.05*2 = 2.1.
                    double current = Scale + (e.Scale - 1) * StartScale;
                    // Clamped to 0.85..4.6; the Completed branch pulls values outside 1..4 back.
                    Scale = Clamp(current, MIN_SCALE - (MIN_SCALE * OVERSHOOT), MAX_SCALE + (MAX_SCALE * OVERSHOOT));
                    break;
                case GestureStatus.Completed:
                    // ScaleTo only starts the animation, so the Scale read below may still be the
                    // overshoot value; a scale of 0.9 still counts as not zoomed.
                    if (Scale > MAX_SCALE)
                        this.ScaleTo(MAX_SCALE, (uint)(App.IsAnimationEnabled() ? 250 : 0), Easing.SpringOut);
                    else if (Scale < MIN_SCALE)
                        this.ScaleTo(MIN_SCALE, (uint)(App.IsAnimationEnabled() ? 250 : 0), Easing.SpringOut);

                    if (Device.RuntimePlatform == Device.iOS)
                    // Pan ausschalten bzw. einschalten, je nach Skalierungsfaktor (Bild kleiner oder größer)
                    {
                        if (Scale <= MIN_SCALE)
                            GestureRecognizers.Remove(pan);
                        else
                            GestureRecognizers.Add(pan);
                    }

                    // Tells listeners whether the photo stays enlarged after the gesture.
                    OnFotoZoomed?.Invoke(this, Scale > MIN_SCALE);
                    break;
            }
        }

        /// <summary>
        /// Returns minimum when value is below it, maximum when value is above it, and otherwise
        /// value itself; both bounds are inclusive.
        /// </summary>
        T Clamp<T>(T value, T minimum, T maximum) where T : IComparable
        {
            if (value.CompareTo(minimum) < 0)
                return minimum;
            else if (value.CompareTo(maximum) > 0)
                return maximum;
            else
                return value;
        }

        /// <summary>
        /// Starts the single shared loader loop unless one is already active. It is called after
        /// each enqueue, so a request that arrives while the loop runs is picked up by that loop.
        /// </summary>
        private void processImageQueu()
        {
            lock (imageLoaders)
            {
                if (imageLoaderTask != null) // already running
                    return;
            }

            // Because the lambda is async, the Task itself completes at its first await. Whether
            // the loop is active is tracked only through imageLoaderTask, which the loop sets back
            // to null when the queue is empty.
            imageLoaderTask = new Task(async () =>
            {
                while (true)
                {
                    bool currentImageUpToDate = true;
                    CachedImage img = null;
                    lock (imageLoaders)
                    {
                        int indexCurrentPage = -1;
                        bool isKioskView = false;
                        bool isFotoView = false;
                        bool isMapViewRender = false;
                        // Picks the next image by scanning the queue in order and walking each
                        // image's parents. The first image under a kioskView, fotoView or
                        // MapViewRender ends the scan and is taken. Otherwise the first image
                        // under a MainPageViewContainer whose ParkPosition is Visible is kept, and
                        // an image under a parked container ends its own walk. With no match, the
                        // oldest entry at index 0 is used.
                        for (int i = 0; i < imageLoaders.Count; i++)
                        {
                            for (Element e = imageLoaders[i].Parent; e != null; e = e.Parent)
                            {
                                if (indexCurrentPage < 0 && e is MainPageViewContainer)
                                {   // neuste Position der MapView soll ein schnelles neuladen der Kacheln bewirken
                                    if (((MainPageViewContainer)e).ParkPosition != MainPageViewContainer.ViewParking.Visible)
                                        break; // alle Kacheln laden
                                    indexCurrentPage = i;
                                    break;
                                } // den besonders optimieren:
                                else if (e is kioskView)
                                {
                                    indexCurrentPage = i;
                                    isKioskView = true;
                                    break;
                                } // den nächst besonders optimieren:
                                else if (e is fotoView)
                                {
                                    indexCurrentPage = i;
                                    isFotoView = true;
                                    break;
                                } 
                                else if (e is MapViewRender)
                                {
                                    indexCurrentPage = i;
                                    isMapViewRender = true;
                                    break;
                                }
                            }
                            if (isKioskView || isFotoView || isMapViewRender)
                                break;
                        }
                        // jetzt fallback auf das erste Bild
                        if (indexCurrentPage < 0 || indexCurrentPage >= imageLoaders.Count)
                            indexCurrentPage = 0;
                        // Removing the chosen entry means each queued request is processed once.
                        // An instance queued again by a later UrlSource change is processed again.
                        if (imageLoaders.Count > 0)
                        {
                            img = imageLoaders[indexCurrentPage];
                            imageLoaders.RemoveAt(indexCurrentPage);

                        }
                        else
                        {
                            // With the queue empty, the loop marks itself finished while still
                            // holding the lock.
                            imageLoaderTask = null;
                            if (!cacheCleared)
                            {
                                // Runs only once per process, the first time the queue drains.
                                FileInfo.NativeFile(FileInfo.StreamMode.ClearCache, "");
                                cacheCleared = true;
                            }
                        }
                    }
                    // img stays null only when the queue was empty, which ends the loop.
                    if (img == null)
                        break;

                    // Images whose UrlSource became empty while queued are dropped without a
                    // request.
                    if (String.IsNullOrEmpty(img.UrlSource))
                        continue;

                    string fileName = img.GetFilename;

                    // A name already in imagesTested was checked against the server during this
                    // run, so no request is sent again.
                    bool bModifyDataTested = false;
                    lock (imagesTested)
                        bModifyDataTested = imagesTested.Contains(fileName);

                    if (!bModifyDataTested)
                    {
                        try
                        {
                            // The handler decompresses gzip and deflate responses before the
                            // content is written to the cache file.
                            using (HttpClientHandler httpClientHandler = new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip })
                            using (HttpClient httpClient = new HttpClient(httpClientHandler))
                            {
                                HttpResponseMessage response;
                                var request = new HttpRequestMessage(HttpMethod.Get, new Uri(img.UrlSource));
                                string Filename = img.GetFilename;
                                FileInfo.NativeFileInfo newFile = FileInfo.NativeFile(FileInfo.StreamMode.InfoOnly, Filename);
                                // Makes the request conditional. When a cache file with a known
                                // write time exists, the server may answer 304 Not Modified.
                                // IsSuccessStatusCode (200-299) rejects that answer, so the cached
                                // file stays untouched.
                                if (newFile.LastWriteTime != DateTime.MinValue)
                                    request.Headers.IfModifiedSince = new DateTimeOffset(newFile.LastWriteTime);
                                response = await httpClient.SendAsync(request);
                                if (response.IsSuccessStatusCode)
                                {
                                    // Only responses whose Content-Type starts with "image" are
                                    // stored; other successful responses leave the cache
                                    // unchanged.
                                    if (response.Content.Headers.Where(x => x.Key == "Content-Type" && x.Value.First().StartsWith("image")).Any())
                                    {
                                        try
                                        {

                                            var contentStream = await response.Content.ReadAsStreamAsync(); //get webclients response content as stream
                                            using (Stream fs = FileInfo.NativeFile(FileInfo.StreamMode.ReadWriteCreateNew, Filename).FileStream) // Create or open a file for writing on disk
                                            {
                                                await contentStream.CopyToAsync(fs); //copy the content of response's stream to file stream
                                            }

                                            // A fresh download forces Source to be reloaded from
                                            // the cache file below.
                                            currentImageUpToDate = false;

                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // The name is recorded whatever the outcome, including failed requests and
                        // non-image responses. The server is therefore asked at most once per run,
                        // unless a later read failure removes the name.
                        lock (imagesTested)
                            imagesTested.Add(fileName);
                    }
                    // This field belongs to the queued image itself.
                    if (!img.imageFromCacheLoaded)
                        currentImageUpToDate = false;

                    // Skips the main-thread post when there is nothing new to show and nobody is
                    // waiting for AfterLoading.
                    if (img.AfterLoading == null && currentImageUpToDate)
                        continue;

                    // Source must be set on the UI thread. currentImageUpToDate and fileName are
                    // declared inside the loop, so each post sees its own image's values.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!currentImageUpToDate)
                        {
                            try
                            {
                                FileInfo.NativeFileInfo newFile = FileInfo.NativeFile(FileInfo.StreamMode.InfoOnly, fileName);
                                if (newFile.FileExists)
                                {
                                    // The factory copies the whole file into a MemoryStream and
                                    // closes the file before returning, so the cache file is not
                                    // held open while the image decodes. Each call of the factory
                                    // reads the file anew.
                                    img.Source = ImageSource.FromStream(() =>
                                    {
                                        MemoryStream ms = new MemoryStream();
                                        using (Stream iStreamIn = FileInfo.NativeFile(FileInfo.StreamMode.ReadOnly, fileName).FileStream)
                                        {
                                            iStreamIn.CopyTo(ms);
                                        }
                                        ms.Position = 0;
                                        return ms;
                                    });
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        
                        // AfterLoading is raised even when the file is missing or reading it
                        // failed.
                        if (img.AfterLoading != null)
                            img.AfterLoading(img, new System.EventArgs());

                    });
                }
            });
            imageLoaderTask.Start();
        }

        /// <summary>
        /// Sets Source from the cache file on the main thread. The factory looks up GetFilename
        /// when it runs, so it reads the file for the URL current at that time. Read errors inside
        /// the factory yield an empty stream.
        /// </summary>
        private void updateImgSource_OnMainThread()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                string Filename = GetFilename;
                try
                {
                    Source = ImageSource.FromStream(() =>
                    {
                        MemoryStream ms = new MemoryStream();
                        try
                        {
                            using (Stream iStreamIn = FileInfo.NativeFile(FileInfo.StreamMode.ReadOnly, GetFilename).FileStream)
                            {
                                iStreamIn.CopyTo(ms);
                            }
                            ms.Position = 0;
                        }
                        catch (Exception)
                        {
                        }
                        return ms;
                    });
                }
                catch (Exception)
                {   // wenn die Bilddatei nicht geöffnet werden konnte
                    // Only errors from creating or assigning the source land here. They remove the
                    // name from imagesTested and clear imageFromCacheLoaded, so the loader treats
                    // the image as not loaded.
                    lock (imagesTested)
                    {
                        if (imagesTested.Contains(Filename))
                            imagesTested.Remove(Filename);
                    }
                    imageFromCacheLoaded = false;
                }
            });
        }

        /// <summary>
        /// True when a cache file existed at the last UrlSource change. The loader loop reloads
        /// Source for images where it is false, even without a new download.
        /// </summary>
        bool imageFromCacheLoaded = false;
        private void CachedImage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes of UrlSource start loading; other property changes are ignored.
            if (e.PropertyName == CacheUrlSource.PropertyName)
            {
                Uri uri;

                // Relative values are already absolute here, because the getter prefixes the root
                // domain. An empty or unparsable URL clears Source instead.
                if (Uri.TryCreate(UrlSource, UriKind.Absolute, out uri))
                {
                    bool bModifyDataTested;
                    string Filename = GetFilename;
                    imageFromCacheLoaded = false;
                    try
                    {
                        // An existing cache file is shown right away, before any server check.
                        imageFromCacheLoaded = FileInfo.NativeFile(FileInfo.StreamMode.InfoOnly, Filename).FileExists;
                        if (imageFromCacheLoaded)
                        {
                            // DeviceExtensions.OnPlatform gets two actions here: one waits 300 ms
                            // on a pool thread before loading, the other loads at once. Both end
                            // on the main thread.
                            DeviceExtensions.OnPlatform(null, null,
                                () =>
                                {
                                    Task.Run(async () =>
                                    {
                                        await Task.Delay(300);
                                        updateImgSource_OnMainThread();
                                    });
                                },
                                () =>
                                {
                                    updateImgSource_OnMainThread();
                                });
                        }
                    }
                    catch (Exception)
                    {
                        // If the cache check failed, the file is no longer marked as tested, so
                        // the server is asked again.
                        lock (imagesTested)
                        {
                            if (imagesTested.Contains(Filename))
                                imagesTested.Remove(Filename);
                        }
                    }

                    lock (imagesTested)
                        bModifyDataTested = !imagesTested.Contains(Filename);

                    // Queues the image when its server copy was not checked this run or no cache
                    // file exists. Example: the first image with a URL is shown from cache and
                    // still queued for a check; a later image with the same URL and a cached file
                    // skips the queue.
                    if (bModifyDataTested || !imageFromCacheLoaded)
                    {
                            lock (imageLoaders)
                                imageLoaders.Add(this);
                            processImageQueu();
                    }
                    else
                    {
                        // Already cached and checked, so AfterLoading is raised synchronously on
                        // the calling thread.
                        AfterLoading?.Invoke(this, new System.EventArgs());
                    }
                }
                else
                {
                    // Clearing Source stops the old picture from staying visible after an invalid
                    // URL.
                    Source = null;
                }
            }
        }



    }
}
