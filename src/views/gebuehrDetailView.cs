/*
 * Loads one gebuehrItem record and builds its detail page on the main thread. The page starts with
 * an optional file action and the image and title. Up to four blocks follow in fixed order: the
 * euroexclusive amount, the euroinclusive amount, an HTML text and a person list. Lines separate
 * the blocks, and tapping a person opens that person's detail through OnSwitchContent.
 */
using Gem2Go.views;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class gebuehrDetailView : MasterDetailView
    {
        TextLabel lbl;

        private gebuehrItem itemData { get; set; }

        public gebuehrDetailView()
            : base()
        {
        }

        /// <summary>
        /// Only tap events switch content. The tapped row's item is passed on as the source item
        /// for the given function.
        /// </summary>
        protected virtual void DoSwitchContent(object sender, EventArgs e, Gem2GoHttpConnection.Gem2GoFunktion fnkt)
        {
            if (e is ItemTappedEventArgs)
            {
                OnSwitchContent(sender, new LoadContentEventArgs()
                {
                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                    TargetFunktion = fnkt,
                    SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item
                });
            }
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Result blocks until the response arrives. Only the first record is used, and a null
            // or empty list builds nothing.
            var branchenlist = connection.getDataList<jsonGebuehrListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString()))
            .Result;

            if (branchenlist != null && branchenlist.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Set once a block has been added. From then on, each later block is preceded
                    // by a separating line, and the first block gets none.
                    bool hadContent = false;

                    itemData = new gebuehrItem();
                    itemData.loadFromJson(connection.Gnr, false, branchenlist[0]);

                    // The file action is added before LoadStartElements, whose fourth argument is
                    // false once a file action exists.
                    if (!string.IsNullOrEmpty(itemData.datei))
                        this.addActionBarItem(ActionType.File, 
                            new FileData() { FileUrl = itemData.datei, FileSize = itemData.dateisize, FileBez = itemData.dateibez, FileExtension = itemData.dateiExtension }, 
                            AppResourceTexts.lblFile);


                    this.LoadStartElements(itemData.Image, itemData.Title, null, !this.hasActionBarItems(), false);
                    this.addActionsGrid();

                    if (!string.IsNullOrEmpty(itemData.euroexclusive))
                    {
                        if (hadContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        hadContent = true;
                        string val = "";
                        // With shownachkomma, an amount without a comma gets ,00 appended: "12"
                        // becomes "12,00 €", while "12,5" becomes "12,5 €". Without shownachkomma,
                        // the amount is shown as given, followed by " €".
                        if (itemData.shownachkomma)
                        {
                            if (itemData.euroexclusive.Split(new char[] { ',' }).Length == 1)
                            {
                                val += itemData.euroexclusive + ",00 €";
                            }
                            else
                            {
                                val += itemData.euroexclusive + " €";
                            }
                        }
                        else
                        {
                            val += itemData.euroexclusive + " €";
                        }
                        // zusatzeuroexcl follows the amount after a space when it is not an empty
                        // string.
                        if (itemData.zusatzeuroexcl != "")
                        {
                            val += " " + itemData.zusatzeuroexcl;
                        }
                        // The heading label carries euroexclusiveText, and the formatted amount is
                        // shown below it as HTML.
                        lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = itemData.euroexclusiveText;
                        addContainer(ContainerType.Content, lbl);

                        var we = new WebViewRender();
                        we.HtmlBodyContent = val;
                        addContainer(ContainerType.FullWidth, we);
                    }

                    // Uses the same formatting as the block above, with the euroinclusive amount,
                    // its own heading text and zusatzeuroincl.
                    if (!string.IsNullOrEmpty(itemData.euroinclusive))
                    {
                        if (hadContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        hadContent = true;
                        string val = "";
                        if (itemData.shownachkomma)
                        {
                            if (itemData.euroinclusive.Split(new char[] { ',' }).Length == 1)
                            {
                                val += itemData.euroinclusive + ",00 €";
                            }
                            else
                            {
                                val += itemData.euroinclusive + " €";
                            }
                        }
                        else
                        {
                            val += itemData.euroinclusive + " €";
                        }
                        if (itemData.zusatzeuroincl != "")
                        {
                            val += " " + itemData.zusatzeuroincl;
                        }
                        lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = itemData.euroinclusiveText;
                        addContainer(ContainerType.Content, lbl);

                        var we = new WebViewRender();
                        we.HtmlBodyContent = val;
                        addContainer(ContainerType.FullWidth, we);
                    }

                    if (!string.IsNullOrEmpty(itemData.text))
                    {
                        if (hadContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        hadContent = true;
                        WebViewRender we = new WebViewRender();
                        we.HtmlBodyContent = itemData.text;
                        addContainer(ContainerType.FullWidth, we);
                    }
                    #region personenliste
                    // The person list is shown inside the detail page. personen must not be null
                    // here, because its Count is read.
                    if (itemData.personen.Count > 0)
                    {
                        ListView lvPersons = new ListView();

                        lvPersons.ItemTapped += (object sender, ItemTappedEventArgs e) =>
                        {
                            // A tapped person opens getFuehrungspersonDetail with the tapped row's
                            // item as the source.
                            DoSwitchContent(sender, e, Gem2GoHttpConnection.Gem2GoFunktion.getFuehrungspersonDetail);

                            // Clears the selection after each tap so no row stays highlighted.
                            lvPersons.SelectedItem = null;
                        };

                        lvPersons.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                        lvPersons.ItemTemplate = this.getPersonItemTemplateItem();
                        lvPersons.ItemsSource = itemData.personen;

                        if (hadContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        hadContent = true;
                        addContainer(ContainerType.ListOnDetail, lvPersons);
                    }
                    #endregion
                });
            }
        }
    }
}
