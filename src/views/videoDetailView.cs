/*
 * Loads a single video record and shows its header, actions grid, player and HTML description.
 * loadDetailData builds the page on the main thread only when the server returns exactly one
 * entry. The player is kept in a field so that OnBackButtonPressed can release it before the base
 * back handling runs.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;


namespace Gem2Go.views
{
    public class videoDetailView : MasterDetailView
    {

        /// <summary>
        /// Null until a video URL has been loaded. It is shared by the page builder, the scroll
        /// handler and the back button.
        /// </summary>
        private VideoViewRender video;

        public videoDetailView()
        {
            
        }

        /// <summary>
        /// Releases the player first, then returns the base handler's result. With no video loaded,
        /// only the base handler runs.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (video != null)
            {
                video.ReleaseVideoPlayer();
            }
            return base.OnBackButtonPressed();
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            var videolist = connection.getDataList<jsonVideoItem>(data.Funktion.ToString(),
                                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            if (videolist != null)
            {
                // Zero or several entries produce no page content at all, unlike the detail views
                // that take the first of many.
                if (videolist.Count == 1)
                {
                    Device.BeginInvokeOnMainThread(() => {

                        bool needcontainerline = false;

                        videoItem vi = new videoItem();
                        vi.loadFromJson(connection.Gnr, false, videolist[0]);

                        LoadStartElements(vi.Image, vi.Title, null, !hasActionBarItems() );

                        //*** Dynamische Grids erstellen und hinzufügen
                        addActionsGrid();

                        if (!String.IsNullOrEmpty(vi.videourl))
                        {
                            if (needcontainerline)
                            {
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                            }
                            needcontainerline = true;
                            video = new VideoViewRender();
                            // Every scroll event of the page's scroll view notifies the player
                            // through IsScrolling.
                            scrollView.Scrolled += (s,e) => { video.IsScrolling(); };
                            // The player gets a fixed height of 400, and its width is taken from
                            // LayoutSettings.appContainerWidth.
                            video.HeightRequest = 400;
                            video.VerticalOptions = LayoutOptions.FillAndExpand;
                            video.HorizontalOptions = LayoutOptions.FillAndExpand;
                            video.WidthRequest = LayoutSettings.appContainerWidth;
                            video.FileSource = vi.videourl;
                            addContainer(ContainerType.FullWidth, video);                                                   // FullWidth, damit bei iPad die Breite über den ganzen Bildschirm geht
                        }

                        // The description follows the player directly with no separator line. It
                        // is also shown when there is no video.
                        if (!String.IsNullOrEmpty(vi.text))
                        {
                            WebViewRender webViewRender = new WebViewRender();
                            webViewRender.HtmlBodyContent = vi.text;
                            addContainer(ContainerType.FullWidth, webViewRender);
                        }

                    });

                }
            }
        }

    }
}
