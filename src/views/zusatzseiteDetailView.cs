/*
 * Loads one additional content page from the server and shows its image, title and HTML text on
 * the main thread.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class zusatzseiteDetailView : MasterDetailView
    {
        public zusatzseiteDetailView()
        {

        }

        /// <summary>
        /// Blocks on the request's Result and renders only when exactly one entry comes back; any
        /// other count or a null list leaves the page empty. The web view for the text is skipped
        /// when the page text is empty.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            var zusatzseitelist = connection.getDataList<jsonZusatzseiteListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

            if (zusatzseitelist != null)
            {
                if (zusatzseitelist.Count == 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var zusatzseite = new zusatzseiteItem();
                        zusatzseite.loadFromJson(connection.Gnr, false, zusatzseitelist[0]);

                        this.LoadStartElements(zusatzseite.Image, zusatzseite.Title, null, true, false);
                        if (!string.IsNullOrEmpty(zusatzseite.ZusatzseiteText))
                        {
                            var zusatzseiteText = new WebViewRender();
                            zusatzseiteText.HtmlBodyContent = zusatzseite.ZusatzseiteText;
                            this.addContainer(ContainerType.FullWidth, zusatzseiteText);
                        }
                    });
                }
            }
        }
    }
}
