/*
 * Shows one official appointment. loadDetailData asks the connection for the appointment, using
 * the detail number, tile id and onrgnr taken from DetailLoadingData, and blocks until the list
 * arrives. It builds the page from the first returned entry in one block queued on the main
 * thread. The order inside that block is action-bar items, start elements, actions grid, then
 * place and HTML text, because the header call reads whether action-bar items already exist. When
 * the request yields null or an empty list, nothing is added.
 */
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using data = gem2go.data;

namespace Gem2Go.views
{
    /// <summary>
    /// View für amtlichen Termin Details
    /// </summary>
    public class amtlicherTerminDetailView : MasterDetailView
    {
        /// <summary>
        /// Termin Daten
        /// </summary>
        private data.sql.amtlicherTerminItem itemData { get; set; }
        
        /// <summary>
        /// Konstruktor
        /// </summary>
        public amtlicherTerminDetailView() : base()
        {
            itemData = null;
        }
        /// <summary>
        /// Detail Daten laden
        /// </summary>
        /// <param name="connection">Http Verbindung</param>
        /// <param name="data">übergebene Daten</param>
        protected override void loadDetailData(data.Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Blocks on .Result until the list arrives; only the first entry is used below.
            List<data.json.jsonAmtlicherTermin> terminlist = connection.getDataList<data.json.jsonAmtlicherTermin>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()), new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            if (terminlist != null && terminlist.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    bool hasContents = false;
                    itemData = new data.sql.amtlicherTerminItem();
                    itemData.loadFromJson(connection.Gnr, false, terminlist[0]);
                    // FirstOrDefault yields null when the appointment has no dates, which
                    // suppresses both the calendar action and the date subtitle.
                    data.json.VeranstaltungDatum firstdate = itemData.Dates.FirstOrDefault();
                    if (!string.IsNullOrEmpty(itemData.Datei))
                    {
                        hasContents = false;
                        addActionBarItem(ActionType.File, new FileData { FileUrl = itemData.Datei, FileSize = itemData.DateiSize, FileBez = itemData.DateiBez,
                            FileExtension = itemData.DateiExtension }, AppResourceTexts.lblFile);
                    }
                    if (firstdate != null)
                        addActionBarItem(ActionType.CalenderEvents, itemData);

                    // The subtitle is the long weekday name followed by the date as dd.MM.yyyy.
                    // DayOfWeek counts Sunday as 0, so the +1 passes 1 for Sunday and 2 for Monday
                    // to TextDayLong. The last argument is true only when neither a file nor a
                    // calendar action was added above.
                    LoadStartElements(null, itemData.Title, 
                        firstdate != null ? TextDayLong((int)firstdate.dtVon.DayOfWeek+1) + " " + firstdate.dtVon.ToString("dd.MM.yyyy") : null, !hasActionBarItems());
                    addActionsGrid();
                    if (!string.IsNullOrEmpty(itemData.Ort))
                    {
                        TextLabel label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                        label.Text = AppResourceTexts.lblOrt + ": " + itemData.Ort;
                        addContainer(ContainerType.Content, label);
                    }
                    if (!string.IsNullOrEmpty(itemData.Text))
                    {
                        if (hasContents)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        hasContents = true;
                        WebViewRender html = new WebViewRender();
                        html.HtmlBodyContent = itemData.Text;
                        addContainer(ContainerType.FullWidth, html);
                    }
                });
            }
        }
    }
}
