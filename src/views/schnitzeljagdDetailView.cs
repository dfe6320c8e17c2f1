/*
 * Builds the detail page for a route or scavenger hunt and supplies the data for its map.
 * loadDetailData fetches the item from the server, optionally resetting the hunt first. Then, on
 * the main thread, it merges the item with locally stored progress records and fills nextPois. It
 * then adds the action buttons, text, route facts, start and end, map and station list in that
 * order. getOnMapClickData later turns itemData and nextPois into pins and a route, so it relies
 * on loadDetailData having set itemData. Tapping a station row goes through DoSwitchContent, using
 * rows built by getListItemTemplate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Xamarin.Forms;

namespace Gem2Go.views
{
    /// <summary>
    /// Detail view built on MasterDetailView; the base class supplies the container, action bar and
    /// content-switching helpers used below.
    /// </summary>
    public class schnitzeljagdDetailView : MasterDetailView
    {
        /// <summary>
        /// The route or hunt shown, rebuilt from the first server record inside the main-thread
        /// block of loadDetailData; the map method reads it without a null check.
        /// </summary>
        private schnitzeljagdItem itemData { get; set; }
        /// <summary>
        /// Stations shown both as map pins and as the list rows; loadDetailData appends to it and
        /// binds the list view directly to this same instance.
        /// </summary>
        private List<poiItem> nextPois = new List<poiItem>();

        public schnitzeljagdDetailView()
        {
        }


        /// <summary>
        /// Returns one pin for the item itself when both of its coordinates are numbers, then one
        /// pin per entry in nextPois. Each station pin carries a click action that opens that
        /// station in the generic view. The route is the item polygon reduced to points that have
        /// both coordinates and a non-empty title, all drawn with the item's map icon.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            var pls = new mapViewData();
            pls.Pins = new List<mapViewDataPin>();
            if (!double.IsNaN(itemData.Latitude) && !double.IsNaN(itemData.Longitude))
                pls.Pins.Add(new mapViewDataPin() { Latitude = itemData.Latitude, Longitude = itemData.Longitude, PinTitle = itemData.bez, PinFoto = itemData.foto, PinIcon = itemData.MapIcon, PinIconDesc = itemData.MapIconDesc });
            if (nextPois != null)
            {
                foreach (var poi in nextPois)
                {
                    pls.Pins.Add(new mapViewDataPin() { Latitude = poi.Latitude, Longitude = poi.Longitude, PinTitle = poi.bez, PinFoto = poi.foto, PinIcon = poi.mapIcon, PinIconDesc = poi.mapIconDesc, ClickInfo = poi.text,
                        ClickActionData = new LoadContentEventArgs() { TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.PoiView, SourceItemData = poi, Target = LoadContentEventArgs.SwitchTarget.GenericView }
                    });
                }
            }
            if (itemData.polygon != null)
                pls.Route = itemData.polygon.Where(pi => !double.IsNaN(pi.Latitude) && !double.IsNaN(pi.Longitude) && !string.IsNullOrEmpty(pi.Title)).Select(pi => new mapViewDataPin() { PinTitle = pi.Title, Latitude = pi.Latitude, Longitude = pi.Longitude, PinIcon = itemData.MapIcon, PinIconDesc = itemData.MapIconDesc }).ToList();
            return pls;
        }

        /// <summary>
        /// Switches content only for list taps; any other EventArgs type is ignored. The tapped row
        /// item is cast to itemBase and passed on with the requested function and the current tile
        /// position from _loaderData.
        /// </summary>
        protected virtual void DoSwitchContent(object sender, EventArgs e, Gem2GoHttpConnection.Gem2GoFunktion fnkt)
        {
            if (e is ItemTappedEventArgs)
                OnSwitchContent(sender, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = fnkt, KachelPosition = _loaderData.KachelPosition, SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item } );
        }

        /// <summary>
        /// Maps the difficulty codes 722 to 726 to the five difficulty labels in that order. Any
        /// other value is returned wrapped, so 730 yields "-(730)-".
        /// </summary>
        private string getDifficulty(int difficulty)
        {
            switch (difficulty)
            {
                case 722:
                    return AppResourceTexts.lblRouteSchwierigkeitSehrLeicht;
                case 723:
                    return AppResourceTexts.lblRouteSchwierigkeitLeicht;
                case 724:
                    return AppResourceTexts.lblRouteSchwierigkeitMittel;
                case 725:
                    return AppResourceTexts.lblRouteSchwierigkeitSchwer;
                case 726:
                    return AppResourceTexts.lblRouteSchwierigkeitSehrSchwer;
            }
            return "-(" + difficulty + ")-";
        }


        /// <summary>
        /// Runs off the main thread and blocks on each server call with .Result. All view building
        /// is then posted to the main thread because it creates and adds Xamarin.Forms elements.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
        {
            // A reset request first resets the hunt on the server, using the serial number and
            // password stored as settings, and then falls through to a normal detail load.
            if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.schnitzeljagdReset)
            {
                var seriennummer = SqlDatabase.getSetting<string>(0, userSetting.SettingType.seriennummer, "");
                var passwort = SqlDatabase.getSetting<string>(0, userSetting.SettingType.passwort, "");
                // Local progress records for this hunt are deleted only when the server reports
                // the reset succeeded. Otherwise they stay and the reload below shows the old
                // state.
                if (connection.resetSchnitzeJagd(data.DetailOnr.ToString(), seriennummer, passwort).Result)
                {
                    // remove the old data not all ther, we switch and reload the content below
                    var sjlist = SqlDatabase.SchnitzelJagdList(connection.Gnr, seriennummer, passwort);
                    var useritem = (sjlist != null) ? sjlist.Where(w => w.onrAsInt.Equals(data.DetailOnr)).ToList() : null;
                    if (useritem != null)
                        foreach (var su in useritem)
                            SqlDatabase.SchnitzelJagdDel(su);
                }
                // Rewriting the function to the detail function makes the rest of the method,
                // including the start check near the end, treat this as a plain detail load.
                data.Funktion = Gem2GoHttpConnection.Gem2GoFunktion.schnitzeljagdDetail;
            }

            // Requests the detail list with the item number, the category id as typ and the item's
            // municipality number. Only the first returned record is used.
            var sjlistw = connection.getDataList<gem2go.data.json.jsonRouteListItem>(Gem2GoHttpConnection.Gem2GoFunktion.schnitzeljagdDetail.ToString(), new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                                                                            new KeyValuePair<string, string>("typ", data.KatId),
                                                                            new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
            // When the server returns nothing, or an empty list, no view content is built at all.
            if (sjlistw != null && sjlistw.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    bool hasContent = false;
                    itemData = new schnitzeljagdItem();
                    itemData.loadFromJson(connection.Gnr, false, sjlistw[0]);
                    // A map icon carried by the list entry the user came from takes precedence
                    // over the icon loaded from JSON.
                    if (data.SourceItem != null && data.SourceItem is routesListListItem && !string.IsNullOrEmpty(((routesListListItem)data.SourceItem).MapIcon))
                        itemData.MapIcon = ((routesListListItem)data.SourceItem).MapIcon;
                    List<schnitzeljagdUserPunkteItem> userdaten;
                    // Only these three type codes get hunt behaviour: creating missing progress
                    // records, requiring solved quizzes, and showing the start and reset buttons.
                    bool isSchnitzeljagd = (itemData.schnitzeljagdtyp == 6991 || itemData.schnitzeljagdtyp == 6992 || itemData.schnitzeljagdtyp == 6993);
                    // Stays true unless some station has a record that is not yet sent or, in a
                    // hunt, whose quiz is unsolved. It therefore also stays true when there are no
                    // stations.
                    bool isAnyPoi = true; // initial so, we have no poi
                    if (itemData.pois != null && itemData.pois.Count > 0)
                    {
                        userdaten = SqlDatabase.SchnitzelJagdList(itemData.Gnr, SqlDatabase.getSetting<string>(0, userSetting.SettingType.seriennummer, ""), SqlDatabase.getSetting<string>(0, userSetting.SettingType.passwort, ""));
                        // A hunt's stations with no record yet (opened from its tile, or reset) get one, as
                        // the hunt list makes them, so that they count as not found.
                        foreach (jsonPoiListItem poi in sjlistw[0].pois.Where(p => isSchnitzeljagd && !userdaten.Any(a => a.onrAsInt == itemData.onrAsInt && a.poiOnr == p.onrAsInt)))
                        {
                            // The new record gets the station's position in the server list, and
                            // it is saved immediately so later loads find it.
                            userdaten.Add(schnitzeljagdUserPunkteItem.notFound(connection.Gnr, itemData.onr, poi, sjlistw[0].pois.IndexOf(poi)));
                            SqlDatabase.SchnitzelJagdUpdate(userdaten.Last());
                        }
                        // Stops the loop after the first unfinished station has been added. For
                        // stations A done, B unsent and C, nextPois becomes A and B and C is never
                        // shown.
                        bool canLast = true;
                        foreach (var poi in itemData.pois)
                        {
                            if (!canLast)
                                break;
                            if (userdaten != null && userdaten.Any(a => (a.onrAsInt.Equals(itemData.onrAsInt) && a.poiOnr.Equals(poi.onrAsInt))))
                            {
                                var ud = userdaten.FirstOrDefault(a => (a.onrAsInt.Equals(itemData.onrAsInt) && a.poiOnr.Equals(poi.onrAsInt)));
                                // A station counts as unfinished when it is not sent, or, in a
                                // hunt only, when its quiz is not solved.
                                if (!ud.sent || (isSchnitzeljagd && !ud.quizSolved))
                                {
                                    canLast = false;
                                    isAnyPoi = false;
                                }
                                // Copies the user's points for this station from the same record
                                // found just above.
                                poi.userpunkte = userdaten.FirstOrDefault(a => (a.onrAsInt.Equals(itemData.onrAsInt) && a.poiOnr.Equals(poi.onrAsInt))).userpunkte;
                            }
                            else if (isSchnitzeljagd)
                                canLast = false;

                                // Runs for every station added, whichever branch above was taken.
                                // No points gives no subtitle format, exactly 1 gives the singular
                                // label, and 3 gives the plural label.
                                poi.SubTitleFormat = poi.punkte <= 0 ? null : (poi.punkte != 1) ? AppResourceTexts.lblPunkte : AppResourceTexts.lblPunkt;
                            // Picks the check-method label from the security level code 6901 to
                            // 6906. Any other value falls back to the GPS and QR label.
                            if (poi.sicherheitsstufe == 6901)
                                poi.QrGpsString = AppResourceTexts.lblHasGps;
                            else if (poi.sicherheitsstufe == 6902)
                                poi.QrGpsString = AppResourceTexts.lblHasQr;
                            else if (poi.sicherheitsstufe == 6903)
                                poi.QrGpsString = AppResourceTexts.lblHasBeacon;
                            else if (poi.sicherheitsstufe == 6904)
                                poi.QrGpsString = AppResourceTexts.lblHasGpsBeacon;
                            else if (poi.sicherheitsstufe == 6905)
                                poi.QrGpsString = AppResourceTexts.lblHasQrBeacon;
                            else if (poi.sicherheitsstufe == 6906)
                                poi.QrGpsString = AppResourceTexts.lblHasGpsQrBeacon;
                            else
                                poi.QrGpsString = AppResourceTexts.lblHasGpsQr;

                            // Reached for each station before the break, including the first
                            // unfinished one.
                            nextPois.Add(poi);
                        }
                    }

                    #region Action Buttons
                    
                    // In a hunt with an unfinished station the Start button is offered. When all
                    // stations are done, Reset is offered only if the item allows a restart.
                    if (isSchnitzeljagd)
                    {
                        if (!isAnyPoi)
                            addActionBarItem(ActionType.StartSchnitzeljagd, itemData);
                        else if (itemData.schnitzeljagdNeustartErlaubt)
                            addActionBarItem(ActionType.ResetSchnitzeljagd, itemData);
                        // Types 6992 and 6993 also get login and leaderboard buttons. These are
                        // the same two types that can auto-start play at the end.
                        if (itemData.schnitzeljagdtyp == 6992 || itemData.schnitzeljagdtyp == 6993)
                        {
                            addActionBarItem(ActionType.SNLogin, itemData);
                            addActionBarItem(ActionType.Bestenliste, itemData);
                        }
                    }


                    #endregion Action Buttons
                    // The action bar items must be added before this call, since whether any exist
                    // is passed as one of its arguments.
                    LoadStartElements(itemData.Image, itemData.Title, null, !hasActionBarItems(), false);
                    addActionsGrid();

                    #region All Texts

                    // Each section below draws a separator line only if an earlier section added
                    // content, so the first visible section has none above it.
                    if (!string.IsNullOrEmpty(itemData.text))
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        hasContent = true;
                        WebViewRender renderer = new WebViewRender();
                        renderer.HtmlBodyContent = itemData.text;
                        addContainer(ContainerType.FullWidth, renderer);
                    }

                    #endregion All Texts


                    #region Routeninformationen
                    TextLabel lbl = null;
                    // Adds one label and value row to a three-column grid, with a 5-unit gap
                    // column between them. The row index is the child count halved: on the third
                    // call the count is 4, so both labels go to row 2 (4/2 and 5/2).
                    Action<Grid,string, string> addKM = (Grid g, string label, string value) =>
                    {
                        lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                        lbl.Text = label;
                        g.Children.Add(lbl, 0, g.Children.Count / 2);
                        lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        lbl.Text = value;
                        g.Children.Add(lbl, 2, g.Children.Count / 2);
                    };

                    // The facts grid is added to the page only if at least one of the rows below
                    // was filled.
                    var gdt = new Grid() { ColumnSpacing = 0, RowSpacing = 0 };
                    gdt.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
                    gdt.ColumnDefinitions.Add(new ColumnDefinition() { Width = 5 });
                    gdt.ColumnDefinitions.Add(new ColumnDefinition());
                    if (!string.IsNullOrEmpty(itemData.length))
                        addKM(gdt, AppResourceTexts.lblRouteLaenge, itemData.length + "km");
                    if (!string.IsNullOrEmpty(itemData.time))
                        addKM(gdt, AppResourceTexts.lblRouteDauer, itemData.time + "h");
                    if (!string.IsNullOrEmpty(itemData.highest))
                        addKM(gdt, AppResourceTexts.lblRouteHoechsterPunkt, itemData.highest + "m");
                    if (!string.IsNullOrEmpty(itemData.lowest))
                        addKM(gdt, AppResourceTexts.lblRouteNiedrigsterPunkt, itemData.lowest + "m");
                    if (itemData.asphaltpahts > 0)
                        addKM(gdt, AppResourceTexts.lblRouteAsphalt, itemData.asphaltpahts + "%");
                    if (itemData.garvalpaths > 0)
                        addKM(gdt, AppResourceTexts.lblRouteSchotter, itemData.garvalpaths + "%");
                    if (itemData.wildpaths > 0)
                        addKM(gdt, AppResourceTexts.lblRouteWaldWiesenweg, itemData.wildpaths + "%");
                    // These three flag rows appear only when their flag is set, so they display
                    // the yes label.
                    if (itemData.beschilderung)
                        addKM(gdt, AppResourceTexts.lblRouteBeschildert, (itemData.beschilderung) ? AppResourceTexts.lblJa : AppResourceTexts.lblNein);
                    if (itemData.familyfriendly)
                        addKM(gdt, AppResourceTexts.lblRouteFamilientauglich, (itemData.familyfriendly) ? AppResourceTexts.lblJa : AppResourceTexts.lblNein);
                    if (itemData.kinderwagentauglich)
                        addKM(gdt, AppResourceTexts.lblRouteKinderwagentauglich, (itemData.kinderwagentauglich) ? AppResourceTexts.lblJa : AppResourceTexts.lblNein);
                    if (gdt.Children.Count > 0)
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        hasContent = true;
                        lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = AppResourceTexts.lblDetails;
                        addContainer(ContainerType.Content, lbl);
                        addContainer(ContainerType.Content, gdt, true, false);
                    }
                    #endregion Routeninformationen


                    #region start und Zielort

                    // The block is shown when a start or destination exists, or when both postal
                    // code and town are set. Its grid and contact block are each added only if
                    // they contain something.
                    if (!string.IsNullOrEmpty(itemData.startort) || !string.IsNullOrEmpty(itemData.destination) || (!string.IsNullOrEmpty(itemData.plz) && !string.IsNullOrEmpty(itemData.ort)))
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        hasContent = true;

                        // nur vorhandene Einträge aufnehmen
                        var gststart = new Grid() { ColumnSpacing = 0, RowSpacing = 0 };
                        gststart.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
                        gststart.ColumnDefinitions.Add(new ColumnDefinition() { Width = 5 });
                        gststart.ColumnDefinitions.Add(new ColumnDefinition());
                        if (!string.IsNullOrEmpty(itemData.startort))
                        {
                            addKM(gststart, AppResourceTexts.lblRouteStart, itemData.startort);
                        }
                        if (!string.IsNullOrEmpty(itemData.destination))
                        {
                            addKM(gststart, AppResourceTexts.lblRouteEnde, itemData.destination);
                        }
                        if (gststart.Children.Count > 0)
                            addContainer(ContainerType.Content, gststart, true, false);

                        // hinwiese für anfang und ende in eigenem block, ha
                        var sp = addContactBlock(null, new MasterDetailView.ContactBlockData()
                        {
                            Plz = itemData.plz,
                            Ort = itemData.ort,
                            Strasse = itemData.strasse,
                            Hausnummer = itemData.hnr
                        });
                        if (sp != null)
                            addContainer(ContainerType.Content, sp, true, false);
                    }
                    #endregion start und Zielort

                    #region Karte
                    // Records whether the map button was already enabled for the start-point map,
                    // so it is not enabled a second time below.
                    @MainPage.BarButtons buttons = MainPage.BarButtons.None;
                    // The inline map appears only when a start name exists and both coordinates
                    // are numbers; the start name becomes the pin title.
                    if (!string.IsNullOrEmpty(itemData.startort) && !double.IsNaN(itemData.Latitude) && !double.IsNaN(itemData.Longitude))
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        hasContent = true;
                        addContainer(ContainerType.Content, ViewContainer.GetMap(new mapViewDataPin() { Latitude = itemData.Latitude, Longitude = itemData.Longitude, PinTitle = itemData.startort, PinFoto = itemData.foto, PinIcon = itemData.MapIcon, PinIconDesc = itemData.MapIconDesc }, connection.Gnr, this), true, false);
                        OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                        buttons = MainPage.BarButtons.ButtonMap;
                    }

                    #endregion Karte

                    #region POIs
                    // The station section checks the item's stations, while the list itself shows
                    // nextPois, which can hold fewer entries after the break above.
                    if (itemData.pois != null && itemData.pois.Count > 0)
                    {
                        if (hasContent)
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        hasContent = true;


                        // Header
                        lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = AppResourceTexts.lblPois;
                        addContainer(ContainerType.Content, lbl);

                        var lvPois = new ListViewCustomSeparator();
                        // The selection is cleared after each tap so the row does not stay
                        // highlighted.
                        lvPois.ItemTapped += (object sender, ItemTappedEventArgs e) => { DoSwitchContent(sender, e, Gem2GoHttpConnection.Gem2GoFunktion.PoiView); lvPois.SelectedItem = null; };
                        lvPois.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                        lvPois.ItemTemplate = getListItemTemplate();
                        lvPois.ItemsSource = nextPois;
                        addContainer(ContainerType.ListOnDetail, lvPois);
                        #endregion POIs
                    }
                    // Without a start-point map, the map button is still enabled when there is a
                    // route polygon or at least one listed station.
                    if (buttons != MainPage.BarButtons.ButtonMap && ((itemData.polygon != null) || ((nextPois != null && nextPois.Count > 0))))
                    {
                        // we had no ititalpos (without gps data this is posible)
                        OnBarButtons(MainPage.BarButtons.ButtonMap, true);
                    }
                    // When every station is done and this load came from a start request for type
                    // 6992 or 6993, play is opened automatically after a 250 ms delay. The switch
                    // itself is posted back to the main thread.
                    if (isAnyPoi)
                    {
                        if (itemData.schnitzeljagdtyp == 6992 || itemData.schnitzeljagdtyp == 6993)
                        {
                            if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.schnitzeljagdStart)
                                Task.Factory.StartNew(async delegate{
                                    await Task.Delay(250);
                                    Device.BeginInvokeOnMainThread(() => OnSwitchContent(this, new LoadContentEventArgs()
                                    {
                                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                        TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.playSchnitzeljagd,
                                        SourceItemData = itemData,
                                    }));
                                                            });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Builds list rows with three columns: the image, the title and subtitle, and a right-hand
        /// bar. The rows bind to Image, Title, SubTitle and Farbe on each item.
        /// </summary>
        protected DataTemplate getListItemTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid gr;
                var gcell = gr = new Grid();
                gr.ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage)},
                        new ColumnDefinition {},
                        new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight) }
                    };

                // Add Image
                var img = new CircledImage();
                LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);
                img.SetBinding(CachedImage.CacheUrlSource, "Image", BindingMode.OneWay);
                // Auto-sized image placed at proportional Y 0.5, which centres it vertically in
                // its cell.
                AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0.5, -1, -1));
                AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.YProportional);
                gcell.Children.Add(new AbsoluteLayout() { Children = { img } }, 0, 0);
                // Add Gray Line
                var bL = new BoxView();
                // The right column is a narrow bar whose background colour is bound to the item's
                // Farbe value.
                bL.SetBinding(BackgroundColorProperty, "Farbe");
                bL.WidthRequest = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight);
                gcell.Children.Add(bL, 2, 0);
                // Add Content
                var sl = new StackLayout() { VerticalOptions = LayoutOptions.CenterAndExpand };
                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                // Rebuilds the image's alternative text each time the bound title text changes,
                // prefixing it with the image-for label.
                lblTitle.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs ev) =>
                {
                    if (ev.PropertyName == TextLabel.TextProperty.PropertyName)
                        img.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text;// other binding is not resolved
                };
                lblTitle.SetBinding(TextLabel.TextProperty, "Title");
                sl.Children.Add(lblTitle);
                TextLabel lblSubTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                lblSubTitle.SetBinding(TextLabel.TextProperty, "SubTitle");
                sl.Children.Add(lblSubTitle);
                gcell.Children.Add(sl, 1, 0);
                return new ViewCell() { View = gcell };
            });
        }

    }
}
