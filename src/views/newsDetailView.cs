/*
 * Loads one news entry from the server and builds its detail page: header image and title, an
 * optional file action, and an HTML body. The data is fetched synchronously on the calling thread,
 * and all view building is then posted to the main thread.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class newsDetailView : MasterDetailView
    {
        public newsDetailView()
        {

        }

        /// <summary>
        /// Blocks on the request's Result. Only a response with exactly one entry is rendered, so
        /// an empty, null or multi-entry list leaves the page without content.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            var funktion = data.Funktion;
            // News items from an RSS source switch to the RSS detail function, and that choice
            // also decides further down whether the article link is appended.
            if (data.SourceItem != null && data.SourceItem is gem2go.data.sql.newsItem && ((gem2go.data.sql.newsItem)data.SourceItem).IsRss == 1)
            {
                funktion = Gem2GoHttpConnection.Gem2GoFunktion.GetNewsDetail_RSS;
            }

            var newslist = connection.getDataList<jsonNewsListItem>(funktion.ToString(),
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

            if (newslist != null)
            {
                if (newslist.Count == 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var news = new newsItem();
                        news.loadFromJson(connection.Gnr, false, newslist[0]);

                        if (!string.IsNullOrEmpty(news.Datei))
                        {
                            // The file item must be added before LoadStartElements, because that
                            // call's fourth argument is computed from hasActionBarItems().
                            this.addActionBarItem(ActionType.File,
                                new FileData
                                {
                                    FileUrl = news.Datei,
                                    FileSize = news.DateiSize,
                                    FileBez = news.DateiBez,
                                    FileExtension = news.DateiExtension
                                }, AppResourceTexts.lblFile);
                        }

                        this.LoadStartElements(news.BildUrl, news.Title, null, !this.hasActionBarItems(), false);
                        this.addActionsGrid();

                        // With an external link, the body is the preview text (if not blank)
                        // followed by a link paragraph, and NewsText is ignored. Without one,
                        // NewsText is used.
                        string src = "";
                        //News open an new Url
                        if (!string.IsNullOrEmpty(news.ExternalLink))
                        {
                            if (!string.IsNullOrWhiteSpace(news.VorschauText))
                            {
                                src = news.VorschauText;
                            }
                            // HtmlEncode keeps quotes or angle brackets in the URL from breaking
                            // out of the single-quoted href.
                            src = src + "<p><a href='" + WebUtility.HtmlEncode(news.ExternalLink) + "'>" + AppResourceTexts.lblopenexternalinfo + "</a></p>";
                        }
                        else if (!string.IsNullOrEmpty(news.NewsText))
                        {
                            src = news.NewsText;
                        }

                        //RSS News link to article
                        if (funktion == Gem2GoHttpConnection.Gem2GoFunktion.GetNewsDetail_RSS && !string.IsNullOrEmpty(news.RssLink))
                        {
                            src = src + "<p><a href='" + WebUtility.HtmlEncode(news.RssLink) + "'>" + AppResourceTexts.lblfullarticle + "</a></p>";
                        }

                        // No web view is added when neither text nor any link produced content.
                        if (!string.IsNullOrEmpty(src))
                        {
                            var newsText = new WebViewRender();
                            newsText.HtmlBodyContent = src;
                            this.addContainer(ContainerType.FullWidth, newsText);
                        }
                    });
                }
            }
        }
    }
}
