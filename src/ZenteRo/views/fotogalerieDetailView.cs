/*
 * Shows one photo gallery as a heading, a shortened description with an optional "more" expander,
 * and a two-column grid of square thumbnails that open the fullscreen photo view. Entries are
 * fetched on a background thread; each valid one is stored in itemData and a matching grid cell is
 * queued to the main thread, so grid child i belongs to itemData[i]. The first queued step also
 * builds the header, and the loading thread waits on an AutoResetEvent until that step is done.
 * Thumbnails below the first screen get their image URL from the scroll handler.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Threading;

namespace Gem2Go.views
{
    public class fotogalerieDetailView : MasterDetailView
    {
        /// <summary>
        /// Every photo with both a thumbnail and a photo URL, in grid order; this same list is
        /// handed to the fullscreen view.
        /// </summary>
        private List<fotogalerieItem> itemData;
        private StackLayout slDescription;
        private TextLabel lblDescription;
        private Grid fotoContainer;

        public fotogalerieDetailView()
        {
            this.itemData = new List<fotogalerieItem>();
            this.scrollView.Scrolled += ScrollView_Scrolled;
        }

        /// <summary>
        /// Only thumbnail taps act here: the command parameter is the tapped fotogalerieItem, and
        /// the whole gallery list travels with it so the fullscreen view can show the rest.
        /// </summary>
        protected override void DoSwitchContent(object sender, EventArgs e)
        {
            if (e is TappedEventArgs)
            {
                OnSwitchContent(sender, new LoadContentFotogalerieEventArgs()
                {
                    Target = LoadContentEventArgs.SwitchTarget.FullscreenFotoView,
                    SourceItemData = (itemBase)((TappedEventArgs)e).Parameter,
                    GalerieItems = itemData
                });
            }
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            List<jsonFotogalerieListItem> galerieitemlist = connection.getDataList<jsonFotogalerieListItem>(data.Funktion.ToString(),
                                                    new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                                                    new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            if (galerieitemlist != null)
            {
                // These make only the first valid entry synchronous: an event is created for it,
                // the loop waits until its main-thread step sets the event, and then the flag
                // stops any further events.
                bool doBlockLoading = false;
                WebViewRender wvr = null;
                AutoResetEvent autoEvent = null;
                foreach (jsonFotogalerieListItem jfgi in galerieitemlist)
                {
                    // Entries missing either the thumbnail or the photo URL are skipped and get no
                    // grid cell.
                    if (!string.IsNullOrEmpty(jfgi.thumbnail) && !string.IsNullOrEmpty(jfgi.foto))
                    {
                        fotogalerieItem item = new fotogalerieItem();
                        item.loadFromJson(connection.Gnr, false, jfgi);
                        this.itemData.Add(item);
                        if (!doBlockLoading)
                            autoEvent = new AutoResetEvent(false);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // autoEvent is non-null only during the first entry, so the header,
                            // description and grid are built once; later entries only add cells to
                            // the existing grid.
                            if (this.fotoContainer == null || autoEvent != null)
                            {
                                this.fotoContainer = new Grid();
                                this.fotoContainer.ColumnDefinitions.Add(new ColumnDefinition());
                                this.fotoContainer.ColumnDefinitions.Add(new ColumnDefinition());
                                this.lblDescription = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                                this.lblDescription.LineBreakMode = LineBreakMode.WordWrap;
                                this.lblDescription.HorizontalTextAlignment = TextAlignment.Start;
                                this.lblDescription.VerticalTextAlignment = TextAlignment.Start;
                                TextLabel lblDescriptionMore = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                                lblDescriptionMore.TextColor = Color.FromHex("d50228");
                                // Hidden web view that replaces the short label with the full HTML
                                // description once "more" is tapped; links in it are routed
                                // through OnNavigateTo.
                                wvr = new WebViewRender() { IsVisible = false, AllowLinkKlick = true };
                                wvr.OnNavigateTo += (s, u) =>
                                {
                                    /*workaround for prevent calling external navigation -> only for fotogalerie description*/
                                    string theUrl = u.ToString();
                                    if (theUrl.StartsWith("gem2go://"))
                                    {
                                        OnSwitchContent(this, new LoadContentByUrlEventArgs() { Url = theUrl });
                                        return true;
                                    }
                                    else if (theUrl.StartsWith("http") || theUrl.StartsWith("mailto:") || theUrl.StartsWith("tel"))
                                    {
                                        if (theUrl.ToLower().Contains("getimage.ashx") || theUrl.ToLower().Contains("getremoteimage.ashx"))
                                        {
                                            OnSwitchContent(this, new LoadContentEventArgs()
                                            {
                                                Target = LoadContentEventArgs.SwitchTarget.FullscreenFotoView,
                                                SourceItemData = new fotogalerieItem() { Foto = theUrl }
                                            });
                                        }
                                        else
                                        {
                                            OnSwitchContent(this, new ActionLoadEventArgs() { TypeOfAction = ActionType.Web, ActionValue = theUrl });
                                        }
                                        return true;
                                    }
                                    else if (theUrl == "about:blank")
                                        return false;
                                    else return true;
                                };
                                // The first valid entry's gallery name becomes the page title,
                                // with no image.
                                this.LoadStartElements(null, item.GalleryBez, null, true, false);
                                this.slDescription = new StackLayout();
                                StackLayout vwDescriptions = new StackLayout() { Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0) };
                                vwDescriptions.Children.Add(this.lblDescription);
                                this.slDescription.Children.Add(vwDescriptions);
                                this.slDescription.Children.Add(wvr);
                                this.addContainer(ContainerType.FullWidth, this.slDescription, true);
                                this.addContainer(ContainerType.FullWidth, this.fotoContainer, true);
                                string desc = item.GalleryText;
                                bool hasMoreLabel = false;
                                // The preview strips HTML tags, decodes entities, collapses
                                // whitespace runs to one space and cuts the text to 100
                                // characters.
                                desc = System.Text.RegularExpressions.Regex.Replace(desc, "<[^>]+>", "");
                                desc = System.Net.WebUtility.HtmlDecode(desc);
                                desc = System.Text.RegularExpressions.Regex.Replace(desc, @"[\s]+", " ");
                                desc = desc.Substring(0, Math.Min(100, desc.Length));
                                // A preview of exactly 100 characters counts as cut: it is
                                // shortened after the last space or ! . ? - and gets "...". E.g.
                                // if the last space is at index 94, 95 characters plus "..."
                                // remain; with none of those characters, the preview is just
                                // "...".
                                if (hasMoreLabel = (desc.Length == 100))
                                {
                                    desc = desc.Substring(0, desc.LastIndexOfAny(new char[] { ' ', '!', '.', '?', '-' }) + 1) + "...";
                                }
                                this.lblDescription.Text = desc;
                                if (hasMoreLabel)
                                {
                                    vwDescriptions.Children.Add(lblDescriptionMore);
                                    lblDescriptionMore.CustomFont = TextLabel.FontStyle.OpenSansBold;
                                    lblDescriptionMore.Text = AppResourceTexts.lblMehr;
                                    var tgr_more = new TapGestureRecognizer();
                                    tgr_more.CommandParameter = item.GalleryText;
                                    // Tapping the preview or the "more" label hides both and shows
                                    // the web view with the full, unstripped gallery text.
                                    tgr_more.Tapped += (sender, e) =>
                                    {
                                        this.lblDescription.IsVisible = false;
                                        lblDescriptionMore.IsVisible = false;
                                        wvr.IsVisible = true;
                                        wvr.HtmlBodyContent = (string)((TappedEventArgs)e).Parameter;
                                        return;
                                    };
                                    this.lblDescription.GestureRecognizers.Add(tgr_more);
                                    lblDescriptionMore.GestureRecognizers.Add(tgr_more);
                                }
                            }
                            var tgr = new TapGestureRecognizer();
                            tgr.CommandParameter = item;
                            tgr.Tapped += (sender, e) =>
                            {
                                DoSwitchContent(sender, e);
                            };
                            CachedImage ci_img = new CachedImage(false, true);
                            ci_img.GestureRecognizers.Add(tgr);
                            // Each thumbnail is a square half the container width; the pixel size
                            // in the resized URL multiplies that by the display density.
                            ci_img.WidthRequest = ci_img.HeightRequest = LayoutSettings.appContainerWidth / 2;
                            ci_img.Aspect = Aspect.AspectFill;
                            int use_width = (int)(ci_img.WidthRequest * LayoutSettings.appDisplayDensity);
                            // Only rows within the first screen height get a URL now. With width
                            // 400 and height 800, rows are 200 high and 800/200 = 4, so rows 0 to
                            // 3 (the first 8 images) load at once and the rest wait for scrolling.
                            if ((LayoutSettings.appContainerHeight / (LayoutSettings.appContainerWidth / 2)) > (this.fotoContainer.Children.Count / 2))
                            {
                                ci_img.UrlSource = item.getResizedImageUrl(item.Thumbnail, use_width, use_width, true);
                                ci_img.AltText = item.AltBez;
                            }
                            // Children.Count is read before the image is added: the fifth image
                            // (count 4) goes to column 0, row 2.
                            this.fotoContainer.Children.Add(ci_img, this.fotoContainer.Children.Count % 2, this.fotoContainer.Children.Count / 2);
                            if (autoEvent != null)
                                autoEvent.Set();
                        });
                        if (!doBlockLoading && autoEvent != null)
                        {
                            // Blocks the loading thread until the header and first cell exist,
                            // then switches to non-blocking mode.
                            autoEvent.WaitOne();
                            autoEvent = null;
                            doBlockLoading = true;
                        }

                    }
                }
            }
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Converts the visible depth into thumbnail rows and fills empty URLs up to there.
            // E.g. scroll 300, grid top 200, height 800, width 400: bottom 1300, rows of 200,
            // ceil(6.5) = 7 rows, so cells 0 to 13 are checked.
            int bottomWhole = (int)(e.ScrollY + this.fotoContainer.Bounds.Top + LayoutSettings.appContainerHeight);
            int thumbnail_width = (int)(LayoutSettings.appContainerWidth / 2 * LayoutSettings.appDisplayDensity);
            int visibleRows = (int)(Math.Ceiling((double)bottomWhole / (LayoutSettings.appContainerWidth / 2)));
            for (int i = 0; i < (visibleRows * 2) && i < this.fotoContainer.Children.Count; i++)
            {
                // Cells that already have a URL keep it; newly filled cells use the full photo URL
                // resized to the thumbnail pixel width.
                if (string.IsNullOrEmpty(((CachedImage)this.fotoContainer.Children[i]).UrlSource))
                {
                    ((CachedImage)this.fotoContainer.Children[i]).UrlSource = itemData[i].getResizedImageUrl(itemData[i].Foto, thumbnail_width, thumbnail_width, true);
                }
            }
        }

        /// <summary>
        /// Event args for the fullscreen photo view that carry the gallery list along with the
        /// tapped item.
        /// </summary>
        public class LoadContentFotogalerieEventArgs : LoadContentEventArgs
        {
            public List<fotogalerieItem> GalerieItems { get; set; }
            public bool IsIdleTimerSlideshow { get; set; }
        }

    }
}
