/*
 * Shows the details of one tender. The connection is queried with the detail onr and onrgnr, and
 * the call blocks on .Result until the data arrives. Only the first returned element is used: it
 * is wrapped in an ausschreibungItem, and then the header, an optional file action and the HTML
 * text are built on the main thread. An empty or null result leaves the view without content.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.IO;

namespace Gem2Go.views
{
    public class ausschreibungDetailView : MasterDetailView
    {
        /// <summary>
        /// Set only when the server returns at least one entry, so it is null before loading and
        /// after an empty result.
        /// </summary>
        private ausschreibungItem itemData { get; set; }

        public ausschreibungDetailView()
            : base()
        {
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Waits on .Result, so this method blocks its calling thread until the request
            // completes.
            List<jsonAusschreibungListItem> ausschreibunglist = connection.getDataList<jsonAusschreibungListItem>(data.Funktion.ToString(),
                                                                                                             new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                                                                                                             new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

            if (ausschreibunglist != null && ausschreibunglist.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Boolean first = false;
                    itemData = new ausschreibungItem();
                    // Only the first entry is used, with false as the second argument where the
                    // list view passes true.
                    itemData.loadFromJson(connection.Gnr, false, ausschreibunglist.ElementAt(0));

                    if (!String.IsNullOrEmpty(itemData.datei))
                    {
                        // The file action has to be added before LoadStartElements, because that
                        // call receives !hasActionBarItems() and so needs the action bar to be
                        // complete.
                        addActionBarItem(ActionType.File,
                                         new FileData()
                                         {
                                             FileUrl = itemData.datei,
                                             FileSize = itemData.dateisize,
                                             FileBez = itemData.dateibez,
                                             FileExtension = itemData.dateiExtension
                                         },
                                         AppResourceTexts.lblFile);
                    }

                    LoadStartElements(itemData.Image,
                        itemData.Title,
                        AppResourceTexts.lblDatum + ": " + itemData.datum,
                        !(hasActionBarItems()),
                        false);

                    addActionsGrid();

                    if (!String.IsNullOrEmpty(itemData.text))
                    {
                        if (first)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        first = true;

                        // The tender text is HTML and is shown full width in a web view rather
                        // than in a label.
                        WebViewRender render = new WebViewRender();
                        render.HtmlBodyContent = itemData.text;

                        addContainer(ContainerType.FullWidth, render);
                    }
                });
            }
        }
    }
}
