/*
 * Loads one Sitzungsprotokoll record and builds its detail page. loadDetailData waits for the
 * server list, then does all UI work on the main thread. There the first entry becomes a
 * sitzungsprotokollItem, an optional file action is registered, the header and actions grid are
 * added, and the HTML text, if any, is rendered full width.
 */
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using Gem2Go;

namespace Gem2Go.views
{
    public class linkDetailView : MasterDetailView
    {
        /// <summary>
        /// Holds the item built from the first server entry. It is replaced on every load and stays
        /// null until a non-empty list arrives.
        /// </summary>
        private sitzungsprotokollItem itemData { get; set; }

        public linkDetailView()
        {

        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // The request is keyed by the detail number and its Gnr. Result blocks this thread
            // until the list arrives.
            var sitzungsprotokolllist = connection.getDataList<jsonSitzungsprotokollListItem>(data.Funktion.ToString(),
                                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            if (sitzungsprotokolllist != null)
            {
                if (sitzungsprotokolllist.Count > 0)
                {
                    // The item and controls are built on the main thread because Xamarin.Forms
                    // views may only be changed there. Entries after the first are ignored.
                    Device.BeginInvokeOnMainThread(() => {

                        bool needcontainerline = false;

                        itemData = new sitzungsprotokollItem();
                        itemData.loadFromJson(connection.Gnr, false, sitzungsprotokolllist[0]);

                        //*** evt. Aktionsbar-Items definieren
                        if (!String.IsNullOrEmpty(itemData.datei))
                        {
                            // The file action is registered before LoadStartElements, so the
                            // hasActionBarItems check below runs after it has been added.
                            addActionBarItem(ActionType.File, new FileData() { FileUrl = itemData.datei, FileSize = itemData.dateisize, FileBez = itemData.dateibez,FileExtension = itemData.dateiExtension }, AppResourceTexts.lblFile);
                        }

                        LoadStartElements(itemData.Image, itemData.Title, AppResourceTexts.lblDatum + ": " + itemData.datum.ToString("dd.MM.yyyy"), !hasActionBarItems());

                        //*** Dynamische Grids erstellen und hinzufügen
                        addActionsGrid();

                        if (!String.IsNullOrEmpty(itemData.text))
                        {
                            if (needcontainerline)
                            {
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                            }
                            needcontainerline = true;

                            WebViewRender webViewRender = new WebViewRender();
                            webViewRender.HtmlBodyContent = itemData.text;
                            addContainer(ContainerType.FullWidth, webViewRender);
                        }

                    });

                }
            }
        }

    }
}
