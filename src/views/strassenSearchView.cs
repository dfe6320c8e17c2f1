/*
 * Street search screen: typing three or more characters into the search entry queries the server
 * for matching streets, and the returned streets fill a list. loadDetailData builds the layout
 * once, keeps the connection for later queries and wires the tap handler. getSearchBar creates the
 * entry whose TextChanged event drives the search, and getDataTemplate shapes each list row. The
 * searchVersion counter, shared between the UI thread and the background tasks, lets only the most
 * recent response update the list. Tapping a street passes its name, its onr and the connection's
 * Gnr to the next view through OnSwitchContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


using Xamarin.Forms;

using gem2go.data;
using gem2go.data.json;
namespace Gem2Go.views
{
    class strassenSearchView : MasterDetailView
    {
        /// <summary>
        /// Assigned in getSearchBar, so the search handler relies on the search bar having been
        /// built.
        /// </summary>
        EntryRender entrySearch;
        Xamarin.Forms.ListView lvStrassen;
        TextLabel lblStrassenPushHeader;
        /// <summary>
        /// Set in loadDetailData before getSearchBar creates the entry, so every search finds it
        /// assigned.
        /// </summary>
        Gem2GoHttpConnection conn;
        /// <summary>
        /// Holds the last accepted response and is written only inside the main-thread callback.
        /// </summary>
        List<jsonPushStrassen> StrassenItem;
        busyIndicatorView busyView;
        /// <summary>
        /// Incremented on the UI thread for each qualifying text change, and compared in the
        /// callback. For example, typing "Hau" and then "Haup" gives versions 1 and 2, so the
        /// response for "Hau" is dropped even when it arrives last.
        /// </summary>
        int searchVersion;


        /// <summary>
        /// Keeps the busy indicator that is shown while a search request runs.
        /// </summary>
        public strassenSearchView(busyIndicatorView view)
        {
            busyView = view;
        }

        void EntryRender_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Texts shorter than three characters, including the empty text set by the clear
            // button, start no request and leave the current list as it is.
            if (entrySearch.Text.Length >= 3)
            {
                // The request runs off the UI thread because it blocks on Result below; every
                // change of three or more characters starts its own request and none is cancelled,
                // but only the response of the most recent request fills the list.
                int version = ++searchVersion;
                string searchText = entrySearch.Text;
                Task.Factory.StartNew(() =>
                {

                // The task runs on a pool thread, so the busy indicator is switched on through the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    busyView.setLoading(true);
                });

                // The search text was read on the UI thread when this event was raised. The shared
                // field StrassenItem is set on the main thread only by the most recent request.
                List<jsonPushStrassen> result = conn.getDataList<jsonPushStrassen>(
                    Gem2GoHttpConnection.Gem2GoFunktion.getPushStreetsJson.ToString(),
                    new KeyValuePair<String, String>("search", searchText)
                ).Result;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // A stale response returns before setLoading(false), so the busy indicator is
                    // turned off by the newest response instead.
                    if (version != searchVersion)
                    {
                        return;
                    }
                    StrassenItem = result;
                    // The hint is hidden on any accepted response, even a null or empty one.
                    lblStrassenPushHeader.IsVisible = false;
                    // Only a response with exactly one element fills the list, using that
                    // element's strassen collection. A null response or any other count leaves the
                    // previous items shown.
                    if (StrassenItem != null && StrassenItem.Count == 1)
                    {
                        lvStrassen.ItemsSource = StrassenItem[0].strassen.ToList();
                    }
                    busyView.setLoading(false);
                });
                });
            }
        }

        /// <summary>
        /// Builds the whole screen. The search bar sits in an auto-height row and the hint plus the
        /// street list sit below it.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
        {
            conn = connection;
            lvStrassen = new Xamarin.Forms.ListView();

            // The first row sizes to the search bar, and the second row keeps the default star
            // height, so the list area takes the rest.
            Grid gBody = new Grid { RowSpacing = 0, RowDefinitions = new RowDefinitionCollection { 
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition{ }
                }
            };

            // Bounds (0,0,1,1) with all flags proportional make gBody fill an AbsoluteLayout
            // parent completely.
            Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(gBody, new Rectangle(0, 0, 1, 1));
            Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(gBody, Xamarin.Forms.AbsoluteLayoutFlags.All);

            StackLayout stackSearchBar = getSearchBar();
            stackSearchBar.Padding = new Thickness(0, 0, 0, 15);
            gBody.Children.Add(stackSearchBar, 0, 0);

            lvStrassen.HorizontalOptions = LayoutOptions.Center;
           
            StackLayout slBlock = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, 0, 0) };

            lblStrassenPushHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
            lblStrassenPushHeader.Text = AppResourceTexts.lblStrassenSucheHinweis;
            slBlock.Children.Add(lblStrassenPushHeader);

            slBlock.Children.Add(lvStrassen);
            gBody.Children.Add(slBlock, 0, 1);

            lvStrassen.ItemTemplate = getDataTemplate();
            // The tapped row is read through SelectedItem and cast to jsonMuellkalenderStrassen,
            // so the list items must be of that type. The save target depends on how the view was
            // opened: saveMuellkalender leads to saveMuellkalenderData, anything else leads to
            // the street pushes (PushList_Quartier).
            lvStrassen.ItemTapped += (s, e) =>
            {
                OnSwitchContent(this, new LoadContentEventArgs
                {
                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                    TargetFunktion = data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.saveMuellkalender
                    ? Gem2GoHttpConnection.Gem2GoFunktion.saveMuellkalenderData
                    : Gem2GoHttpConnection.Gem2GoFunktion.PushList_Quartier,
                    SourceItemData = new gem2go.data.sql.pushStrassenSaveItem
                    {
                        Gnr = conn.Gnr,
                        StrBezeichnung = ((jsonMuellkalenderStrassen)lvStrassen.SelectedItem).bez,
                        onr = ((jsonMuellkalenderStrassen)lvStrassen.SelectedItem).onr
                    }
                });
                // Clearing the selection removes the row highlight once the tap has been passed
                // on.
                lvStrassen.SelectedItem = null;
            };

            // The header setup and the insertion of gBody into alRootLayout are queued on the main
            // thread, in that order.
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadStartElements(null, AppResourceTexts.lblStrasseWaehlen, null, false, false);
                alRootLayout.Children.Add(gBody);
            });
        }

        /// <summary>
        /// The factory runs once per created cell, so every row gets its own labels and its own
        /// handler.
        /// </summary>
        protected DataTemplate getDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // Column 0 takes the remaining width and column 1 has the ListWidthIcons width.
                // Row 1 is one unit high and holds the separator.
                Grid grid = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(0, 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0),
                    ColumnDefinitions = new Xamarin.Forms.ColumnDefinitionCollection { 
                    new ColumnDefinition(),
                    new ColumnDefinition{ Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) }
                    },
                    RowDefinitions = new Xamarin.Forms.RowDefinitionCollection { 
                    new RowDefinition{}, 
                    new RowDefinition{ Height = 1.0 }
                    }
                };

                StackLayout bezFrak = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                // The row text comes from each item's bezWithFraktion property.
                lblTitle.SetBinding(Label.TextProperty, "bezWithFraktion");
                bezFrak.Children.Add(lblTitle);

                grid.Children.Add(bezFrak, 0, 0);
                

                FontAwesomeIconTextLabel plusImage = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIcon);
                plusImage.Text = FontAwesome.FAPlusCircle;

                // The text arrives through the binding, so the accessibility texts are rebuilt
                // whenever it changes. For example, a text T gives the label "T " plus spradd, and
                // the icon gets spriconfor, a space and that label text.
                lblTitle.PropertyChanged += (sender, ev) =>
                 {
                     if (ev.PropertyName == Label.TextProperty.PropertyName)
                     {
                         lblTitle.AltText = lblTitle.Text + " " + AppResourceTexts.spradd;
                         plusImage.AltText = AppResourceTexts.spriconfor + " " + lblTitle.AltText;
                     }
                 };
                 

                StackLayout plusImageLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0, 0, 0, 0)
                };

                Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(plusImageLayout, new Rectangle(0, 0, 1, 1));
                Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(plusImageLayout, Xamarin.Forms.AbsoluteLayoutFlags.SizeProportional);

                Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(plusImage, new Rectangle(0, 0, 1, 1));
                Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(plusImage, Xamarin.Forms.AbsoluteLayoutFlags.SizeProportional);
                
                plusImageLayout.Children.Add(plusImage);
                grid.Children.Add(plusImageLayout, 1, 0);

                BoxView hr = new BoxView
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Black
                };

                grid.Children.Add(hr, 0, 1);
                // Spans the separator over both columns, since ColumnDefinitions has two entries.
                Grid.SetColumnSpan(hr, grid.ColumnDefinitions.Count);
                return new ListBoxHelper.ViewCellListItem
                {
                    View = grid

                };
            });
        }

        /// <summary>
        /// Builds the entry with the clear icon, assigns the entrySearch field and attaches the
        /// search handler, so it must run before any search can happen.
        /// </summary>
        protected StackLayout getSearchBar()
        {
                
                Xamarin.Forms.Grid gSearchbar = new Xamarin.Forms.Grid { RowSpacing = 3, ColumnSpacing = 0, ColumnDefinitions = new Xamarin.Forms.ColumnDefinitionCollection { 
                    new ColumnDefinition { },
                    new ColumnDefinition(){ Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.BotTopButtonContainer)}
                },
                    Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),0)
                };
                
                entrySearch = new EntryRender();
                entrySearch.TextColor = Color.Black;
                
                entrySearch.TextChanged += EntryRender_TextChanged;
                entrySearch.Placeholder = AppResourceTexts.suchenNach;

                AbsoluteLayout aLayout = new AbsoluteLayout { Padding = 0, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                // Width 1 with WidthProportional stretches the entry across the whole layout.
                // Height -1 lets it take its natural height.
                Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(entrySearch, new Rectangle(0, 0, 1, -1));
                Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(entrySearch, Xamarin.Forms.AbsoluteLayoutFlags.WidthProportional);
                aLayout.Children.Add(entrySearch);

                gSearchbar.Children.Add(aLayout, 0, 0);

                FontAwesomeIconTextLabel imgClearTextField = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge);
                imgClearTextField.Text = FontAwesome.FATimesCircle;
                imgClearTextField.AltText = AppResourceTexts.sprcleartextfield;

                AbsoluteLayout aLayout2 = new AbsoluteLayout();
                // With PositionProportional, (1, 0.5) places the icon at the right edge and
                // vertically centered, and -1 sizes keep its natural size.
                Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(imgClearTextField, new Rectangle(1, 0.5, -1, -1));
                Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(imgClearTextField, Xamarin.Forms.AbsoluteLayoutFlags.PositionProportional);
                aLayout2.Children.Add(imgClearTextField);

                gSearchbar.Children.Add(aLayout2, 1, 0);

                TapGestureRecognizer tapClear = new TapGestureRecognizer();
                tapClear.Tapped += (s, e) =>
                {
                    // Setting the empty text raises TextChanged with length 0, which starts no
                    // search and keeps the listed streets.
                    entrySearch.Text = "";
                    // Focus is queued on the main thread, so it runs after the current tap
                    // handling.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        entrySearch.Focus();
                    });
                };
                aLayout2.GestureRecognizers.Add(tapClear);

                // The white stack puts a separator line under the search grid.
                StackLayout stackReturn = new StackLayout { BackgroundColor = Color.White };
                stackReturn.Children.Add(gSearchbar);
                stackReturn.Children.Add(LayoutSettings.getLayoutLine());
                return stackReturn;
        }
    }
}
