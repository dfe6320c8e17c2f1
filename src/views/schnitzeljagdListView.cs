/*
 * Lists the routes of a schnitzeljagd for one tile and tracks the points the user has earned on
 * their stations. loadListData fetches the hunt from the server and matches each station against
 * point records stored in the local database. It then brings those records in line with the
 * current routes and builds a header showing the points total and a button that starts or stops
 * the hunt task. getOnMapClickData turns the listed routes' stations into map pins.
 * UpdateSchnitzeljadgPoints credits a found station, refreshing both its route's points text and
 * the header total through the shared tlPunkte label and the two point counters.
 */
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;

namespace Gem2Go.views
{
    public class schnitzeljagdListView : MasterListView
    {
        /// <summary>
        /// Sum of punkte over all routes from the last load; it is the right-hand number of the
        /// header total.
        /// </summary>
        private int totalPoints;
        /// <summary>
        /// Points the user has earned so far. Each load resets it before summing the earned points
        /// of the listed routes.
        /// </summary>
        private int userPointsTotal;
        /// <summary>
        /// Created once per view and placed into the header that loadListData builds, so
        /// setPunkteLabel can update the same label from loading and from later point updates.
        /// </summary>
        private TextLabel tlPunkte = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);


        public schnitzeljagdListView()
            : base(true)
        {

        }

        /// <summary>
        /// Sind im Listview SubTitle vorgesehen?
        /// </summary>
        protected override bool ListHasSubtitle()
        {
            return true;
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.ACO_DYNAMIC_VIEW;
        }

        protected override DataTemplate getDataTemplate()
        {
            // Each cell is a two-column grid with the image in column 0 (zero width when the list
            // has no pictures) and title and subtitle in column 1. A second row holds a 1-high
            // black border.
            return new DataTemplate(() =>
            {
                Grid cell = new Grid() { RowSpacing = 0, ColumnSpacing = 0 };
                cell.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition {Width = ListPicturesTyp() != eListImageTyp.None ? LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) : 0},
                new ColumnDefinition()
                };

                cell.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition(){},
                new RowDefinition(){Height = 1}
                };

