/*
 * Builds the detail page for one funding entry. It fetches the entry over the connection on the
 * calling thread, then on the main thread fills the page with an optional file action, the start
 * elements, HTML text, a tappable contact list and grouped form links. Sections after the first
 * are separated by a line, tracked by a local flag. Taps on contacts and forms go through
 * OnSwitchContent: contacts open a person view, and forms open a file or web action depending on
 * the form URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using CarouselView.FormsPlugin.Abstractions;

namespace Gem2Go.views
{
    public class foerderungDetailView : MasterDetailView
    {
        /// <summary>
        /// Holds the entry parsed from the first JSON result; loadDetailData replaces it on every
        /// call, and the UI-building code that follows reads it.
        /// </summary>
        private foerderungItem itemData
        {
            get;
            set;
        }

        public foerderungDetailView()
        {

        }

        /// <summary>
        /// Forwards a tap from the contact list as a request to open the generic view for the given
        /// function. Event args other than ItemTappedEventArgs are ignored, and the tapped item
        /// must be an itemBase or the cast throws.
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

        protected override void loadDetailData(Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
        {
            // Waits synchronously on the request, so this runs off the UI thread; the query is
            // keyed by the detail's onr and its gnr.
            List<jsonFoerderungListItem> foerderunglist = connection.getDataList<jsonFoerderungListItem>(data.Funktion.ToString(),
                                                    new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                                                    new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            // A missing or empty result leaves the page untouched; otherwise only the first
            // element is used.
            if (foerderunglist != null && foerderunglist.Count > 0)
            {
                // All views are created and changed on the main thread, as Xamarin.Forms requires.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Becomes true once any section is added, so each later section is preceded by
                    // a separator line; e.g. text plus contacts yields text, line, contact list.
                    bool addOptions = false;
                    this.itemData = new foerderungItem();
                    this.itemData.loadFromJson(connection.Gnr, false, foerderunglist[0]);
                    if (!string.IsNullOrEmpty(this.itemData.datei))
                    {
                        // The file action is registered before LoadStartElements, so the
                        // !hasActionBarItems() argument already reflects it.
                        this.addActionBarItem(MasterDetailView.ActionType.File,
                            new MasterDetailView.FileData() { FileUrl = this.itemData.datei, FileSize = this.itemData.dateisize, FileBez = this.itemData.dateibez, FileExtension = this.itemData.dateiExtension }, AppResourceTexts.lblFile);

                    }
                    this.LoadStartElements(itemData.Image, this.itemData.Title, null, !hasActionBarItems(), false);
                    this.addActionsGrid();
                    if (!string.IsNullOrEmpty(this.itemData.text))
                    {
                        if (addOptions)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        addOptions = true;
                        WebViewRender wv = new WebViewRender() { NoBounces = true /* lockiert das raushopfen auf OpenGraph links*/ };
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            wv.NoWebViewResize = true; // macht das wechseln in den Vollbild-Modus schneller, sieht aber auch nich toll aus (iOS)
                            wv.VerticalOptions = LayoutOptions.FillAndExpand;
                            wv.HorizontalOptions = LayoutOptions.FillAndExpand;
                        }
                        this.addContainer(ContainerType.FullWidth, wv);
                        wv.HtmlBodyContent = this.itemData.text;
                    }
                    if (this.itemData.personen != null && this.itemData.personen.Count > 0)
                    {
                        if (addOptions)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        addOptions = true;
                        ListView itemList = new ListView();
                        itemList.ItemTapped += (sender, e) =>
                        {
                            // Opens the tapped contact as a Person view, then clears the selection
                            // so the row does not stay highlighted.
                            DoSwitchContent(sender, e, Gem2GoHttpConnection.Gem2GoFunktion.Person);
                            ((ListView)sender).SelectedItem = null;
                        };
                        itemList.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                        itemList.ItemTemplate = getPersonItemTemplateItem(false); //showSubtitle = siehe getPersonItemTemplateItem
                        itemList.ItemsSource = this.itemData.personen;
                        this.addContainer(ContainerType.ListOnDetail, itemList);
                    }
                    if (this.itemData.formulare != null && this.itemData.formulare.Count > 0)
                    {
                        if (addOptions)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        addOptions = true;
                        // One heading is added whenever the form list is non-empty, even if no
                        // group inside it has forms.
                        TextLabel lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = AppResourceTexts.lblFormulare;
                        this.addContainer(ContainerType.Content, lbl);
                        foreach (var item in this.itemData.formulare)
                        {
                            // Groups without a forms list are skipped entirely, including their
                            // own heading; every other group gets a heading followed by one
                            // word-wrapped, tappable label per form.
                            if (item.formulare != null)
                            {
                                TextLabel lbl2 = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lbl2.Text = item.Bezeichnung;
                                this.addContainer(ContainerType.Content, lbl2);
                                foreach (var item2 in item.formulare)
                                {
                                    var lbl3 = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                                    lbl3.Text = item2.Bezeichnung;
                                    lbl3.LineBreakMode = LineBreakMode.WordWrap;
                                    var tgr = new TapGestureRecognizer();
                                    // The form item travels as the command parameter, so the
                                    // handler reads it from TappedEventArgs rather than from the
                                    // loop variable.
                                    tgr.CommandParameter = item2;
                                    tgr.Tapped += (sender, args) =>
                                    {
                                        TappedEventArgs e = (TappedEventArgs)args;
                                        if (e.Parameter is formularItem)
                                        {
                                            // Formular ist eine URL -> öffnen in WebView oder Document-View
                                            string url = ((formularItem)e.Parameter).Url;
                                            // A form with no URL does nothing on tap.
                                            if (url != null)
                                            {
                                                // A URL containing getdocument.ashx in any letter
                                                // case opens as a file, carrying name, size and
                                                // extension; every other URL opens as a web action.
                                                if (url.ToLower().Contains("getdocument.ashx"))
                                                {
                                                    OnSwitchContent(this, new ActionLoadEventArgs()
                                                    {
                                                        TypeOfAction = ActionType.File,
                                                        ActionValue = new FileData()
                                                        {
                                                            FileBez = ((formularItem)e.Parameter).Bezeichnung,
                                                            FileUrl = url,
                                                            FileSize = ((formularItem)e.Parameter).Dateisize,
                                                            FileExtension = ((formularItem)e.Parameter).Dateiextension
                                                        }
                                                    });
                                                }
                                                else
                                                    OnSwitchContent(this, new ActionLoadEventArgs() { TypeOfAction = ActionType.Web, ActionValue = url });
                                            }
                                        }
                                    };
                                    lbl3.GestureRecognizers.Add(tgr);
                                    this.addContainer(ContainerType.ListOnDetail, lbl3);
                                }
                            }
                        }
                    }
                });
            }
        }
    }
}
