/*
 * Shows a map that draws pins and routes from a mapViewData set and can search for places to pin,
 * either near the user or by text and filter. The constructor builds an AbsoluteLayout with a GPS
 * status bar stacked above the map, floating action buttons, a map-type menu, and hidden legend
 * and search overlays. LoadDetailData is where pins and routes reach the renderer; it computes
 * centre and zoom and, in search mode, goes through askGpsMessage and askGpsMessageDlgResult to
 * load places around the user or around the pin centroid. The search overlay polls a 0.1-second
 * timer that debounces typing and filter switches before querying "suchekarte", while a looping
 * task T moves the user's own pin every 5 seconds once started. The data field, lFilters and the
 * countdown and flag fields are shared between UI handlers and these background tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using ZXing;
using static gem2go.data.sql.userSetting;
using Xamarin.Forms.Maps;

namespace Gem2Go.views
{
	/// <summary>
	/// Owns one MapViewRender and the controls around it; the search timer ends when the view is
	/// detached or the overlay closes, and the GPS loop ends on back navigation or once the map is
	/// disposed.
	/// </summary>
	public class mapView : ViewContainer
	{
		/// <summary>
		/// Menu entries, scanned in buildSearchOverlay for the ones that become search filters.
		/// </summary>
		List<menuItem> menu = null;
		busyIndicatorView busyLoader = null;
		/// <summary>
		/// When true, the bar gets a search button, the search overlay exists, and LoadDetailData
		/// asks about a nearby search instead of centring directly.
		/// </summary>
		bool useForSearch = false;

		/// <summary>
		/// Static so it outlives one instance: LoadDetailData stores the first pin here, and the
		/// next constructed mapView opens centred on it at a 250 m radius instead of the renderer's
		/// default view.
		/// </summary>
		static public mapViewDataPin startPosition { get; set; } = null;

		/// <summary>
		/// Debounce countdown in 0.1-second ticks of the search timer; 8 means a search about 0.8 s
		/// later, and int.MaxValue parks it while a query runs.
		/// </summary>
		int textChangedTimeout = 0;
		Task taskSearch = null;
		/// <summary>
		/// Current pin and route set; replaced by LoadDetailData and changed in place by the GPS
		/// handlers that move or add the PinMyLocation pin.
		/// </summary>
		mapViewData data;
		/// <summary>
		/// Filter rows of the search overlay; each switch's Tag holds its FilterValue, and handlers
		/// take the first entry with that value.
		/// </summary>
		List<SucheFilterSetting> lFilters = null;

		/// <summary>
		/// Vertical stack with the GPS bar alGPS above the map; removing alGPS lets the map take
		/// the full height.
		/// </summary>
		StackLayout slMapGps = new StackLayout();
		AbsoluteLayout alGPS = new AbsoluteLayout();

        /// <summary>
        /// Horizontal row: the map-type toggle followed by the street, satellite, base map and
        /// legend buttons, which stay hidden until toggled.
        /// </summary>
        StackLayout slMapTypes = null;

		ActionImage actionKartenTyp = null;
		ActionImage actionStreetTyp = null;
		ActionImage actionSatteliteTyp = null;
		ActionImage actionBaseMapTyp = null;
		ActionImage actionLegend = null;

		/// <summary>
		/// Set by LoadDetailData when a loaded pin has a PinIconDesc; the legend button can only
		/// appear while it is true.
		/// </summary>
		bool showLegend = false;

		MapViewRender map = null;
		ActivityIndicator loading = null;
		Entry entrySearch = null;
		/// <summary>
		/// Lets a search fire with fewer than three characters after a filter switch changed; set
		/// by the switch handlers.
		/// </summary>
		bool searchBecauseFilterChange = false; 
		bool SchnitzeljagdStart = false;
		bool Schnitzeljagd = false;
		/// <summary>
		/// Loop condition of task T; set true just before T starts and false on back navigation or
		/// when the map is disposed.
		/// </summary>
		bool RunTask = false;

		ActionImage actionPosition = null;
		/// <summary>
		/// Callback from the last LoadDetailData call; reused by askGpsMessageDlgResult for the
		/// nearby results.
		/// </summary>
		MapViewRender.PinClickCallback pinClick = null;
		/// <summary>
		/// GPS refresh task created unstarted in buildGpsOverlay; a Task starts only once, so its
		/// starters check RunTask or TaskStatus.Created first.
		/// </summary>
		Task T = null;
		AbsoluteLayout alSearchOverlay = null;
		BoxView bvDark = null;
		AbsoluteLayout alLegendOverlay = null;
		Gem2GoHttpConnection connection = null;

		/// <summary>
		/// Builds the whole layout; the order of children in al sets drawing order, so the overlays
		/// and popup added last cover the map and buttons. hasBaseMap enables the base map button
		/// and the "Basemap" setting; the two Schnitzeljagd flags only take effect in
		/// LoadDetailData.
		/// </summary>
		public mapView(Gem2GoHttpConnection connection, busyIndicatorView busyLoader, List<menuItem> menu, bool useForSearch, bool hasWikitude, bool hasBaseMap, bool isSchnitzeljagdMap = false, bool isSchnitzeljagdStart = false)
		{
			this.menu = menu;
			this.busyLoader = busyLoader;
			this.connection = connection;
			this.useForSearch = useForSearch;
			this.SchnitzeljagdStart = isSchnitzeljagdStart;
			this.Schnitzeljagd = isSchnitzeljagdMap;

			// OR-ing 0 leaves only ButtonMapActive outside search mode; toggleSearch later swaps
			// ButtonSearch for ButtonSearchActive.
			OnBarButtons(MainPage.BarButtons.ButtonMapActive | (useForSearch ? MainPage.BarButtons.ButtonSearch : 0));

			if (startPosition != null)
				map = new MapViewRender(hasBaseMap, MapSpan.FromCenterAndRadius(new Position(startPosition.Latitude, startPosition.Longitude), new Distance(250D)));
			else
				map = new MapViewRender(hasBaseMap);

			map.VerticalOptions = LayoutOptions.FillAndExpand;
			map.HorizontalOptions = LayoutOptions.FillAndExpand;
 
			// SizeProportional with bounds (0,0,1,1) gives the stack the full layout size from the
			// top-left corner.
			AbsoluteLayout.SetLayoutBounds(this.slMapGps, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(this.slMapGps, AbsoluteLayoutFlags.SizeProportional);

			// al becomes Content at the end; slMapGps is its first child, so everything added
			// later floats above the map.
			AbsoluteLayout al = new AbsoluteLayout();
			this.slMapGps.Children.Add(this.alGPS);

			AbsoluteLayout.SetLayoutBounds(map, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(map, AbsoluteLayoutFlags.SizeProportional);
			this.slMapGps.Children.Add(map);
			al.Children.Add(this.slMapGps);

			ActionImage imgPosition = null;
			bool hasWikitudeButton = false;
			TapGestureRecognizer eventPosition = new TapGestureRecognizer();

			#region main buttons which showing only if called without search mode
			// The camera-view button takes the hot-button spot when KioskGnr <= 0 and the app runs
			// as TalroNo or IxraLio, or hasWikitude is set on Android or iOS.
			if (App.KioskGnr <= 0 && (App.ApplicationRunAs == App.AppRunAs.TalroNo || App.ApplicationRunAs == App.AppRunAs.IxraLio || (hasWikitude && (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS"))))
			{
				hasWikitudeButton = true;
				imgPosition = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAEye, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
				imgPosition.AltText = AppResourceTexts.sprshowwikitude;

				eventPosition.Tapped += (s, e) => {
					// Switching needs at least one pin; without pins an error dialog reports that
					// there are no entries.
					if (this.data != null && this.data.Pins != null && this.data.Pins.Any())
					{
						// When CheckPermission returns true the switch happens here; otherwise
						// only the delegate can switch, and only when it is called with allowed
						// set.
						if (App.CheckPermission(new App.AppPermission[] { App.AppPermission.Camera, App.AppPermission.Location }, true, delegate (bool allowed) {                        
							if (allowed)
								this.OnSwitchContent(this, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.WikitudeView, MapData = this.data });
						}))
						{
							this.OnSwitchContent(this, new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.WikitudeView, MapData = this.data });
						}
					}
					else
						App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.lblNoEntries, App.MessageBoxButtons.Ok, null);
				};
			}
			// Needs KioskGnr exactly 0, so a negative KioskGnr can get the camera button but not
			// the plain location button.
			if (App.KioskGnr == 0 && !hasWikitudeButton)
			{
				imgPosition = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FALocation, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
				imgPosition.AltText = AppResourceTexts.sprshowmyposition;
				eventPosition.Tapped += (s, e) => {
					GetMyPosition();
				};
			}

			// Both branches share eventPosition, so one recognizer is attached and the button is
			// placed at the HotButton position with proportional position.
			if (imgPosition != null)
			{
				imgPosition.GestureRecognizers.Add(eventPosition);
				AbsoluteLayout.SetLayoutBounds(imgPosition, new Rectangle(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.HotButton), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.HotButton), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				AbsoluteLayout.SetLayoutFlags(imgPosition, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.PositionProportional);
			}

			#endregion

			#region search button overlaying map (only with active search)

			// Search mode gets its own position button, which runs the nearby search instead of
			// only centring on the user.
			if (useForSearch && App.KioskGnr == 0)
			{
				actionPosition = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FALocation, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
				actionPosition.AltText = AppResourceTexts.sprshowmyposition;

				TapGestureRecognizer eventSearchPosition = new TapGestureRecognizer();
				eventSearchPosition.Tapped += new EventHandler((sender, e) => {
					// The stored MapWithGps answer decides: only a stored Ok searches with GPS;
					// None, Cancel or any other value is treated as Cancel, which hides the GPS
					// bar and searches around the pin centroid. Enum.Parse throws if the stored
					// text is not a MessageBoxButtons name.
					App.MessageBoxButtons defBtnState = (App.MessageBoxButtons)Enum.Parse(typeof(App.MessageBoxButtons), SqlDatabase.getSetting<string>(0, SettingType.MapWithGps, App.MessageBoxButtons.None.ToString()));
					App.MessageBoxButtons buttons = defBtnState == App.MessageBoxButtons.Ok ? App.MessageBoxButtons.Ok : App.MessageBoxButtons.Cancel;
					askGpsMessageDlgResult(null, new App.MessageBoxResult { ButtonClicked = buttons });
				});

				actionPosition.GestureRecognizers.Add(eventSearchPosition);

				// With the camera button on the HotButton spot, this button moves to x 0.05 so
				// both show; otherwise it takes that spot and the plain location button is hidden.
				if (hasWikitudeButton)
				{
					AbsoluteLayout.SetLayoutBounds(actionPosition, new Rectangle(0.050, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.HotButton), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
					AbsoluteLayout.SetLayoutFlags(actionPosition, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.PositionProportional);
				}
				else
				{
					if(imgPosition != null)
						imgPosition.IsVisible = false;

					AbsoluteLayout.SetLayoutBounds(actionPosition, new Rectangle(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.HotButton), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.HotButton), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
					AbsoluteLayout.SetLayoutFlags(actionPosition, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.PositionProportional);
				}

				al.Children.Add(actionPosition);
			}

			#endregion
			// Map-type menu: this first button toggles the visibility of the buttons added after
			// it, which start hidden.
			actionKartenTyp = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAMapAlt, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
			actionKartenTyp.AltText = AppResourceTexts.sprshowmaptypes;

			slMapTypes = new StackLayout();
			slMapTypes.Orientation = StackOrientation.Horizontal;
			// Only X is proportional, so y is absolute: 7% of appContainerHeight, below the GPS
			// bar; askGpsMessageDlgResult moves it to y 10 when it removes the bar.
			AbsoluteLayout.SetLayoutBounds(slMapTypes, new Rectangle(0.050, LayoutSettings.appContainerHeight * 0.07, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(slMapTypes, AbsoluteLayoutFlags.XProportional);
 
			slMapTypes.Children.Add(actionKartenTyp);

			actionStreetTyp = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAMapMarkerAlt, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
			actionStreetTyp.AltText = AppResourceTexts.sprmapstandard;
			actionStreetTyp.VerticalOptions = LayoutOptions.CenterAndExpand;
			actionStreetTyp.IsVisible = false;

			TapGestureRecognizer eventStreet = new TapGestureRecognizer();
			eventStreet.Tapped +=  (object sender, EventArgs e) => {
				// Acts only when something would change, so a street map with ShowBaseMap set
				// still counts as a change; it stores the choice in MapLayout and turns the base
				// map off.
				if(map.MapType != MapType.Street || map.ShowBaseMap)
				{
					SqlDatabase.setSetting(0, SettingType.MapLayout,  MapType.Street.ToString());
					map.MapType = MapType.Street;
					map.ShowBaseMap = false;
				}
			};
			actionStreetTyp.GestureRecognizers.Add(eventStreet);
			slMapTypes.Children.Add(actionStreetTyp);

			actionSatteliteTyp = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAAfrika, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
			actionSatteliteTyp.AltText = AppResourceTexts.sprmapsatellit;
			actionSatteliteTyp.VerticalOptions = LayoutOptions.CenterAndExpand;
			actionSatteliteTyp.IsVisible = false;

			TapGestureRecognizer eventSattelite = new TapGestureRecognizer();
			eventSattelite.Tapped +=  (object sender, EventArgs e) => {
				// Same rule as the street button, applied to Satellite.
				if(map.MapType != MapType.Satellite || map.ShowBaseMap)
				{
					SqlDatabase.setSetting(0, SettingType.MapLayout, MapType.Satellite.ToString());
					map.MapType = MapType.Satellite;
					map.ShowBaseMap = false;
				}
			};
			actionSatteliteTyp.GestureRecognizers.Add(eventSattelite);
			slMapTypes.Children.Add(actionSatteliteTyp);

			actionBaseMapTyp = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FARoad, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
			actionBaseMapTyp.AltText = AppResourceTexts.sprmapbase;
			actionBaseMapTyp.VerticalOptions = LayoutOptions.CenterAndExpand;
			actionBaseMapTyp.IsVisible = false;

			TapGestureRecognizer eventBasemap = new TapGestureRecognizer();
			eventBasemap.Tapped +=  (object sender, EventArgs e) => {
				// Stores the literal "Basemap" instead of a MapType name and leaves MapType as it
				// is; the constructor checks for exactly this string before Enum.Parse.
				if(!map.ShowBaseMap)
				{
					SqlDatabase.setSetting(0, SettingType.MapLayout,  "Basemap");
					map.ShowBaseMap = true;
				}
			};
			actionBaseMapTyp.GestureRecognizers.Add(eventBasemap);
			slMapTypes.Children.Add(actionBaseMapTyp);

			actionLegend = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAQuestion, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
			actionLegend.AltText = AppResourceTexts.sprshowmyposition;

			TapGestureRecognizer eventLegend = new TapGestureRecognizer();
			eventLegend.Tapped +=  (object sender, EventArgs e) => {
				// The legend is built lazily on first opening; OnBackButtonPressed and
				// LoadDetailData clear its children, so the next opening rebuilds it from the
				// current pins.
				Device.BeginInvokeOnMainThread(() => {
					alLegendOverlay.IsVisible = !alLegendOverlay.IsVisible;
					if(alLegendOverlay.IsVisible && alLegendOverlay.Children.Count == 0)
						buildLegendOverlay();
				});
			};
			actionLegend.GestureRecognizers.Add(eventLegend);

			actionLegend.VerticalOptions = LayoutOptions.CenterAndExpand;
			actionLegend.IsVisible = false;
			slMapTypes.Children.Add(actionLegend);

			TapGestureRecognizer eventKartenTyp = new TapGestureRecognizer();
			eventKartenTyp.Tapped +=  (object sender, EventArgs e) => {
				// Each tap flips the street and satellite buttons, the base map button only when
				// map.HasBaseMap, and the legend button only while showLegend is set; the alt text
				// uses the street button as the sign that the menu is open.
				actionStreetTyp.IsVisible = !actionStreetTyp.IsVisible;
				actionSatteliteTyp.IsVisible = !actionSatteliteTyp.IsVisible;
				if(map.HasBaseMap)
					actionBaseMapTyp.IsVisible = !actionBaseMapTyp.IsVisible;
				actionLegend.IsVisible = showLegend && !actionLegend.IsVisible;
				actionKartenTyp.AltText = (actionStreetTyp.IsVisible ? AppResourceTexts.sprclosemaptypes : AppResourceTexts.sprshowmaptypes);
			};
			actionKartenTyp.GestureRecognizers.Add(eventKartenTyp);

			// Restores the last map type, Street when none is stored.
			string setMapTypeText = SqlDatabase.getSetting<string>(0, SettingType.MapLayout, MapType.Street.ToString());
			// The first else binds to the inner if, so a stored "Basemap" without base-map support
			// falls back to Street. Any other stored value must be a MapType name, or Enum.Parse
			// throws.
			if(setMapTypeText == "Basemap")
				if(hasBaseMap)
					map.ShowBaseMap = true;
				else
					map.MapType = MapType.Street;
			else
				map.MapType = (MapType)Enum.Parse(typeof(MapType), setMapTypeText);
			
			al.Children.Add(slMapTypes );

			#region search and legend overlays
			// Added after slMapTypes so it draws above it; both overlays come later and cover all
			// buttons while visible.
			if(imgPosition != null)
				al.Children.Add(imgPosition);
			alLegendOverlay = new AbsoluteLayout { IsVisible = false };

			AbsoluteLayout.SetLayoutBounds(alLegendOverlay, new Rectangle(0,0,1,1));
			AbsoluteLayout.SetLayoutFlags(alLegendOverlay, AbsoluteLayoutFlags.SizeProportional);
			al.Children.Add(alLegendOverlay);

			// Only search mode has a search overlay; toggleSearch uses alSearchOverlay without a
			// null check, so it is meant for search mode only.
			if(useForSearch)
			{
				alSearchOverlay = new AbsoluteLayout { IsVisible = false };

				AbsoluteLayout.SetLayoutBounds(alSearchOverlay, new Rectangle(0,0,1,1));
				AbsoluteLayout.SetLayoutFlags(alSearchOverlay, AbsoluteLayoutFlags.SizeProportional);
				al.Children.Add(alSearchOverlay);
			}
			#endregion

			// In kiosk mode alGPS stays in the layout but empty, and no GPS task is created, so T
			// stays null.
			if(App.KioskGnr == 0)
				buildGpsOverlay();
			
			// With the camera button, the note popup appears on first run; the flag is stored
			// before showing it, so it is not shown again while the setting stays true.
			if(hasWikitudeButton && !SqlDatabase.getSetting<bool>(0, SettingType.AfterAppInstall, false))
			{
				SqlDatabase.setSetting<bool>(0, SettingType.AfterAppInstall, true);
				al.Children.Add(CreatePopupPanel(AppResourceTexts.dlgTitleNote, AppResourceTexts.lblAugmentedReality, AppResourceTexts.lblAugmentedRealityText, ViewContainer.PopUpType.AugmentedReality)); 
			}
			Content = al;
		}

		/// <summary>
		/// Centres on a fresh GPS fix for the plain location button: the fix is read on a
		/// background task, the pin is moved or added on the main thread, and LoadDetailData
		/// redraws and recentres without the nearby prompt.
		/// </summary>
		private void GetMyPosition()
		{
			// The indicator turns on before the task starts; the outer catch turns it off if
			// creating or starting the task throws.
			this.busyLoader.setLoading(true);
			try
			{
				new Task(() => {
					try
					{
						App.GpsLocation loc = null;
						if (App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, true))
						{
							loc = App.GetGpsLocation(false);
							if(loc == null)
							{
								Device.BeginInvokeOnMainThread(() => { App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgGpsError, App.MessageBoxButtons.Ok, null); });
							}
						}
						// Runs even without permission or fix; loc is then null and nothing
						// changes.
						Device.BeginInvokeOnMainThread(() => {
							if(loc != null)
							{	
								// Reuses an existing PinMyLocation pin, so repeated taps move one
								// pin instead of adding more.
								var d = data != null ? data.Pins.Where(x => x.TypeOfPin == mapViewDataPin.PinType.PinMyLocation).FirstOrDefault() : null;
								if(d != null)
								{
									d.Latitude = loc.lat;
									d.Longitude = loc.lng;
								}
								else
								{
									d = new mapViewDataPin() { Latitude = loc.lat, Longitude = loc.lng, PinTitle = AppResourceTexts.lblMyPosition, TypeOfPin = mapViewDataPin.PinType.PinMyLocation };
									if(data == null)
										data = new mapViewData();
									data.Pins.Add(d);
								}
								// Passing null keeps the renderer's existing PinClick, since
								// LoadDetailData only replaces it when non-null; false skips the
								// nearby prompt.
								LoadDetailData(data, null, false);
							}
						});
					}
					catch(Exception)
					{
						App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgGpsError, App.MessageBoxButtons.Ok, null);
					}
					finally
					{
						this.busyLoader.setLoading(false);
					}
				}).Start();
			}
			catch(Exception)
			{
				this.busyLoader.setLoading(false);
			}
		}

		/// <summary>
		/// Runs the nearby search for answer mbr on a background task. Ok tries a GPS fix and
		/// stores the outcome in MapWithGps; any other answer is stored and removes the GPS bar.
		/// Without a fix, the centroid saved by askGpsMessage is used. Places with a distance below
		/// 15 from the chosen point, nearest first and at most 50, become pins.
		/// </summary>
		private void askGpsMessageDlgResult(object s, App.MessageBoxResult mbr)
        {
			busyLoader.setLoading(true);
			new Task(() => {
				try
				{
					App.GpsLocation myLocation = null;
					bool usedPinPos = false;
					if (mbr.ButtonClicked == App.MessageBoxButtons.Ok)
					{
						try
						{
							if (App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, true))
							{
								myLocation = App.GetGpsLocation(false);
								if (myLocation == null)
								{
									// A failed fix stores Cancel, so later calls skip GPS without
									// asking, and the location icon returns.
									SqlDatabase.setSetting(0, SettingType.MapWithGps, App.MessageBoxButtons.Cancel.ToString());
									Device.BeginInvokeOnMainThread(() => {
										actionPosition.FAText = FontAwesome.FALocation;
										actionPosition.AltText = AppResourceTexts.sprshowmyposition;
										App.SendPopupMessage();
									});
								}
								else
								{
                                    SqlDatabase.setSetting(0, SettingType.MapWithGps, App.MessageBoxButtons.Ok.ToString());
                                    Device.BeginInvokeOnMainThread(() => {
                                        if (actionPosition != null)
                                        {
											// After a fix the button becomes a home icon, with alt
											// text naming MobileName when it is configured.
											actionPosition.FAText = FontAwesome.FAHome;
											if (MainPage.instanceConfig != null && !String.IsNullOrEmpty(MainPage.instanceConfig.MobileName))
												actionPosition.AltText = String.Format(AppResourceTexts.sprcentermapto, MainPage.instanceConfig.MobileName);
											else
                                            	actionPosition.AltText = AppResourceTexts.sprcentermap;
										}
									});
								}
							}
							else
							{
                                // Without permission the stored answer stays Ok and the icon
                                // switches as after a fix, while myLocation stays null, so the
                                // centroid fallback below applies.
                                SqlDatabase.setSetting(0, SettingType.MapWithGps, App.MessageBoxButtons.Ok.ToString());
                                Device.BeginInvokeOnMainThread(() => {
                                    if (actionPosition != null)
                                    {
                                        actionPosition.FAText = FontAwesome.FAHome;
                                        if (MainPage.instanceConfig != null && !String.IsNullOrEmpty(MainPage.instanceConfig.MobileName))
                                            actionPosition.AltText = String.Format(AppResourceTexts.sprcentermapto, MainPage.instanceConfig.MobileName);
                                        else
                                            actionPosition.AltText = AppResourceTexts.sprcentermap;
                                    }
								});
							}
						}
						catch (Exception ex)
						{ 
						}
					}
					else
					{
                        // Any non-Ok answer is stored as it is; the map-type row moves up to y 10,
                        // into the space of the removed GPS bar.
                        SqlDatabase.setSetting(0, SettingType.MapWithGps, mbr.ButtonClicked.ToString());
                        Device.BeginInvokeOnMainThread(() => {
                            AbsoluteLayout.SetLayoutBounds(slMapTypes, new Rectangle(0.050, 10, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                            slMapGps.Children.Remove(alGPS);
                            if (actionPosition != null)
                            {
                                actionPosition.FAText = FontAwesome.FALocation;
                                actionPosition.AltText = AppResourceTexts.sprshowmyposition;
                            }
                        });
					}
					// An empty pin list gives a NaN centroid (0/0 in LoadDetailData), so there is
					// neither fallback nor search. usedPinPos marks that the point is not the
					// user, so no PinMyLocation pin is added.
					if (myLocation == null && !Double.IsNaN(askGpsMessageDlgLatCnt) && !Double.IsNaN(askGpsMessageDlgLngCnt))
					{
						usedPinPos = true;
						myLocation = new App.GpsLocation { lat = askGpsMessageDlgLatCnt, lng = askGpsMessageDlgLngCnt };
					}
					if (myLocation != null)
					{
						List<jsonSuche> dataItems = null;
						// The whole list is fetched with no parameters and filtered locally;
						// Result blocks this background task until it arrives.
						dataItems = connection.getDataList<jsonSuche>("suchekarte", null).Result;

						if (dataItems != null)
						{

							mapViewData data = new mapViewData();
							data.Pins = new List<mapViewDataPin>();
							if(!usedPinPos)
							{
								mapViewDataPin mvdp = new mapViewDataPin();
								mvdp.TypeOfPin = mapViewDataPin.PinType.PinMyLocation;
								mvdp.PinTitle = AppResourceTexts.lblMyPosition;
								mvdp.Latitude = myLocation.lat;
								mvdp.Longitude = myLocation.lng;
								data.Pins.Add(mvdp);
							}

							// Example: items at distances 3, 20 and 7 give pins for 3 then 7, and
							// 20 is dropped; the distance is computed once for the filter and
							// again for the sort.
							foreach (jsonSuche item in dataItems.Where(x => gpsTools.Distance2Postition(myLocation.lat, myLocation.lng, x.lat, x.lng) < 15)
							.OrderBy(x => gpsTools.Distance2Postition(myLocation.lat, myLocation.lng, x.lat, x.lng)).Take(50))
							{
								sucheItem loaded = new sucheItem();
								loaded.loadFromJson(connection.Gnr, true, item);

								mapViewDataPin mvdp = new mapViewDataPin();								
								mvdp.PinTitle = loaded.Bez;
								mvdp.Latitude = loaded.Latitude;
								mvdp.Longitude = loaded.Longitude;
								mvdp.PinDescription = loaded.Text;
								mvdp.PinFoto = loaded.Foto;
								mvdp.PinIcon = loaded.MapIcon;
								mvdp.PinIconDesc = loaded.MapIconDesc;
								mvdp.ClickInfo = loaded.Title;
								mvdp.ClickActionData = new LoadContentByUrlEventArgs() { Url = loaded.Link };
								data.Pins.Add(mvdp);
							}
							// false keeps LoadDetailData from calling askGpsMessage again, which
							// would repeat this search; pinClick keeps the callback from the
							// original load.
							LoadDetailData(data, pinClick, false);
						}
					}
				}
				catch (Exception ex)
				{
				}
				finally
				{
					busyLoader.setLoading(false);
				}
			}).Start();
		}

        /// <summary>
        /// Centroid of the last LoadDetailData call, kept for the dialog callback; NaN when that
        /// data had no points.
        /// </summary>
        double askGpsMessageDlgLatCnt = 0D, askGpsMessageDlgLngCnt = 0D;
        /// <summary>
        /// Chooses the answer for the nearby search: kiosk mode uses Cancel, a stored answer is
        /// reused, and only when None is stored does the dialog ask.
        /// </summary>
        private void askGpsMessage(double latCnt, double lngCnt)
        {
			askGpsMessageDlgLatCnt = latCnt;
			askGpsMessageDlgLngCnt = lngCnt;
			if (App.KioskGnr == 0)
			{
				App.MessageBoxButtons defBtnState = (App.MessageBoxButtons)Enum.Parse(typeof(App.MessageBoxButtons), SqlDatabase.getSetting<string>(0, SettingType.MapWithGps, App.MessageBoxButtons.None.ToString()));
				if (defBtnState == App.MessageBoxButtons.None)
				{
                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleGps, AppResourceTexts.dlgTextShowUmkreis, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok, (object s, App.MessageBoxResult mbr) => {
                        // Stored before running, so later calls reuse this answer without the
                        // dialog.
                        SqlDatabase.setSetting(0, SettingType.MapWithGps, mbr.ButtonClicked.ToString());
                        askGpsMessageDlgResult(s, mbr);
					});
				}
				else
				{
					App.MessageBoxResult msgResult = new App.MessageBoxResult { ButtonClicked = defBtnState };
					askGpsMessageDlgResult(null, msgResult);
				}
			}
			else
			{
				App.MessageBoxResult mbr = new App.MessageBoxResult { ButtonClicked = App.MessageBoxButtons.Cancel };
				askGpsMessageDlgResult(this, mbr);
			}
        }

		#region gps overlay
		/// <summary>
		/// Fills the GPS bar with a position label and a GPS label coloured by accuracy, and
		/// prepares task T, unstarted, which moves the user's pin every 5 seconds while RunTask
		/// holds. A tap on the bar starts T once and centres on the user's pin.
		/// </summary>
		private void buildGpsOverlay()
		{
			alGPS.BackgroundColor = Color.White;
			TextLabel lblMyPosition = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
			lblMyPosition.Text = AppResourceTexts.lblMyPosition;
			lblMyPosition.AltText = lblMyPosition.Text;
			TextLabel lblGpsSignal = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
			lblGpsSignal.HorizontalOptions = LayoutOptions.CenterAndExpand;
			lblGpsSignal.VerticalOptions = LayoutOptions.CenterAndExpand;

			lblMyPosition.HorizontalOptions = LayoutOptions.CenterAndExpand;
			lblMyPosition.VerticalOptions = LayoutOptions.CenterAndExpand;

			lblGpsSignal.Text = AppResourceTexts.lblGps;
			lblGpsSignal.AltText = lblGpsSignal.Text;
			// Two equal star-sized columns: position label left, signal label right.
			Grid grid = new Grid { ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition(), new ColumnDefinition() } };
			AbsoluteLayout.SetLayoutBounds(grid, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(grid, AbsoluteLayoutFlags.SizeProportional);
			alGPS.Children.Add(grid);
			grid.Children.Add(lblMyPosition, 0, 0);
			grid.Children.Add(lblGpsSignal, 1, 0);

			T = new Task(async () =>
            {
                if (App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location}, true))
                {
                    // Limits the no-fix popup to once per run of the loop.
                    bool isShowingMessage = false;
                    while (RunTask)
                    {
                        // Each pass reads a fix here and hands the result to the main thread,
                        // since the labels and data are UI state.
                        App.GpsLocation pos = App.GetGpsLocation(true);
                        if (pos != null)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                // None and unknown values give gray, Poor red, Average orange
                                // (FFA500), Good green; alt text matches each colour.
                                switch (pos.accuracy)
                                {
                                    case App.GpsAccurracy.None:
                                        lblGpsSignal.TextColor = Color.Gray;
                                        lblGpsSignal.AltText = AppResourceTexts.sprnogps;
                                        break;
                                    case App.GpsAccurracy.Poor:
                                        lblGpsSignal.TextColor = Color.Red;
                                        lblGpsSignal.AltText = AppResourceTexts.sprweekgps;
                                        break;
                                    case App.GpsAccurracy.Average:
                                        lblGpsSignal.TextColor = Color.FromHex("FFA500");
                                        lblGpsSignal.AltText = AppResourceTexts.sprmediumgps;
                                        break;
                                    case App.GpsAccurracy.Good:
                                        lblGpsSignal.TextColor = Color.Green;
                                        lblGpsSignal.AltText = AppResourceTexts.sprgoodgps;
                                        break;
                                    default:
                                        lblGpsSignal.TextColor = Color.Gray;
                                        lblGpsSignal.AltText = AppResourceTexts.sprnogps;
                                        break;
                                }
                                // An existing pin is moved and the list reassigned to map.pinData
                                // so the renderer redraws; a newly created pin only joins
                                // data.Pins.
                                var d = data != null ? data.Pins.Where(x => x.TypeOfPin == mapViewDataPin.PinType.PinMyLocation).FirstOrDefault() : null;
                                if (d != null)
                                {
                                    d.Latitude = pos.lat;
                                    d.Longitude = pos.lng;
									map.pinData = data.Pins;
                                }
                                else
                                {
                                    d = new mapViewDataPin() { Latitude = pos.lat, Longitude = pos.lng, PinTitle = AppResourceTexts.lblMyPosition, TypeOfPin = mapViewDataPin.PinType.PinMyLocation };
                                    if (data == null)
                                        data = new mapViewData();
                                    data.Pins.Add(d);
                                }								
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lblGpsSignal.TextColor = Color.Gray;
                                lblGpsSignal.AltText = AppResourceTexts.sprnogps;
                                // When GetGpsLocation(true) gave nothing, a second read with false
                                // is tried on the main thread before the popup.
                                pos = App.GetGpsLocation(false);
                                if (pos != null)
                                {
                                    var d = data != null ? data.Pins.Where(x => x.TypeOfPin == mapViewDataPin.PinType.PinMyLocation).FirstOrDefault() : null;
                                    if (d != null)
                                    {
                                        d.Latitude = pos.lat;
                                        d.Longitude = pos.lng;
                                        map.pinData = data.Pins;
                                    }
                                    else
                                    {
                                        d = new mapViewDataPin() { Latitude = pos.lat, Longitude = pos.lng, PinTitle = AppResourceTexts.lblMyPosition, TypeOfPin = mapViewDataPin.PinType.PinMyLocation };
                                        if (data == null)
                                            data = new mapViewData();
                                        data.Pins.Add(d);
                                    }
                                }
                                else
                                {
                                    if (!isShowingMessage)
                                    {
                                        isShowingMessage = true;
                                        App.SendPopupMessage();
                                    }
                                }
                            });
                        }

                        // Besides back navigation, this is the loop's only exit: once the renderer
                        // reports disposal, the loop ends after this pass.
                        if (this != null && map != null && map.IsDisposed)
                        {
                            RunTask = false;
                        }

                        // Sets the 5-second refresh period between passes.
                        await Task.Delay(TimeSpan.FromSeconds(5));
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.SendPopupMessage();
                    });
                }
            });

			TapGestureRecognizer tapEvent = new TapGestureRecognizer();
			tapEvent.Tapped += new EventHandler((s, e) => {
				Device.BeginInvokeOnMainThread(() => {
                    // Permission is checked on each tap; T starts only while RunTask is false, and
                    // the map centres on the pin even when the loop was already running.
                    if (App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, true))
                    {
                        if (!RunTask)
                        {
                            RunTask = true;
                            T.Start();
                        }
                        moveToMyPosition();
                    }
                    else
                    {
                        App.SendPopupMessage();
                    }
                    
				});
			});
			alGPS.GestureRecognizers.Add(tapEvent);
		}
        #endregion

        /// <summary>
        /// Lists the Gem2GoFunktion values whose menu entries become search filters; every other
        /// value returns false.
        /// </summary>
        private bool useKachelAsPinFilter(Gem2GoHttpConnection.Gem2GoFunktion funk, bool forUmkreisSuche = false)
        {
            switch(funk)
            {
                case Gem2GoHttpConnection.Gem2GoFunktion.Gastgeberverzeichnis:
			    case Gem2GoHttpConnection.Gem2GoFunktion.Veranstaltungen:
			    case Gem2GoHttpConnection.Gem2GoFunktion.SchnitzelJagd:
			    case Gem2GoHttpConnection.Gem2GoFunktion.Einkaufen:
			    case Gem2GoHttpConnection.Gem2GoFunktion.Events:
			    case Gem2GoHttpConnection.Gem2GoFunktion.Verkehrsknotenpunkte:
			    case Gem2GoHttpConnection.Gem2GoFunktion.Essen:
			    case Gem2GoHttpConnection.Gem2GoFunktion.Gesundheit:
			    case Gem2GoHttpConnection.Gem2GoFunktion.Highlights:
			    case Gem2GoHttpConnection.Gem2GoFunktion.Wissenswertes:
			    case Gem2GoHttpConnection.Gem2GoFunktion.KachelOnly:
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Centres at a 1000 m radius on the first PinMyLocation pin when it has coordinates; with
		/// no such pin nothing happens, and exceptions, such as data being null before any load,
		/// are swallowed.
		/// </summary>
		private void moveToMyPosition()
		{
			try
			{
				var pos = data.Pins.Where(x => x.TypeOfPin == mapViewDataPin.PinType.PinMyLocation).FirstOrDefault();
				if(pos != null && !Double.IsNaN(pos.Latitude) && !Double.IsNaN(pos.Longitude))
					map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(pos.Latitude, pos.Longitude), new Distance(1000)));
			}
			catch(Exception ex)
			{}
		}

		#region search overlay
		/// <summary>
		/// Builds the search overlay once, as toggleSearch calls it only while the overlay is
		/// empty: a 0.9-opacity white cover, then a grid with search bar, loading indicator,
		/// scrolling filter switches and back bar. It also creates lFilters, which the search timer
		/// reads for kachelids.
		/// </summary>
		private void buildSearchOverlay()
        {
            bvDark = new BoxView();
            bvDark.BackgroundColor = Color.White;
            bvDark.Opacity = 0.9;
            AbsoluteLayout.SetLayoutBounds(bvDark, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bvDark, AbsoluteLayoutFlags.SizeProportional);
            alSearchOverlay.Children.Add(bvDark);

            Grid grid = new Grid
            { RowDefinitions = new RowDefinitionCollection{ new RowDefinition {Height = GridLength.Auto}, new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition(), new RowDefinition {Height = GridLength.Auto} },
              RowSpacing = 0, ColumnSpacing = 0 };

			// Width proportional; height -1 is AbsoluteLayout.AutoSize, so the grid takes its
			// content height.
			AbsoluteLayout.SetLayoutBounds(grid, new Rectangle(0, 0, 1, -1));
			AbsoluteLayout.SetLayoutFlags(grid, AbsoluteLayoutFlags.WidthProportional);

			grid.Children.Add(getSearchBar(), 0, 0);

            loading = new ActivityIndicator();
            // OnPlatform takes iOS, Android, WinPhone in order: 30x30 absolute on iOS and Android;
            // on WinPhone 1 with SizeProportional fills the area.
            loading.IsVisible = false;AbsoluteLayout.SetLayoutBounds(loading, new Rectangle(0.5, 0.5, Device.OnPlatform(30, 30, 1), Device.OnPlatform(30, 30, 1)));
            Device.OnPlatform(WinPhone: () => AbsoluteLayout.SetLayoutFlags(loading, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.SizeProportional),
                Default: () => AbsoluteLayout.SetLayoutFlags(loading, AbsoluteLayoutFlags.PositionProportional));
            loading.IsRunning = false;
            grid.Children.Add(loading, 0, 1);

			lFilters = new List<SucheFilterSetting>();

			// At most 25 menu entries qualify; the root filter is added only when at least one
			// does.
			List<menuItem> kachelList = this.menu.Where(w => useKachelAsPinFilter(w.KachelFunktion)).Take(25).ToList();
			if(kachelList != null && kachelList.Any())
            {
				// int.MinValue as FilterId marks the root "alle" filter; the search leaves it out
				// of kachelids.
				lFilters.Add(new SucheFilterSetting { FilterName = AppResourceTexts.lblAlleAuswaehlen, FilterId = int.MinValue, FilterAktiv = false, FilterValue = "alle" });
				foreach(menuItem item in kachelList)
                {
					// Veranstaltungen and Events entries give three filters with FilterValue
					// "<KachelId>-<FilterType number>", so KachelId 12 gives "12-" plus the
					// integer of Today, _2Days or Wochenende; isVAFilter marks them for the switch
					// handler's rule.
					if(item.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Veranstaltungen || item.KachelFunktion == Gem2GoHttpConnection.Gem2GoFunktion.Events)
                    {
                        //Heute Termine in Kachel Text ID, 2 Tage Termine in Kachel Text ID, Wochenende Termine in Kachel Text ID
                        lFilters.Add(new SucheFilterSetting { FilterName = item.Text + " (" + AppResourceTexts.lblHeute + ")", FilterAktiv = false, FilterId = item.KachelId, FilterValue = item.KachelId + "-" + (int)TerminFilter.FilterType.Today, isVAFilter = true });
                        lFilters.Add(new SucheFilterSetting { FilterName = item.Text + " (" + AppResourceTexts.lbl2Tage + ")", FilterAktiv = false, FilterId = item.KachelId, FilterValue = item.KachelId + "-" + (int)TerminFilter.FilterType._2Days, isVAFilter = true });
                        lFilters.Add(new SucheFilterSetting { FilterName = item.Text + " (" + AppResourceTexts.lblWochenende + ")", FilterAktiv = false, FilterId = item.KachelId, FilterValue = item.KachelId + "-" + (int)TerminFilter.FilterType.Wochenende, isVAFilter = true });
                    }
                    else
                    {
                        lFilters.Add(new SucheFilterSetting { FilterName = item.Text, FilterAktiv = false, FilterId = item.KachelId, FilterValue = item.KachelId.ToString() });
                    }
                }
			}

            ScrollView view = new ScrollView { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, IsClippedToBounds = false };
            Grid gridFilterRows = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0),
			    ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition(), new ColumnDefinition { Width = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) } } };

			// p counts rows so a 1-unit separator row follows every filter row but the last; three
			// filters give five rows.
			int p = 1, c = lFilters.Count;
			foreach(SucheFilterSetting filter in lFilters)
            {
				gridFilterRows.RowDefinitions.Add(new RowDefinition { Height = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem)});
				StackLayout sl = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
				TextLabel lblFilterName = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
				lblFilterName.Text = filter.FilterName;
				sl.Children.Add(lblFilterName);

				gridFilterRows.Children.Add(sl, 0, gridFilterRows.RowDefinitions.Count - 1);
                
				PushSwitch swtch = new PushSwitch(filter.FilterName + " Suchfilter");
				swtch.Tag = filter.FilterValue;
				swtch.IsSwitchOn = (filter.FilterAktiv ? itemBase.SwitchStatus.On : itemBase.SwitchStatus.Off);
				swtch.OnSwitchStatusChanged += delegate (object s, PushSwitchSwitchedEventArgs e) {
					// Finds the toggled filter by the switch's Tag and stores its new state.
					var fs = lFilters.Where(x => x.FilterValue == ((string)swtch.Tag)).FirstOrDefault();
					fs.FilterAktiv = e.NewState;
                    //Sonderregeln fürs Veranstaltungsfilter
                    if(fs.isVAFilter || fs.FilterId == int.MinValue)
                    {
                        // Toggling a VA filter turns every other VA filter off, so at most one
                        // stays on. Toggling the root sets every non-VA filter to the root's state
                        // and only the first VA filter, the rest off; turning on "alle" with [A, B
                        // Heute, B 2 Tage, B Wochenende] turns on A and B Heute.
                        bool isRootSelected = fs.FilterId == int.MinValue;
						List<SucheFilterSetting> suchFilterSetting = lFilters.Where(w => (w.isVAFilter || fs.FilterId == int.MinValue) && !w.FilterValue.Equals(swtch.Tag)).ToList();
						var views = gridFilterRows.Children.Where((Xamarin.Forms.View w) => w.GetType() == typeof(PushSwitch));
                        if (suchFilterSetting != null && views != null && suchFilterSetting.Any() && views.Any())
                        {
                            bool isFirstSwitchOn = false;
                            foreach(var sf in suchFilterSetting)
                            {
                                sf.FilterAktiv = isRootSelected && ((sf.isVAFilter && !isFirstSwitchOn) || !sf.isVAFilter) ? fs.FilterAktiv : false;
                                if (!isFirstSwitchOn && fs.FilterAktiv)
                                    isFirstSwitchOn = sf.isVAFilter;
							}
                            // Copies the new states onto the switches whose Tag matches a changed
                            // filter; the toggled switch is not among them.
                            var switches = views.Select(sel => ((PushSwitch)sel)).ToList();
                            if(switches != null && switches.Any(a => suchFilterSetting.Any(sel => sel.FilterValue.Equals(a.Tag.ToString()))))
                            {
                                foreach(var pushSwitch in switches.Where(a => suchFilterSetting.Any(sel => sel.FilterValue.Equals(a.Tag.ToString()))))
                                {
                                    pushSwitch.IsSwitchOn = suchFilterSetting.Where(f => f.FilterValue.Equals(pushSwitch.Tag.ToString())).FirstOrDefault().FilterAktiv ? itemBase.SwitchStatus.On : itemBase.SwitchStatus.Off;
                                }
                            }
                        }
                    }
					// Every switch change sets a search 0.8 s later, whatever the text length.
					searchBecauseFilterChange = true;
                    textChangedTimeout = 8;
				};
				gridFilterRows.Children.Add(swtch, 1, gridFilterRows.RowDefinitions.Count - 1);

				if(p < c)
                {
					gridFilterRows.RowDefinitions.Add(new RowDefinition() { Height = 1 });
					var hSepLine = new BoxView();
					hSepLine.HeightRequest = 1;
					hSepLine.VerticalOptions = LayoutOptions.Center;
					hSepLine.BackgroundColor = Color.Black;
					gridFilterRows.Children.Add(hSepLine, 0, gridFilterRows.RowDefinitions.Count - 1);
					Grid.SetColumnSpan(hSepLine, 2);
				}

				p++;
			}

            view.Content = gridFilterRows;

            grid.Children.Add(view, 0, 2);

			grid.Children.Add(getBackBar(), 0, 3);

            alSearchOverlay.Children.Add(grid);
        }

		/// <summary>
		/// Lists each distinct icon and description pair among map.pinData with a non-empty
		/// description, sorted by description, as a text-and-image row at two thirds of list item
		/// height. The same description with different icons gives separate rows.
		/// </summary>
		private void buildLegendOverlay()
		{
			BoxView bvDark = new BoxView();
			bvDark.BackgroundColor = Color.White;
			bvDark.Opacity = 0.9;
			AbsoluteLayout.SetLayoutBounds(bvDark, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(bvDark, AbsoluteLayoutFlags.SizeProportional);
			alLegendOverlay.Children.Add(bvDark);

			Grid grid = new Grid
			{ RowDefinitions = new RowDefinitionCollection{ new RowDefinition(), new RowDefinition {Height = GridLength.Auto} },
				RowSpacing = 0, ColumnSpacing = 0 };

			AbsoluteLayout.SetLayoutBounds(grid, new Rectangle(0, 0, 1, -1));
			AbsoluteLayout.SetLayoutFlags(grid, AbsoluteLayoutFlags.WidthProportional);

			ScrollView view = new ScrollView { Orientation = ScrollOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, IsClippedToBounds = false };
			Grid gridFilterRows = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0),
				ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition(), new ColumnDefinition { Width = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) }}};

			view.Content = gridFilterRows;
			grid.Children.Add(view, 0, 0);

			grid.Children.Add(getBackBar(), 0, 1);

			if(map.pinData != null)
			{
				var mapLegends = map.pinData.GroupBy(x => new { x.PinIcon, x.PinIconDesc }).Where(w => !String.IsNullOrEmpty(w.Key.PinIconDesc)).OrderBy(o => o.Key.PinIconDesc);

				if(mapLegends != null)
				{
					// Count enumerates the grouped query once more; c places separators as in the
					// search overlay.
					int p = 1, c = mapLegends.Count();
					foreach(var legend in mapLegends)
					{
						gridFilterRows.RowDefinitions.Add(new RowDefinition { Height = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem)/1.5});

						StackLayout sl = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
						TextLabel lblName = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
						lblName.Text = legend.Key.PinIconDesc;
						sl.Children.Add(lblName);

						gridFilterRows.Children.Add(sl, 0, gridFilterRows.RowDefinitions.Count - 1);

						CachedImage ci = new CachedImage(false, true);
						ci.UrlSource = legend.Key.PinIcon;

						gridFilterRows.Children.Add(ci, 1, gridFilterRows.RowDefinitions.Count - 1);

						if(p < c)
						{
							gridFilterRows.RowDefinitions.Add(new RowDefinition() { Height = 1 });
							var hSepLine = new BoxView();
							hSepLine.HeightRequest = 1;
							hSepLine.VerticalOptions = LayoutOptions.Center;
							hSepLine.BackgroundColor = Color.Black;
							gridFilterRows.Children.Add(hSepLine, 0, gridFilterRows.RowDefinitions.Count - 1);
							Grid.SetColumnSpan(hSepLine, 2);
						}
						p++;
					}
				}
			}

			alLegendOverlay.Children.Add(grid);
		}

		/// <summary>
		/// Bottom bar with a line and a half-width button that runs OnBackButtonPressed, so it
		/// closes whichever overlay is open, like the device back button.
		/// </summary>
		private StackLayout getBackBar()
		{
			StackLayout slBigBox = new StackLayout
			{
				Padding = new Thickness(0, 5, 0, 5),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			StackLayout actionRow = new StackLayout { Spacing = 0, HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.SearchStack), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
			TerminFilter.FilterButton backButton = new TerminFilter.FilterButton(AppResourceTexts.lblZurueckZurKarte, 0) { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = LayoutSettings.appContainerWidth / 2 };
			backButton.Clicked += delegate {
				OnBackButtonPressed();
			};
			actionRow.Children.Add(backButton);

			slBigBox.Children.Add(LayoutSettings.getLayoutLine());
			slBigBox.Children.Add(actionRow);

			return slBigBox;
		}

		/// <summary>
		/// Builds the search entry with a clear icon in the second column and stores it in
		/// entrySearch, which the search timer reads; a tap anywhere on the icon's overlay clears
		/// the text and refocuses.
		/// </summary>
		protected StackLayout getSearchBar()
        {						
			Grid gridInput = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition(), new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) } },
				Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			entrySearch = new EntryRender
			{
				TextColor = Color.Black,
			};
			entrySearch.TextChanged += new EventHandler<TextChangedEventArgs>(EntrySearch_TextChanged);

			entrySearch.Placeholder = AppResourceTexts.suchenNach;

			AbsoluteLayout absoluteEntry = new AbsoluteLayout { Padding = 0, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
			AbsoluteLayout.SetLayoutBounds(entrySearch, new Rectangle(0, 0, 0.99, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(entrySearch, AbsoluteLayoutFlags.WidthProportional);
			absoluteEntry.Children.Add(entrySearch);
			gridInput.Children.Add(absoluteEntry, 0, 0);

			AbsoluteLayout clearTextFieldOverlay = new AbsoluteLayout();
			AbsoluteLayout.SetLayoutBounds(clearTextFieldOverlay, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(clearTextFieldOverlay, AbsoluteLayoutFlags.All);

			var imgClearTextField = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge);
			imgClearTextField.Text = FontAwesome.FATimesCircle;
			imgClearTextField.AltText = AppResourceTexts.sprcleartextfield;
			TapGestureRecognizer eventClearTextField = new TapGestureRecognizer();
			eventClearTextField.Tapped += new EventHandler((s, e) => {
				// Clearing fires TextChanged with an empty value, which is below three characters
				// and leaves the countdown as it is.
				entrySearch.Text = "";
				Device.BeginInvokeOnMainThread(() => {
					entrySearch.Focus();
				});
			});
			clearTextFieldOverlay.GestureRecognizers.Add(eventClearTextField);

			AbsoluteLayout.SetLayoutBounds(imgClearTextField, new Rectangle(1, 0.5, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons), AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(imgClearTextField, AbsoluteLayoutFlags.PositionProportional);
			clearTextFieldOverlay.Children.Add(imgClearTextField);

			gridInput.Children.Add(clearTextFieldOverlay, 1, 0);

			StackLayout slGrid = new StackLayout
            {
                BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
				Spacing = 0
            };
            slGrid.Children.Add(gridInput);
            slGrid.Children.Add(LayoutSettings.getLayoutLine());
            gridInput.HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.SearchStack);

			return slGrid;
        }

		/// <summary>
		/// Only text with three or more characters after trimming restarts the 8-tick countdown:
		/// "ab" does nothing, "abc" sets 8. Shorter edits don't cancel a pending search.
		/// </summary>
		private void EntrySearch_TextChanged(object sender, TextChangedEventArgs e)
        {
			if (e.NewTextValue.Trim().Length >= 3)
				textChangedTimeout = 8;
        }
		
		/// <summary>
		/// Returns true when back closed an overlay, false when the caller should leave the view.
		/// The search overlay goes first: toggleSearch closes it and returns false, negated to
		/// true. The legend overlay is hidden and emptied. Otherwise the GPS loop stops.
		/// </summary>
		public override bool OnBackButtonPressed()
		{
			if(this.alSearchOverlay != null && this.alSearchOverlay.IsVisible)
			{
				Device.BeginInvokeOnMainThread(() => {
					if(this.entrySearch != null)
						this.entrySearch.Unfocus();
					this.alSearchOverlay.ForceLayout();
				});
				return !this.toggleSearch();
			}
			else if(this.alLegendOverlay != null && this.alLegendOverlay.IsVisible)
			{
				Device.BeginInvokeOnMainThread(() => {
					this.alLegendOverlay.IsVisible = false;						
					this.alLegendOverlay.Children.Clear();
				});
				return true;
			}
			else
			{
				RunTask = false;
				return false;
			}
		}

		/// <summary>
		/// Opens or closes the search overlay and returns whether it is now visible; the legend
		/// overlay is always hidden.
		/// </summary>
		public bool toggleSearch()
		{
			alSearchOverlay.IsVisible = !alSearchOverlay.IsVisible;
			alLegendOverlay.IsVisible = false;
			// While the overlay is open, the bar shows the active search button instead of the search
			// button.
			OnBarButtons(MainPage.BarButtons.ButtonMapActive | (alSearchOverlay.IsVisible ? MainPage.BarButtons.ButtonSearchActive : MainPage.BarButtons.ButtonSearch));
			if (alSearchOverlay.IsVisible)
			{
				if (alSearchOverlay.Children.Count == 0)
					buildSearchOverlay();
				// Each opening starts a timer that fires every 0.1 s until it returns false, when
				// the view's parent or grandparent is missing or the overlay is closed. Each tick
				// counts textChangedTimeout down; at 0 it searches if the text has three or more
				// characters or a filter changed.
				Device.StartTimer(TimeSpan.FromSeconds(0.1), () => {
					if(this.Parent == null || this.Parent.Parent == null)
						return false;
					if (textChangedTimeout > 0)
					{
						textChangedTimeout--;
						string search = (entrySearch.Text ?? "").Trim();
						if (textChangedTimeout == 0)
						{
							if (search.Length >= 3 || searchBecauseFilterChange)
							{
								// int.MaxValue keeps the countdown from reaching 0 again while the
								// query runs; the next edit or filter change sets it back to 8.
								textChangedTimeout = int.MaxValue;
								loading.IsVisible = true;
								loading.IsRunning = true;

								taskSearch = new Task(() => {
									try
									{
                                        List<jsonSuche> data = null;
										bool hasFilter = true;
										// The text is URL-escaped; kachelids joins the FilterValue
										// of the active non-root filters with commas, so active
										// "7" and B Heute give "7,12-" plus the Today number.
										// hasFilter is true, so inactive filters are left out.
										data = connection.getDataList<jsonSuche>("suchekarte", new KeyValuePair<string, string>("search", Uri.EscapeDataString(search)),
										                                          new KeyValuePair<string, string>("kachelids", String.Join(",", lFilters.Where(x => (x.FilterId != Int32.MinValue && (x.FilterAktiv || !hasFilter))).Select(x => x.FilterValue)))).Result;
                                     // If the text changed during the query, the result is dropped
                                     // and the countdown restarts at 8, so only results matching
                                     // the current text reach the map.
                                     if (entrySearch.Text != null && search != entrySearch.Text.Trim())
                                        {
                                            textChangedTimeout = 8;
                                            return;
                                        }

                                        if (data != null)
                                        {
                                            mapViewData mVD = new mapViewData();
											mVD.Pins = new List<mapViewDataPin>();
                                            // At most 50 results become pins.
                                            foreach (jsonSuche item in data.Take(50))
                                            {
                                                sucheItem loaded = new sucheItem();
												loaded.loadFromJson(connection.Gnr, true, item);

												mapViewDataPin mDVP = new mapViewDataPin();
                                                mDVP.PinTitle = loaded.Bez;
                                                mDVP.Latitude = loaded.Latitude;
                                                mDVP.Longitude = loaded.Longitude;
                                                mDVP.PinDescription = loaded.Text;
                                                mDVP.PinFoto = loaded.Foto;
                                                mDVP.PinIcon = loaded.MapIcon;
												mDVP.PinIconDesc = loaded.MapIconDesc;
                                                mDVP.ClickInfo = loaded.Title;
                                                mDVP.ClickActionData = new LoadContentByUrlEventArgs() { Url = loaded.Link };

												mVD.Pins.Add(mDVP);
                                            }
                                            // null keeps the renderer's existing PinClick; false
                                            // skips the nearby prompt.
                                            LoadDetailData(mVD, null, false);
                                        }
									}
									catch (Exception ex)
									{
										// Failures show an error dialog; the finally hides the
										// indicator on the main thread either way.
										App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData, App.MessageBoxButtons.Ok, null);
									}
									finally
									{
										Device.BeginInvokeOnMainThread(() => {
											loading.IsVisible = false;
											loading.IsRunning = false;
										});
									}
								});

								taskSearch.Start();
							}
						}
					}

					return alSearchOverlay.IsVisible;
				});
			}
			return alSearchOverlay.IsVisible;
		}
        #endregion

		/// <summary>
		/// Replaces pins and route, computes centroid and spread, and either leaves centring to the
		/// nearby prompt (search mode with askUmkreis) or centres after 500 ms. Renderer and
		/// overlay updates are queued on the main thread, which lets background tasks call it.
		/// </summary>
		public void LoadDetailData(mapViewData data, MapViewRender.PinClickCallback pinClick, bool askUmkreis = true)
		{
			showLegend = false;

			this.data = data;
			this.pinClick = pinClick;
			double lngCnt = 0, latCnt = 0, dist = 0;
			if (data != null)
            {
                // Min and max start at opposite extremes, so the first point sets both.
                double lngMin = Double.MaxValue, lngMax = Double.MinValue, latMin = Double.MaxValue, latMax = Double.MinValue;

				if (pinClick != null)
					map.PinClick = pinClick;

                IEnumerable<mapViewDataPin> minMaxArr = null;

                if (data.Pins != null)
				{
					// Pins and route points are combined so the centring covers both.
					minMaxArr = (minMaxArr == null ? data.Pins : minMaxArr.Concat(data.Pins));

					List<mapViewDataPin> pinData = new List<mapViewDataPin>();
                    foreach (mapViewDataPin p in data.Pins)
                    {
                        // The check runs before adding, so up to 51 pins reach the renderer, and
                        // showLegend only looks at those.
                        if (pinData.Count > 50)
                            break;
                        pinData.Add(p);


                        if (!String.IsNullOrEmpty(p.PinIconDesc))
                            showLegend = true;
                    }

                    Device.BeginInvokeOnMainThread(() => {
                        map.pinData = pinData;
                    });
				}
				if(data.Route != null)
				{
					minMaxArr = (minMaxArr == null ? data.Route : minMaxArr.Concat(data.Route));

                    List<List<mapViewDataPin>> routesData = new List<List<mapViewDataPin>>();

                    // Every route point goes into one list, routesData[0].
                    routesData.Add(new List<mapViewDataPin>());

					foreach (mapViewDataPin routeData in data.Route) {						
						routesData[0].Add(routeData);
					}

                    Device.BeginInvokeOnMainThread(() => {
                        map.routesData = routesData;
                    });
				}

                // The centroid is the plain mean: pins (48.0,16.0) and (48.2,16.4) give
                // (48.1,16.2).
                foreach (mapViewDataPin m in minMaxArr)
				{
					lngCnt += m.Longitude;
					latCnt += m.Latitude;
					if (m.Longitude > lngMax) lngMax = m.Longitude;
					if (m.Longitude < lngMin) lngMin = m.Longitude;
					if (m.Latitude > latMax) latMax = m.Latitude;
					if (m.Latitude < latMin) latMin = m.Latitude;
				}
                lngCnt = lngCnt / minMaxArr.Count();
				latCnt = latCnt / minMaxArr.Count();
				// dist is the larger distance from the centroid to (latMin,lngMin) and to
				// (latMax,lngMax); one point gives 0. An empty list makes both means 0/0 = NaN,
				// which skips the move below.
				dist = minMaxArr.Count() == 1 ? 0 : Math.Max(gpsTools.Distance2Postition(latCnt, lngCnt, latMin, lngMin), gpsTools.Distance2Postition(latCnt, lngCnt, latMax, lngMax));
                if (data.Pins != null && data.Pins.Count > 0)
					startPosition = data.Pins[0]; //save for direct refresh
			}

            bool displayNow = true;
			// In search mode with askUmkreis the map is not centred here; askGpsMessage leads to a
			// search that calls back with askUmkreis false.
			if (useForSearch && askUmkreis)
			{
				displayNow = false;
                Device.BeginInvokeOnMainThread(() => {
                    askGpsMessage(latCnt, lngCnt);
                });
			}
		    else if (Schnitzeljagd)
            {
                // A start message is shown, with its own text on WPF.
                if (SchnitzeljagdStart)
                {
                    if (Device.RuntimePlatform == "WPF")
                        Device.BeginInvokeOnMainThread(() => { App.GetMessageBoxDialog(AppResourceTexts.pushAchtung, AppResourceTexts.pushSchnitzeljagdStartWinP, App.MessageBoxButtons.Ok, null); });
                    else
                        Device.BeginInvokeOnMainThread(() => { App.GetMessageBoxDialog(AppResourceTexts.pushAchtung, AppResourceTexts.pushSchnitzeljagdStart, App.MessageBoxButtons.Ok, null); });
                }

                // Starting T twice would throw, because a Task can be started only once. This path
                // starts the GPS loop only if it has not been started yet by a tap on the GPS bar.
                if (App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, true)){
                    // A fix is needed right now to start the loop; without one the popup shows and
                    // the loop stays unstarted until the GPS bar is tapped.
                    if (App.GetGpsLocation(false) != null)
                    {
                        if (T != null && T.Status == TaskStatus.Created)
                        {
                            RunTask = true;
                            T.Start();
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            App.SendPopupMessage();
                        });
                    }
                }
		    }

			// NaN coordinates skip the move and OnContentLoaded, so an empty data set leaves the
			// map where it is.
			if (displayNow && !Double.IsNaN(latCnt) && !Double.IsNaN(lngCnt))
			{
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    // We need to add it to the device event loop, because map position doesn't update in iOS (don't know why)
                    Device.StartTimer(new TimeSpan(0,0,0,0,500), () => {
                        // Radius in metres is dist * 1200 + 250: one pin gives 250 m, dist 0.5
                        // gives 850 m. Returning false runs the timer once.
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latCnt, lngCnt), new Distance((dist * 1200 + 250))));
                        return false;
                    });
                    OnContentLoaded();
                });
			}
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                // The legend button shows only when pins have descriptions and the type menu is
                // open, matching the menu toggle; the legend is hidden and emptied so its next
                // opening uses the new pins.
                actionLegend.IsVisible = showLegend ? actionStreetTyp.IsVisible : false;
				alLegendOverlay.IsVisible = false;
				alLegendOverlay.Children.Clear();
			});
		}
	} 
}
