/*
 * Shows a text detail for a partial textDetailView. For the textItem detail type it loads a single
 * item from its JSON content URL. For any other type it requests a list for detailType with the
 * navigation parameters. Both paths block on the network task, then on the main thread set the
 * title through LoadStartElements and add a full-width WebViewRender only when there is body text.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using Newtonsoft.Json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public partial class textDetailView : MasterDetailView
    {
        public textDetailView(busyIndicatorView biv) : base(biv)
        {

        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
        {
            if (detailType == Gem2GoHttpConnection.Gem2GoFunktion.textItem)
            {
                textItem textItem = new textItem();
                // Blocks with .Result until the content arrives, then fills the item from it
                // before any UI work is posted.
                textItem.loadFromJson(connection.Gnr, false, connection.getData(textItem.jsonContentUrl).Result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.LoadStartElements(null, textItem.Title, null, false, false);

                    // With empty text only the title is shown and no web view is added.
                    if (!String.IsNullOrEmpty(textItem.Text))
                    {
                        var html = new WebViewRender()
                        {
                            HtmlBodyContent = textItem.Text
                        };
                        this.addContainer(ContainerType.FullWidth, html);
                    }
                });
            }
            else
            {
                // The list endpoint is used for any other detail type and only its first entry is
                // shown; an empty or missing list shows nothing.
                List<jsonTextListItem> text = connection.getDataList<jsonTextListItem>(this.detailType.ToString(), data.navParams).Result;
                if (text == null || text.Count == 0)
                    return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // In this branch the item is built on the main thread from the first list
                    // entry, unlike the branch above, which builds it before posting.
                    textItem textItem = new textItem();
                    textItem.loadFromJson(connection.Gnr, false, text[0]);

                    this.LoadStartElements(null, textItem.Title, null, false, false);

                    if (!String.IsNullOrEmpty(textItem.Text))
                    {
                        var html = new WebViewRender()
                        {
                            HtmlBodyContent = textItem.Text
                        };
                        this.addContainer(ContainerType.FullWidth, html);
                    }
                });
            }
        }
    }
}
