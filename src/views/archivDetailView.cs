/*
 * Loads one archive entry by its detail numbers and builds the detail page from the first record
 * returned. The page gets an optional file action, a heading block with the labelled date, the
 * actions grid and, when text is present, the HTML in a web view. The request is waited on
 * synchronously, and all view building is posted to the main thread.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;


namespace Gem2Go.views
{
    public class archivDetailView : MasterDetailView
    {
        private archivItem itemData { get; set; }

        public archivDetailView() : base()
        {
        }

        /// <summary>
        /// Blocks the calling thread on .Result. A null or empty list leaves the page unbuilt.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            System.Collections.Generic.List<gem2go.data.json.jsonArchivListItem> archivlist
                    = connection.getDataList<gem2go.data.json.jsonArchivListItem>(data.Funktion.ToString(), new System.Collections.Generic.KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()), new System.Collections.Generic.KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

            if (archivlist != null && archivlist.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    bool moreBefore = false;

                    itemData = new archivItem();
                    itemData.loadFromJson(connection.Gnr, false, archivlist.ElementAt(0));

                    if (!String.IsNullOrEmpty(itemData.datei))
                    {
                        // Added before LoadStartElements because its fourth argument,
                        // !hasActionBarItems(), depends on whether this file action exists.
                        addActionBarItem(MasterDetailView.ActionType.File, 
                            new MasterDetailView.FileData() { FileUrl = itemData.datei, FileSize = itemData.dateisize, FileBez = itemData.dateibez, FileExtension = itemData.dateiExtension},
                            AppResourceTexts.lblFile);                        
                    }

                    // The date is shown after the resource label and a colon, for example label,
                    // colon, then the item's datum text.
                    LoadStartElements(itemData.Image, itemData.Title, AppResourceTexts.lblDatum + ": " + itemData.datum, !hasActionBarItems(), false);
                    addActionsGrid();

                    if (!String.IsNullOrEmpty(itemData.text))
                    {
                        if (moreBefore)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        moreBefore = true;

                        WebViewRender html = new WebViewRender();
                        html.HtmlBodyContent = itemData.text;
                        addContainer(ContainerType.FullWidth, html);
                    }
                });
            }
        }
    }
}
