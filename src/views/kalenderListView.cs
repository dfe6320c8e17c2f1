/*
 * Loads calendar entries for a list page in one of two modes, chosen by data.Funktion. For any
 * function other than KalenderSearchList_Stadt, it fetches a single list, fills either grouped or
 * flat items on the main thread, and adds an optional shortened description and, outside kiosk
 * mode, a reminder push block. For KalenderSearchList_Stadt, it fetches the Strasse list, rewrites
 * the function to tourinfo_calendar and builds two dropdowns. Selecting a Strasse fills the Hnr
 * list. Selecting an Hnr stores it and runs rebindKalender, which fetches entries on a background
 * task and rebuilds the list on the main thread. The last used Strasse and Hnr are kept per Gnr in
 * SqlDatabase settings, with the saved push street item as a fallback, and OnBackButtonPressed
 * closes an open dropdown before handing back to the base page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;
using System.Text.RegularExpressions;
using System.Net;

namespace Gem2Go.views
{
    /// <summary>
    /// List page whose items are calendar entries, built from kalenderItem objects that
    /// loadListData adds to the base Items or GroupItems collections.
    /// </summary>
    public class kalenderListView : MasterListView
    {
        /// <summary>
        /// Used only inside rebindKalender, where it is switched on before the background fetch and
        /// off once the main-thread rebuild has finished.
        /// </summary>
        busyIndicatorView busyView;
        /// <summary>
        /// Filled only in KalenderSearchList_Stadt mode from tourinfo_cityselect. Each entry
        /// carries its own hnrs, and the muellkalendertypoonrs of the chosen Hnr become the typeids
        /// request parameter.
        /// </summary>
        private List<jsonMuellkalenderStrassen> strassenListe;

        /// <summary>
        /// Both dropdown lists come from ListBoxHelper.getListBox and are also added to
        /// alRootLayout, so their IsVisible state is what OnBackButtonPressed checks.
        /// </summary>
        private ListView lvStrassen;
        private ListView lvHnr;

        /// <summary>
        /// Holds the plain-label form of the description; lblDescription is created whenever the
        /// first item has typtext, even when a WebView shows the text instead.
        /// </summary>
        private StackLayout slDescription;
        private TextLabel lblDescription;

        /// <summary>
        /// Starts as true and is only ever set to false, once a loaded list contains any item with
        /// nonempty kalenderitems, so grouped results report no subtitle through ListHasSubtitle.
        /// </summary>
        private Boolean hasSubtitle = true;

        /// <summary>
        /// Makes sure the provider block is added at most once per page, even though rebindKalender
        /// runs again on every Hnr change.
        /// </summary>
        private Boolean umweltProfisAdded = false;

        /// <summary>
        /// The busy view is optional here, but the search mode calls setLoading on it inside
        /// rebindKalender.
        /// </summary>
        public kalenderListView(busyIndicatorView busyView = null)
            : base(true)
        {
            this.busyView = busyView;
        }

        /// <summary>
        /// Tells the base list which function to use when an item is tapped.
        /// </summary>
        protected override gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.KalenderView;
        }

        protected override bool ListHasSubtitle()
        {
            return this.hasSubtitle;
        }

        /// <summary>
        /// The Strasse list is checked first. If both overlays are visible, only that one is hidden
        /// on this press. Returning true consumes the back press, so the page itself stays open.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (this.lvStrassen != null && this.lvStrassen.IsVisible)
            {
                this.lvStrassen.IsVisible = false;
                return true;
            }
            else if (this.lvHnr != null && this.lvHnr.IsVisible)
            {
                this.lvHnr.IsVisible = false;
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// Wraps a detail-text label in a StackLayout with the left and right content spacing, the
        /// detail top spacing and no bottom padding. It is used as the heading above the address
        /// block and the reminder block.
        /// </summary>
        private void addActionBlockHeader(string sText)
        {
            StackLayout actionBlockLayout = new StackLayout();
            TextLabel actionBlockText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
            actionBlockText.Text = sText;
            actionBlockLayout.Children.Add(actionBlockText);
            actionBlockLayout.Padding = new Thickness
            {
                Left = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                Right = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                Top = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                Bottom = 0
            };
            this.addViewBeforeList(actionBlockLayout);
        }

        /// <summary>
        /// pushTagsCurrent is read once here and captured by every closure below, so each later
        /// rebind in this page uses the same tag list to set push switch states.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            List<pushTags> pushTagsCurrent = SqlDatabase.gemeindePushList(connection.Gnr);
            if (data.Funktion != Gem2GoHttpConnection.Gem2GoFunktion.KalenderSearchList_Stadt)
            {
                // .Result blocks the calling thread until the request completes. The typ parameter
                // uses TypoId when it is positive and otherwise the KatId text; for example,
                // TypoId 0 sends KatId and TypoId 5 sends "5".
                List<jsonKalenderListItem> kalenderlist = connection.getDataList<jsonKalenderListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()),
                new KeyValuePair<string, string>("typ", (data.TypoId > 0 ? data.TypoId.ToString() : data.KatId)),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

                // A null list adds nothing and shows no error in this mode.
                if (kalenderlist != null)
                {
                    // Display the gathered data. This must be done on the UI thread
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // One item with nonempty kalenderitems switches the whole result to
                        // grouped display. Every top-level item then becomes a groupItem headed by
                        // its bez, and its kalenderitems become the rows; otherwise each top-level
                        // item is a flat row.
                        if (kalenderlist.Any(a => a.kalenderitems != null && a.kalenderitems.Any()))
                        {
                            this.hasSubtitle = false;
                            foreach (jsonKalenderListItem kalgroup in kalenderlist)
                            {
                                kalenderItem kalenderGroup = new kalenderItem();
                                kalenderGroup.loadFromJson(connection.Gnr, true, kalgroup);
                                groupItem sg = new groupItem(kalenderGroup.bez);
                                foreach (kalenderItem kal in kalenderGroup.kalenderitems)
                                {
                                    // The switch is On only when a tag matches both Onr and OnrGnr
                                    // and has ObjektAktionsDatum equal to DateTime.MinValue, so
                                    // tags that carry a date never turn it on.
                                    kal.PushSwitchStatus = pushTagsCurrent.Where(x => x.Onr == kal.onrAsInt && x.OnrGnr == kal.onrGnrAsInt && x.ObjektAktionsDatum == DateTime.MinValue).Any() 
                                        ? kalenderItem.SwitchStatus.On
                                        : kalenderItem.SwitchStatus.Off;
                                    sg.Add(kal);
                                }
                                this.GroupItems.Add(sg);
                            }
                            // Only the grouped path calls RebindListSource(true); the flat path
                            // just adds to Items.
                            this.RebindListSource(true);
                        }
                        else
                        {
                            foreach (jsonKalenderListItem kalItem in kalenderlist)
                            {
                                kalenderItem newKalItem = new kalenderItem();
                                newKalItem.loadFromJson(connection.Gnr, true, kalItem);
                                newKalItem.PushSwitchStatus = pushTagsCurrent.Where(x => x.Onr == newKalItem.onrAsInt && x.OnrGnr == newKalItem.onrGnrAsInt && x.ObjektAktionsDatum == DateTime.MinValue).Any()
                                        ? kalenderItem.SwitchStatus.On
                                        : kalenderItem.SwitchStatus.Off;
                                this.Items.Add(newKalItem);
                            }
                        }
                        // Only the first item's typtext is used as the page description.
                        if (kalenderlist != null && kalenderlist.Any() && !String.IsNullOrEmpty(kalenderlist[0].typtext))
                        {
                            this.lblDescription = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                            this.lblDescription.LineBreakMode = LineBreakMode.WordWrap;
                            this.lblDescription.HorizontalTextAlignment = TextAlignment.Start;
                            this.lblDescription.VerticalTextAlignment = TextAlignment.Start;

                            this.slDescription = new StackLayout();
                            StackLayout slDescriptionContendarea = new StackLayout();
                            slDescriptionContendarea.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, 
                                LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0);
                            StackLayout slDescriptionHolder = slDescriptionContendarea;
                            string sCleanedDescription = kalenderlist[0].typtext;
                            Boolean needsMore = false;
                            // The order matters. Tags are removed before HtmlDecode, so encoded
                            // text such as "&lt;b&gt;" turns into visible characters and is not
                            // stripped as a tag. Whitespace is collapsed after decoding, so
                            // decoded line breaks and non-breaking spaces also become single
                            // spaces before the 200-character limit is counted.
                            sCleanedDescription = Regex.Replace(sCleanedDescription, @"<[^>]+>", "");
                            sCleanedDescription = WebUtility.HtmlDecode(sCleanedDescription);
                            sCleanedDescription = Regex.Replace(sCleanedDescription, @"[\s]+", " ");
                            // Math.Min keeps Substring in range, so a cleaned text of 120
                            // characters stays whole, while one of 350 is cut to its first 200.
                            sCleanedDescription = sCleanedDescription.Substring(0, Math.Min(200, sCleanedDescription.Length));
                            // needsMore is assigned inside the condition. A cleaned text of
                            // exactly 200 characters also counts as too long, even though nothing
                            // was cut from it.
                            if ((needsMore = (sCleanedDescription.Length == 200)))
                            {
                                // The text is cut just after the last space, '!', '.', '?' or '-'
                                // and the suffix is appended. If none of these appears in the 200
                                // characters, LastIndexOfAny returns -1, the +1 gives length 0,
                                // and only the suffix remains.
                                sCleanedDescription = sCleanedDescription.Substring(0, sCleanedDescription.LastIndexOfAny(new char[] { ' ', '!', '.', '?', '-' }) + 1) + "... >mehr<";
                            }
                            // The link test runs on the raw typtext, because cleaning has already
                            // stripped the tags. A WebView is used only when the raw text has an
                            // <a tag and no shortening was needed; otherwise the plain label is
                            // shown.
                            if (new Regex("<a(\\b[^>]*)>", RegexOptions.IgnoreCase).Matches(kalenderlist[0].typtext).Count > 0 && !needsMore)
                            {
                                WebViewRender wvDescription = new WebViewRender()
                                {
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                };
                                wvDescription.AllowLinkKlick = true;
                                // Addresses starting with http (which also covers https), mailto
                                // or tel are handed to OnSwitchContent as a Web action.
                                // about:blank returns false, and any other address returns true.
                                wvDescription.OnNavigateTo += (object sNav, Uri uNav) =>
                                {
                                    string sUrl = uNav.ToString();
                                    if (sUrl.StartsWith("http") || sUrl.StartsWith("mailto") || sUrl.StartsWith("tel"))
                                    {
                                        this.OnSwitchContent(this, new MasterDetailView.ActionLoadEventArgs()
                                        {
                                            TypeOfAction = MasterDetailView.ActionType.Web,
                                            ActionValue = sUrl
                                        });
                                        return true;
                                    }
                                    if (sUrl.StartsWith("about:blank"))
                                    {
                                        return false;
                                    }
                                    return true;
                                };
                                // The WebView receives the raw HTML, not the cleaned and shortened
                                // text.
                                wvDescription.HtmlBodyContent = kalenderlist[0].typtext;
                                Grid gvDescriptionHolder = new Grid();
                                gvDescriptionHolder.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0,
                                    LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0);
                                // One column and one auto-height row let the WebView take the full
                                // width inside the content padding.
                                gvDescriptionHolder.ColumnDefinitions.Add(new ColumnDefinition { });
                                gvDescriptionHolder.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                gvDescriptionHolder.Children.Add(wvDescription, 0, 0);
                                this.addViewBeforeList(gvDescriptionHolder);
                            }
                            else
                            {
                                slDescriptionHolder.Children.Add(this.lblDescription);
                                this.slDescription.Children.Add(slDescriptionHolder);
                                this.addViewBeforeList(this.slDescription);
                            }
                            // TrimStart drops the single leading space that the whitespace
                            // collapse leaves when the cleaned text began with whitespace.
                            this.lblDescription.Text = sCleanedDescription.TrimStart(' ');
                            if (needsMore)
                            {
                                // A tap opens a GenericView with tourinfo_headlineDetail that
                                // shows the full raw typtext. The handler reads kalenderlist[0]
                                // directly rather than using CommandParameter.
                                var tgrdescription = new TapGestureRecognizer();
                                tgrdescription.CommandParameter = kalenderlist[0].typtext;
                                tgrdescription.Tapped += (object sender, System.EventArgs e) =>
                                {
                                    this.OnSwitchContent(sender, new LoadContentEventArgs()
                                    {
                                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                        TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.tourinfo_headlineDetail,
                                        KachelPosition = this._loaderData.KachelPosition,
                                        SourceItemData = new textItem()
                                        {
                                            Text = kalenderlist[0].typtext
                                        }
                                    });
                                };
                                this.lblDescription.GestureRecognizers.Add(tgrdescription);
                            }
                        }
                        // The reminder block is shown only when App.KioskGnr is 0. It receives the
                        // literal 7106 and the same TypoId-or-KatId value that was sent as typ.
                        if (App.KioskGnr == 0)
                        {
                            this.addActionBlockHeader(AppResourceTexts.lblPushReminder);
                            AbsoluteLayout alReminder = this.getReminderPushSettings(true,
                            7106,
                            data.TypoId > 0 ? data.TypoId.ToString() : data.KatId);
                            this.addViewBeforeList(alReminder);
                        }
                    });
                }
            }
            else
            {
                if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.KalenderSearchList_Stadt)
                {
                    // The Strasse list is requested without parameters and blocks through .Result.
                    // Funktion is then rewritten to tourinfo_calendar, so rebindKalender later
                    // requests entries under that name. Because the data object is changed, a
                    // second call with the same data takes the other branch.
                    this.strassenListe = connection.getDataList<jsonMuellkalenderStrassen>(Gem2GoHttpConnection.Gem2GoFunktion.tourinfo_cityselect.ToString(), null).Result;
                    data.Funktion = Gem2GoHttpConnection.Gem2GoFunktion.tourinfo_calendar;
                }
                // Computed once, before any UI work: true only when no push street item was saved
                // for this Gnr yet. It is never updated, so every rebind in this page then saves
                // the current selection.
                bool SetPushStreet = SqlDatabase.gemeindeStrassenItemGet(connection.Gnr) == null;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Without a Strasse list, only the error dialog appears and no dropdowns are
                    // built.
                    if (this.strassenListe == null)
                    {
                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, null);
                        return;
                    }
                    // Add the"Strassen" and "Hausnummer" Dropdown lists to the screen
                    Grid slActionBlock = new Grid();
                    // Two-column grid with the labels in the auto-width column 0 and the dropdown
                    // holders in column 1; row 0 holds the Strasse list and row 1 holds the Hnr
                    // list.
                    slActionBlock.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
                    slActionBlock.Padding = new Thickness(
                        LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                        LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                        LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                        LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
                    slActionBlock.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    slActionBlock.ColumnDefinitions.Add(new ColumnDefinition { });
                    slActionBlock.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    slActionBlock.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    View comboHolder;
                    TextLabel comboText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    comboText.VerticalOptions = LayoutOptions.Center;
                    comboText.Text = AppResourceTexts.lblStrasse;
                    slActionBlock.Children.Add(comboText, 0, 0);
                    // Each entry shows bezWithFraktion and carries onrAsInt as its Value. Later
                    // code casts Value back to int to compare it with stored settings.
                    List<ListBoxHelper.ListBoxEntry> dropdownItemListStrasse = this.strassenListe.Select(sl => new ListBoxHelper.ListBoxEntry()
                    {
                        Text = sl.bezWithFraktion,
                        Value = sl.onrAsInt
                    }).ToList();
                    // The holder goes into the grid, and the list view itself is added to
                    // alRootLayout so it can appear above the page content.
                    ListBoxHelper.getListBox(-1, dropdownItemListStrasse, out comboHolder, out this.lvStrassen,
                        false, comboText.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    slActionBlock.Children.Add(comboHolder, 1, 0);
                    this.alRootLayout.Children.Add(this.lvStrassen);

                    // This handler is attached before lvHnr exists. It is safe only because the
                    // first Strasse selection is made at the end, after lvHnr and its handler are
                    // in place.
                    this.lvStrassen.ItemSelected += (object s, SelectedItemChangedEventArgs e) =>
                    {
                        try
                        {
                            // save the last used strasse
                            int incommingStrasse = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
                            int currentStrasseOnr = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.currentStrasse);
                            SqlDatabase.setSetting<int>(connection.Gnr, userSetting.SettingType.currentStrasse, incommingStrasse);
                            List<jsonMuellkalenderStrassenHnr> hnrs = null;
                            // Hnr entries are shown only when the matching Strasse has non-null
                            // hnrs. Otherwise the list is empty, and the selection below becomes
                            // null.
                            if (this.strassenListe.Any(x => x.onrAsInt == incommingStrasse && x.hnrs != null))
                            {
                                hnrs = this.strassenListe.FirstOrDefault(x => x.onrAsInt == incommingStrasse)
                                    .hnrs;
                                this.lvHnr.ItemsSource = hnrs.Select(sl => new ListBoxHelper.ListBoxEntry()
                                {
                                    Text = sl.bez,
                                    Value = sl.onrAsInt
                                }).ToList();
                            }
                            else
                            {
                                this.lvHnr.ItemsSource = new List<ListBoxHelper.ListBoxEntry>();
                            }
                            ListBoxHelper.ListBoxEntry selectedHnr = null;
                            // The last Hnr is restored only for the same Strasse. For example,
                            // stored Strasse 12 with a new pick of 12 tries to restore the Hnr,
                            // while a pick of 15 falls through to the first Hnr of 15.
                            if (incommingStrasse == currentStrasseOnr)
                            {
                                int lastUsedHnrOnr = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.currentHnr);
                                // if no last hnrOnr was found read from the push-settings
                                if (lastUsedHnrOnr < 0)
                                {
                                    pushStrassenSaveItem strassenItem = SqlDatabase.gemeindeStrassenItemGet(connection.Gnr);
                                    if (strassenItem != null)
                                    {
                                        int tempHnrOnr = int.MinValue;
                                        // The push item stores HnrOnr as text. If it does not
                                        // parse, lastUsedHnrOnr stays negative and the first Hnr
                                        // is chosen.
                                        if (Int32.TryParse(strassenItem.HnrOnr, out tempHnrOnr))
                                        {
                                            lastUsedHnrOnr = tempHnrOnr;
                                        }
                                    }
                                }
                                // Only positive numbers are looked up, so a stored 0 also leads to
                                // the first entry.
                                if (lastUsedHnrOnr > 0)
                                {
                                    selectedHnr = ((List<ListBoxHelper.ListBoxEntry>)this.lvHnr.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedHnrOnr);
                                }
                            }
                            if (selectedHnr == null)
                            {
                                selectedHnr = ((List<ListBoxHelper.ListBoxEntry>)this.lvHnr.ItemsSource).FirstOrDefault();
                            }
                            // Assigning SelectedItem raises lvHnr.ItemSelected when the value
                            // changes, which stores the Hnr and runs rebindKalender.
                            this.lvHnr.SelectedItem = selectedHnr;
                        }
                        catch (Exception ex)
                        {
                        }
                    };
                    comboText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    comboText.VerticalOptions = LayoutOptions.Center;
                    comboText.Text = AppResourceTexts.lblHausnummer;
                    slActionBlock.Children.Add(comboText, 0, 1);
                    // The Hnr list starts without items; the Strasse handler fills it on each
                    // selection.
                    ListBoxHelper.getListBox(0, null, out comboHolder, out this.lvHnr,
                        false, comboText.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    slActionBlock.Children.Add(comboHolder, 1, 1);
                    this.alRootLayout.Children.Add(this.lvHnr);
                    // The address heading is added directly before the dropdown grid.
                    this.addActionBlockHeader(AppResourceTexts.lblAdressBlock);
                    this.addViewBeforeList(slActionBlock);

                    // add the reminder-switch
                    AbsoluteLayout alReminder = null;
                    if (App.KioskGnr == 0)
                    {
                        this.addActionBlockHeader(AppResourceTexts.lblPushReminder);
                        // This first reminder block carries no address. The variable is captured
                        // by rebindKalender, which swaps in a new block on each rebind, so it
                        // always points to the block currently shown.
                        alReminder = this.getReminderPushSettings(true, (int)EventTypes.Reminder, null);
                        this.addViewBeforeList(alReminder);
                    }

                    // read the nearest kalender data
                    Func<bool> rebindKalender = () =>
                    {
                        // Returns false and does nothing unless both lists have a selection. Both
                        // values are read here on the UI thread, before the background task
                        // starts.
                        if (this.lvStrassen.SelectedItem != null && this.lvHnr.SelectedItem != null)
                        {
                            this.busyView.setLoading(true);
                            int strasseOnr = (int)((ListBoxHelper.ListBoxEntry)this.lvStrassen.SelectedItem).Value;
                            int hnrOnr = (int)((ListBoxHelper.ListBoxEntry)this.lvHnr.SelectedItem).Value;
                            // The fetch runs on a worker task, so the .Result wait below blocks
                            // that worker rather than the UI thread.
                            Task.Factory.StartNew(() =>
                            {
                                if (SetPushStreet)
                                {
                                    // Saves both onr values as text together with the visible
                                    // texts of both selections; a later start uses them as a
                                    // fallback for the Strasse and the Hnr.
                                    SqlDatabase.gemeindeStrassenItemSet(new pushStrassenSaveItem
                                    {
                                        Gnr = connection.Gnr,
                                        onr = strasseOnr.ToString(),
                                        StrBezeichnung = ((ListBoxHelper.ListBoxEntry)this.lvStrassen.SelectedItem).Text,
                                        HnrOnr = hnrOnr.ToString(),
                                        HnrBezeichnung = ((ListBoxHelper.ListBoxEntry)this.lvHnr.SelectedItem).Text
                                    });
                                }
                                List<int> typeIds = new List<int> { };
                                Boolean loaded = false;
                                List<jsonKalenderListItem> kalenderlist = null;
                                try
                                {
                                    // First() throws when the Strasse or the Hnr is not found, or
                                    // when hnrs is null; the catch then marks the load as failed.
                                    // The type ids are joined with commas, so [3, 8] becomes "3,8"
                                    // and null becomes an empty string.
                                    typeIds = this.strassenListe.Where(x => x.onrAsInt == strasseOnr).First().hnrs.Where(x => x.onrAsInt == hnrOnr).First().muellkalendertypoonrs;
                                    kalenderlist = connection.getDataList<jsonKalenderListItem>(data.Funktion.ToString(),
                                       new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                                       new KeyValuePair<string, string>("typeids", (typeIds != null ? String.Join(",", typeIds) : "")),
                                       new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
                                    loaded = kalenderlist != null;
                                }
                                catch (Exception ex)
                                {
                                    loaded = false;
                                }

                                // Items and GroupItems are cleared before anything else, so a
                                // failed load leaves an empty list rather than the previous
                                // entries.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    kalenderItem umweltprofisItem = null;
                                    this.Items.Clear();
                                    this.GroupItems.Clear();
                                    if (loaded)
                                    {
                                        if (kalenderlist != null)
                                        {
                                            // Same grouped-or-flat choice as in the first branch,
                                            // with the same push-tag rule for each switch.
                                            if (kalenderlist.Any(a => a.kalenderitems != null && a.kalenderitems.Any()))
                                            {
                                                this.hasSubtitle = false;
                                                foreach (jsonKalenderListItem kalgroup in kalenderlist)
                                                {
                                                    kalenderItem kalenderGroup = new kalenderItem();
                                                    kalenderGroup.loadFromJson(connection.Gnr, true, kalgroup);
                                                    groupItem sg = new groupItem(kalenderGroup.bez);
                                                    foreach (kalenderItem kal in kalenderGroup.kalenderitems)
                                                    {
                                                        kal.PushSwitchStatus = pushTagsCurrent.Where(x => x.Onr == kal.onrAsInt && x.OnrGnr == kal.onrGnrAsInt && x.ObjektAktionsDatum == DateTime.MinValue).Any()
                                                        ? kalenderItem.SwitchStatus.On
                                                        : kalenderItem.SwitchStatus.Off;
                                                        // The first entry in list order that has a nonempty
                                                        // umweltprofislogo supplies both the logo and the
                                                        // providerurl for the provider block.
                                                        if (umweltprofisItem == null && !String.IsNullOrEmpty(kal.umweltprofislogo))
                                                        {
                                                            umweltprofisItem = kal;
                                                        }
                                                        sg.Add(kal);
                                                    }
                                                    this.GroupItems.Add(sg);
                                                }
                                                this.RebindListSource(true);
                                            }
                                            else
                                            {
                                                foreach (jsonKalenderListItem kalItem in kalenderlist)
                                                {
                                                    kalenderItem newKalItem = new kalenderItem();
                                                    newKalItem.loadFromJson(connection.Gnr, true, kalItem);
                                                    newKalItem.PushSwitchStatus = pushTagsCurrent.Where(x => x.Onr == newKalItem.onrAsInt && x.OnrGnr == newKalItem.onrGnrAsInt && x.ObjektAktionsDatum == DateTime.MinValue).Any()
                                                        ? kalenderItem.SwitchStatus.On
                                                        : kalenderItem.SwitchStatus.Off;
                                                    if (umweltprofisItem == null && !String.IsNullOrEmpty(newKalItem.umweltprofislogo))
                                                    {
                                                        umweltprofisItem = newKalItem;
                                                    }

                                                    this.Items.Add(newKalItem);
                                                }
                                            }
                                        }
                                    }
                                    // add the reminder-switch
                                    if (App.KioskGnr == 0)
                                    {
                                        // The reminder block is rebuilt on every rebind with the
                                        // Hnr onr and the visible Strasse and Hnr texts, replacing
                                        // the block that alReminder held before.
                                        this.RemoveViewBeforeList(alReminder);
                                        alReminder = this.getReminderPushSettings(true,
                                       (int)EventTypes.Reminder,
                                       null, hnrOnr.ToString(), ((ListBoxHelper.ListBoxEntry)this.lvStrassen.SelectedItem).Text,
                                       ((ListBoxHelper.ListBoxEntry)this.lvHnr.SelectedItem).Text);
                                        this.addViewBeforeList(alReminder);
                                    }
                                    // The busy view is switched off after the list is rebuilt and
                                    // before any error dialog appears.
                                    this.busyView.setLoading(false);
                                    if (!loaded)
                                    {
                                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, null);
                                    }
                                    // The provider block is added only once. If a later rebind
                                    // finds a different provider, the first block stays in place.
                                    if (!this.umweltProfisAdded && loaded && umweltprofisItem != null && umweltprofisItem != null)
                                    {
                                        // add provider image                            
                                        StackLayout slProvider = new StackLayout();
                                        Grid gprovider = new Grid();
                                        gprovider.ColumnSpacing = 0;

                                        gprovider.BackgroundColor = Color.White;
                                        gprovider.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                                        gprovider.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                                        var tgrumweltprofis = new TapGestureRecognizer();
                                        // The Web action is built here and stored as
                                        // CommandParameter; the tap handler reads it back from
                                        // there and forwards it to OnSwitchContent.
                                        tgrumweltprofis.CommandParameter = new MasterDetailView.ActionLoadEventArgs()
                                        {
                                            TypeOfAction = MasterDetailView.ActionType.Web,
                                            ActionValue = umweltprofisItem.providerurl
                                        };
                                        tgrumweltprofis.Tapped += (object sender, System.EventArgs e) =>
                                        {
                                            this.OnSwitchContent(sender, (MasterDetailView.ActionLoadEventArgs)tgrumweltprofis.CommandParameter);
                                        };
                                        gprovider.GestureRecognizers.Add(tgrumweltprofis);
                                        TextLabel lblProvider = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                                        lblProvider.Text = AppResourceTexts.lblServiceVon;
                                        lblProvider.VerticalOptions = LayoutOptions.Center;

                                        gprovider.Children.Add(lblProvider, 0, 0);
                                        ImageSourceValueConverter imgConv = new ImageSourceValueConverter();
                                        CachedImage provider = new CachedImage(false, true);
                                        LayoutSettings.setLayoutImage(provider, LayoutSettings.LayoutImage.ExtLogo);
                                        // setLayoutImage sets the image's requested size first, so
                                        // this minimum height and the resize below both follow the
                                        // ExtLogo layout.
                                        slProvider.MinimumHeightRequest = provider.HeightRequest;
                                        // The logo URL is resized to the requested width and
                                        // height, both cast to int.
                                        provider.UrlSource = imgConv.getResizedImageUrl(umweltprofisItem.umweltprofislogo, (int)provider.WidthRequest, (int)provider.HeightRequest);
                                        gprovider.Children.Add(provider, 1, 0);
                                        slProvider.Children.Add(gprovider);
                                        slProvider.HorizontalOptions = LayoutOptions.EndAndExpand;
                                        if (!this.umweltProfisAdded)
                                        {
                                            // With PositionProportional, position (1, 1) anchors
                                            // the block at the bottom-right, and -1 is
                                            // AbsoluteLayout.AutoSize for width and height.
                                            AbsoluteLayout.SetLayoutBounds(slProvider, new Rectangle(1, 1, -1, -1));
                                            AbsoluteLayout.SetLayoutFlags(slProvider, AbsoluteLayoutFlags.PositionProportional);
                                            this.addViewAfterList(slProvider);
                                            this.umweltProfisAdded = true;
                                        }
                                    }
                                });
                            });
                            return true;
                        }
                        return false;
                    };
                    // Every Hnr selection is stored as the current Hnr for this Gnr and then
                    // triggers a fresh calendar load.
                    this.lvHnr.ItemSelected += (object s, SelectedItemChangedEventArgs e) =>
                    {
                        SqlDatabase.setSetting<int>(connection.Gnr, userSetting.SettingType.currentHnr, (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value);
                        rebindKalender();
                    };

                    // select the best matching item from the list (by last used strasse)
                    ListBoxHelper.ListBoxEntry selectedStassse = null;
                    try
                    {
                        // The Strasse is chosen from the stored setting first. If that is
                        // negative, the saved push street item is matched against the list, and
                        // its number is written back as the setting.
                        int lastUsedStrasseOnr = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.currentStrasse);
                        if (lastUsedStrasseOnr < 0)
                        {
                            // Get Data from last elements called but no strassen data known
                            pushStrassenSaveItem strassenItem = SqlDatabase.gemeindeStrassenItemGet(connection.Gnr);
                            if (strassenItem != null && this.strassenListe != null && this.strassenListe.Any(w => w.onr == strassenItem.onr))
                            {
                                // The match uses the onr text because the push item stores onr as
                                // a string; the number of the matching list entry is then used
                                // from here on.
                                lastUsedStrasseOnr = this.strassenListe.FirstOrDefault(w => w.onr == strassenItem.onr).onrAsInt;
                                SqlDatabase.setSetting<int>(connection.Gnr, userSetting.SettingType.currentStrasse, lastUsedStrasseOnr);
                            }
                        }
                        if (lastUsedStrasseOnr > 0)
                        {
                            selectedStassse = ((List<ListBoxHelper.ListBoxEntry>)this.lvStrassen.ItemsSource).FirstOrDefault(x => (int)x.Value == lastUsedStrasseOnr);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    // Falls back to the first Strasse, or to null when the list is empty.
                    if (selectedStassse == null)
                    {
                        selectedStassse = ((List<ListBoxHelper.ListBoxEntry>)this.lvStrassen.ItemsSource).FirstOrDefault();
                    }
                    // This assignment comes last so that both lists and both handlers exist. It
                    // starts the chain of Strasse handler, Hnr selection and rebindKalender.
                    this.lvStrassen.SelectedItem = selectedStassse;
                });
            }
        }
    }
}
