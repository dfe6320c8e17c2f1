/*
 * Builds the app settings screen: a font-size picker, a caching switch, the interface version, a
 * device id row that stays hidden until revealed by tapping, and an Android battery-optimization
 * button. The whole layout is built inside loadDetailData on the main thread. The font picker
 * writes the chosen factor to SqlDatabase and LayoutSettings, then raises Refresh after turning on
 * the busyLoader passed to the constructor. In kiosk mode Refresh is raised at once; otherwise
 * only after the user confirms a dialog. OnBackButtonPressed uses the picker list created during
 * loading, so it only hides that list after the data has loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using static gem2go.data.sql.userSetting;

namespace Gem2Go.views
{
    public class appsettingsDetailView : MasterDetailView
    {
        /// <summary>
        /// Signature of the Refresh event, which is raised with null sender and null args after a
        /// font factor change so the subscriber can rebuild the screens at the new size.
        /// </summary>
        public delegate void RefreshDelegate(Object sender, EventArgs e);
        public event RefreshDelegate Refresh;

        /// <summary>
        /// Busy indicator from the constructor; it is switched on just before Refresh is raised, so
        /// the reload has a visible wait state.
        /// </summary>
        private busyIndicatorView busyLoader;
        /// <summary>
        /// Drop-down list of font factors, created through the out parameter of
        /// ListBoxHelper.getListBox; it stays null until loadDetailData has run on the main thread.
        /// </summary>
        private ListView lvFontFaktor;

        public appsettingsDetailView(busyIndicatorView busyLoader)
            : base()
        {
            this.busyLoader = busyLoader;
        }

        public override bool OnBackButtonPressed()
        {
            // An open font list takes the back press: the list is hidden and true stops the
            // default back navigation. Otherwise the base class decides.
            if (lvFontFaktor != null && lvFontFaktor.IsVisible)
            {
                lvFontFaktor.IsVisible = false;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Everything below creates and changes Xamarin.Forms views, so it is queued on the
            // main thread rather than run on the loading thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadStartElements(null, AppResourceTexts.lblAppEinstellung, null, false, false);

                // Label text to scale factor; 1.0 is the unscaled size. Entries are added in order
                // from smallest to largest.
                Dictionary<String, Double> FontSkaleFaktoren = new Dictionary<String, Double>();
                FontSkaleFaktoren.Add(AppResourceTexts.lblFontSmall, 0.875);
                FontSkaleFaktoren.Add(AppResourceTexts.lblFontNormal, 1.0);
                FontSkaleFaktoren.Add(AppResourceTexts.lblFontBig, 1.125);
                FontSkaleFaktoren.Add(AppResourceTexts.lblFontBigger, 1.25);

                int selectedIndex = 0;
                Boolean entryFound = false;
                // Stored factor for key 0, or 1.0 when none has been saved yet.
                Double fontSizeFaktor = SqlDatabase.getSetting<Double>(0, SettingType.mainFontSkaleFaktor, 1.0);
                List<ListBoxHelper.ListBoxEntry> listBoxEntries = new List<ListBoxHelper.ListBoxEntry>();

                foreach (KeyValuePair<String, Double> FontSkaleFaktor in FontSkaleFaktoren)
                {
                    // selectedIndex counts the entries before the first exact match with the
                    // stored factor. Example: stored 1.125 skips 0.875 and 1.0, so the index
                    // becomes 2 and stops counting there. The comparison is exact, so a stored 1.1
                    // matches nothing and the index runs to 4.
                    if (!entryFound && FontSkaleFaktor.Value != fontSizeFaktor)
                    {
                        selectedIndex++;
                    }
                    else
                    {
                        entryFound = true;
                    }

                    listBoxEntries.Add(new ListBoxHelper.ListBoxEntry()
                    {
                        Value = FontSkaleFaktor.Value,
                        Text = FontSkaleFaktor.Key
                    });
                }
                // With no match, the index is reset to 1, the position of the 1.0 entry in the
                // order the table was filled.
                if (!entryFound)
                {
                    selectedIndex = 1; //normal
                }

                View listHead;
                // Returns two views: the header shown in the grid below, and the list itself. The
                // list is put straight into alRootLayout, outside the content containers, and its
                // visibility is what OnBackButtonPressed checks.
                ListBoxHelper.getListBox(selectedIndex, listBoxEntries, out listHead, out lvFontFaktor, false, AppResourceTexts.lblFontSize, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                alRootLayout.Children.Add(lvFontFaktor);

                Grid gridFontSize = new Grid();
                gridFontSize.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
                gridFontSize.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                                    LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
                gridFontSize.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                gridFontSize.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gridFontSize.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                gridFontSize.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                TextLabel fontSizeLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                fontSizeLabel.VerticalOptions = LayoutOptions.Center;
                fontSizeLabel.Text = AppResourceTexts.lblFontSize;
                gridFontSize.Children.Add(fontSizeLabel, 0, 0);

                gridFontSize.Children.Add(listHead, 1, 0);

                addContainer(MasterDetailView.ContainerType.Content, gridFontSize);

                // The factor is saved and applied to LayoutSettings before any refresh is asked
                // for. If the user declines the dialog, the new size is already stored and is used
                // by views built later.
                lvFontFaktor.ItemSelected += (s, ev) =>
                {
                    fontSizeFaktor = (Double)((ListBoxHelper.ListBoxEntry)lvFontFaktor.SelectedItem).Value;
                    SqlDatabase.setSetting<Double>(0, SettingType.mainFontSkaleFaktor, fontSizeFaktor);
                    LayoutSettings.fontSkaleFaktor = fontSizeFaktor;

                    // In kiosk mode no dialog is shown and the refresh starts at once.
                    if (App.KioskGnr > 0)
                    {
                        busyLoader.setLoading(true);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Refresh(null, null);
                        });
                    }
                    else
                    {
                        // The buttons depend on the platform through OnPlatform: Yes/No for the
                        // first two values and Ok/Cancel for the third. The check below uses the
                        // same per-platform order, so only the confirming button triggers the
                        // refresh.
                        App.GetMessageBoxDialog(AppResourceTexts.lblFontSize, AppResourceTexts.dlgFontSizeRefresh, DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No,
                                                                                                                             App.MessageBoxButtons.Yes | App.MessageBoxButtons.No,
                                                                                                                             App.MessageBoxButtons.Ok | App.MessageBoxButtons.Cancel)
                                                                                                                             , (sender, e) =>
                                                                                                                             {
                                                                                                                                 if (e.ButtonClicked == DeviceExtensions.OnPlatform<App.MessageBoxButtons>(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
                                                                                                                                 {
                                                                                                                                     busyLoader.setLoading(true);
                                                                                                                                     // The refresh is queued as a separate main-thread
                                                                                                                                     // call, which lets the busy indicator be shown
                                                                                                                                     // before the refresh runs.
                                                                                                                                     Device.BeginInvokeOnMainThread(() =>
                                                                                                                                     {
                                                                                                                                         Refresh(null, null);
                                                                                                                                     });
                                                                                                                                 }
                                                                                                                             });
                    }
                };

                Grid gridCache = new Grid();
                gridCache.HorizontalOptions = LayoutOptions.FillAndExpand;
                gridCache.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gridCache.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                gridCache.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                var lblCache = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                lblCache.VerticalOptions = LayoutOptions.Center;
                lblCache.Text = AppResourceTexts.lblCacheAktivieren;
                gridCache.Children.Add(lblCache, 0, 0);

                PushSwitch swCache = new PushSwitch();
                swCache.VerticalOptions = LayoutOptions.Start;
                swCache.HorizontalOptions = LayoutOptions.Center;
                // The stored appCacheDisabled value is the caching state the handler wrote
                // (NewState), defaulting to true; as in pushListView an active state is drawn as
                // Off (the checked box). The handler writes the new state back under that key and
                // into HttpRequest.EnableCaching.
                swCache.IsSwitchOn = SqlDatabase.getSetting<Boolean>(0, SettingType.appCacheDisabled, true)
                                        ? itemBase.SwitchStatus.Off
                                        : itemBase.SwitchStatus.On;
                swCache.OnSwitchStatusChanged += (s, e) =>
                {
                    SqlDatabase.setSetting<Boolean>(0, SettingType.appCacheDisabled, e.NewState);
                    HttpRequest.EnableCaching = e.NewState;
                };
                gridCache.Children.Add(swCache, 1, 0);

                addContainer(MasterDetailView.ContainerType.Content, gridCache);

                Grid gridHead = new Grid();
                gridHead.HorizontalOptions = LayoutOptions.FillAndExpand;
                gridHead.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                gridHead.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gridHead.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                var lblVersion = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                lblVersion.Text = AppResourceTexts.lblVersion;

                var lblVersionVal = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                lblVersionVal.HorizontalTextAlignment = TextAlignment.End;
                // Puts a dot between each character of the version string, so "123" becomes
                // "1.2.3".
                lblVersionVal.Text = String.Join(".", Gem2GoHttpConnection.IfVersion.ToCharArray());

                gridHead.Children.Add(lblVersion, 0, 0);
                gridHead.Children.Add(lblVersionVal, 1, 0);

                addContainer(MasterDetailView.ContainerType.Content, gridHead);

                // Stays null when there is no device id. In that case the tap handler below only
                // counts taps and never reveals anything.
                Grid detailDevice = null;

                if (!String.IsNullOrEmpty(Gem2GoHttpConnection.AppUniqueDeviceId))
                {
                    Grid gridDevHead = new Grid();
                    gridDevHead.HorizontalOptions = LayoutOptions.FillAndExpand;
                    gridDevHead.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    gridDevHead.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    gridDevHead.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                    detailDevice = gridDevHead;
                    // The device id row is added to the layout hidden; only the tap handler on the
                    // version row makes it visible.
                    detailDevice.IsVisible = false;

                    TextLabel lblDevice = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                    lblDevice.Text = AppResourceTexts.lblDevice;

                    TextLabel lblDeviceVal = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                    lblDeviceVal.Text = Gem2GoHttpConnection.AppUniqueDeviceId;
                    lblDeviceVal.HorizontalTextAlignment = TextAlignment.End;

                    detailDevice.Children.Add(lblDevice, 0, 0);
                    detailDevice.Children.Add(lblDeviceVal, 1, 0);

                    addContainer(MasterDetailView.ContainerType.Content, detailDevice);
                }
                // Tap count on the version row. Taps one to four raise clicked from 0 to 4, and
                // the fifth tap sees clicked > 3 and shows the device row. After that the row is
                // visible, so later taps only keep counting.
                int clicked = 0;
                TapGestureRecognizer tg = new TapGestureRecognizer();
                tg.Tapped += (sender, ev) =>
                {
                    if (detailDevice != null && !detailDevice.IsVisible && clicked > 3)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            detailDevice.IsVisible = true;
                        });
                    }
                    else
                    {
                        clicked++;
                    }
                };
                gridHead.GestureRecognizers.Add(tg);

                //add button for battery optimization on android version >= 6
                if (App.KioskGnr == 0 && Device.RuntimePlatform == Device.Android && App.SDKVersion() >= 23)
                {
                    // The description text is formatted with the app title as its {0} argument.
                    var lblBatteryOptDescription = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                    lblBatteryOptDescription.Text = String.Format(AppResourceTexts.lblBatteryOptimization, AppResourceTexts.appTitle);
                    addContainer(MasterDetailView.ContainerType.Content, lblBatteryOptDescription);

                    Button btnBatteryOpt = LayoutSettings.getLayoutButton();
                    btnBatteryOpt.Text = AppResourceTexts.btnBatterieOptimierung;

                    btnBatteryOpt.Clicked +=
                        async (sender, e) =>
                        {
                            App.RedirectToBatteryOptimization();
                        };
                    addContainer(MasterDetailView.ContainerType.Content, btnBatteryOpt);
                }
            });
        }
    }
}
