/*
 * Loads one regulation entry by its detail numbers and builds the detail page from the first
 * record returned. The page gets an optional file action, a heading with the bare date, the
 * actions grid and, when text is present, the HTML in a web view. The request is waited on
 * synchronously, and the view work is posted to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class verordnungDetailView : MasterDetailView
    {
        private verordnungItem itemData { get; set; }

        public verordnungDetailView() : base()
        {
        }

        /// <summary>
        /// Blocks the calling thread on .Result. With a null or empty list, nothing is built.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            System.Collections.Generic.List<gem2go.data.json.jsonVerordnungListItem> verordnunglist
                    = connection.getDataList<gem2go.data.json.jsonVerordnungListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()), new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

            if (verordnunglist != null && verordnunglist.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    bool moreBefore = false;

                    itemData = new verordnungItem();
                    itemData.loadFromJson(connection.Gnr, false, verordnunglist.ElementAt(0));

                    if (!String.IsNullOrEmpty(itemData.datei))
                    {
                        // Added first because LoadStartElements receives !hasActionBarItems() and
                        // so must know whether this file action exists.
                        addActionBarItem(MasterDetailView.ActionType.File,
                            new MasterDetailView.FileData() { FileUrl = itemData.datei, FileSize = itemData.dateisize, FileBez = itemData.dateibez, FileExtension = itemData.dateiExtension },
                            AppResourceTexts.lblFile);
                    }

                    // Unlike the archive detail view, the date is passed without a label prefix.
                    LoadStartElements(itemData.Image, itemData.Title, itemData.datum, !hasActionBarItems(), false);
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
