/*
 * Lists the sights for one tile. For shell connections whose results span more than one known
 * municipality, it adds a municipality filter above the list. loadListData fetches the list by
 * tile guid and position and blocks until the HTTP task returns. It builds the filter entries,
 * then switches to the main thread to create views and fill Items. With a filter, Items is filled
 * only by the filter's ItemSelected handler, which runs when an initial selection is set from the
 * stored setting or from GetNearestGemeindeForFilter. getOnMapClickData turns the current Items
 * into map pins, and the back button first closes an open filter list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using cc = Gem2Go.LayoutSettings.LayoutColor;
using cw = Gem2Go.LayoutSettings.LayoutWidth;
using ch = Gem2Go.LayoutSettings.LayoutHeight;
using cl = Gem2Go.LayoutSettings.LabelLayout;

using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;

using static Gem2Go.views.MainPage;
using static gem2go.data.Gem2GoHttpConnection;


using static Gem2Go.views.FavoritenView;

namespace Gem2Go.views
{
  public class sehenswuerdigkeitListView : MasterListView
  {
    /// <summary>
    /// The filter drop-down list comes from ListBoxHelper.getListBox and is placed in alRootLayout.
    /// It stays null when no filter is built, which the back-button check allows for.
    /// </summary>
    private ListView lvSehenswuerdigkeitFilter;

    public sehenswuerdigkeitListView() : base(true)
    {

    }
    public override bool OnBackButtonPressed()
    {
      // While the filter list is open, the back button only hides it and consumes the press by
      // returning true.
      if (lvSehenswuerdigkeitFilter != null && lvSehenswuerdigkeitFilter.IsVisible)
      {
        lvSehenswuerdigkeitFilter.IsVisible = false;
        return true;
      }
      return base.OnBackButtonPressed();
    }
    protected override bool ListHasSubtitle()
    {
      return false;
    }
    protected override Gem2GoFunktion ItemTappedFunction()
    {
      return Gem2GoFunktion.SehenwuerdigkeitView;
    }
    protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
    {
      // .Result blocks until the list arrives. A null list leaves the view empty.
      var sehenswuerdigkeitlist = connection.getDataList<jsonSehenswuerdigkeitListItem>(data.Funktion.ToString(),
                                                                            new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                                                                            new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
      if (sehenswuerdigkeitlist != null)
      {
        List<ListBoxHelper.ListBoxEntry> gmdFilter = null;
        int lastUsedGnr = 0;
        // The filter is considered only for shell connections with at least one entry, and the
        // entries are grouped by municipality number.
        if (App.IsShell(connection.Gnr) && sehenswuerdigkeitlist != null && sehenswuerdigkeitlist.Count > 0)
        {
          var filterList =
            from x in sehenswuerdigkeitlist
            group x by new { x.onrGnrAsInt };

          // There must be at least two distinct groups. If every sight has the same onrGnrAsInt,
          // no filter is built and the whole list is shown.
          if (FavoritenView.gemeinden != null && filterList != null && filterList.Count() > 1)
          {
            // Keeps the known municipalities that have at least one sight and sorts them by name.
            // A group whose number matches no entry in gemeinden gets no entry of its own and is
            // shown only under the 0 entry.
            var gemeindeList = FavoritenView.gemeinden
                         .Where(w => filterList != null && filterList.Any(a => (a.Key.onrGnrAsInt).Equals(w.Gnr)))
                         .OrderBy(o => o.Name)
                         .ToList();

            if (gemeindeList != null && gemeindeList.Any())
            {
              // Reads the stored choice. The default -1 comes back when nothing is stored, and
              // that later triggers the nearest-municipality lookup.
              lastUsedGnr = SqlDatabase.getSetting<int>(connection.Gnr, userSetting.SettingType.Gem2Go_Kataster_IndexSelectedGemeinde, -1);

              gmdFilter = new List<ListBoxHelper.ListBoxEntry>();
              // The first entry has value 0, which the selection handler treats as no filtering.
              gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = 0, Text = AppResourceTexts.lblAlle });

              foreach (gemeindeListItem gemeinde in gemeindeList)
                if (filterList.Any(a => (a.Key.onrGnrAsInt).Equals(gemeinde.Gnr)))
                  gmdFilter.Add(new ListBoxHelper.ListBoxEntry() { Value = gemeinde.Gnr, Text = gemeinde.Name });

            }
          }

        }
        Device.BeginInvokeOnMainThread(() =>
        {
          if (gmdFilter != null)
          {
            Grid infoLayout = new Grid()
            {
              BackgroundColor = LayoutSettings.getLayoutColor(cc.BackgroundAction),
              Padding = new Thickness(LayoutSettings.getLayoutWidth(cw.ContentSpacingLeft), LayoutSettings.getLayoutHeight(ch.DetailSpacingTop), LayoutSettings.getLayoutWidth(cw.ContentSpacingRight), LayoutSettings.getLayoutHeight(ch.DetailSpacingBot))
            };

            infoLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            infoLayout.ColumnDefinitions.Add(new ColumnDefinition());


            View viewOut;
            var lblGemeinde = LayoutSettings.getLayoutLabel(cl.LabelFilterActionLarger);
            lblGemeinde.VerticalOptions = LayoutOptions.Center;
            lblGemeinde.Text = AppResourceTexts.lblGemeinde;
            infoLayout.Children.Add(lblGemeinde, 0, 0);

            ListBoxHelper.getListBox(-1, gmdFilter, out viewOut, out lvSehenswuerdigkeitFilter, ddAltText: lblGemeinde.Text, lblLayout: LayoutSettings.LabelLayout.LabelFilterActionLarger);
            infoLayout.Children.Add(viewOut, 1, 0);

            // The list part of the drop-down goes into the root layout, separate from viewOut,
            // which sits in the grid.
            alRootLayout.Children.Add(lvSehenswuerdigkeitFilter);

            var lotMain = new StackLayout()
            {
              Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(ch.DetailSpacingBot))
            };
            lotMain.Children.Add(infoLayout);

            addViewBeforeList(lotMain);

            // The grid's minimum height is tied to the label's font size.
            infoLayout.MinimumHeightRequest = lblGemeinde.CustomFontSize;

            // Stores the chosen number, then rebuilds Items from the full fetched list. For
            // example, with selGnr 0 all sights are added, and with selGnr 5 only sights whose
            // onrGnrAsInt is 5. The map button stays only when at least one added item has both
            // coordinates.
            lvSehenswuerdigkeitFilter.ItemSelected += (s, e) =>
            {
              int selGnr = (int)((ListBoxHelper.ListBoxEntry)e.SelectedItem).Value;
              SqlDatabase.setSetting<int>(connection.Gnr, userSetting.SettingType.Gem2Go_Kataster_IndexSelectedGemeinde, selGnr);
              this.Items.Clear();
              bool IsEnabled = false;
              foreach (jsonSehenswuerdigkeitListItem jd in sehenswuerdigkeitlist.Where(w => w.onrGnrAsInt == selGnr || selGnr == 0))
              {
                sehenswuerdigkeitItem item = new sehenswuerdigkeitItem();
                item.loadFromJson(connection.Gnr, true, jd);
                SetGemeindename(gmdFilter,item);
                this.Items.Add(item);
                if (!double.IsNaN(item.Latitude) && !double.IsNaN(item.Longitude))
                  IsEnabled = true;
              }
              if (IsEnabled)
              {
                OnBarButtons(BarButtons.ButtonMap, true);
              }
              else
              {
                OnBarButtonsRemove(BarButtons.ButtonMap);
              }

            };

            // The initial selection is the stored number if the filter still contains it,
            // otherwise the first entry. Setting SelectedItem fires the handler above, and that is
            // what fills the list.
            ListBoxHelper.ListBoxEntry selGmd = null;

            if (lastUsedGnr > 0)
            {
              if (gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvSehenswuerdigkeitFilter.ItemsSource).FirstOrDefault(w => (int)w.Value == lastUsedGnr);
            }

            if (selGmd == null)
            {
              selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvSehenswuerdigkeitFilter.ItemsSource).FirstOrDefault();
            }

            lvSehenswuerdigkeitFilter.SelectedItem = selGmd;


            // When no choice is stored, the nearest municipality among the filter values is looked
            // up and then selected. For example, if foundGnr is -1, lastUsedGnr becomes 0 and
            // selGmd keeps the entry chosen above, which is the first one.
            if (lastUsedGnr == -1)
              GetNearestGemeindeForFilter(gmdFilter.Select(s=>(int)s.Value), (s, foundGnr) =>
              {
                lastUsedGnr = foundGnr != -1 ? foundGnr : 0;
                if (lastUsedGnr > 0)
                {
                  if (gmdFilter.Any(a => (int)a.Value == lastUsedGnr))
                    selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvSehenswuerdigkeitFilter.ItemsSource).FirstOrDefault(w => (int)w.Value == lastUsedGnr);

                }

                if (selGmd == null)
                {
                  selGmd = ((List<ListBoxHelper.ListBoxEntry>)lvSehenswuerdigkeitFilter.ItemsSource).FirstOrDefault();
                }
                lvSehenswuerdigkeitFilter.SelectedItem = selGmd;
              }, true);


          }
          else
          {
            // Without a filter, every entry is added. The map button is switched on once any item
            // has both coordinates and is not removed on this path.
            foreach (jsonSehenswuerdigkeitListItem jd in sehenswuerdigkeitlist)
            {
              sehenswuerdigkeitItem item = new sehenswuerdigkeitItem();
              item.loadFromJson(connection.Gnr, true, jd);
              SetGemeindename(gmdFilter, item);
              this.Items.Add(item);
              if (!double.IsNaN(item.Latitude) && !double.IsNaN(item.Longitude))
              {
                OnBarButtons(BarButtons.ButtonMap, true);
              }

            }
          }
        });
      }
    }

    /// <summary>
    /// Returns at most 50 pins, taken in Items order and skipping items with a NaN coordinate. For
    /// example, with 60 located sights only the first 50 appear. Each pin shows kurztext and, when
    /// clicked, opens the detail view with the sight as source.
    /// </summary>
    public override mapViewData getOnMapClickData()
    {
      mapViewData mapData = new mapViewData();
      mapData.Pins = new List<mapViewDataPin>();

      foreach (sehenswuerdigkeitItem sehenswuerdigkeit in this.Items)
      {
        if (mapData.Pins.Count<50 && !double.IsNaN(sehenswuerdigkeit.Latitude) && !double.IsNaN(sehenswuerdigkeit.Longitude))
          mapData.Pins.Add(new mapViewDataPin()
          {
            Latitude = sehenswuerdigkeit.Latitude,
            Longitude = sehenswuerdigkeit.Longitude,
            PinTitle = sehenswuerdigkeit.Title,
            PinFoto = sehenswuerdigkeit.foto,
            PinIcon = sehenswuerdigkeit.MapIcon,
            PinIconDesc = sehenswuerdigkeit.MapIconDesc,
            ClickInfo = sehenswuerdigkeit.kurztext,
            ClickActionData = new LoadContentEventArgs()
            {
              TargetFunktion = Gem2GoFunktion.SehenwuerdigkeitView,
              SourceItemData = sehenswuerdigkeit,
              Target = LoadContentEventArgs.SwitchTarget.GenericView
            }
          });
      }

      return mapData;
    }
  }
}
