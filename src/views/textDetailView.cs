/*
 * Loads and shows a detail text page in a web view, choosing between three sources for the text. A
 * privacy item shows either built-in text or text fetched by its onrgnr. A stored text item with
 * no detail number is shown from the item itself. Any other item has its text fetched by its
 * function name and detail number. Each branch fills frame 1 of homePage and posts the change to
 * the main thread, and the same link handler and entry parser are shared by the fetched branches.
 */
using System;
using System.Collections.Generic;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Gem2Go.helpers;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class textDetailView : MasterDetailView
    {
        /// <summary>
        /// Reused page frame whose frame 1 holds the web view in every branch of loadDetailData.
        /// </summary>
        PageFrame homePage = new PageFrame();
        /// <summary>
        /// Passed to the parser for every entry, so all parses made through jFunc in this view
        /// share this one list.
        /// </summary>
        List<sqlResultItem> routeEntries = new List<sqlResultItem>();

        public textDetailView() : base() {}

        public textDetailView(busyIndicatorView biv) : base(biv)
        {

        }

        /// <summary>
        /// Requests are awaited synchronously with .Result on the calling thread, while every view
        /// change is posted to the main thread; the method returns after the first branch that
        /// matches the source item.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            InsertHelper.JFunc<sqlResultItem> jFunc = item =>
            {
                return textDetailParser.ParseJsonEntry(item, routeEntries);
            };

            // Links starting with http, mailto or tel are raised to the host as a Web action and
            // answered true; only about:blank is answered false, and any other address also gets
            // true.
            WebViewRender.NavigateTo navigateTo = (s, u) =>
            {
                var cb = u.ToString();

                if (cb.StartsWith("http") || cb.StartsWith("mailto") || cb.StartsWith("tel"))
                {
                    OnSwitchContent(this, new ActionLoadEventArgs
                    {
                        TypeOfAction = ActionType.Web,
                        ActionValue = cb
                    });
                    return true;
                }
                else
                {
                    if (cb.StartsWith("about:blank"))
                    {
                        return false;
                    }
                }
                return true;
            };

            if (data.SourceItem is datenschutzItem)
            {
                var dataschutzData = (datenschutzItem)data.SourceItem;

                List<jsonTextListItem> text = null;
                // Without an app, a one-entry list holding the built-in imprint text is shown
                // instead of fetching.
                if (dataschutzData.HasApp == false)
                {
                    text = new List<jsonTextListItem>();
                    text.Add(new jsonTextListItem()
                    {
                        text = AppResourceTexts.txtImpressum
                    });
                }
                else
                {
                    text = connection
                        .getDataList<jsonTextListItem>(Gem2GoHttpConnection.Gem2GoFunktion.readDatenschutzDetail.ToString(), new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString()))
                        .Result;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The web view is laid out horizontally in the header frame type with the link
                    // handler, filled from the list through jFunc, then attached with the source
                    // item as header.
                    var cb = homePage
                        .getFrame(1)
                        .getContent<WebViewRender>(StackOrientation.Horizontal, (int)PageFrame.FrameType.header, navigateTo)
                        .setItemSource<jsonTextListItem>(text, jFunc)
                        .setFrame(this, PageFrame.FrameType.header, data.SourceItem, StackOrientation.Horizontal);

                    cb.Content.IsVisible = true;
                });
                return;
            }

            // A stored text item with no DetailOnr (0, or int.MinValue when it has no onr) is
            // rendered from the local item, so nothing is fetched.
            if (data.DetailOnr <= 0 && data.SourceItem is gem2go.data.sql.textItem)
            {
                var textItem = (gem2go.data.sql.textItem)data.SourceItem;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // This branch uses setPage on the stored item and passes neither a link
                    // handler nor a header item.
                    var cb = homePage.getFrame(1)
                        .getContent<WebViewRender>()
                        .setPage(textItem)
                        .setFrame(this, PageFrame.FrameType.header, null, StackOrientation.Horizontal);

                    cb.Content.IsVisible = true;
                });

                return;
            }

            // The request names the item's function and sends its DetailOnr as detailonr.
            var text2 = connection
                .getDataList<jsonTextListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString())).Result;

            // Only an answer of exactly one entry is rendered; a null, empty or multi-entry answer
            // shows nothing.
            if (text2 != null && text2.Count == 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var cb = homePage.getFrame(1)
                        .getContent<WebViewRender>(StackOrientation.Horizontal, (int)PageFrame.FrameType.header, navigateTo)
                        .setItemSource<jsonTextListItem>(text2, jFunc)
                        .setFrame(this, PageFrame.FrameType.header, data.SourceItem, StackOrientation.Horizontal);

                    cb.Content.IsVisible = true;
                });
            }
        }
    }
}
