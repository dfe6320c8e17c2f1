/*
 * Builds a page for managing push-notification subscriptions for one municipality. loadDetailData
 * blocks on HTTP calls for interests, tile notifications and, when street push is enabled, the
 * chosen street with its house numbers. It then builds all rows in one block on the main thread.
 * Each row pairs a label with a PushSwitch; toggling it raises a PushTagAdd or PushTagDel action
 * through OnSwitchContent and reports the change through PushesChanged. The fields conn,
 * curFunktion, SavedItem, StrassenList, lvHnr and gridStrassenInteressenItems are set during the
 * load and read later by the event handlers, so those handlers rely on a load having run first.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Xamarin.Forms;
using static Gem2Go.App;
using static Gem2Go.LayoutSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static gem2go.data.SqlDatabase;

namespace Gem2Go.views
{
    /// <summary>
    /// Overrides loadDetailData to fill the page, and OnBackButtonPressed so that a back press
    /// first closes the house-number list.
    /// </summary>
    public class pushListView : MasterDetailView
    {
        /// <summary>
        /// House-number list created by ListBoxHelper.getListBox and added to alRootLayout rather
        /// than to a content container. Its selection drives the street notification grid, and a
        /// back press hides it while it is visible.
        /// </summary>
        ListView lvHnr;
        View v1;
        busyIndicatorView busyView;
        /// <summary>
        /// selectedStrassenItem comes from the constructor and, when set, replaces the street read
        /// by gemeindeStrassenItemGet. SavedItem is the street actually used after the load, and it
        /// is updated when a house number is picked.
        /// </summary>
        pushStrassenSaveItem selectedStrassenItem, SavedItem;
        /// <summary>
        /// Register result trimmed to the one matching street, or null when nothing matched.
        /// updateStrassenNr reads StrassenList[0].interessen, so it must only run while this list
        /// is non-null.
        /// </summary>
        List<jsonPushStrassen> StrassenList;
        Gem2GoHttpConnection conn;
        Grid gridStrassenInteressenItems;
        /// <summary>
        /// Mode of the last load, passed to PushesChanged by the switch handlers and by the bulk
        /// add and delete methods.
        /// </summary>
        Gem2GoHttpConnection.Gem2GoFunktion curFunktion;

        /// <summary>
        /// Subscribers receive the mode, whether a tag was added, and a count. Single switch
        /// toggles pass the default int.MinValue, deleteAllStreetPushTags passes 0 and
        /// addAllStreetPushTags passes 1.
        /// </summary>
        public PushListChanged PushesChanged;

        [System.Serializable]
        public delegate void PushListChanged(Gem2GoHttpConnection.Gem2GoFunktion funktion, bool add, int totalCount);

        /// <summary>
        /// Does nothing when no handler is attached, because of the null check; otherwise it
        /// invokes the delegate synchronously.
        /// </summary>
        protected void OnPushesChanged(Gem2GoHttpConnection.Gem2GoFunktion funktion, bool add, int totalCount = int.MinValue)
        {
            if (PushesChanged != null)
                PushesChanged(funktion, add, totalCount);
        }


        /// <summary>
        /// Only stores its arguments; no data is fetched here. The page content arrives later
        /// through loadDetailData.
        /// </summary>
        public pushListView(busyIndicatorView biv, pushStrassenSaveItem Item = null) : base()
        {
            busyView = biv;

            selectedStrassenItem = Item;
        }
        /// <summary>
        /// House numbers of the matched street, filled in loadDetailData and mapped to list box
        /// entries as label text and onr value.
        /// </summary>
        List<pushStrassenHnr> hnrList = new List<pushStrassenHnr>();

        /// <summary>
        /// Appends one row to a two-column grid: the label, or a label-and-subtitle stack, in
        /// column 0 and a switch in column 1. The row index is grid.Children.Count / 2 because
        /// every row, header rows included, adds exactly two children. For example, with a header
        /// (2 children) and three rows (6 children), the label goes to 8 / 2 = 4 and the switch to
        /// 9 / 2 = 4. Adding a third child to any row would shift all later rows.
        /// </summary>
        void addNotificationRow(Grid grid, string label, string subTitle, pushTags pushTag, bool isDetail = false)
        {
            var l = getLayoutLabel(LabelLayout.LabelDetailViewText);
            l.VerticalOptions = LayoutOptions.Center;
            l.Text = label;

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // With a subtitle, both labels are stacked in one cell, so the row still puts only one
            // child in column 0 and the Count / 2 arithmetic still holds.
            if (!string.IsNullOrEmpty(subTitle))
            {
                StackLayout s = new StackLayout();
                s.VerticalOptions = LayoutOptions.Start;
                s.Children.Add(l);

                l = getLayoutLabel(LabelLayout.LabelDetailViewText);
                l.Text = subTitle;
                // Only detail reminder rows append GetRemindTime's text on a new line, and only
                // when that text is non-empty. Detail rows without a subtitle never reach this
                // branch.
                if (isDetail)
                {
                    var remindtimestring = GetRemindTime(pushTag);

                    if (!string.IsNullOrEmpty(remindtimestring))
                    {
                        l.Text += "\r\n" + remindtimestring;
                    }
                }
                
                s.Children.Add(l);
                grid.Children.Add(s, 0, grid.Children.Count / 2);
            }
            else
                grid.Children.Add(l, 0, grid.Children.Count / 2);


            var sw = new PushSwitch();
            sw.VerticalOptions = LayoutOptions.Start;
            sw.HorizontalOptions = LayoutOptions.Center;
            // The tag travels on the switch so that the shared handler can send the exact pushTags
            // object with the action.
            sw.Tag = pushTag;
            // A tag counts as subscribed only when it already has a stored record (DataRecordId >
            // 0): it shows as Off (checked), a tag built fresh on this page as On (unchecked).
            sw.IsSwitchOn = pushTag.DataRecordId > 0 ? itemBase.SwitchStatus.Off : itemBase.SwitchStatus.On;
            // A new state of true sends PushTagAdd and false sends PushTagDel, with the tag as
            // ActionValue. PushesChanged then gets the default count of int.MinValue.
            sw.OnSwitchStatusChanged += (s, e) =>
            {
                OnSwitchContent(s, new ActionLoadEventArgs { ActionValue = ((PushSwitch)s).Tag, TypeOfAction = e.NewState ? ActionType.PushTagAdd : ActionType.PushTagDel });
                OnPushesChanged(curFunktion, e.NewState);
            };

            grid.Children.Add(sw, 1, grid.Children.Count / 2);
        }
        public override bool OnBackButtonPressed()
        {
            // Returns true to consume the back press, so the first press only hides an open
            // house-number list and does not leave the page.
            if (lvHnr != null && lvHnr.IsVisible)
            {
                lvHnr.IsVisible = false;
                return true;
            }
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Blocks on .Result for each request, so it has to run off the UI thread. Only the code
        /// passed to BeginInvokeOnMainThread touches views. Which sections load depends on
        /// data.Funktion: PushList_Stadt loads everything, pushtags loads interests, pushreminder
        /// loads council messages, and PushList_Quartier loads the street section.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Kept in fields for the later handlers: updateStrassenNr and addAllStreetPushTags
            // read conn.Gnr, and the switch handlers report curFunktion.
            conn = connection;
            curFunktion = data.Funktion;
            // The bar buttons are queued to the UI thread before the blocking fetches, so they
            // appear without waiting for the network.
            Device.BeginInvokeOnMainThread(() =>
            {
                OnBarButtons(MainPage.BarButtons.ButtonHome);

            });



            // Starts empty rather than null, so the later Any() test and foreach loop work in
            // every mode.
            var interessenPush = new List<pushInteressenItem>();
            if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt || data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.pushtags)
            {
                // Interests are fetched only for PushList_Stadt and pushtags. In every other mode
                // interessenPush stays empty, so its loop adds no rows.
                var listInput = connection.getDataList<jsonInteressenItem>("interessenlist").Result;

                // A null or empty response leaves interessenPush empty, which produces no interest
                // rows.
                if (listInput != null && listInput.Any())
                {
                    foreach (var dataEntry in listInput)
                    {
                        var pi = new pushInteressenItem();
                        pi.loadFromJson(connection.Gnr, false, dataEntry);
                        interessenPush.Add(pi);
                    }
                }
            }

            // Stays null outside PushList_Stadt and pushreminder; the check before the tile loop
            // handles this.
            List<jsonGemeindePushListItem> gemeindePush = null;

            if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt || data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.pushreminder)
            {
                // Sends the tile guid, municipality number and tile position as string parameters,
                // and blocks on Result until the response arrives.
                gemeindePush = connection.getDataList<jsonGemeindePushListItem>("getgemeindepush",
                        new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                        new KeyValuePair<string, string>("gnrs", connection.Gnr.ToString()),
                        new KeyValuePair<string, string>("position", data.KachelPosition.ToString()))
                    .Result;
            }

            // Tags returned by gemeindePushList for the configured municipality
            // (instanceConfig.Gnr, not connection.Gnr). Every row looks up its switch state in
            // this list, and the detail section lists entries from it.
            var pushTags = gemeindePushList(MainPage.instanceConfig.Gnr);
            var allgemeinePush = new List<pushItem>();
            if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt || data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.pushtags)
            {
                string title = "";
                if (interessenPush != null)
                {
                    // The first interest flagged IsStandard supplies the general row title and is
                    // removed, so it does not appear again as an interest row. Without one, the
                    // title is lblPushGenericInfo formatted with lblRegion when
                    // App.IsShell(connection.Gnr) is true, and with lblGemeinde otherwise.
                    if (interessenPush.Any(a => a.IsStandard))
                    {
                        var standartP = interessenPush.FirstOrDefault(f => f.IsStandard);
                        title = standartP.Bezeichnung;
                        interessenPush.Remove(standartP);
                    }
                    else
                        title = string.Format(AppResourceTexts.lblPushGenericInfo, (App.IsShell(connection.Gnr) ? AppResourceTexts.lblRegion : AppResourceTexts.lblGemeinde));
                }
                else
                    title = string.Format(AppResourceTexts.lblPushGenericInfo, (App.IsShell(connection.Gnr) ? AppResourceTexts.lblRegion : AppResourceTexts.lblGemeinde));

                // For PushList_Stadt and pushtags this general row is always the first entry. The
                // "last push" tap handler depends on that, since it reads allgemeinePush[0].
                allgemeinePush.Add(new pushItem { bez = title });
            }
            // Only the first element's kacheldetail entries are used, each prefixed with
            // lblPushInfoObjekt. In pushreminder mode these are the only entries in
            // allgemeinePush, because the general row is added only in the other two modes.
            if (gemeindePush != null && gemeindePush.Any())
            {
                foreach (var dataEntry in gemeindePush[0].kacheldetail)
                {
                    var pi = new pushItem();
                    pi.loadFromJson(connection.Gnr, false, dataEntry);
                    pi.bez = AppResourceTexts.lblPushInfoObjekt + pi.bez;
                    allgemeinePush.Add(pi);
                }
            }

            if (MainPage.instanceConfig.HasStrassenPush)
            {
                if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt || data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Quartier)
                {
                    // The street stored for connection.Gnr is the default; a street passed to the
                    // constructor takes precedence.
                    SavedItem = gemeindeStrassenItemGet(connection.Gnr);
                    if (selectedStrassenItem != null)
                        SavedItem = selectedStrassenItem;


                    if (SavedItem != null)
                    {
                        // Queries the street register by street name, with the saved house-number
                        // onr as detailonr, and blocks on Result.
                        StrassenList = connection.getDataList<jsonPushStrassen>(Gem2GoHttpConnection.Gem2GoFunktion.getStrassenRegister.ToString(),
                              new KeyValuePair<string, string>("search", SavedItem.StrBezeichnung),
                              new KeyValuePair<string, string>("detailonr", SavedItem.HnrOnr))
                              .Result;
                        // The result is accepted only when the first entry contains a street whose
                        // onr or name matches the saved street. Otherwise StrassenList becomes
                        // null, and the whole street detail section is skipped later.
                        if ((StrassenList != null) && (StrassenList.Count > 0) && (StrassenList[0].strassen != null) && (StrassenList[0].strassen.FirstOrDefault(x => x.onr == SavedItem.onr || x.bez == SavedItem.StrBezeichnung) != null))
                        {
                            // A match by onr wins over a match by name. For example, if two
                            // streets share the saved name but only the second has the saved onr,
                            // the second is kept. The strassen list is then cut down to that
                            // single street.
                            var strassenTmp = StrassenList[0].strassen.FirstOrDefault(x => x.onr == SavedItem.onr);
                            if (strassenTmp == null)
                            {
                                strassenTmp = StrassenList[0].strassen.FirstOrDefault(x => x.bez == SavedItem.StrBezeichnung);
                            }

                            if (strassenTmp != null)
                            {
                                StrassenList[0].strassen.Clear();
                                StrassenList[0].strassen.Add(strassenTmp);
                            }

                            // Each house number of the kept street becomes a pushStrassenHnr in
                            // hnrList, the source of the list box entries.
                            foreach (var entry in strassenTmp.hnrs)
                            {
                                var d = new pushStrassenHnr();
                                d.loadFromJson(connection.Gnr, false, entry);
                                hnrList.Add(d);
                            }
                        }
                        else
                            StrassenList = null;
                    }
                }
            }



            // All view building happens in this one UI-thread block, which is queued only after
            // every fetch above has returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                // PushList_Quartier and pushtags get their own header text; every other mode uses
                // lblPushVerwaltenHeader.
                if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Quartier)
                    LoadStartElements(null, AppResourceTexts.nachrichtendienstStrasse, null, false);
                else
                    if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.pushtags)
                    LoadStartElements(null, AppResourceTexts.nachrichtendienstInteressen, null, false);
                else
                    LoadStartElements(null, AppResourceTexts.lblPushVerwaltenHeader, null, false);


                // Only PushList_Stadt shows the tappable "last push" row, which depends on
                // allgemeinePush[0] existing.
                if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt)
                {

                    var gridH1 = new Grid
                    {
                        BackgroundColor = getLayoutColor(LayoutColor.BackgroundAction),
                        HeightRequest = getLayoutHeight(LayoutHeight.ActionRow),
                        RowSpacing = 0,
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star }
                        }
                    };

                    // The circled image and the envelope glyph are both centred at proportional
                    // position 0.5, 0.5 in one AbsoluteLayout, so the glyph sits on top of the
                    // circle.
                    var aH1 = new AbsoluteLayout();

                    var img1 = new CircledImage();
                    img1.BorderColor = getLayoutColor(LayoutColor.IconColor);
                    img1.AltText = AppResourceTexts.spriconfor + " " + AppResourceTexts.lblLastpush;
                    setLayoutImage(img1, LayoutImage.ActionGridButton);
                    AbsoluteLayout.SetLayoutBounds(img1, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(img1, AbsoluteLayoutFlags.PositionProportional);
                    aH1.Children.Add(img1);

                    var l1 = getFontAwesomeIconsLabel(IconTextLabelLayout.IconTextLabelFontAwesomeLightActionGridIcon);
                    l1.Text = FontAwesome.FAEnvelope;
                    AbsoluteLayout.SetLayoutBounds(l1, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(l1, AbsoluteLayoutFlags.PositionProportional);
                    aH1.Children.Add(l1);

                    var sl1 = new StackLayout();
                    sl1.VerticalOptions = LayoutOptions.Center;
                    sl1.HorizontalOptions = LayoutOptions.Start;
                    sl1.Children.Add(aH1);

                    var l1_2 = new TextLabel() { Text = AppResourceTexts.lblLastpush };
                    getLayoutLabel(LabelLayout.LabelDetailActionText, l1_2);
                    AbsoluteLayout.SetLayoutBounds(l1_2, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                    AbsoluteLayout.SetLayoutFlags(l1_2, AbsoluteLayoutFlags.YProportional);

                    gridH1.Children.Add(new AbsoluteLayout { Children = { aH1 }, VerticalOptions = LayoutOptions.CenterAndExpand
                        , HorizontalOptions = LayoutOptions.CenterAndExpand
                    }, 0, 0);
                    gridH1.Children.Add(

                        new AbsoluteLayout { Children = { l1_2 } },
                        1, 0);

                    // A tap passes this CommandParameter through tgr_Tapped to OnSwitchContent,
                    // which opens NotificationListView with the general row item as its source.
                    var tgr1 = new TapGestureRecognizer();
                    tgr1.Tapped += tgr_Tapped;
                    tgr1.CommandParameter = new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.NotificationListView, SourceItemData = allgemeinePush[0] };
                    gridH1.GestureRecognizers.Add(tgr1);
                    addContainer(ContainerType.FormInput, gridH1);
                }


                // The street section is left out entirely when the connection's municipality
                // equals App.IndependentGnr.
                if (App.IndependentGnr != connection.Gnr)
                {
                    if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt || data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Quartier)
                    {
                        if (MainPage.instanceConfig.HasStrassenPush)
                        {
                            var headerLbl = getLayoutLabel(LabelLayout.LabelDetailViewTextBold);
                            headerLbl.Text = AppResourceTexts.lblStrassenPushHeader;
                            addContainer(ContainerType.Content, headerLbl);


                            var btn1 = getLayoutButton();
                            btn1.Text = AppResourceTexts.lblStrasseWaehlen;
                            btn1.VerticalOptions = LayoutOptions.Center;
                            // The button opens StreetSearch in PushList_Stadt; in the only other
                            // mode that reaches this point, PushList_Quartier, it opens
                            // StreetSearchDep.
                            btn1.Clicked += (s, e) =>
                            {
                                OnSwitchContent(this, new LoadContentEventArgs
                                {
                                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                    TargetFunktion = (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt ? Gem2GoHttpConnection.Gem2GoFunktion.StreetSearch : Gem2GoHttpConnection.Gem2GoFunktion.StreetSearchDep)
                                });
                            };
                            addContainer(ContainerType.Content, btn1);

                            addContainer(ContainerType.Content, new StackLayout { WidthRequest = getLayoutWidth(LayoutWidth.ListImage) });

                            // The house-number controls appear only when a street was matched and
                            // the register returned exactly one entry. The trimming above shortens
                            // strassen, not StrassenList itself.
                            if ((SavedItem != null) && (StrassenList != null) && (StrassenList.Count == 1))
                            {
                                var hnrBezLbl = getLayoutLabel(LabelLayout.LabelDetailHeaderTitle);


                                // The title is the street name followed by the first non-empty
                                // fraktion in parentheses, for example "Main Street (North)";
                                // without a fraktion it is the plain name.
                                if (StrassenList.FirstOrDefault().strassen != null)
                                {
                                    if (StrassenList.FirstOrDefault().strassen.FirstOrDefault(f => !string.IsNullOrEmpty(f.fraktion)) != null)
                                        hnrBezLbl.Text = (SavedItem != null ? SavedItem.StrBezeichnung + " (" + StrassenList.FirstOrDefault().strassen.FirstOrDefault(f => !string.IsNullOrEmpty(f.fraktion)).fraktion + ")" : "");
                                    else
                                        hnrBezLbl.Text = (SavedItem != null ? SavedItem.StrBezeichnung : "");
                                }
                                else
                                    hnrBezLbl.Text = (SavedItem != null ? SavedItem.StrBezeichnung : "");
                                addContainer(ContainerType.Content, hnrBezLbl);

                                List<ListBoxHelper.ListBoxEntry> items = hnrList.Select(sl => new ListBoxHelper.ListBoxEntry { Text = sl.Bezeichnung, Value = sl.onr }).ToList();

                                // The preselected index is that of the entry matching the saved
                                // HnrOnr by value or the saved HnrBezeichnung by text.
                                // IndexOf(null) yields -1 when nothing matches. The call returns
                                // v1, which is placed beside the house-number label below, and the
                                // list lvHnr.
                                ListBoxHelper.getListBox(
                                    items.IndexOf(items.FirstOrDefault(x => x.Value.ToString() == SavedItem.HnrOnr || x.Text == SavedItem.HnrBezeichnung)), 
                                    items,
                                    out v1 
                                    ,out lvHnr 
                                    ,false, AppResourceTexts.lblHausnummer,false,

                                 LabelLayout.LabelFilterActionLarger);

                                this.alRootLayout.Children.Add(lvHnr);

                                var gridH1 = new Grid
                                {
                                    BackgroundColor = getLayoutColor(LayoutColor.BackgroundAction),
                                    Padding = new Thickness(getLayoutWidth(LayoutWidth.ContentSpacingLeft),
                                                            getLayoutHeight(LayoutHeight.DetailSpacingTop),
                                                            getLayoutWidth(LayoutWidth.ContentSpacingRight),
                                                            getLayoutHeight(LayoutHeight.DetailSpacingBot)),
                                    ColumnDefinitions = {
                                        new ColumnDefinition { Width = GridLength.Auto },
                                        new ColumnDefinition { Width = GridLength.Star }
                                    },
                                    RowDefinitions = {
                                        new RowDefinition { Height = GridLength.Auto },
                                        new RowDefinition { Height = GridLength.Auto }
                                    }
                                };

                                var lblHnrGrid = getLayoutLabel(LabelLayout.LabelFilterActionLarger);
                                lblHnrGrid.VerticalOptions = LayoutOptions.Center;
                                lblHnrGrid.Text = AppResourceTexts.lblHausnummer;
                                gridH1.Children.Add(lblHnrGrid, 0, 0);
                                gridH1.Children.Add(v1, 1, 0);

                                addContainer(ContainerType.Content, gridH1);

                                // Kept in a field because updateStrassenNr clears and rebuilds
                                // this grid on every house-number change.
                                gridStrassenInteressenItems = new Grid
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    ColumnDefinitions = {
                                        new ColumnDefinition { Width = GridLength.Star },
                                        new ColumnDefinition { Width = GridLength.Auto }
                                    },
                                };

                                addContainer(ContainerType.FormInput, gridStrassenInteressenItems);

                                // The handlers run in the order they are attached: first all
                                // street tags are deleted, then the grid is rebuilt with new tags
                                // (sender is non-null), and last the selected number is saved into
                                // SavedItem and stored.
                                lvHnr.ItemSelected += deleteAllStreetPushTags;
                                lvHnr.ItemSelected += updateStrassenNr;

                                lvHnr.ItemSelected += (s, e) =>
                                {
                                    SavedItem.HnrOnr = ((ListBoxHelper.ListBoxEntry)lvHnr.SelectedItem).Value.ToString();
                                    SavedItem.HnrBezeichnung = ((ListBoxHelper.ListBoxEntry)lvHnr.SelectedItem).Text;
                                    gemeindeStrassenItemSet(SavedItem);
                                };

                                // Keeps an existing selection or falls back to the first entry.
                                // The direct call passes a null sender, so it only builds the rows
                                // and does not run addAllStreetPushTags.
                                lvHnr.SelectedItem = lvHnr.SelectedItem ?? items[0];
                                updateStrassenNr(null, null);
                            }

                        }
                    }
                }

                // The settings grid is built when there is a general row or an interest, or, in
                // PushList_Stadt and pushreminder, a detail tag. A detail tag has Onr > 0, or
                // FunktionTypId > 0 together with either a TypoOnr or a full address (HnrId,
                // StrassenName and Hausnummer all non-null).
                if (allgemeinePush.Any() || interessenPush.Any() ||
                    ((data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt || data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.pushreminder) &&
                         pushTags.Where(x => x.Onr > 0 || (x.FunktionTypId > 0 && (x.TypoOnr != null || (x.HnrId != null &&
                         x.StrassenName != null && x.Hausnummer != null)))).Any()))
                {
                    var grid = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        ColumnDefinitions = {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    };
                    addContainer(ContainerType.FormInput, grid);

                    var l = getLayoutLabel(LabelLayout.LabelDetailViewTextBold);
                    l.Text = AppResourceTexts.lblReminderAllgemein;
                    grid.Children.Add(l, 0, 0);

                    l = getLayoutLabel(LabelLayout.LabelDetailViewTextBold);
                    l.LineBreakMode = LineBreakMode.WordWrap;
                    l.Text = AppResourceTexts.lblStatus;
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.Children.Add(l, 1, 0);


                    foreach (var p in allgemeinePush)
                    {
                        // A general row matches a tag that has Onr 0, no TypoOnr, no HnrId and the
                        // same KachelGid. Without a match, a fresh tag carrying the item's
                        // kachelGid and funktiontypid is shown.
                        var pushTag = pushTags.Where(x => x.Onr == 0 && string.IsNullOrEmpty(x.TypoOnr)
                                                      && x.KachelGid == p.kachelGid && string.IsNullOrEmpty(x.HnrId)).FirstOrDefault();
                        if (pushTag == null)
                        {
                            pushTag = new pushTags { Gnr = connection.Gnr, KachelGid = p.kachelGid, Onr = 0, FunktionTypId = p.funktiontypid };
                        }

                        addNotificationRow(grid, p.Title, null, pushTag);
                    }

                    foreach (var p in interessenPush)
                    {
                        // Interest rows match tags by TypoOnr: a standard interest maps to a null
                        // TypoOnr, any other interest to its onr. Street tags are excluded because
                        // their HnrId is set.
                        var pushTag = pushTags.Where(x => (x.Onr == 0 && x.TypoOnr == (p.IsStandard ? null : p.onr) &&
                                                     string.IsNullOrEmpty(x.HnrId))).FirstOrDefault();
                        if (pushTag == null)
                        {
                            pushTag = new pushTags { Gnr = connection.Gnr, TypoOnr = (p.IsStandard ? null : p.onr), Onr = 0 };
                        }


                        addNotificationRow(grid, p.Title, null, pushTag);
                    }


                    if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt || data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.pushreminder)
                    {
                        if (pushTags.Where(x => x.Onr > 0 || (x.FunktionTypId > 0 && (x.TypoOnr != null || (x.HnrId != null &&
                                x.StrassenName != null && x.Hausnummer != null)))).Any())
                        {
                            l = getLayoutLabel(LabelLayout.LabelDetailViewTextBold);
                            l.Text = AppResourceTexts.lblReminderDetail;
                            // The label lands on row Count / 2 while Count is even. With 8
                            // children it goes to row 4; the status label then sees 9 children,
                            // and 9 / 2 also gives row 4.
                            grid.Children.Add(l, 0, grid.Children.Count / 2);


                            l = getLayoutLabel(LabelLayout.LabelDetailViewTextBold);
                            l.LineBreakMode = LineBreakMode.WordWrap;
                            l.Text = AppResourceTexts.lblStatus;
                            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            grid.Children.Add(l, 1, grid.Children.Count / 2);

                            foreach (var p in pushTags.Where(x => x.Onr > 0 || (x.FunktionTypId > 0 && (x.TypoOnr != null || (x.HnrId != null &&
                                x.StrassenName != null && x.Hausnummer != null)))))
                            {
                                string date = null;
                                // Tags with FunktionTypId 7167 get no date subtitle. For others,
                                // dates after the year 2000 are converted to local time, earlier
                                // dates are shown unconverted, and DateTime.MinValue shows
                                // lblAllDate instead of a date.
                                if (p.FunktionTypId != 7167)
                                {
                                    if (p.ObjektAktionsDatum.Year > 2000)
                                    {
                                        date = p.ObjektAktionsDatum.ToLocalTime().ToString("dd.MM.yyyy");
                                    }
                                    else
                                        if (p.ObjektAktionsDatum != DateTime.MinValue)
                                        date = p.ObjektAktionsDatum.ToString("dd.MM.yyyy");

                                    if (p.ObjektAktionsDatum == DateTime.MinValue)
                                        date = AppResourceTexts.lblAllDate;

                                }

                                // isDetail lets GetRemindTime's text appear under the date. When
                                // date stays null, the subtitle is skipped and the remind time
                                // with it.
                                addNotificationRow(grid, p.Bez, date, p, true);
                            }
                        }
                    }
                }
                // The test push button appears only in PushList_Stadt.
                if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.PushList_Stadt)
                {
                    Button btnPushTest = getLayoutButton();
                    btnPushTest.Text = AppResourceTexts.lblPushTesten;
                    btnPushTest.VerticalOptions = LayoutOptions.Center;
                    btnPushTest.Clicked += (s, e) =>
                    {
                        // This try only covers queuing the UI-thread lambda. Code inside that
                        // lambda and inside the task runs later, outside the try; the task's
                        // outcome reaches only the ContinueWith.
                        try
                        {

                            Device.BeginInvokeOnMainThread(() =>
                            {

                                // The button is disabled while the request runs. The ContinueWith
                                // runs whether the task completes or faults, and it re-enables the
                                // button on the UI thread.
                                btnPushTest.IsEnabled = false;
                                Task.Factory.StartNew(() =>
                                {
                                    // When App.IsPushEnabled() is false, no request is sent; the
                                    // null result takes the error branch.
                                    var sendTestPush = App.IsPushEnabled() ? connection.testPush().Result : null;
                                    // It counts as failed when the result is null or empty, or
                                    // when its first element reports success as false.
                                    if (sendTestPush == null || sendTestPush.Count == 0 ||
                                            sendTestPush != null && sendTestPush.Count > 0 && !sendTestPush[0].success)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgPushTestError, App.MessageBoxButtons.Ok);
                                        });
                                        return;
                                    }
                                    else
                                    {
                                        if (Device.RuntimePlatform != Device.iOS)
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                // On Android at SDK level 23 or higher, and only
                                                // when KioskGnr is 0, the battery-optimization
                                                // prompt is requested before the success dialog; Yes
                                                // calls App.RedirectToBatteryOptimization.
                                                if (App.KioskGnr == 0 && Device.RuntimePlatform == Device.Android && App.SDKVersion() >= 23)
                                                {

                                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitelHinweis, string.Format(AppResourceTexts.lblBatteryOptimization, AppResourceTexts.appTitle), App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, delegate (object obj, App.MessageBoxResult mbr)
                                                    {
                                                        if (mbr.ButtonClicked == App.MessageBoxButtons.Yes)
                                                        {
                                                            App.RedirectToBatteryOptimization();
                                                        }
                                                    });

                                                }
                                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitelHinweis, AppResourceTexts.dlgPushTestSuccess, App.MessageBoxButtons.Ok);

                                            });
                                        }
                                        else
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                // iOS gets its own success text and no
                                                // battery-optimization prompt.
                                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitelHinweis, AppResourceTexts.dlgPushTestSuccessIos, App.MessageBoxButtons.Ok);
                                            });
                                        }
                                    }
                                }).ContinueWith((t) =>
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        btnPushTest.IsEnabled = true;
                                    });
                                });
                            });
                        }
                        catch (Exception)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgPushTestError, App.MessageBoxButtons.Ok);
                                btnPushTest.IsEnabled = true;
                            });
                        }
                    };
                    addContainer(ContainerType.Content, btnPushTest);

                }
            });
        }

        /// <summary>
        /// Rebuilds the street grid: a header row, then a general street entry with an empty onr,
        /// then each interest of StrassenList[0]. It needs StrassenList, lvHnr.SelectedItem and
        /// conn set by the load. Each row's tag is either an existing street tag with the same
        /// TypoOnr or a new one carrying the street name and the selected house number's text and
        /// value.
        /// </summary>
        void updateStrassenNr(object sender, EventArgs e)
        {
            gridStrassenInteressenItems.Children.Clear();
            gridStrassenInteressenItems.RowDefinitions.Clear();

            Label l = getLayoutLabel(LabelLayout.LabelDetailViewTextBold);
            l.Text = AppResourceTexts.lblPushStrasseHeader;
            gridStrassenInteressenItems.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridStrassenInteressenItems.Children.Add(l, 0, 0);

            l = getLayoutLabel(LabelLayout.LabelDetailViewTextBold);
            l.LineBreakMode = LineBreakMode.WordWrap;
            l.Text = AppResourceTexts.lblStatus;
            gridStrassenInteressenItems.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridStrassenInteressenItems.Children.Add(l, 1, 0);

            pushTags pushTag;

            var interessenPushTags = new List<jsonInteressenItem>();
            interessenPushTags.Add(new jsonInteressenItem { bez = AppResourceTexts.lblPushStrasseAllgemein, onr = "" });
            interessenPushTags.AddRange(StrassenList[0].interessen);

            // Only a real selection event, with a non-null sender, subscribes every entry. The
            // direct call after the load just draws the rows.
            if (sender != null)
                addAllStreetPushTags(interessenPushTags);


            // The list is re-read after the possible adds, so the lookup below sees the tags as
            // they are at this point.
            var pushTagsList = gemeindePushList(MainPage.instanceConfig.Gnr);

            foreach (var entry in interessenPushTags)
            {

                // The match ignores which house number the tag holds: any street tag with the same
                // TypoOnr counts. The empty onr of the general entry matches a TypoOnr of "".
                pushTag = pushTagsList.FirstOrDefault(x => x.TypoOnr == entry.onr.ToString() && !string.IsNullOrEmpty(x.HnrId));
                if (pushTag == null)
                {
                    pushTag = new pushTags { TypoOnr = entry.onr, Gnr = conn.Gnr, Bez = entry.bez, StrassenName = (SavedItem != null ? SavedItem.StrBezeichnung : ""), Hausnummer = ((ListBoxHelper.ListBoxEntry)lvHnr.SelectedItem).Text, HnrId = ((ListBoxHelper.ListBoxEntry)lvHnr.SelectedItem).Value.ToString() };
                }

                addNotificationRow(gridStrassenInteressenItems, entry.bez, null, pushTag);
            }
        }

        /// <summary>
        /// Sends PushTagDel for every tag with FunktionTypId below 1 and a non-empty HnrId, which
        /// are the street tags not tied to a function type. It then reports a removal with count 0.
        /// </summary>
        void deleteAllStreetPushTags(object sender, EventArgs e)
        {
            foreach (var streetPushTag in gemeindePushList(MainPage.instanceConfig.Gnr).Where(x => x.FunktionTypId < 1 && !string.IsNullOrEmpty(x.HnrId)))
            {
                OnSwitchContent(this, new ActionLoadEventArgs { ActionValue = streetPushTag, TypeOfAction = ActionType.PushTagDel });
            }
            OnPushesChanged(curFunktion, false, 0);
        }

        /// <summary>
        /// Sends one PushTagAdd per entry for the saved street and the selected house number, then
        /// reports an addition with count 1. It reads lvHnr.SelectedItem, so a selection must
        /// exist.
        /// </summary>
        void addAllStreetPushTags(List<jsonInteressenItem> interessenPushTags)
        {
            foreach (var entry in interessenPushTags)
            {
                OnSwitchContent(this, new ActionLoadEventArgs
                {
                    ActionValue = new pushTags { Bez = entry.bez, StrassenName = (SavedItem != null ? SavedItem.StrBezeichnung : ""), Hausnummer = ((ListBoxHelper.ListBoxEntry)lvHnr.SelectedItem).Text, HnrId = ((ListBoxHelper.ListBoxEntry)lvHnr.SelectedItem).Value.ToString(), Gnr = conn.Gnr, TypoOnr = entry.onr },
                    TypeOfAction = ActionType.PushTagAdd
                });
            }
            OnPushesChanged(curFunktion, true, 1);
        }

        /// <summary>
        /// Opens what a tapped row carries as its CommandParameter.
        /// </summary>
        void tgr_Tapped(object sender, EventArgs e)
        {
            // The parameter is cast to EventArgs; the "last push" row supplies a
            // LoadContentEventArgs, which OnSwitchContent uses to pick the view to open.
            OnSwitchContent(sender, (EventArgs)((TappedEventArgs)e).Parameter);
        }
    }
}
