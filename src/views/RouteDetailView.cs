/*
 * Builds the detail page for one route. loadDetailData fetches the route list from the server and
 * turns the first entry into a routeItem held in itemData. Then, on the main thread, it appends
 * sections in a fixed order: description, detail table, start, destination and address, map,
 * points of interest and elevation chart. The local hasLine flag puts a separator line before
 * every section after the first. getOnMapClickData and getListItemTemplate both read itemData, so
 * they only work after loading has set it. Point-of-interest rows and map pins carry a request to
 * switch to PoiView with that poi as the source item.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace Gem2Go.views
{
	/// <summary>
	/// Route detail page on MasterDetailView. Its state is the optional GPS fix and the loaded
	/// route.
	/// </summary>
	public class routeDetailView : MasterDetailView 
	{
		/// <summary>
		/// Set only when KioskGnr is 0 and the location permission check passes. Otherwise it stays
		/// null, and no point-of-interest distances are computed.
		/// </summary>
		private App.GpsLocation gpsLocation;
		/// <summary>
		/// Null until the main-thread callback in loadDetailData runs. getOnMapClickData and
		/// getListItemTemplate read it without a null check.
		/// </summary>
		private routeItem itemData { get; set; }

		public routeDetailView()
		{

		}

		/// <summary>
		/// Collects the pins for the map. The route's own start pin comes first, and only when both
		/// its coordinates are numbers. Then comes one pin per point of interest, then the route
		/// line from the polygon.
		/// </summary>
		public override mapViewData getOnMapClickData()
		{
			var rslt = new mapViewData();
			rslt.Pins = new List<mapViewDataPin>();
			if (!Double.IsNaN(itemData.Latitude) && !Double.IsNaN(itemData.Longitude))
			{
				rslt.Pins.Add(new mapViewDataPin()
				{
					Latitude = itemData.Latitude,
					Longitude = itemData.Longitude,
					PinTitle = itemData.bez,
					PinFoto = itemData.foto,
					PinIcon = itemData.MapIcon,
					PinIconDesc = itemData.MapIconDesc
				});
			}
			if (itemData.pois != null)
			{
				foreach (var poi in itemData.pois)
				{
					// Each poi pin carries a switch request to PoiView with the poi as source
					// item, plus its text as click info.
					rslt.Pins.Add(new mapViewDataPin()
					{
						Latitude = poi.Latitude,
						Longitude = poi.Longitude,
						PinTitle = poi.bez,
						PinFoto = poi.foto,
						PinIcon = poi.mapIcon,
						PinIconDesc = poi.mapIconDesc,
						ClickInfo = poi.text,
						ClickActionData = new LoadContentEventArgs()
						{
							TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.PoiView,
							SourceItemData = poi,
							Target = LoadContentEventArgs.SwitchTarget.GenericView
						}
					});
				}
			}
			if (itemData.polygon != null)
			{
				// Route points are kept only if both coordinates are numbers and Title is
				// non-empty. Every point shares the route's map icon. When polygon is null, Route
				// is left unset.
				rslt.Route = (from pi in itemData.polygon
							  where !Double.IsNaN(pi.Latitude) && !Double.IsNaN(pi.Longitude) && !String.IsNullOrEmpty(pi.Title)
							  select new mapViewDataPin()
							  {
								  PinTitle = pi.Title,
								  Latitude = pi.Latitude,
								  Longitude = pi.Longitude,
								  PinIcon = itemData.MapIcon,
								  PinIconDesc = itemData.MapIconDesc
							  }).ToList();
			}

			return rslt;
		}

		/// <summary>
		/// Reacts only to list taps; any other EventArgs type is ignored. The tapped item is cast
		/// to itemBase, and the current tile position from _loaderData is passed on with the
		/// request.
		/// </summary>
		protected virtual void DoSwitchContent(object sender, EventArgs e, Gem2GoHttpConnection.Gem2GoFunktion fnkt)
		{
			if (e is ItemTappedEventArgs)
			{
				OnSwitchContent(sender, new LoadContentEventArgs()
				{
					Target = LoadContentEventArgs.SwitchTarget.GenericView,
					TargetFunktion = fnkt,
					KachelPosition = _loaderData.KachelPosition,
					SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item
				});
			}
		}

		/// <summary>
		/// Maps difficulty type ids to resource labels, with 722 to 726 giving the five levels. Any
		/// other id is shown raw: 730 becomes "-(730)-".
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
				default:
					return "-(" + difficulty.ToString() + ")-";
			}
		}

		/// <summary>
		/// Blocks on Result so the server request finishes synchronously. All view building then
		/// happens inside BeginInvokeOnMainThread, because controls are created and added there. If
		/// the list is null or empty, nothing is added to the page.
		/// </summary>
		protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
		{

			// The GPS fix is taken before the request so it is ready when poi distances are
			// computed.
			if (App.KioskGnr == 0 && App.CheckPermission(new[] { App.AppPermission.Location }, false, null))
			{
				gpsLocation = App.GetGpsLocation(false);
			}
			// The function name is the Funktion value's string; the parameters are the detail id,
			// the category id as "typ", and the group number.
			var routelist = connection.getDataList<jsonRouteListItem>(data.Funktion.ToString(),
							new[] {
								new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
								new KeyValuePair<string, string>("typ", data.KatId),
								new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())
							}).Result;

			if (routelist != null && routelist.Count > 0)
			{
				// Only the first element of the returned list is used.
				Device.BeginInvokeOnMainThread(() =>
				{
					var hasLine = false;
					itemData = new routeItem();
					itemData.loadFromJson(connection.Gnr, false, routelist[0]);

					//Pois - Entfernung, sofern möglich, berechnen
					if (itemData.pois != null)
					{
						foreach (var poi in itemData.pois)
						{
							// Distance text is set only when a fix exists and the poi has
							// coordinates. A result of 3.456 km reads as the distance label plus "
							// ~3.5km", since F1 rounds to one decimal.
							if (gpsLocation != null && !Double.IsNaN(poi.Latitude) && !Double.IsNaN(poi.Longitude))
							{
								poi.Distance = String.Format(AppResourceTexts.lblDistance + " ~{0:F1}km",
												gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng,
												poi.Latitude, poi.Longitude));
							}
						}
					}

					//MapIcon aus der Liste holen...
					if (data.SourceItem != null &&
						data.SourceItem is routesListListItem &&
						!String.IsNullOrEmpty(((routesListListItem)data.SourceItem).MapIcon))
					{

						// The list entry's icon overrides the loaded one only when the source item
						// is a routesListListItem with a non-empty MapIcon. MapIconDesc follows
						// the same rule just below.
						itemData.MapIcon = ((routesListListItem)data.SourceItem).MapIcon;
					}
					if (data.SourceItem != null &&
						data.SourceItem is routesListListItem &&
						!String.IsNullOrEmpty(((routesListListItem)data.SourceItem).MapIconDesc))
					{

						itemData.MapIconDesc = ((routesListListItem)data.SourceItem).MapIconDesc;
					}

					if (itemData.Ratings != null)
					{
						// Adds a review action when a ratings collection exists. With at least one
						// rating, the rating value and "|" are prepended, e.g. "4.5|" before the
						// label.
						addActionBarItem(ActionType.Review,
										itemData,
										(itemData.Ratings.Count > 0 ? itemData.RatingValue + "|" : "") + AppResourceTexts.lblBewerten);
					}

					// Runs after the review action is added, so hasActionBarItems already reflects
					// it.
					LoadStartElements(itemData.Image, itemData.Title, null, !hasActionBarItems(), false);
					addActionsGrid();

					if (!String.IsNullOrEmpty(itemData.text))
					{
						// hasLine is still false at this point, so the description never gets a
						// separator in front.
						if (hasLine) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						hasLine = true;

						var lblLangText = new WebViewRender();
						lblLangText.HtmlBodyContent = itemData.text;
						addContainer(MasterDetailView.ContainerType.FullWidth, lblLangText);
					}

					// Adds one label/value row. Before the first Add, Children.Count / 2 is the
					// new row index: with 4 children the row is 2. The value label is added at
					// count 5, and 5 / 2 is still 2, so integer division keeps both labels on the
					// same row.
					var addDetail = new Action<Grid, String, String>((g, label, value) =>
					{
						var lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
						lbl.Text = label;
						g.Children.Add(lbl, 0, g.Children.Count / 2);

						lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
						lbl.Text = value;
						g.Children.Add(lbl, 2, g.Children.Count / 2);
					});

					// Three columns: auto-width labels, a fixed 5-unit spacer, and values filling
					// the rest.
					var gridDetailTable = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
					gridDetailTable.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
					gridDetailTable.ColumnDefinitions.Add(new ColumnDefinition() { Width = 5 });
					gridDetailTable.ColumnDefinitions.Add(new ColumnDefinition());

					// A row appears only when its value exists: strings must be non-empty and
					// numbers above zero. Units are appended to the raw text, so "12.5" becomes
					// "12.5km".
					if (!String.IsNullOrEmpty(itemData.length)) addDetail(gridDetailTable, AppResourceTexts.lblRouteLaenge, itemData.length + "km");
					if (!String.IsNullOrEmpty(itemData.time)) addDetail(gridDetailTable, AppResourceTexts.lblRouteDauer, itemData.time + "h");
					if (!String.IsNullOrEmpty(itemData.highest)) addDetail(gridDetailTable, AppResourceTexts.lblRouteHoechsterPunkt, itemData.highest + "m");
					if (!String.IsNullOrEmpty(itemData.lowest)) addDetail(gridDetailTable, AppResourceTexts.lblRouteNiedrigsterPunkt, itemData.lowest + "m");
					if (itemData.difficulttypid > 0) addDetail(gridDetailTable, AppResourceTexts.lblRouteSchwierigkeitsgrad, getDifficulty(itemData.difficulttypid));
					if (itemData.asphaltpahts > 0) addDetail(gridDetailTable, AppResourceTexts.lblRouteAsphalt, itemData.asphaltpahts.ToString() + "%");
					if (itemData.garvalpaths > 0) addDetail(gridDetailTable, AppResourceTexts.lblRouteSchotter, itemData.garvalpaths.ToString() + "%");
					if (itemData.wildpaths > 0) addDetail(gridDetailTable, AppResourceTexts.lblRouteWaldWiesenweg, itemData.wildpaths.ToString() + "%");
					// These three flags add a row only when true, so each of their rows shows the
					// yes label.
					if (itemData.beschilderung) addDetail(gridDetailTable, AppResourceTexts.lblRouteBeschildert, (itemData.beschilderung ? AppResourceTexts.lblJa : AppResourceTexts.lblNein));
					if (itemData.familyfriendly) addDetail(gridDetailTable, AppResourceTexts.lblRouteFamilientauglich, (itemData.familyfriendly ? AppResourceTexts.lblJa : AppResourceTexts.lblNein));
					if (itemData.kinderwagentauglich) addDetail(gridDetailTable, AppResourceTexts.lblRouteKinderwagentauglich, (itemData.kinderwagentauglich ? AppResourceTexts.lblJa : AppResourceTexts.lblNein));
					// Header and table are added only if at least one row was added.
					if (gridDetailTable.Children.Count > 0)
					{
						if (hasLine) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						hasLine = true;

						var lblHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
						lblHeader.Text = AppResourceTexts.lblDetails;
						addContainer(ContainerType.Content, lblHeader);
						addContainer(ContainerType.Content, gridDetailTable);
					}

					// The location block opens when a start or destination exists, or when both
					// postal code and town are set.
					if (!String.IsNullOrEmpty(itemData.startort) ||
						!String.IsNullOrEmpty(itemData.destination) ||
						(!String.IsNullOrEmpty(itemData.plz) && !String.IsNullOrEmpty(itemData.ort)))
					{
						if (hasLine) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						hasLine = true;

						// A new grid with the same three-column layout holds the start and
						// destination rows.
						gridDetailTable = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
						gridDetailTable.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
						gridDetailTable.ColumnDefinitions.Add(new ColumnDefinition() { Width = 5 });
						gridDetailTable.ColumnDefinitions.Add(new ColumnDefinition());


						if (!String.IsNullOrEmpty(itemData.startort)) addDetail(gridDetailTable, AppResourceTexts.lblRouteStart, itemData.startort);
						if (!String.IsNullOrEmpty(itemData.destination)) addDetail(gridDetailTable, AppResourceTexts.lblRouteEnde, itemData.destination);

						if (gridDetailTable.Children.Count > 0) addContainer(ContainerType.Content, gridDetailTable);

						// Street and house number go along with postal code and town. If
						// addContactBlock returns null, nothing is added.
						var adrblock = addContactBlock(null, new MasterDetailView.ContactBlockData()
						{
							Plz = itemData.plz,
							Ort = itemData.ort,
							Strasse = itemData.strasse,
							Hausnummer = itemData.hnr,
						});
						if (adrblock != null) addContainer(ContainerType.Content, adrblock);
					}

					// The inline map needs a start name and both coordinates. It centres a pin on
					// the start and also receives the full pin set from getOnMapClickData, which
					// is safe to call here because itemData is already set.
					if (!String.IsNullOrEmpty(itemData.startort) &&
						!Double.IsNaN(itemData.Latitude) &&
						!Double.IsNaN(itemData.Longitude))
					{
						if (hasLine) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						hasLine = true;


						var m = ViewContainer.GetMap(
									new mapViewDataPin() { Latitude = itemData.Latitude, Longitude = itemData.Longitude, PinTitle = itemData.startort, PinFoto = itemData.foto, PinIcon = itemData.MapIcon, PinIconDesc = itemData.MapIconDesc },
									connection.Gnr,
									this,
									getOnMapClickData());
						addContainer(ContainerType.Content, m);
						OnBarButtons(MainPage.BarButtons.ButtonMap, true); //Kartenansicht einblenden
					}
					else if (itemData.polygon != null)
					{
						// With no usable start point but a polygon present, no inline map is
						// shown, yet the map button is still enabled.
						OnBarButtons(MainPage.BarButtons.ButtonMap, true); //Kartenansicht einblenden
					}

					if (itemData.pois != null && itemData.pois.Count > 0)
					{
						if (hasLine) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						hasLine = true;

						//Überschrift:
						var lblHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
						lblHeader.Text = AppResourceTexts.lblPois;
						addContainer(ContainerType.Content, lblHeader);

						// A tap opens that poi as PoiView. Clearing SelectedItem afterwards
						// removes the row's selection.
						var lvPois = new ListViewCustomSeparator();
						lvPois.ItemTapped += (object sender, ItemTappedEventArgs e) =>
						{
							DoSwitchContent(sender, e, Gem2GoHttpConnection.Gem2GoFunktion.PoiView);
							lvPois.SelectedItem = null;
						};

						lvPois.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
						// The template from getListItemTemplate reads itemData.pois to decide
						// whether rows get a distance label.
						lvPois.ItemTemplate = getListItemTemplate();
						lvPois.ItemsSource = itemData.pois;

						addContainer(ContainerType.ListOnDetail, lvPois);
					}

					// Any exception while building the elevation chart is swallowed. The page then
					// keeps the sections already added and simply has no chart.
					try
					{
						if (itemData.Elevations != null && itemData.Elevations.Count > 0)
						{
							double routelength = 0;
							var detailsteps = 1;
							// The route length sums the distances from each kept point to the
							// next kept point. Points failing the NaN filter are skipped before
							// pairing. Distance2Postition's result is
							// multiplied by 1000, so the sum is in metres.
							var validPoints = itemData.polygon.Where(w => (!Double.IsNaN(w.Latitude) && !Double.IsNaN(w.Longitude))).ToList();
							foreach (var position in validPoints)
							{
								// The last point has no successor, so it adds no distance; this
								// check also keeps validPoints[detailsteps] inside the list.
								if (detailsteps < validPoints.Count) //letzter nicht
								{
									var d = gpsTools.Distance2Postition(position.Latitude, position.Longitude,
																		validPoints[detailsteps].Latitude, validPoints[detailsteps].Longitude) * 1000;
									routelength += d;
								}
								detailsteps++;
							}
							var vrt = "m";
							// Lengths above 2000 m switch to km: 2500 m becomes 2.5 km, while 1800
							// m stays in metres.
							if (routelength > 2000)
							{
								routelength = routelength / 1000;
								vrt = "km";
							}

							// Each elevation sample's x value is its index times one hundredth of
							// the route length, rounded to two decimals. For 5.0 km the samples
							// sit at 0, 0.05, 0.1 and so on, so 101 samples span the full length.
							detailsteps = 0;
							foreach (var detail in itemData.Elevations)
							{
								detail.Resolution = Math.Round((routelength / 100) * detailsteps, 2);
								detailsteps++;
							}

							// The y-axis extends 2% beyond the data on each side, truncated to
							// int: samples from 400 to 600 m give an axis from 392 to 612.
							var minElevation = (int)(itemData.Elevations.Min(m => m.Elevation) * 0.98);
							var maxElevation = (int)(itemData.Elevations.Max(m => m.Elevation) * 1.02);

							var chart = new SfChart();
							chart.VerticalOptions = LayoutOptions.FillAndExpand;
							chart.HeightRequest = LayoutSettings.appContainerHeight * 0.4;
							var polygonSeries = new SplineAreaSeries()
							{
								ItemsSource = itemData.Elevations,
								YBindingPath = "Elevation",
								XBindingPath = "Resolution",
								Opacity = 0.5,
								Color = Color.FromHex("3366cc"),
								StrokeColor = Color.FromHex("3366cc"),
							};
							chart.Series.Add(polygonSeries);


							var lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
							var xAxis = new NumericalAxis();
							xAxis.Title.Text = AppResourceTexts.lblRouteLaenge + " (" + vrt + ")";
							xAxis.Title.FontSize = (float)lbl.CustomFontSize;
							chart.PrimaryAxis = xAxis;


							var yAxis = new NumericalAxis() { Minimum = minElevation, Maximum = maxElevation };
							yAxis.Title.Text = AppResourceTexts.lblHoehe + " (m)";
							yAxis.Title.FontSize = (float)lbl.CustomFontSize;
							chart.SecondaryAxis = yAxis;

							// The trackball shows value labels, and both axes show trackball info.
							var trackball = new ChartTrackballBehavior();
							chart.PrimaryAxis.ShowTrackballInfo = true;
							chart.SecondaryAxis.ShowTrackballInfo = true;

							trackball.ShowLabel = true;
							chart.ChartBehaviors.Add(trackball);
							// Only Android gets right padding, 1.25 times the right content
							// spacing; other platforms get none.
							chart.ChartPadding = new Thickness(0, 0, (Device.RuntimePlatform == Device.Android ? LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight) * 1.25 : 0), 0);

							addContainer(ContainerType.Content, chart);
						}
					}
					catch (Exception)
					{

					}

				});
			}
		}

		/// <summary>
		/// Row template for the poi list. The image sits on the left, title and subline in the
		/// middle, and a colour bar bound to Farbe on the right.
		/// </summary>
		protected DataTemplate getListItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grdMain = new Grid();

				grdMain.ColumnDefinitions = new ColumnDefinitionCollection() {
					new ColumnDefinition(){
						Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage)
					},
					new ColumnDefinition(){
						Width = GridLength.Star
					},
					new ColumnDefinition(){
						Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight)
					},
				};

				//image
				var imgLogo = new CircledImage();
				LayoutSettings.setLayoutImage(imgLogo, LayoutSettings.LayoutImage.ListImage);
				// The image URL comes from the item's Image. It sits in an AbsoluteLayout,
				// vertically centred through the proportional Y of 0.5, at its natural size (-1
				// width and height).
				imgLogo.SetBinding(CircledImage.CacheUrlSource, "Image", BindingMode.OneWay, converter: null, stringFormat: null);
				AbsoluteLayout.SetLayoutBounds(imgLogo, new Rectangle(0, .5, -1.0, -1.0));
				AbsoluteLayout.SetLayoutFlags(imgLogo, AbsoluteLayoutFlags.YProportional);
				var ytemplLayout = new AbsoluteLayout();
				ytemplLayout.Children.Add(imgLogo);
				grdMain.Children.Add(ytemplLayout, 0, 0);

				//BoxView
				var boxView = new BoxView() { };
				boxView.SetBinding(BoxView.BackgroundColorProperty, "Farbe");
				boxView.WidthRequest = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight);
				grdMain.Children.Add(boxView, 2, 0);

				var stkList = new StackLayout();
				stkList.VerticalOptions = LayoutOptions.CenterAndExpand;

				//title
				var lblTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
				// Keeps the image alt text in step with the title, which only arrives through
				// binding.
				lblTitle.PropertyChanged += (sender, ev) =>
				{
					if (ev.PropertyName == Label.TextProperty.PropertyName) imgLogo.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text;
				};
				lblTitle.VerticalOptions = LayoutOptions.CenterAndExpand;
				lblTitle.SetBinding(Label.TextProperty, "Title", converter: null, stringFormat: null);
				stkList.Children.Add(lblTitle);

				var grdSub = new Grid();
				grdSub.ColumnDefinitions = new ColumnDefinitionCollection() {
					new ColumnDefinition() { Width = GridLength.Star },
					new ColumnDefinition() { Width = GridLength.Auto },
				};
				grdSub.VerticalOptions = LayoutOptions.CenterAndExpand;
				var stkSubList = new StackLayout();
				stkSubList.Orientation = StackOrientation.Horizontal;

				var lblSubRatings = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
				// The rating value and the yellow star are both visible only when HasRatings is
				// true.
				lblSubRatings.SetBinding(Label.TextProperty, "RatingValue", converter: null, stringFormat: null);
				lblSubRatings.SetBinding(VisualElement.IsVisibleProperty, "HasRatings", converter: null, stringFormat: null);

				var lblSubRatingsStar = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFontAwesomeSolidSubList);
				lblSubRatingsStar.TextColor = Color.FromRgb(255, 195, 0); //Gelb
				lblSubRatingsStar.Text = FontAwesome.FAStar;
				lblSubRatingsStar.SetBinding(VisualElement.IsVisibleProperty, "HasRatings", converter: null, stringFormat: null);

				stkSubList.Children.Add(lblSubRatings);
				stkSubList.Children.Add(lblSubRatingsStar);

				// Checked once per template against the first poi only. If that poi has no
				// distance text, no row gets a distance label.
				if (itemData.pois != null && itemData.pois.Any() && !String.IsNullOrEmpty(itemData.pois[0].Distance))
				{
					var lblSubDistance = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
					lblSubDistance.SetBinding(Label.TextProperty, "Distance", converter: null, stringFormat: null);
					stkSubList.Children.Add(lblSubDistance);
				}
				grdSub.Children.Add(stkSubList, 0, 0);

				var subLabelColor = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
				// Right-aligned opening text coloured by OpenColor. The whole subline grid hides
				// when SubVisible is false.
				subLabelColor.SetBinding(Label.TextColorProperty, "OpenColor", converter: null, stringFormat: null);
				subLabelColor.SetBinding(Label.TextProperty, "Oeffnungstext", converter: null, stringFormat: null);
				subLabelColor.HorizontalTextAlignment = TextAlignment.End;
				grdSub.SetBinding(VisualElement.IsVisibleProperty, "SubVisible", converter: null, stringFormat: null);
				grdSub.Children.Add(subLabelColor, 1, 0);

				stkList.Children.Add(grdSub);

				grdMain.Children.Add(stkList, 1, 0);
				return new ViewCell { View = grdMain };
			});
		}
	}
}