                TextLabel lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);

                if (ListPicturesTyp() != eListImageTyp.None)
                {
                    CircledImage img = new CircledImage();
                    LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ListImage);
                    img.SetBinding(CircledImage.CacheUrlSource, "Image", BindingMode.TwoWay, imageSrcConverter);
                    // Border and fill both bind to Farbe on the bound item.
                    img.SetBinding(CircledImage.BorderColorProperty, "Farbe", BindingMode.TwoWay);
                    img.SetBinding(CircledImage.FillColorProperty, "Farbe", BindingMode.TwoWay);

                    AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0.5, -1, -1));
                    AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.YProportional);

                    // The title arrives through binding after the cell is built, so the image's
                    // alt text is refreshed whenever the label text changes.
                    lblTitle.PropertyChanged += (sender, ev) =>
                    {
                        if (ev.PropertyName == Label.TextProperty.PropertyName)
                        {
                            img.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text;
                        }
                    };

                    cell.Children.Add(new AbsoluteLayout
                    {
                        Children = { img }
                    }, 0, 0);
                }

                StackLayout cellWrapper = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };

                lblTitle.SetBinding(Label.TextProperty, "Title");
                cellWrapper.Children.Add(lblTitle);

                if (ListHasSubtitle())
                {
                    TextLabel lblSubtitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                    lblSubtitle.SetBinding(Label.TextProperty, "SubTitle");
                    cellWrapper.Children.Add(lblSubtitle);
                }
                cell.Children.Add(cellWrapper, 1, 0);

                BoxView cellBorder = new BoxView()
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Black
                };
                cell.Children.Add(cellBorder, 0, 1);
                // Spanning every column makes the border run under the image as well as the text.
                Grid.SetColumnSpan(cellBorder, cell.ColumnDefinitions.Count);

                ViewCell vc = new ViewCell();
                vc.View = cell;
                return vc;
            });
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {


            // .Result blocks until the request finishes. The layout changes and Items updates
            // below are posted to the main thread through BeginInvokeOnMainThread.
            List<jsonSchnitzeljagd> sjlist = connection.getDataList<jsonSchnitzeljagd>(data.Funktion.ToString(),
            new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
            new KeyValuePair<string, string>("kachelid", data.KachelId.ToString()),
            new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            // Only the first element of the response is used: its helptext, its routes and their
            // punkte. A null or empty response leaves the view as it is.
            if (sjlist != null && sjlist.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TapGestureRecognizer tapHelp = new TapGestureRecognizer();

                    ActionImage hotButtonIcon = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAQuestion, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
                    hotButtonIcon.AltText = AppResourceTexts.sprshowhelp;

                    tapHelp.Tapped += (s, e) =>
                    {
                        // Tapping the help icon opens a generic text view showing the first
                        // element's helptext.
                        OnSwitchContent(s, new LoadContentEventArgs
                        {
                            Target = LoadContentEventArgs.SwitchTarget.GenericView,
                            TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Text,
                            SourceItemData = new textItem { Text = sjlist[0].helptext }
                        });
                    };

                    hotButtonIcon.GestureRecognizers.Add(tapHelp);

                    // With both proportional flags set, the HotButton layout width and height are
                    // read as fractions of alRootLayout's size, not as absolute positions.
                    AbsoluteLayout.SetLayoutBounds(hotButtonIcon, new Rectangle(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.HotButton), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.HotButton), -1, -1));
                    AbsoluteLayout.SetLayoutFlags(hotButtonIcon, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

                    alRootLayout.Children.Add(hotButtonIcon);

                    List<int> routesOnrs = new List<int>();
                    // Clearing Items and resetting the earned total first keeps a reload from
                    // listing routes twice or counting points twice.
                    Items.Clear();
                    userPointsTotal = 0;
                    // Local point records for connection.Gnr and the stored schnitzeljagdname and
                    // userkey settings, both read with an empty string default.
                    List<schnitzeljagdUserPunkteItem> pkBezogen = SqlDatabase.SchnitzelJagdList(connection.Gnr, SqlDatabase.getSetting<string>(0, userSetting.SettingType.schnitzeljagdname, ""), SqlDatabase.getSetting<string>(0, userSetting.SettingType.userkey, ""));
                    foreach (jsonRouteListItem route in sjlist[0].routes)
                    {
                        schnitzeljagdItem routeItem = new schnitzeljagdItem();
                        routeItem.loadFromJson(connection.Gnr, true, route);
                        // The stations' points earned so far are those stored on the phone.
                        routeItem.pois?.ForEach(p => p.userpunkte = pkBezogen.Where(a => a.onrAsInt == route.onrAsInt && a.poiOnr == p.onrAsInt).Sum(a => a.userpunkte));
                        // Example: a route worth 10 punkte whose stations earned 3 and 4 gets
                        // "7/10" plus lblPunkte. A route worth exactly 1 uses lblPunkt, and a
                        // route worth 0 gets an empty text.
                        routeItem.punkteBez = routeItem.punkte> 0 ? ((routeItem.pois != null ? routeItem.pois.Sum(s => s.userpunkte) : 0) + "/" + routeItem.punkte + " " + (routeItem.punkte != 1 ? AppResourceTexts.lblPunkte : AppResourceTexts.lblPunkt)) : "";
                        Items.Add(routeItem);
                        // The same per-route sum of station points is added to the header total.
                        userPointsTotal += ((routeItem.pois!=null) ? routeItem.pois.Sum(s => s.userpunkte) : 0);
                        // Collected so that local records belonging to routes no longer listed can
                        // be found below.
                        routesOnrs.Add(route.onrAsInt);
                    }

                    // Summed from the JSON routes rather than from station points, so every
                    // route's punkte counts toward the total.
                    totalPoints = sjlist[0].routes.Sum(s => s.punkte);
                    setPunkteLabel(userPointsTotal, totalPoints);

                    if (pkBezogen != null)
                    {
                        // Active, non-quiz records whose route number is not among the listed
                        // routes are set inactive and written back to the database.
                        foreach (schnitzeljagdUserPunkteItem pk in pkBezogen.Where(w => w.aktiv && !w.isQuiz && !routesOnrs.Any(a => a.Equals(w.onrAsInt))))
                        {
                            pk.aktiv = false;
                            SqlDatabase.SchnitzelJagdUpdate(pk);
                        }
                    }
                    // Stations of the listed routes that have no local record yet get one, which
                    // the hunt task watches (by GPS or beacon) and the stations update.
                    foreach (jsonRouteListItem route in sjlist[0].routes.Where(r => r.pois != null))
                        foreach (jsonPoiListItem poi in route.pois.Where(p => pkBezogen == null || !pkBezogen.Any(a => a.onrAsInt == route.onrAsInt && a.poiOnr == p.onrAsInt)))
                            SqlDatabase.SchnitzelJagdUpdate(schnitzeljagdUserPunkteItem.notFound(connection.Gnr, route.onr, poi, route.pois.IndexOf(poi)));


                    // Header shown above the list, with the points text on the left and the
                    // start/stop button on the right, both in row 0.
                    Grid actionHeader = new Grid
                    {
                        BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
                        Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)),
                        ColumnDefinitions = {
                            new ColumnDefinition(){},
                            new ColumnDefinition(){}
                        },
                        RowDefinitions = {
                            new RowDefinition(){ Height = GridLength.Auto },
                            new RowDefinition(){ Height = GridLength.Auto }
                        }
                    };

                    StackLayout pointsLabelStack = new StackLayout{ Orientation =  StackOrientation.Vertical};

                    TextLabel lblpoints = LayoutSettings.getLayoutLabel( LayoutSettings.LabelLayout.LabelDetailViewText);
                    lblpoints.Text = AppResourceTexts.lblTotalPoints;
                    pointsLabelStack.Children.Add(lblpoints);
                    pointsLabelStack.Children.Add(tlPunkte);

                    Button textstartbtn = LayoutSettings.getLayoutButton();
                    // The caption reflects whether App.taskSchnitzelJagd exists when the header is
                    // built.
                    textstartbtn.Text = (App.taskSchnitzelJagd == null) ? AppResourceTexts.lblSnStart : AppResourceTexts.lblSnStop;
                    textstartbtn.Clicked += (sender, e) =>
                    {
                        // Location permission is requested on every tap, but it only gates
                        // starting; stopping proceeds whether or not it was granted.
                        bool hasPermission =App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, true);
                        if (App.taskSchnitzelJagd != null)
                        {
                            textstartbtn.Text = AppResourceTexts.lblSnStart;
                            App.StopSchnitzelJagdTask();
                        }
                        else if (hasPermission)
                        {
                            textstartbtn.Text = AppResourceTexts.lblSnStop;
                            App.StartSchnitzelJagdTask(connection.Gnr);
                            // After starting, the view switches to the map, with pins built by
                            // getOnMapClickData from the current Items.
                            Device.BeginInvokeOnMainThread(() =>
                           {
                               OnSwitchContent(sender, new LoadContentEventArgs
                               {
                                   Target = LoadContentEventArgs.SwitchTarget.MapView,
                                   TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.getMapDetails,
                                   MapData = getOnMapClickData()
                               });
                           });
                        }

                    };
                    // The button takes 22% of the app container width.
                    textstartbtn.WidthRequest = LayoutSettings.appContainerWidth * 0.22;
                    textstartbtn.VerticalOptions = LayoutOptions.Center;
                    textstartbtn.HorizontalOptions = LayoutOptions.End;

                    actionHeader.Children.Add(pointsLabelStack, 0, 0);
                    actionHeader.Children.Add(textstartbtn, 1, 0);

                    StackLayout actionHeaderWrapper = new StackLayout { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
                    actionHeaderWrapper.Children.Add(actionHeader);

                    // The wrapper adds bottom spacing between the header and the list.
                    addViewBeforeList(actionHeaderWrapper);
                });
            }
        }

        /// <summary>
        /// Returns null only when Items is null; with no routes it returns a mapViewData whose pin
        /// list is empty.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            if (Items == null)
            {
                return null;
            }
            else
            {
                mapViewData data = new mapViewData();
                List<poiItem> Pois = new List<poiItem>();

                foreach (schnitzeljagdItem route in Items)
                {
                    if (route.pois != null)
                    {
                        // A station listed in several routes (same onrAsInt) becomes one pin,
                        // taken from the first route that contains it.
                        Pois.AddRange(route.pois.Where(p => !Pois.Any(x => x.onrAsInt == p.onrAsInt)));
                    }
                }

                // With a location, the 50 stations nearest the user become pins, nearest first.
                // Without one, the first 50 in route order are used.
                var location = App.GetGpsLocation(false);

                if (location != null)
                {
                    data.Pins = Pois.OrderBy(poi => gpsTools.Distance2Postition(location.lat, location.lng, poi.Latitude, poi.Longitude))
                                    .Select(poi => new mapViewDataPin { Latitude = poi.Latitude, Longitude = poi.Longitude, PinTitle = poi.Title, PinFoto = poi.foto, PinIcon = poi.mapIcon, PinIconDesc = poi.mapIconDesc }).Take(50).ToList();
                }
                else
                {
                    data.Pins = Pois.Select(poi => new mapViewDataPin { Latitude = poi.Latitude, Longitude = poi.Longitude, PinTitle = poi.Title, PinFoto = poi.foto, PinIcon = poi.mapIcon, PinIconDesc = poi.mapIconDesc }).Take(50).ToList();
                }
                return data;
            }
        }

        /// <summary>
        /// Adds a text block above the list, padded left, right and top, with no bottom padding.
        /// </summary>
        private void addActionBlockHeader(string sText)
        {
            StackLayout pointsLabelStack = new StackLayout { };
            TextLabel lblpoints = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
            lblpoints.Text = sText;
            pointsLabelStack.Children.Add(lblpoints);
            pointsLabelStack.Padding = new Thickness
            {
                Left = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                Right = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                Top = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                Bottom = 0
            };


            addViewBeforeList(pointsLabelStack);
        }


        /// <summary>
        /// Gives the station whose onrAsInt equals item.poiOnr its full punkte in every listed
        /// route that contains it, whatever route item names. Each match refreshes that route's
        /// punkteBez, adds the punkte to the earned total and redraws the header label.
        /// </summary>
        public void UpdateSchnitzeljadgPoints(schnitzeljagdUserPunkteItem item)
        {
            foreach (schnitzeljagdItem rt in Items)
            {
                poiItem pi = rt.pois != null ? rt.pois.Where(x => x.onrAsInt == item.poiOnr).FirstOrDefault() : null;
                if (pi != null)
                {
                    pi.userpunkte = pi.punkte;
                    rt.punkteBez = (rt.punkte > 0 ? rt.pois.Sum(s => s.userpunkte) + "/" + rt.punkte + " " + (rt.punkte != 1 ? AppResourceTexts.lblPunkte : AppResourceTexts.lblPunkt) : "");
                    userPointsTotal += pi.punkte;
                    setPunkteLabel(userPointsTotal, totalPoints);
                }
            }
        }

        private void setPunkteLabel(int userpoints, int totalPoints)
        {
            // Example: 7 earned of 25 total shows "7/25".
            tlPunkte.Text = userpoints + "/" + totalPoints;
        }
    }
}
