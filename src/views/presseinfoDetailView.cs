/*
 * Loads one press release, selected by the detail number and group number in the load data, and
 * builds its detail page. The response is fetched on the calling thread, and the page is then
 * built on the main thread from the first returned element. The page gets an optional file button
 * in the action bar, then the header elements, the actions grid and finally the HTML text.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;

namespace Gem2Go.views
{
    public class presseinfoDetailView : MasterDetailView
    {
        private presseinfoItem itemData { get; set; }

        public presseinfoDetailView() : base() { }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // .Result blocks until the response arrives. Both ids are sent as strings under the
            // keys detailonr and onrgnr.
            var presselist = connection.getDataList<jsonPresseinfoListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()), new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            // A null or empty response leaves the page unchanged. Only the first element is ever
            // shown.
            if (presselist != null && presselist.Count > 0)
            {
                // Views are changed only inside this main-thread callback.
                Device.BeginInvokeOnMainThread(() =>
                {
                    bool bLine = false;

                    itemData = new presseinfoItem();
                    itemData.loadFromJson(connection.Gnr, false, presselist[0]);

                    //ActionBar FileButton
                    if (!string.IsNullOrEmpty(itemData.datei))
                    {
                        // This must run before LoadStartElements, whose flag is computed from
                        // hasActionBarItems() and so depends on whether this button was added.
                        addActionBarItem(ActionType.File, new FileData
                        {
                            FileUrl = itemData.datei,
                            FileSize = itemData.dateisize,
                            FileBez = itemData.dateibez,
                            FileExtension = itemData.dateiExtension
                        }, AppResourceTexts.lblFile);
                    }

                    //Load Basic Elements
                    LoadStartElements(itemData.Image, itemData.Title, itemData.datum, !hasActionBarItems(), false);

                    //Actions Grid
                    addActionsGrid();


                    //Load Texts
                    //Text
                    if (!string.IsNullOrEmpty(itemData.text))
                    {
                        if (bLine)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());

                        bLine = true;
                        // The text is HTML, so it is rendered in a web view rather than as plain
                        // text.
                        WebViewRender text = new WebViewRender
                        {
                            HtmlBodyContent = itemData.text
                        };

                        addContainer(MasterDetailView.ContainerType.FullWidth, text);
                    }
                });
            }
        }
    }
}
