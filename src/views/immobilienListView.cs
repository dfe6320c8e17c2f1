/*
 * Shows a property list downloaded from the server and narrows it with two pick lists, one for Art
 * and one for Typ. loadListData runs the download and turns the first JSON result into
 * immobilienList plus the entries for both pick lists. On the main thread it then builds the
 * filter grid, adds the two pop-up list views to the root layout and attaches rebindImmobilien to
 * both. rebindImmobilien refills Items from the full list, shows or hides the map button and
 * updates the status label. getOnMapClickData turns the items currently shown into map pins.
 */
using gem2go.data;
using Gem2Go.views;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class immobilienListView : MasterListView
    {
        /// <summary>
        /// Pop-up list views returned by ListBoxHelper.getListBox; they stay null until the
        /// main-thread block in loadListData has run, which is why OnBackButtonPressed checks for
        /// null.
        /// </summary>
        ListView lvImmoArt = null;
        ListView lvImmoTyp = null;
        Label lblStatus = null;
        /// <summary>
        /// Complete unfiltered download; Items only ever holds the subset matching both selections.
        /// </summary>
        List<gem2go.data.sql.immobilieListItem> immobilienList = null;
        /// <summary>
        /// Entries whose Value holds a typid; Value is cast to int when filtering.
        /// </summary>
        List<ListBoxHelper.ListBoxEntry> immoArt = null;
        List<ListBoxHelper.ListBoxEntry> immoTyp = null;

        public immobilienListView() : base(true)
        {

        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.ImmobilienView;
        }

        /// <summary>
        /// While either pick list is open, Back closes that list and returns true so the page
        /// itself stays open.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (lvImmoArt != null && lvImmoArt.IsVisible)
            {
                lvImmoArt.IsVisible = false;
                return true;
            }
            else if (lvImmoTyp != null && lvImmoTyp.IsVisible)
            {
                lvImmoTyp.IsVisible = false;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Handler for both pick lists. Items is cleared first, so the list stays empty while
        /// either selection is null. Art must match exactly; Typ matches exactly, or any Typ passes
        /// when the selected Typ value is 0 (the leading "all" entry). Example: Art 3 with Typ 0
        /// lists every property whose ArtTypId is 3.
        /// </summary>
        private void rebindImmobilien(object o, SelectedItemChangedEventArgs e)
        {
            var hasPins = false;

            Items.Clear();
            if (lvImmoTyp.SelectedItem != null && lvImmoArt.SelectedItem != null)
            {     
                foreach (var item in immobilienList.Where(x => x.ArtTypId == (int)(lvImmoArt.SelectedItem as ListBoxHelper.ListBoxEntry).Value &&
                                                              (x.TypTypId == (int)(lvImmoTyp.SelectedItem as ListBoxHelper.ListBoxEntry).Value || (int)(lvImmoTyp.SelectedItem as ListBoxHelper.ListBoxEntry).Value == 0)))
                {
                    this.Items.Add(item);
                    // Becomes true as soon as one listed item has both coordinates, using the same
                    // NaN test as getOnMapClickData.
                    hasPins |= !Double.IsNaN(item.Latitude) && !Double.IsNaN(item.Longitude);
                }            
            }
            if (IsSearchActive)
            {
                RebindListSource(false);
            }
            // The map button is offered only when at least one pin could be drawn.
            if (hasPins)
            {
                OnBarButtons(MainPage.BarButtons.ButtonMap);
            }
            else
            {
                OnBarButtonsRemove(MainPage.BarButtons.ButtonMap);
            }

            // Format receives the shown count and then the total count, e.g. 4 and 20 when 4 of 20
            // properties match.
            lblStatus.Text = String.Format(AppResourceTexts.lblImmobilienAnzeigeStatus, Items.Count, immobilienList.Count);
        }

        /// <summary>
        /// Blocks on Result, and only the first element of the returned list is read. On a null or
        /// empty result nothing is built, the fields stay null and no filter row appears.
        /// </summary>
        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {            
            var immoList = connection.getDataList<gem2go.data.json.jsonImmobilien>(data.Funktion.ToString()).Result;

            if (immoList != null && immoList.Count > 0)
            {
                immobilienList = new List<gem2go.data.sql.immobilieListItem>();
                foreach (var i in immoList[0].immobilien)
                {
                    var item = new gem2go.data.sql.immobilieListItem();
                    item.loadFromJson(connection.Gnr, true, i);
                    item.loadTypen(immoList[0]);
                    immobilienList.Add(item);
                }
                immoArt = new List<ListBoxHelper.ListBoxEntry>();
                // Preselects the first Art in server order that has at least one property.
                // Example: filterart ids 1, 2, 3 with properties only of Art 2 gives 2. It stays 0
                // when none match.
                int selArt = 0;
                foreach (var art in immoList[0].filterart)
                {
                    immoArt.Add(new ListBoxHelper.ListBoxEntry
                    {
                        Value = art.typid,
                        Text = art.bez
                    });
                    if (selArt <= 0 && immobilienList.Any(c => c.ArtTypId.Equals(art.typid)))
                    {
                        selArt = art.typid;
                    }
                }

                // The leading entry with Value 0 is the one rebindImmobilien treats as "any Typ".
                immoTyp = new List<ListBoxHelper.ListBoxEntry>();
                immoTyp.Add(new ListBoxHelper.ListBoxEntry
                {
                    Value = 0,
                    Text = AppResourceTexts.lblAlle
                });
                foreach (var typ in immoList[0].filtertyp)
                {
                    immoTyp.Add(new ListBoxHelper.ListBoxEntry
                    {
                        Value = typ.typid,
                        Text = typ.bez
                    });
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    var grid = new Xamarin.Forms.Grid() { RowSpacing = 3, ColumnSpacing = 3 };
                    grid.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
                    grid.Padding = new Xamarin.Forms.Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));

                    // Auto-width label column and a picker column that takes the rest. The three
                    // rows hold Art, Typ and the status label.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    grid.RowDefinitions.Add(new RowDefinition());
                    grid.RowDefinitions.Add(new RowDefinition());
                    grid.RowDefinitions.Add(new RowDefinition());

                    View obj;
                    TextLabel lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    lbl.VerticalOptions = LayoutOptions.Center;
                    lbl.Text = AppResourceTexts.lblImmobilienArt;
                    grid.Children.Add(lbl, 0, 0);
                    // Through out parameters, getListBox returns obj, the control placed in the
                    // grid, and the ListView, which is added to alRootLayout rather than to the
                    // grid.
                    ListBoxHelper.getListBox(-1, immoArt, out obj, out lvImmoArt, false, lbl.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    grid.Children.Add(obj, 1, 0);
                    this.alRootLayout.Children.Add(lvImmoArt);
                    lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    lbl.VerticalOptions = LayoutOptions.Center;
                    lbl.Text = AppResourceTexts.lblImmobilienTyp;
                    grid.Children.Add(lbl, 0, 1);
                    ListBoxHelper.getListBox(-1, immoTyp, out obj, out lvImmoTyp, false, lbl.Text, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
                    grid.Children.Add(obj, 1, 1);
                    this.alRootLayout.Children.Add(lvImmoTyp);

                    lblStatus = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailActionSmall);
                    // Spans both columns (0 to 2) in the third row.
                    grid.Children.Add(lblStatus, 0, 2, 2, 3);

                    var ly = new StackLayout() { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)), VerticalOptions = LayoutOptions.Center };
                    ly.MinimumHeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ActionRow);                    
                    ly.Children.Add(grid);
                    this.addViewBeforeList(ly);
                    // Set before the handlers are attached, so choosing "all" here does not run a
                    // rebind yet.
                    lvImmoTyp.SelectedItem = (lvImmoTyp.ItemsSource as List<ListBoxHelper.ListBoxEntry>).FirstOrDefault();                    
                    lvImmoTyp.ItemSelected += rebindImmobilien;
                    lvImmoArt.ItemSelected += rebindImmobilien;                    
                    ListBoxHelper.ListBoxEntry artEntry = null;
                    if (selArt > 0)
                    {
                        artEntry = (lvImmoArt.ItemsSource as List<ListBoxHelper.ListBoxEntry>).FirstOrDefault(x => (int)x.Value == selArt);
                    }
                    // Falls back to the first Art entry. If filterart is empty this stays null, no
                    // selection event fires and the list remains empty.
                    if (artEntry == null)
                    {
                        artEntry = (lvImmoArt.ItemsSource as List<ListBoxHelper.ListBoxEntry>).FirstOrDefault();
                    }
                    // Runs after the handlers are attached, so this selection fills the list for
                    // the first time.
                    lvImmoArt.SelectedItem = artEntry;
                });               
            }
        }

        /// <summary>
        /// Reads CurrentListItems, the items currently shown. Items without coordinates are
        /// skipped, and pins stop at 50. Each pin opens ImmobilienView for its item.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            var data = new mapViewData();
            data.Pins = new List<mapViewDataPin>();
            foreach (gem2go.data.sql.immobilieListItem item in CurrentListItems)
            {
                if (data.Pins.Count < 50 && !Double.IsNaN(item.Latitude) && !Double.IsNaN(item.Longitude))
                {
                    data.Pins.Add(new mapViewDataPin()
                    {
                        Latitude = item.Latitude,
                        Longitude = item.Longitude,
                        PinTitle = item.Title,
                        ClickActionData = new LoadContentEventArgs()
                        {                            
                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.ImmobilienView,
                            SourceItemData = item,
                            Target = LoadContentEventArgs.SwitchTarget.GenericView
                        }
                    });
                }
            }
            return data;
        }
    }    
}
