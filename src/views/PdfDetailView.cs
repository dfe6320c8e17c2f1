/*
 * Displays the file named by a dateiItem's datei URL inside the detail view, with one path for iOS
 * and another for every other platform. On iOS, a zoomable WebViewRender is placed in a grey
 * StackLayout and added as a full-width container. Its navigation events route links elsewhere and
 * its load events drive the shared busy indicator, and that path returns without waiting. On other
 * platforms, a PdfWebViewRender becomes the page content, and loadDetailData blocks until its
 * Navigated event sets arePdfLoaded or 30 seconds pass.
 */
using System;
using System.Threading;

using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;

namespace Gem2Go.views
{
    class PdfDetailView : MasterDetailView
    {
        /// <summary>
        /// Starts unsignalled and is set only by PdfView_Navigated. Being auto-reset, each Set
        /// releases the single WaitOne in loadDetailData at most once.
        /// </summary>
        AutoResetEvent arePdfLoaded;
        busyIndicatorView busyIndicator;

        public dateiItem itemData = null;

        public PdfDetailView( busyIndicatorView busyIndicator)
        {
            this.busyIndicator = busyIndicator;
            this.arePdfLoaded = new AutoResetEvent(false);
        }

        /// <summary>
        /// Does nothing when SourceItem is null or not a dateiItem. Views are created or attached
        /// only inside BeginInvokeOnMainThread callbacks, while the thread running this method is
        /// the one that waits.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            
            // data.SourceItem auf dateiItem casten und daten übergeben
            if (data.SourceItem != null && data.SourceItem is dateiItem)
            {
                itemData = (data.SourceItem as dateiItem);
                // On iOS the whole setup runs in one main-thread callback, and the method returns
                // without touching arePdfLoaded.
                if (Device.RuntimePlatform == "iOS")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        WebViewRender PdfView = new WebViewRender() {
                            AllowZoom = true,
                            AllowLinkKlick = true,
                            NoWebViewResize = true,
                            NoBounces = true,
                            LoadMetaData = true
                        };

                        PdfView.VerticalOptions = LayoutOptions.FillAndExpand;
                        PdfView.HorizontalOptions = LayoutOptions.FillAndExpand;

                        StackLayout stack = new StackLayout() {
                            BackgroundColor = Color.Gray,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children = { PdfView }
                        };
                        this.addContainer(MasterDetailView.ContainerType.FullWidth, stack);

                        // Handles each navigation in order. A null URL gives false. A URL on the
                        // same host as the file opens in the app as a generic link view and gives
                        // true. about:blank gives false. Any other absolute URL is handed on as a
                        // web action and gives true. A relative URL gives true with no action.
                        PdfView.OnNavigateTo += (object s, Uri u) =>
                        {
                            if (u == null)
                            {
                                return false;
                            }

                            // This runs before the about:blank test, so a URL on the file's own
                            // host is matched here first.
                            if (u.Host == new Uri(itemData.datei).Host)
                            {
                                OnSwitchContent(this, new LoadContentEventArgs
                                {
                                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                    TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.link,
                                    SourceItemData = new htmlLinkItem
                                    {
                                        Url = u.OriginalString
                                    }
                                });
                                return true;
                            }

                            if (u.ToString().StartsWith("about:blank"))
                                return false;

                            if (u.IsAbsoluteUri)
                            {
                                OnSwitchContent(this, new ActionLoadEventArgs
                                {
                                    TypeOfAction = MasterDetailView.ActionType.Web,
                                    ActionValue = u.OriginalString
                                });
                                return true;
                            }

                            return true;
                        };

                        PdfView.OnLoadFinished += (object s, Uri u) =>
                        {
                            // The indicator may be null; in that case both load handlers do
                            // nothing.
                            if (busyIndicator != null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    busyIndicator.setLoading(false);
                                });
                            }
                        };

                        PdfView.OnLoadStarted += (object s, Uri u) =>
                        {
                            if (busyIndicator != null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    busyIndicator.setLoading(true);
                                });
                            }
                        };

                        // The source is assigned last, after every handler is attached, so the
                        // first load's events reach them.
                        var source = new UrlWebViewSource();
                        source.Url = itemData.datei;
                        PdfView.Source = source;
                        return;
                    });
                    return;
                }

                PdfWebViewRender PdfView2 = new PdfWebViewRender();
                PdfView2.Uri = itemData.datei;
                // Subscribed before the view is shown, so the Navigated signal for the first load
                // cannot be missed.
                PdfView2.Navigated += PdfView_Navigated;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Places the view at the top-left, at full parent width, with height sized to
                    // its content.
                    AbsoluteLayout.SetLayoutBounds(PdfView2, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(PdfView2, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
                    PdfView2.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    this.Content = PdfView2;
                });

                // Returns on the signal or after 30000 ms, whichever comes first. The result is
                // not checked, so a timeout returns the same way as a signal.
                this.arePdfLoaded.WaitOne(30000);
            }
        }

        void PdfView_Navigated(object sender, WebNavigatedEventArgs e)
        {
                this.arePdfLoaded.Set();

        }
    }
}
