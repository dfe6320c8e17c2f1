/*
 * Shows one responsibility record as a detail page. loadDetailData fetches the record by detail
 * number and builds the page on the main thread only when exactly one record comes back. The page
 * gets an optional file action, the header and the action grid, then sections in fixed order: HTML
 * text, funding entries, staff, further objects and grouped forms, with a separator line between
 * sections that are present. Taps in these sections either raise OnSwitchContent with a web or
 * file action, or go through DoSwitchContent to load another responsibility or a person.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class zustaendigkeitDetailView : MasterDetailView
    {
        #region Instance Properties
        
        /// <summary>
        /// Holds the record built from the single JSON result; it is replaced on each load and
        /// feeds every section of the page.
        /// </summary>
        private zustaendigkeitItem itemData { get; set; }

        #endregion
        #region Instance Methods

        /// <summary>
        /// Turns a list tap into a GenericView content switch for the given function, carrying the
        /// current tile position and the tapped row item. Any EventArgs other than
        /// ItemTappedEventArgs is ignored.
        /// </summary>
        protected virtual void DoSwitchContent(object sender, EventArgs e, Gem2GoHttpConnection.Gem2GoFunktion fnkt)
        {
            if (e is ItemTappedEventArgs)
            {
                // The tapped item is cast to itemBase, so every list wired to this method must
                // hold itemBase-derived items, or the cast throws.
                OnSwitchContent(sender, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = fnkt, KachelPosition = this._loaderData.KachelPosition, SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item });
            }
        }

        #endregion
        #region Base Overrides

        protected override void loadDetailData(Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
        {
            // Blocks on .Result until the request returns, sending the function name plus the
            // detailonr and onrgnr values from the loading data.
            List<jsonZustaendigkeitListItem> zustaendigkeitlist = connection.getDataList<jsonZustaendigkeitListItem>(data.Funktion.ToString(), new KeyValuePair<String, String>("detailonr", data.DetailOnr.ToString()), new KeyValuePair<String, String>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            // A null result, an empty list or more than one entry leaves the page unbuilt.
            if (zustaendigkeitlist != null && (zustaendigkeitlist.Count == 1))
            {
                // All view creation and addContainer calls are queued to the main thread, because
                // Xamarin.Forms views must be changed there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Tracks whether a section was already added, so a separator line goes between
                    // sections but never before the first one. Example: with only staff and forms
                    // present, staff gets no line and forms gets one.
                    bool containerBefore = false;
                    itemData = new zustaendigkeitItem();
                    // The list view passes true as the second argument of this same call; the
                    // detail page passes false.
                    itemData.loadFromJson(connection.Gnr, false, zustaendigkeitlist[0]);

                    // The file action is added before LoadStartElements, because the next call's
                    // fourth argument depends on whether any action-bar item exists.
                    if (!String.IsNullOrEmpty(itemData.Datei))
                    {
                        addActionBarItem(MasterDetailView.ActionType.File, new MasterDetailView.FileData() { FileUrl = itemData.Datei, FileSize = itemData.DateiSize, FileBez = itemData.DateiBez, FileExtension = itemData.DateiExtension }, AppResourceTexts.lblFile);
                    }

                    // The fourth argument is true only when no action-bar item was added, for
                    // example when the record has no file.
                    LoadStartElements(itemData.Image, itemData.Title, null, (!hasActionBarItems()), false);
                    addActionsGrid();

                    if (!String.IsNullOrEmpty(itemData.Text))
                    {
                        if (containerBefore)
                        {
                            addContainer(MasterDetailView.ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        containerBefore = true;

                        WebViewRender wvPage = new WebViewRender();
                        wvPage.HtmlBodyContent = itemData.Text;
                        addContainer(MasterDetailView.ContainerType.FullWidth, wvPage);
                    }

                    // Funding entries are shown as a titled list whose rows open as further
                    // responsibility details.
                    if (itemData.Foerderungen != null && itemData.Foerderungen.Count > 0)
                    {
                        if (containerBefore)
                        {
                            addContainer(MasterDetailView.ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        containerBefore = true;
                        TextLabel lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = AppResourceTexts.lblFoerderungen;
                        addContainer(MasterDetailView.ContainerType.Content, lbl);

                        // Each list section builds its own ListViewCustomSeparator with a fixed
                        // row height from LayoutSettings and is added as a ListOnDetail container.
                        ListViewCustomSeparator lvFoerderungen = new ListViewCustomSeparator();
                        lvFoerderungen.ItemTapped += delegate(object sender, ItemTappedEventArgs e)
                        {
                            DoSwitchContent(sender, e, Gem2GoHttpConnection.Gem2GoFunktion.Zustaendigkeit_Detail);
                            ((ListViewCustomSeparator)sender).SelectedItem = null;
                        };
                        lvFoerderungen.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                        lvFoerderungen.ItemTemplate = getListItemTemplate();
                        lvFoerderungen.ItemsSource = itemData.Foerderungen;

                        addContainer(MasterDetailView.ContainerType.ListOnDetail, lvFoerderungen);
                    }

                    // The staff section is handled like the funding section, but rows use the
                    // person template and open with the Person function.
                    if (itemData.Personen != null && itemData.Personen.Count > 0)
                    {
                        if (containerBefore)
                        {
                            addContainer(MasterDetailView.ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        containerBefore = true;

                        TextLabel lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = AppResourceTexts.lblMitarbeiter;
                        addContainer(MasterDetailView.ContainerType.Content, lbl);

                        ListViewCustomSeparator lvPersons = new ListViewCustomSeparator();
                        lvPersons.ItemTapped += delegate(object sender, ItemTappedEventArgs e)
                        {
                            DoSwitchContent(sender, e, Gem2GoHttpConnection.Gem2GoFunktion.Person);
                            ((ListViewCustomSeparator)sender).SelectedItem = null;
                        };
                        lvPersons.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                        lvPersons.ItemTemplate = getPersonItemTemplateItem(false);
                        lvPersons.ItemsSource = itemData.Personen;

                        addContainer(MasterDetailView.ContainerType.ListOnDetail, lvPersons);
                    }

                    // For further objects, the ObjektTyp field decides whether a row opens a web
                    // page or another detail.
                    if (itemData.Objekts != null && itemData.Objekts.Count > 0)
                    {
                        if (containerBefore)
                        {
                            addContainer(MasterDetailView.ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        containerBefore = true;

                        TextLabel lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = AppResourceTexts.lblWeitereInformationen;
                        addContainer(MasterDetailView.ContainerType.Content, lbl);

                        ListViewCustomSeparator lvObjekte = new ListViewCustomSeparator();
                        lvObjekte.ItemTapped += delegate(object sender, ItemTappedEventArgs e)
                        {
                            // Empty or null ObjektTyp makes the tap do nothing except clear the
                            // selection.
                            string url = ((zustaendigkeitObjectItem)e.Item).ObjektTyp;
                            if (!string.IsNullOrEmpty(url))
                            {
                                // Any value starting with "http", which includes https, opens as a
                                // web action; any other non-empty value is treated as a
                                // responsibility reference.
                                if (url.StartsWith("http"))
                                {
                                    OnSwitchContent(this, new MasterDetailView.ActionLoadEventArgs() { TypeOfAction = MasterDetailView.ActionType.Web, ActionValue = url });
                                }
                                else
                                {
                                    DoSwitchContent(sender, e, Gem2GoHttpConnection.Gem2GoFunktion.Zustaendigkeit_Detail);
                                }
                            }
                            ((ListViewCustomSeparator)sender).SelectedItem = null;
                        };
                        lvObjekte.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                        lvObjekte.ItemTemplate = getListItemTemplate();
                        lvObjekte.ItemsSource = itemData.Objekts;

                        addContainer(MasterDetailView.ContainerType.ListOnDetail, lvObjekte);
                    }

                    // Forms are not a ListView. Each group and entry becomes its own label
                    // container, so a long form list grows the page directly.
                    if (itemData.Formulare != null && itemData.Formulare.Count > 0)
                    {
                        if (containerBefore)
                        {
                            addContainer(MasterDetailView.ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        containerBefore = true;

                        TextLabel lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = AppResourceTexts.lblFormulare;
                        addContainer(MasterDetailView.ContainerType.Content, lbl);

                        // Each top-level formularItem is a group whose formulare list holds the
                        // entries. A group with a null list is skipped entirely, header included.
                        foreach (formularItem eg in itemData.Formulare)
                        {
                            if (eg.formulare != null)
                            {
                                TextLabel gruppe = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                gruppe.Text = eg.Bezeichnung;
                                addContainer(MasterDetailView.ContainerType.Content, gruppe);

                                foreach (formularItem fi in eg.formulare)
                                {
                                    TextLabel eintrag = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                                    eintrag.Text = fi.Bezeichnung;
                                    eintrag.LineBreakMode = LineBreakMode.WordWrap;
                                    TapGestureRecognizer tapGestureOpenLink = new TapGestureRecognizer();
                                    // The entry rides along as CommandParameter, so the tap
                                    // handler reads it back from TappedEventArgs.Parameter.
                                    tapGestureOpenLink.CommandParameter = fi;
                                    tapGestureOpenLink.Tapped += (sender, args) =>
                                    {
                                        TappedEventArgs e = (TappedEventArgs)args;
                                        if (e.Parameter is formularItem)
                                        {
                                            string url = ((formularItem)e.Parameter).Url;
                                            // Entries without a URL do nothing when tapped.
                                            if (url != null)
                                            {
                                                // The match ignores case because the URL is lowered
                                                // first. Such URLs open as a file action with the
                                                // entry's name, size and extension, and every other
                                                // URL opens as a web action.
                                                if (url.ToLower().Contains("getdocument.ashx"))
                                                {
                                                    OnSwitchContent(this, new MasterDetailView.ActionLoadEventArgs() { TypeOfAction = MasterDetailView.ActionType.File, ActionValue = new MasterDetailView.FileData() { FileBez = ((formularItem)e.Parameter).Bezeichnung, FileUrl = url, FileSize = ((formularItem)e.Parameter).Dateisize, FileExtension = ((formularItem)e.Parameter).Dateiextension } });
                                                }
                                                else
                                                {
                                                    OnSwitchContent(this, new MasterDetailView.ActionLoadEventArgs() { TypeOfAction = MasterDetailView.ActionType.Web, ActionValue = url });
                                                }
                                            }
                                        }
                                    };
                                    eintrag.GestureRecognizers.Add(tapGestureOpenLink);

                                    addContainer(MasterDetailView.ContainerType.ListOnDetail, eintrag);
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Row template shared by the funding and object lists: a one-column grid with a
        /// word-wrapped label.
        /// </summary>
        protected Xamarin.Forms.DataTemplate getListItemTemplate()
        {
            return new Xamarin.Forms.DataTemplate(() =>
            {
                Grid zileGrid = new Grid()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() { } },
                };

                TextLabel title = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                title.LineBreakMode = LineBreakMode.WordWrap;
                // Binds to a property named Bezeichnung, so items in lists using this template
                // need that property for the title to show.
                title.SetBinding(Label.TextProperty, new Binding("Bezeichnung"));
                zileGrid.Children.Add(title, 0, 0);

                return new ViewCell()
                {
                    View = zileGrid
                };
            });
        }

        #endregion
    }
}
