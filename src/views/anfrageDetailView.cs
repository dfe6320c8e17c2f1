/*
 * Shows one inquiry in one of two modes. When the loading data carries a positive detail number,
 * the view fetches that inquiry from the server and renders its category, HTML text, optional
 * location map, attached files, and each answer with a reply button. Otherwise it builds an entry
 * form for a new inquiry or for a reply to an answer. loadDetailData does the blocking network
 * calls on the calling thread and hands all view building to the main thread. The form controls
 * live in fields so the send handler, isInputInvalid and ClearAnfrageForm can read and reset them
 * later. addFoto fills fotoFiles and the thumbnail strip, and the send handler passes both to
 * setAnfrage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Text.RegularExpressions;

using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;
using ZXing.Mobile;


namespace Gem2Go.views
{
    /// <summary>
    /// Detail view for inquiries, built on MasterDetailView's container helpers (addContainer,
    /// LoadStartElements, scrollView, alRootLayout) and its OnSwitchContent navigation.
    /// </summary>
    public class anfrageDetailView : views.MasterDetailView
    {
        /// <summary>
        /// Parameters for loadDetailData. erweiterteAnfrage enables the category picker, photos,
        /// map and the push offer. adresseRequired makes the address field mandatory. latitude and
        /// longitude set where the form map starts.
        /// </summary>
        public class AnfrageDetailLoadingData : MasterDetailView.DetailLoadingData
        {
            public double latitude;
            public double longitude;
            public bool erweiterteAnfrage;
            public bool adresseRequired;
            public jsonAnfrageListItem anfrage;
            public int antwortOnr;

            public AnfrageDetailLoadingData() { }
        }

        /// <summary>
        /// Carries the inquiry being answered and the answer number as SourceItemData when a reply
        /// button is pressed; in form mode its presence switches the form into reply mode.
        /// </summary>
        public class AnfrageAntwortHelper : itemBase
        {
            public anfrageItem anfrage;
            public int antwortOnr;

            #region Pflichtfunktionen der abstrakten Basisklasse itemBase (Funktion kann einfach überschrieben werden)
            /// <summary>
            /// The abstract members return null or false because this helper only carries data and
            /// is never filled from JSON.
            /// </summary>
            protected override string getImage() { return null; }
            protected override string getSubTitle() { return null; }
            protected override string getTitle() { return null; }
            protected override bool loadJsonData(bool jsonIsList, jsonDataItem source) { return false; }
            #endregion
        }

        /// <summary>
        /// Kept from loadDetailData so the send handler, which runs long after loading returns, can
        /// call setAnfrage and read Gnr.
        /// </summary>
        private Gem2GoHttpConnection httpConnection;
        /// <summary>
        /// Created only when the photo section is built; while null, the send handler passes null
        /// for both file arrays.
        /// </summary>
        private List<App.FotoData> fotoFiles;
        /// <summary>
        /// Supplied by the constructor; switched on and off around the GPS lookup and around
        /// sending.
        /// </summary>
        private busyIndicatorView busyLoader;
        /// <summary>
        /// Category list created by ListBoxHelper and placed on the root layout; stays null when
        /// there is no category choice, and send then passes category 0.
        /// </summary>
        private ListView lvTypoFilter;
        /// <summary>
        /// Horizontal strip of photo thumbnails, hidden while no photo is attached.
        /// </summary>
        private StackLayout slFiles;

        /// <summary>
        /// Form map on which the user places the location marker; only created in extended mode, so
        /// code reading it checks for null.
        /// </summary>
        private MapViewRender map;

        /// <summary>
        /// The form controls are recreated each time the form is built, and later read by the send
        /// handler, the scroll task and ClearAnfrageForm.
        /// </summary>
        private EntryRender entryName; 
        private EntryRender entryAnschrift; 
        private EntryRender entryEMail; 
        private EntryRender entryTelefon;
        private EntryRender entryBetreff; 
        private Editor editorAnfrage; 

        public object AutoResetEvent { get; private set; }

        /// <summary>
        /// While the category list is open, back only closes it and returns true so the view is not
        /// left; otherwise the base handling runs.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (lvTypoFilter != null && lvTypoFilter.IsVisible)
            {
                lvTypoFilter.IsVisible = false;
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The busy indicator is owned by the caller and only toggled here.
        /// </summary>
        public anfrageDetailView(busyIndicatorView biv) : base() { busyLoader = biv;}
        /// <summary>
        /// Reacts only to taps on a dateiItem, turning it into a File action with name, URL, size
        /// and extension; other event types and items are ignored, and fnkt is not read.
        /// </summary>
        protected virtual void DoSwitchContent(Object sender, EventArgs e, Gem2GoHttpConnection.Gem2GoFunktion fnkt)
        {
            if (e is ItemTappedEventArgs && ((ItemTappedEventArgs)e).Item is dateiItem)
            {
                dateiItem item = (dateiItem)(((ItemTappedEventArgs)e).Item);
                OnSwitchContent(sender, new ActionLoadEventArgs()
                {
                    TypeOfAction = ActionType.File,
                    ActionValue = new FileData()
                    {
                        FileBez = item.dateibez,
                        FileUrl = item.datei,
                        FileSize = item.dateisize,
                        FileExtension = item.fileextenstion
                    }
                });
            }
        }

        /// <summary>
        /// The server calls block on .Result, so this must run off the main thread; all view
        /// creation is posted to the main thread. If data is not an AnfrageDetailLoadingData,
        /// nothing is built.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            httpConnection = connection;
            AnfrageDetailLoadingData loadingData = (data as AnfrageDetailLoadingData);
            if (loadingData != null)
            {
                // A positive detail number means show an existing inquiry; zero or less builds the
                // entry form.
                if (loadingData.DetailOnr > 0)
                {
                    //detail laden
                    List<jsonAnfrageListItem> jsonData = connection.getDataList<jsonAnfrageListItem>(Gem2GoHttpConnection.Gem2GoFunktion.ANFRAGE.ToString(),
                        new KeyValuePair<string, string>("deviceId", Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId)),
                        new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                        new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
                    // Only a result of exactly one item is rendered; null, empty or multiple
                    // results leave the view without content.
                    if (jsonData != null && jsonData.Count == 1)
                    {
                        anfrageItem itemData = new anfrageItem();
                        // The item is parsed with the connection's Gnr before the UI thread
                        // touches it, so the closure below only reads finished data.
                        itemData.loadFromJson(httpConnection.Gnr, false, jsonData[0]);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            bool anySectionAdded = false;
                            // The file action must be added before LoadStartElements, because the
                            // argument passed there is computed from hasActionBarItems().
                            if (!string.IsNullOrEmpty(itemData.datei))
                            {
                                anySectionAdded = false;
                                addActionBarItem(ActionType.File, new FileData() { FileUrl = itemData.datei, FileExtension = itemData.dateiExtension }, AppResourceTexts.lblFile);
                            }

                            // The date is shown as day.month.year with 24-hour hours and minutes.
                            LoadStartElements(null, itemData.bez, itemData.datum.ToString("dd.MM.yyyy HH:mm"), !hasActionBarItems(), false);

                            addActionsGrid();

                            // anySectionAdded makes a separator line appear only between sections,
                            // never before the first one.
                            if (!string.IsNullOrEmpty(itemData.typobez))
                            {
                                if (anySectionAdded) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                                anySectionAdded = true;

                                // An auto-width column for the bold caption and a second column
                                // taking the remaining width for the value.
                                Grid kategorieGrid = new Grid();
                                kategorieGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                                kategorieGrid.ColumnDefinitions.Add(new ColumnDefinition());

                                Label sLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                                sLabel.Text = AppResourceTexts.lblKategorie;
                                kategorieGrid.Children.Add(sLabel, 0, 0);
                                sLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                                sLabel.Text = itemData.typobez;
                                kategorieGrid.Children.Add(sLabel, 1, 0);

                                addContainer(ContainerType.Content, kategorieGrid, true);
                            }

                            // The inquiry body is HTML, so it is shown in a web view across the
                            // full width.
                            if (!string.IsNullOrEmpty(itemData.text))
                            {
                                if (anySectionAdded) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                                anySectionAdded = true;

                                WebViewRender htmlText = new WebViewRender();
                                htmlText.HtmlBodyContent = itemData.text;
                                addContainer(ContainerType.FullWidth, htmlText);
                            }

                            // NaN marks a missing coordinate, so the map only appears when both
                            // values are present; it shows a single pin titled with the inquiry
                            // title at a fixed 350 height.
                            if(!double.IsNaN(itemData.latitude) && !double.IsNaN(itemData.longitude)) //location
                            {
                                anySectionAdded = true;
                                //Map
                                View map = ViewContainer.GetMap(new mapViewDataPin() { Latitude = itemData.latitude, Longitude = itemData.longitude, PinTitle = itemData.bez }, connection.Gnr, this);
                                map.HeightRequest = 350;
                                addContainer(ContainerType.Content, map);
                            }

                            // The attachment list is always preceded by a line, whatever sections
                            // came before.
                            if (itemData.dateien != null && itemData.dateien.Count > 0)
                            {
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                                ListViewCustomSeparator itemList = new ListViewCustomSeparator();
                                // Tapping a row opens the file; resetting SelectedItem lets the
                                // same row be tapped again.
                                itemList.ItemTapped += (Object sender, ItemTappedEventArgs e) =>
                                {
                                    DoSwitchContent(sender, e, Gem2GoHttpConnection.Gem2GoFunktion.DATEI);
                                    ((ListViewCustomSeparator)sender).SelectedItem = null;
                                };

                                // The row height comes from the layout settings and is cut to an
                                // int for ListView.RowHeight.
                                itemList.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                                itemList.ItemTemplate = getListItemTemplate();
                                itemList.ItemsSource = itemData.dateien;
                                addContainer(ContainerType.ListOnDetail, itemList);
                            }

                            // Each answer gets a separator, a date header, its HTML text and its
                            // own reply button.
                            if (itemData.antworten != null)
                            {
                                foreach (anfrageItem.anfrageAntwortItem answer in itemData.antworten)
                                {
                                    if (anySectionAdded)
                                        addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                                    anySectionAdded = true;

                                    Grid antwortHeader = new Grid();
                                    antwortHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                                    antwortHeader.ColumnDefinitions.Add(new ColumnDefinition());

                                    Label sLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                                    sLabel.Text = AppResourceTexts.lblDatum;
                                    antwortHeader.Children.Add(sLabel, 0, 0);
                                    sLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                                    sLabel.Text = answer.datum.ToString("dd.MM.yyyy HH:mm");
                                    antwortHeader.Children.Add(sLabel, 1, 0);
                                    addContainer(ContainerType.FormInput, antwortHeader, true, false);

                                    WebViewRender htmlText = new WebViewRender();
                                    htmlText.HtmlBodyContent = answer.text;
                                    addContainer(ContainerType.FullWidth, htmlText);

                                    Button btnAntworten = LayoutSettings.getLayoutButton();
                                    btnAntworten.Text = AppResourceTexts.btnAntworten;
                                    addContainer(ContainerType.FormInput, btnAntworten);
                                    // The handler captures this iteration's answer, so each button
                                    // replies to its own answer; the target view's form mode
                                    // recognizes the AnfrageAntwortHelper and prefills from
                                    // itemData.
                                    btnAntworten.Clicked += (object s, EventArgs e) =>
                                    {
                                        OnSwitchContent(this, new LoadContentEventArgs()
                                        {
                                            SourceItemData = new AnfrageAntwortHelper() { anfrage = itemData, antwortOnr = answer.onrAsInt },
                                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.AnfrageFragen,
                                            Target = LoadContentEventArgs.SwitchTarget.GenericView
                                        });
                                    };
                                }
                            }
                        });
                    }
                }
                else
                {
                    //edits erstellen
                    List<jsonTypoListItem> typoItems = null;
                    // Stays null unless categories were loaded, which later decides whether a
                    // picker is built.
                    List<ListBoxHelper.ListBoxEntry> typoFilter = null;

                    // Categories are only fetched for extended inquiries, again blocking on
                    // .Result off the main thread.
                    if (loadingData.erweiterteAnfrage)
                    {
                        typoItems = connection.getDataList<jsonTypoListItem>(Gem2GoHttpConnection.Gem2GoFunktion.GETTYPO.ToString(), new KeyValuePair<string, string>("katid", "ANFRAGE")).Result;
                        // A picker is only offered for more than one category. The first entry has
                        // Value 0 as "no selection", so three categories give four entries.
                        if (typoItems != null && typoItems.Count() > 1)
                        {
                            typoFilter = new List<ListBoxHelper.ListBoxEntry>();
                            typoFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = 0, Text = AppResourceTexts.lblKeineAuswahl });
                            foreach (jsonTypoListItem jsonAnfrage in typoItems)
                            {
                                //init filter items
                                typoFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = jsonAnfrage.onrAsInt, Text = jsonAnfrage.bez });
                            }
                        }
                    }

                    // From here on, every control is created on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        if (loadingData != null && loadingData.SourceItem != null)
                        {
                            LoadStartElements(null, loadingData.SourceItem.Title, null, false, false);
                        }

                        // A non-null srcAnfrage means the form is a reply to an answer rather than
                        // a new inquiry.
                        AnfrageAntwortHelper srcAnfrage = null;
                        if (loadingData.SourceItem is AnfrageAntwortHelper)
                            srcAnfrage = (AnfrageAntwortHelper)loadingData.SourceItem;

                        // The "my inquiries" button is only for new extended inquiries, and it is
                        // only placed on the page when KioskGnr is zero or less.
                        if (loadingData.erweiterteAnfrage && srcAnfrage == null)
                        {
                            //btn zu anfragen
                            Button btnAnfragen = LayoutSettings.getLayoutButton();
                            btnAnfragen.Text = AppResourceTexts.btnMeineAnfragen;
                            btnAnfragen.Clicked += (s, e) =>
                             {
                                 OnSwitchContent(this, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.AnfrageList, SourceItemData = new gem2go.data.sql.menuItem() { Text = btnAnfragen.Text, KachelFunktion = Gem2GoHttpConnection.Gem2GoFunktion.AnfrageList } });
                             };
                            if (App.KioskGnr <= 0)
                            {
                                addContainer(ContainerType.FormInput, btnAnfragen);
                            }
                        }

                        // An introductory text sits above the form fields.
                        TextLabel label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                        label.Text = AppResourceTexts.lblAnfrageEinleitungstext;
                        addContainer(ContainerType.FormInput, label);

                        StackLayout anfrageForm;
                        // All form rows go into this one stack so the scroll task can find a row's
                        // position by index.
                        addContainer(ContainerType.FormInput, anfrageForm = new StackLayout(), true, false);
                        // Sender fields start with the values saved by the last successful send,
                        // or empty when none exist.
                        entryName = new EntryRender()
                        {
                            Placeholder = "Max Mustermann",
                            TextColor = Color.Black,
                            Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.ANFRAGEFRMSENDER, "")
                        };
                        entryAnschrift = new EntryRender()
                        {
                            Placeholder = "Musterstrasse 1, A-1234 Muster",
                            TextColor = Color.Black,
                            Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.ANFRAGEFRMANSCHRIFT, "")
                        };
                        entryTelefon = new EntryRender()
                        {
                            Placeholder = "+43 1234 56789-0",
                            TextColor = Color.Black,
                            Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.ANFRAGEFRMTELEFON, "")
                        };
                        entryEMail = new EntryRender()
                        {
                            Placeholder = "max@mustermann.at",
                            TextColor = Color.Black,
                            Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.ANFRAGEFRMEMAIL, "")
                        };

                        // In full-screen run mode, the subject placeholder also names the instance
                        // title from MainPage's configuration.
                        if (App.ApplicationRunAs == App.AppRunAs.FullScreen)
                        {
                            entryBetreff = new EntryRender()
                            {
                                Placeholder = AppResourceTexts.frmBetreffPh + ", " + MainPage.instanceConfig.Title,
                                TextColor = Color.Black
                            };
                        }
                        else
                        {
                            entryBetreff = new EntryRender()
                            {
                                Placeholder = AppResourceTexts.frmBetreffPh,
                                TextColor = Color.Black
                            };
                        }

                        editorAnfrage = new Editor();

                        // In reply mode, name, phone, email and subject are taken from the
                        // answered inquiry, and the subject is "AW: " plus its title; the address
                        // keeps the saved setting and the text stays empty.
                        if (srcAnfrage != null)
                        {
                            //prefill anfrage from data (alle Felder möglicherweise überschrieben, außer Text/Korpus)
                            entryName.Text = srcAnfrage.anfrage.absender;
                            entryTelefon.Text = srcAnfrage.anfrage.tel;
                            entryEMail.Text = srcAnfrage.anfrage.email;
                            entryBetreff.Text = "AW: " + srcAnfrage.anfrage.bez;
                        }

                        // Gives the multi-line text editor a fixed starting height of 180.
                        editorAnfrage.HeightRequest = 180;

                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                        // An asterisk marks required fields. The send handler always checks name,
                        // email, subject and text, checks the address only when adresseRequired,
                        // and treats phone as optional but format-checked.
                        label.Text = AppResourceTexts.frmName + "*:";
                        anfrageForm.Children.Add(label);
                        anfrageForm.Children.Add(entryName);

                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                        label.Text = AppResourceTexts.frmAnschrift + (loadingData.adresseRequired ? "*" : "") + ":";
                        anfrageForm.Children.Add(label);
                        anfrageForm.Children.Add(entryAnschrift);

                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                        label.Text = AppResourceTexts.frmEMail + "*:";
                        anfrageForm.Children.Add(label);
                        anfrageForm.Children.Add(entryEMail);

                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                        label.Text = AppResourceTexts.frmTelefon + ":";
                        anfrageForm.Children.Add(label);
                        anfrageForm.Children.Add(entryTelefon);

                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                        label.Text = AppResourceTexts.frmBetreff + "*:";
                        anfrageForm.Children.Add(label);
                        anfrageForm.Children.Add(entryBetreff);

                        // The category picker is only built when typoFilter was filled above.
                        if (typoFilter != null)
                        {
                            View frame;
                            label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                            label.VerticalOptions = LayoutOptions.Center;
                            label.Text = AppResourceTexts.lblKategorie + ":";
                            // getListBox returns through its out parameters both the frame shown
                            // inline in the form and the list view that is opened over the page.
                            ListBoxHelper.getListBox(-1, typoFilter, out frame, out lvTypoFilter, false, label.Text, false, LayoutSettings.LabelLayout.LabelFormInputLabel);
                            anfrageForm.Children.Add(label);
                            // Makes the picker frame at least as tall as the label's font size.
                            frame.MinimumHeightRequest = label.CustomFontSize;
                            // Two nested frames draw the border: the outer black one has 1 padding
                            // on every side, and the inner white one covers all but that 1-unit
                            // edge.
                            Frame fr = new Frame();
                            fr.BackgroundColor = Color.Black;
                            fr.BorderColor = Color.Black;
                            fr.HasShadow = false;
                            fr.CornerRadius = 1;
                            fr.Padding = new Thickness(1, 1, 1, 1);
                            fr.HorizontalOptions = LayoutOptions.FillAndExpand;
                            Frame fr2 = new Frame();
                            fr2.Padding = new Thickness(5, 5, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 5);
                            fr2.BorderColor = Color.White;
                            fr2.BackgroundColor = Color.White;
                            fr2.CornerRadius = 1;
                            fr2.HasShadow = false;
                            fr2.Content = frame;
                            fr2.HorizontalOptions = LayoutOptions.FillAndExpand;
                            fr.Content = fr2;
                            anfrageForm.Children.Add(fr);
                            // The list view goes on the root layout rather than the form so it can
                            // open over the whole page; OnBackButtonPressed closes it.
                            alRootLayout.Children.Add(lvTypoFilter);
                            ListBoxHelper.ListBoxEntry item = null;
                            // In a reply, the answered inquiry's category is preselected when it
                            // is in the list; otherwise the first entry, "no selection", is
                            // chosen. For example, a typoonr of 5 that is not offered falls back
                            // to "no selection".
                            if (srcAnfrage != null
                                && srcAnfrage.anfrage != null && srcAnfrage.anfrage.typoonr > 0 && typoFilter.Any(a => (int)a.Value == srcAnfrage.anfrage.typoonr))
                            {
                                item = ((List<ListBoxHelper.ListBoxEntry>)lvTypoFilter.ItemsSource)
                                            .FirstOrDefault(x => (int)x.Value == srcAnfrage.anfrage.typoonr);
                            }
                            if (item == null)
                            {
                                item = ((List<ListBoxHelper.ListBoxEntry>)lvTypoFilter.ItemsSource).FirstOrDefault();
                            }
                            lvTypoFilter.SelectedItem = item;
                        }

                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                        label.Text = AppResourceTexts.frmAnfrage + "*:";
                        anfrageForm.Children.Add(label);
                        anfrageForm.Children.Add(editorAnfrage);

                        // Photos and the map are only offered for extended inquiries when KioskGnr
                        // is exactly zero.
                        if (loadingData.erweiterteAnfrage && App.KioskGnr == 0)
                        {
                            // A new list each time the form is built, so photos from an earlier
                            // form are not carried over.
                            fotoFiles = new List<App.FotoData>();
                            //photo
                            Button btnFile2 = LayoutSettings.getLayoutButton();
                            Button btnFile = LayoutSettings.getLayoutButton();

                            slFiles = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, HeightRequest = 70, IsVisible = false };

                            anfrageForm.Children.Add(LayoutSettings.getLayoutLine());
                            anfrageForm.Children.Add(btnFile2);
                            // The camera button is only added when DeviceExtensions.OnPlatform
                            // yields true for the current platform; the file picker button is
                            // always added.
                            if (DeviceExtensions.OnPlatform(true, true, false))
                            {
                                anfrageForm.Children.Add(btnFile);
                            }
                            anfrageForm.Children.Add(slFiles);
                            btnFile.Text = AppResourceTexts.btnCamera;
                            // Both launchers deliver their results to addFoto, which enforces the
                            // limit and skips duplicates.
                            btnFile.Clicked += (object s, EventArgs e) => { App.GetCameraLauncher(new App.FotoLauncherCallback(addFoto)); };
                            btnFile2.Text = AppResourceTexts.btnFotoFile;
                            btnFile2.Clicked += (object s, EventArgs e) => { App.GetFotoLauncher(true, new App.FotoLauncherCallback(addFoto)); };

                            anfrageForm.Children.Add(LayoutSettings.getLayoutLine());
                            Button btnRemMarker = LayoutSettings.getLayoutButton();
                            btnRemMarker.Text = AppResourceTexts.lblClearMarker;
                            // Clearing markerData removes the pin, so the send handler sends NaN
                            // coordinates.
                            btnRemMarker.Clicked += (object s, EventArgs e) =>
                            {
                                map.markerData = null;
                            };
                            Button btnGoLoc = LayoutSettings.getLayoutButton();
                            btnGoLoc.Text = AppResourceTexts.btnGetPosition;
                            // Needs the location permission. The busy indicator is shown while the
                            // position is read on a background task, and the result is applied on
                            // the main thread.
                            btnGoLoc.Clicked += (object s, EventArgs e) =>
                            {
                                if (App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, true))
                                {
                                    busyLoader.setLoading(true);
                                    Task.Run(() =>
                                    {
                                        //when permission dialog is shown we need to tread carefully
                                        App.GpsLocation loc = App.GetGpsLocation(false);

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            // With no position, an error dialog is shown;
                                            // otherwise the marker is set and the map centred on
                                            // it with a 500 metre radius. The busy indicator is
                                            // cleared in both cases.
                                            if (loc == null)
                                            {
                                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgGpsError, App.MessageBoxButtons.Ok);
                                            }
                                            else
                                            {
                                                map.markerData = new mapViewDataPin() { Latitude = loc.lat, Longitude = loc.lng, PinTitle = AppResourceTexts.lblMarker };
                                                map.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(loc.lat, loc.lng), new Xamarin.Forms.Maps.Distance(500)));
                                            }
                                            busyLoader.setLoading(false);
                                        });
                                    });

                                    return;
                                }
                            };

                            // Bounds of (0,0,1,1) with SizeProportional make the map's stack fill
                            // the whole absolute layout.
                            var layout = new StackLayout();
                            AbsoluteLayout.SetLayoutBounds(layout, new Rectangle(0, 0, 1, 1));
                            AbsoluteLayout.SetLayoutFlags(layout, AbsoluteLayoutFlags.SizeProportional);

                            // The map-type button floats over the map at 5% from the left and 9%
                            // from the top, sized to its content.
                            ActionImage actionKartenTyp = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FARoad, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
                            AbsoluteLayout.SetLayoutBounds(actionKartenTyp, new Rectangle(0.05, 0.09, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                            AbsoluteLayout.SetLayoutFlags(actionKartenTyp, AbsoluteLayoutFlags.PositionProportional);
                            actionKartenTyp.VerticalOptions = LayoutOptions.CenterAndExpand;

                            AbsoluteLayout.SetLayoutBounds(actionKartenTyp, new Rectangle(0.05, 0.09, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                            AbsoluteLayout.SetLayoutFlags(actionKartenTyp, AbsoluteLayoutFlags.PositionProportional);

                            // The form map shows the zoom controls and works with the marker that
                            // the send handler reads.
                            map = new MapViewRender(true);
                            map.UseMapMarker = true;
                            map.HeightRequest = 350;
                            map.ZoomControlsEnabled = true;

                            anfrageForm.Children.Add(btnGoLoc);

                            // Tapping toggles between street and satellite and saves the choice in
                            // MAPTYPE, so the next form opens with the same type.
                            TapGestureRecognizer tap = new TapGestureRecognizer();
                            tap.Tapped += (s, e) =>
                            {
                                map.MapType = map.MapType == Xamarin.Forms.Maps.MapType.Street ? Xamarin.Forms.Maps.MapType.Satellite : Xamarin.Forms.Maps.MapType.Street;
                                SqlDatabase.setSetting<string>(0, userSetting.SettingType.MAPTYPE, map.MapType.ToString());
                                // The icon and its alternative text describe the type a tap
                                // switches to: satellite view shows the road icon with the
                                // standard-map text.
                                if (map.MapType == Xamarin.Forms.Maps.MapType.Satellite)
                                {
                                    actionKartenTyp.FAText = FontAwesome.FARoad;
                                    actionKartenTyp.AltText = AppResourceTexts.sprmapstandard;
                                }
                                else
                                {
                                    actionKartenTyp.FAText = FontAwesome.FAAfrika;
                                    actionKartenTyp.AltText = AppResourceTexts.sprmapsatellit;
                                }
                            };
                            actionKartenTyp.GestureRecognizers.Add(tap);
                            // Restores the saved map type; if the stored text does not parse, the
                            // map keeps Street.
                            Xamarin.Forms.Maps.MapType activeMapType = Xamarin.Forms.Maps.MapType.Street;
                            if (Enum.TryParse<Xamarin.Forms.Maps.MapType>(SqlDatabase.getSetting<string>(0, userSetting.SettingType.MAPTYPE, Xamarin.Forms.Maps.MapType.Street.ToString()), out activeMapType))
                            {
                                map.MapType = activeMapType;
                            }
                            // Sets the button's icon and text for the restored type, using the
                            // same rule as the tap handler.
                            if (map.MapType == Xamarin.Forms.Maps.MapType.Satellite)
                            {
                                actionKartenTyp.FAText = FontAwesome.FARoad;
                                actionKartenTyp.AltText = AppResourceTexts.sprmapstandard;
                            }
                            else
                            {
                                actionKartenTyp.FAText = FontAwesome.FAAfrika;
                                actionKartenTyp.AltText = AppResourceTexts.sprmapsatellit;
                            }
                            AbsoluteLayout.SetLayoutBounds(map, new Rectangle(0, 0, 1, 1));
                            AbsoluteLayout.SetLayoutFlags(map, AbsoluteLayoutFlags.SizeProportional);

                            // The map stack is added before the button so the button is drawn on
                            // top of the map.
                            AbsoluteLayout mapLayout = new AbsoluteLayout();
                            layout.Children.Add(map);
                            mapLayout.Children.Add(layout);
                            mapLayout.Children.Add(actionKartenTyp);
                            anfrageForm.Children.Add(mapLayout);
                            anfrageForm.Children.Add(btnRemMarker);

                            // The map starts centred on the coordinates from the loading data with
                            // a 500 metre radius.
                            map.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(loadingData.latitude, loadingData.longitude), new Xamarin.Forms.Maps.Distance(500)));
                            anfrageForm.Children.Add(LayoutSettings.getLayoutLine());
                        }

                        Button btnSend = LayoutSettings.getLayoutButton();
                        btnSend.Text = AppResourceTexts.frmSend;
                        // Validates every field, saves the sender details, sends the inquiry and
                        // then resets the form; on invalid input it only scrolls to the top.
                        btnSend.Clicked += async (object sender, EventArgs e) =>
                        {
                            bool anyFieldNotValid = false;

                            string name, email, anschrift, betreff, anfrage, tel;

                            // The address is read directly first so it is still sent when it is
                            // optional; when required, isInputInvalid overwrites it with its own
                            // trimmed value.
                            anschrift = (entryAnschrift.Text ?? "").Trim();
                            tel = (entryTelefon.Text ?? "").Trim();
                            // An empty phone number is accepted; a non-empty one must pass
                            // ContactData.isTelefonValid, and a failure turns the field red.
                            if (!String.IsNullOrEmpty(tel) && !ContactData.isTelefonValid(tel))
                            {
                                entryTelefon.BackgroundColor = Color.Red;
                                anyFieldNotValid |= true;
                            }
                            else
                            {
                                entryTelefon.BackgroundColor = Color.Transparent;
                            }
                            // Errors are combined with |= so every field is checked and coloured,
                            // instead of stopping at the first error.
                            anyFieldNotValid |= isInputInvalid(entryName, @"\w+", out name);
                            if (loadingData.adresseRequired)
                            {
                                anyFieldNotValid |= isInputInvalid(entryAnschrift, @"\w+", out anschrift);
                            }
                            anyFieldNotValid |= isInputInvalid(entryEMail, ContactData.emailValidationRegex, out email);
                            anyFieldNotValid |= isInputInvalid(entryBetreff, @"\w+", out betreff);
                            anyFieldNotValid |= isInputInvalid(editorAnfrage, @"\w+", out anfrage);

                            if (!anyFieldNotValid)
                            {
                                // NaN coordinates mean no position is sent, which happens when no
                                // marker was placed or in non-extended mode.
                                double latitude = double.NaN, longitude = double.NaN;
                                
                                busyLoader.setLoading(true);

                                // Sender details are stored before the request, so they are kept
                                // even when sending fails and they prefill the next form.
                                SqlDatabase.setSetting<string>(0, userSetting.SettingType.ANFRAGEFRMSENDER, name);
                                SqlDatabase.setSetting<string>(0, userSetting.SettingType.ANFRAGEFRMANSCHRIFT, anschrift);
                                SqlDatabase.setSetting<string>(0, userSetting.SettingType.ANFRAGEFRMTELEFON, tel);
                                SqlDatabase.setSetting<string>(0, userSetting.SettingType.ANFRAGEFRMEMAIL, email);

                                if (loadingData.erweiterteAnfrage)
                                {
                                    if (map != null && map.markerData != null)
                                    {
                                        latitude = map.markerData.Latitude;
                                        longitude = map.markerData.Longitude;
                                    }
                                }

                                try
                                {
                                    // Photo streams and file names go as two arrays in the same
                                    // order. A reply passes the inquiry number and the answer
                                    // number, otherwise 0 for both. The category comes from the
                                    // selected entry, or 0 without a picker.
                                    int onr = await httpConnection.setAnfrage(name, email, tel, anschrift, betreff, anfrage, latitude, longitude, fotoFiles != null ? fotoFiles.Select(f => f.msFileData).ToArray() : null, (fotoFiles != null ? fotoFiles.Select(f => f.FileName).ToArray() : null), srcAnfrage != null ? srcAnfrage.anfrage.onrAsInt : 0, srcAnfrage != null ? srcAnfrage.antwortOnr : 0, lvTypoFilter != null ? (int)((ListBoxHelper.ListBoxEntry)lvTypoFilter.SelectedItem).Value : 0);
                                    // Reached only when setAnfrage did not throw, so a failed send
                                    // leaves the form filled in.
                                    ClearAnfrageForm();

                                    // A simple inquiry only gets a confirmation note. An extended
                                    // one offers push updates, and the confirming button depends
                                    // on the platform.
                                    if (!loadingData.erweiterteAnfrage)
                                    {
                                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote,
                                            AppResourceTexts.dlgSucAnfrageSent,
                                            App.MessageBoxButtons.Ok);
                                    }
                                    else
                                    {
                                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote,
                                            AppResourceTexts.dlgSucAnfrageSentGetPush,
                                            DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok),
                                            (s, eb) =>
                                            {
                                                // Choosing the confirming button registers a push
                                                // tag for the newly created inquiry number returned
                                                // by setAnfrage.
                                                if (eb.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
                                                {
                                                    OnSwitchContent(this, new ActionLoadEventArgs()
                                                    {
                                                        ActionValue = new pushTags()
                                                        {
                                                            Gnr = httpConnection.Gnr,
                                                            Onr = onr,
                                                            OnrGnr = httpConnection.Gnr,
                                                            FunktionTypId = 7167,
                                                            Bez = "Anfrage:" + betreff,
                                                            PushDelay = 0
                                                        },
                                                        TypeOfAction = ActionType.PushTagAdd
                                                    });
                                                }
                                            });
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any failure, from the server call or anywhere in the success
                                    // path, ends in one generic error dialog.
                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotSaveAnfrage, App.MessageBoxButtons.Ok);
                                }
                                finally
                                {
                                    // The busy indicator is cleared after success and after
                                    // failure.
                                    busyLoader.setLoading(false);
                                }
                            }
                            else
                            {
                                // Invalid fields are shown in red, so the form scrolls back to the
                                // top where the first required fields are.
                                await scrollView.ScrollToAsync(0, 0, true);
                            }
                        };
                        anfrageForm.Children.Add(btnSend);

                        // After 250 ms for layout, if name, address and email are all filled, for
                        // example from saved settings, the view scrolls so the row above the
                        // subject entry (its label) is at the top.
                        Task scrollTask = new Task(async () =>
                        {
                            //scroll to betreff
                            await Task.Delay(250);
                            if (entryBetreff != null)
                            {
                                EntryRender scrollTarget = entryName != null && !string.IsNullOrEmpty(entryName.Text)
                                    && entryAnschrift != null && !string.IsNullOrEmpty(entryAnschrift.Text)
                                    && entryEMail != null && !string.IsNullOrEmpty(entryEMail.Text) ? entryBetreff : null;
                                // IndexOf greater than zero ensures there is a preceding row to
                                // scroll to.
                                if (scrollTarget != null && anfrageForm.Children.IndexOf(scrollTarget) > 0)
                                {
                                    View scrollItem = anfrageForm.Children[anfrageForm.Children.IndexOf(scrollTarget) - 1];
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await scrollView.ScrollToAsync(scrollItem, ScrollToPosition.Start, false);
                                    });
                                }
                            }
                        });
                        // The task was created with new Task, so it only runs once Start is
                        // called.
                        scrollTask.Start();
                    });
                }
            }
        }

        /// <summary>
        /// Each file row shows only the item's Title in a single-column grid, with word wrap so
        /// long names use several lines.
        /// </summary>
        protected Xamarin.Forms.DataTemplate getListItemTemplate()
        {
            return new DataTemplate(() =>
            {

                var mainGrid = new Grid()
                {
                    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition() }
                };

                var leftStack = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var captionLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                captionLabel.LineBreakMode = LineBreakMode.WordWrap;
                captionLabel.SetBinding(Label.TextProperty, "Title");
                leftStack.Children.Add(captionLabel);

                mainGrid.Children.Add(leftStack, 0, 0);

                return new ViewCell { View = mainGrid };
            });
        }


        /// <summary>
        /// Adds picked photos with a limit of four; reaching the limit shows a note and drops the
        /// rest of the batch. Photos with a file name already attached are skipped silently. For
        /// example, with three attached and a batch of three new ones, the first is added and the
        /// second triggers the note.
        /// </summary>
        private void addFoto(App.FotoData[] files)
        {
            int maxFotos = 4;
            foreach (App.FotoData file in files)
            {
                if (fotoFiles.Count >= maxFotos)
                {
                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, string.Format(AppResourceTexts.dlgErrMaxFotos, maxFotos), App.MessageBoxButtons.Ok);
                    return;
                }
                if (!fotoFiles.Where(s => s.FileName == file.FileName).Any())
                {
                    fotoFiles.Add(file);
                    // The strip is made visible when the first photo is added.
                    if (!slFiles.IsVisible) slFiles.IsVisible = true;
                    TaggedImage image = new TaggedImage();
                    // Each time the image loads, the stored stream is rewound and copied into a
                    // new MemoryStream, so the original stays intact for the upload.
                    image.Source = ImageSource.FromStream(() =>
                    {
                        MemoryStream ms = new MemoryStream();
                        file.msFileData.Seek(0, SeekOrigin.Begin);
                        file.msFileData.CopyTo(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        return ms;
                    });
                    // Thumbnails are 60 by 60 and keep their aspect ratio inside that box.
                    image.WidthRequest = 60;
                    image.HeightRequest = 60;
                    image.Aspect = Aspect.AspectFit;
                    image.AltText = AppResourceTexts.sprbildfor + " " + file.FileName + ". " + AppResourceTexts.sprclicktoopenpic;
                    slFiles.Children.Add(image);
                    // Tapping a thumbnail removes both the image and its FotoData, passed as
                    // CommandParameter, and hides the strip once no photo is left.
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.CommandParameter = file;
                    tap.Tapped += (st, et) =>
                    {
                        slFiles.Children.Remove((Image)st);
                        fotoFiles.Remove((App.FotoData)((TappedEventArgs)et).Parameter);
                        if (fotoFiles.Count == 0) { slFiles.IsVisible = false; }
                    };
                    image.GestureRecognizers.Add(tap);
                }
            }
        }


        /// <summary>
        /// Sets Value to the trimmed text of an Editor or EntryRender, or leaves it null for other
        /// inputs, which are always invalid. Regex.IsMatch is not anchored, so @"\w+" only needs
        /// one word character somewhere: "--" fails but "a?" passes. Returns true and paints the
        /// field red on failure, otherwise resets the background.
        /// </summary>
        private bool isInputInvalid(InputView input, string validationExpression, out string Value)
        {
            Value = null;
            if (input is Editor && !string.IsNullOrEmpty(((Editor)input).Text))
             Value = ((Editor)input).Text.Trim();
            if (input is EntryRender && !string.IsNullOrEmpty(((EntryRender)input).Text))
                Value = ((EntryRender)input).Text.Trim();

            if (string.IsNullOrEmpty(Value) || !Regex.IsMatch(Value, validationExpression))
            {
                input.BackgroundColor = Color.Red;
                return true;
            }
            input.BackgroundColor = Color.Transparent;
            return false;
        }

        /// <summary>
        /// After a successful send, the sender fields are reloaded from the settings just saved, so
        /// they keep what was sent. The text is emptied, and the photos, thumbnails and map marker
        /// are removed; the subject keeps its text.
        /// </summary>
        private void ClearAnfrageForm()
        {
            entryName.Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.ANFRAGEFRMSENDER, "");
            entryEMail.Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.ANFRAGEFRMEMAIL, "");
            editorAnfrage.Text = "";
            entryAnschrift.Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.ANFRAGEFRMANSCHRIFT, "");
            entryTelefon.Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.ANFRAGEFRMTELEFON, "");
            if (fotoFiles != null)
                fotoFiles.Clear();
            if (slFiles != null)
            {
                slFiles.Children.Clear();
                slFiles.IsVisible = false;
            }
            if (map != null)
            {
                if (map.markerData != null)
                    map.markerData = null;
            }
        }
    }
}
