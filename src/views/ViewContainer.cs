/*
 * Abstract base for the app's content views, built on Xamarin.Forms ContentView. It passes
 * requests to a host page through events: content loaded, switch content, go back, and which bar
 * buttons to show. It keeps the set of bar buttons it last published so that set can be restored
 * or trimmed later. Subclasses override the virtual hooks. The static and instance helpers build
 * shared UI: a darkened image, a static map with a map-type picker that is saved as a setting, and
 * a modal popup panel. Two more helpers look up municipality entries, one picking the entry
 * nearest to the current GPS position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using gem2go.data;
using gem2go.data.sql;
using ZXing.Net.Mobile.Forms;
using Gem2Go;

namespace Gem2Go.views
{
    /// <summary>
    /// base class for content views
    /// </summary>
    [Serializable]
    public abstract class ViewContainer : ContentView
    {
        /// <summary>
        /// BarButtonDelegate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void BarButtonDelegate(object sender, BarButtonEventArgs e);

        /// <summary>
        /// ContentLoadedDelegate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ContentLoadedDelegate(object sender, EventArgs e);

        /// <summary>
        /// SwitchContentDelegate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SwitchContentDelegate(object sender, EventArgs e);

        /// <summary>
        /// GoBackDelegate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void GoBackDelegate(object sender, EventArgs e);

        /// <summary>
        /// Payload of SetBarButtons. OnBarButtons always sends addButton as false and barButtons as
        /// the full stored set, so subscribers get the merged result rather than a difference.
        /// </summary>
        public class BarButtonEventArgs : EventArgs
        {
            public Boolean addButton;
            public MainPage.BarButtons barButtons;

        }

        /// <summary>
        /// Carries a load result, the connection used and any payload. OnContentLoaded takes plain
        /// EventArgs, so subscribers must check the runtime type before reading these fields.
        /// </summary>
        public class ContentLoadedEventArgs : EventArgs
        {
            public Boolean loadSuccess;
            public Gem2GoHttpConnection connection;
            public object data;
        }

        /// <summary>
        /// PopUpType
        /// </summary>
        public enum PopUpType
        {
            /// <summary>
            /// Used by CreatePopupPanel. Error and Warning choose different icons. AugmentedReality
            /// also changes the column split, with icon 15% and text 75% of the width instead of
            /// 25% and 65%.
            /// </summary>
            Error,
            Warning,
            AugmentedReality
        }

        #region fields

        /// <summary>
        /// Bar button flags last published through SetBarButtons. OnBarButtons overwrites or
        /// extends it, OnBarButtonsRemove trims it, and RestoreBarButtons sends it again unchanged.
        /// </summary>
        private MainPage.BarButtons supportedButtons;

        #endregion

        #region events

        /// <summary>
        /// cContentLoaded
        /// </summary>
        public event ContentLoadedDelegate ContentLoaded;

        /// <summary>
        /// cSwitchContent
        /// </summary>
        public event SwitchContentDelegate SwitchContent;

        /// <summary>
        /// cGoBack
        /// </summary>
        public event GoBackDelegate GoBack;

        /// <summary>
        /// restores BarButton events (eg after OnClickMenu)
        /// </summary>
        public event BarButtonDelegate SetBarButtons;

        #endregion

        #region class events

        /// <summary>
        /// OnSwitchContent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnSwitchContent(object sender, EventArgs e)
        {
            // has subscribers
            if (SwitchContent != null)
            {
                // The caller's sender is passed through instead of this. GetMap uses this when it
                // raises the event on behalf of the Caller view from a static context.
                this.SwitchContent(sender, e);
            }
        }

        /// <summary>
        /// handles back-press, either HardwareButtonPressed or HeaderButtonPressed 
        /// </summary>
        protected void OnGoBack(EventArgs e)
        {
            // has subscribers
            if (GoBack != null)
            {
                // Unlike OnSwitchContent, the sender is always this view.
                this.GoBack(this, e);
            }
        }

        /// <summary>
        /// args defaults to null, so ContentLoaded subscribers can receive a null EventArgs when
        /// the call gives no argument.
        /// </summary>
        protected void OnContentLoaded(EventArgs args = null)
        {
            // has subscribers
            if (ContentLoaded != null)
            {
                this.ContentLoaded(this, args);
            }
        }

        public void RestoreBarButtons()
        {
            // With addButtons false, OnBarButtons sets supportedButtons to 0 | supportedButtons,
            // which is the same value, and then publishes it. This brings back the last published
            // set after another view replaced the buttons.
            OnBarButtons(supportedButtons, false);
        }

        /// <summary>
        /// shows the supported buttons without the given ones
        /// </summary>
        /// <param name="barButtons"></param>
        protected void OnBarButtonsRemove(MainPage.BarButtons barButtons)
        {
            // Setting the bits first makes the XOR below clear exactly those bits. Example: stored
            // A, remove B gives (A|B) ^ B = A. A plain A ^ B would add B instead.
            this.supportedButtons |= barButtons;
            // OnBarButtons stores the trimmed set. A later RestoreBarButtons therefore does not
            // bring the removed buttons back.
            OnBarButtons(this.supportedButtons ^ barButtons, false);
        }

        protected void OnBarButtons(MainPage.BarButtons barButtons, bool addButtons = false)
        {
            // With addButtons true the new flags merge into the stored set; otherwise they replace
            // it. Example: stored A, pass B with true gives A|B; with false it gives B.
            this.supportedButtons = (addButtons ? this.supportedButtons : 0) | barButtons;
            // has subscribers
            if (SetBarButtons != null)
            {
                this.SetBarButtons(this, new ViewContainer.BarButtonEventArgs() { addButton = false, barButtons = this.supportedButtons });
            }
        }

        /// <summary>
        /// OnBackButtonPressed
        /// </summary>
        /// <returns></returns>
        public virtual bool OnBackButtonPressed()
        { return false; }

        /// <summary>
        /// Base version returns null. Subclasses that have map data to offer override it.
        /// </summary>
        public virtual mapViewData getOnMapClickData() { return null; }

        /// <summary>
        /// getTrackingTitle
        /// </summary>
        /// <returns></returns>
        public virtual string getTrackingTitle()
        { return null; }

        /// <summary>
        /// No-op hook for subclasses to override; the base class never calls it.
        /// </summary>
        public virtual void IdleTimer()
        {

        }

        /// <summary>
        /// No-op hook for subclasses to override.
        /// </summary>
        public virtual void RefreshTag()
        {

        }

        #endregion

        #region helpers

        /// <summary>
        /// adds black and half transparent box on top of image with text on top of all
        /// </summary>
        /// <param name="img"></param>
        /// <param name="lblText"></param>
        /// <returns></returns>
        protected AbsoluteLayout getDarkedImage(Image img, TextLabel lblText = null)
        {
            // Children are drawn in the order added, so the image sits at the bottom, the 50%
            // black box above it, and the optional label on top.
            AbsoluteLayout layout = new AbsoluteLayout();
            // Position is absolute at 0,0 and size is proportional at 1,1, so the image fills the
            // whole layout.
            AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(img, (AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional));
            layout.Children.Add(img);
            
            BoxView BlackBox = new BoxView();
            AbsoluteLayout.SetLayoutBounds(BlackBox, new Rectangle(0, 0, 1, 1));
            BlackBox.Color = Color.Black;
            BlackBox.Opacity = .5;
            AbsoluteLayout.SetLayoutFlags(BlackBox, (AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional));
            layout.Children.Add(BlackBox);
            
            // The caller's label is changed in place: its text turns white and it is placed in a
            // padded stack, 5 units left and right, so text does not touch the edges.
            if (lblText != null)
            {
                lblText.TextColor = Color.White;
                StackLayout st = new StackLayout();
                st.Padding = new Thickness(5, 0, 5, 0);
                st.Children.Add(lblText);
                // Proportional position 0.5,0.5 with auto size centers the label over the darkened
                // image at its natural size.
                AbsoluteLayout.SetLayoutBounds(st, new Rectangle(.5, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(st, AbsoluteLayoutFlags.PositionProportional);
                layout.Children.Add(st);
            }

            return layout;
        }

        /// <summary>
        /// returns absolutlayout with Map and callback click --> switchContent to website.mapview
        /// </summary>
        /// <param name="mapPin">mapViewData for map</param>
        /// <param name="gnr">gem gnr for baseMaps</param>
        /// <param name="Caller">Logic controller</param>
        /// <returns></returns>
        public static AbsoluteLayout GetMap(mapViewDataPin mapPin, int gnr, ViewContainer Caller, mapViewData mapData=null)
        {
            // Read per municipality number. It decides both the initial base-map state and whether
            // the base-map option is offered at all.
            bool HasBaseMap = SqlDatabase.gemeindeKonfigGet(gnr).HasBaseMap;
            AbsoluteLayout result = new AbsoluteLayout();

            #region Map

            StackLayout mapStack = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(mapStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mapStack, (AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional));

            // Centered on the pin with a radius of 500 metres and shown as a static preview. A
            // click opens the full map view instead of letting the user pan here.
            MapViewRender mapView = new MapViewRender(true, MapSpan.FromCenterAndRadius(new Position(mapPin.Latitude, mapPin.Longitude), new Distance(500)))
            {
                HasBaseMap = HasBaseMap,
                ShowAsStaticMap = true                
            };

            // Example: width 480 gives height 240, and width 300 gives 200. At width 400 both
            // branches give 200, so the height changes without a jump.
            if (LayoutSettings.appContainerWidth >= 400)
                mapView.HeightRequest = LayoutSettings.appContainerWidth / 2;
            else
                mapView.HeightRequest = 200;

            Pin pin = new Pin();
            pin.Position = new Position(mapPin.Latitude, mapPin.Longitude);
            
            // The pin gets a label only when a title is present; otherwise it keeps Pin's default
            // label.
            if(!string.IsNullOrEmpty(mapPin.PinTitle))
                pin.Label = mapPin.PinTitle;

            mapView.Pins.Add(pin);

            // When mapData is given it is passed on as is and the single-pin list is discarded.
            // Otherwise the full map shows just this one pin. The request goes out through Caller
            // because this method is static.
            mapView.MapClick += (s, e) => {
                List<mapViewDataPin> l = new List<mapViewDataPin>();
                l.Add(mapPin);
                mapViewData md = new mapViewData();

                if (mapData != null)
                    md = mapData;
                else
                    md.Pins = l;

                Caller.OnSwitchContent(Caller, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.MapView, MapData = md });
            };
            #endregion

            StackLayout mapOptions = new StackLayout();
            mapOptions.Orientation = StackOrientation.Vertical;
            // X is proportional, 5% from the left. Y is an absolute 10 units from the top. Width
            // and height of -1 mean auto size.
            AbsoluteLayout.SetLayoutBounds(mapOptions, new Rectangle(.05, 10, -1, -1));
            AbsoluteLayout.SetLayoutFlags(mapOptions, (AbsoluteLayoutFlags.XProportional));
            
            // Picker button that shows or hides the three map-type buttons below.
            ActionImage actionKartenTyp = new ActionImage(layoutImage: LayoutSettings.LayoutImage.MapIconsStatic, 
                iconText: FontAwesome.FAMapAlt, layoutIconText: LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightMapIconStatic);
            actionKartenTyp.AltText = AppResourceTexts.sprshowmaptypes;
            mapOptions.Children.Add(actionKartenTyp);
            
            #region ActionImages
            ActionImage actionStreetTyp = new ActionImage(layoutImage: LayoutSettings.LayoutImage.MapIconsStatic, 
                iconText: FontAwesome.FAMapMarkerAlt, layoutIconText: LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightMapIconStatic);
            actionStreetTyp.AltText = AppResourceTexts.sprmapstandard;
            actionStreetTyp.VerticalOptions = LayoutOptions.CenterAndExpand;
            // The type buttons start hidden and only appear after a tap on the picker button.
            actionStreetTyp.IsVisible = false;

            TapGestureRecognizer tappedStreetTyp = new TapGestureRecognizer();
            tappedStreetTyp.Tapped += (s, e) =>
            {
                // Acts only when the type would change or when the base map is on. It saves the
                // choice under setting id 0, then turns the base map off so the street tiles show.
                if (mapView.MapType != MapType.Street || mapView.ShowBaseMap)
                {
                    SqlDatabase.setSetting(0, userSetting.SettingType.MapType, MapType.Street.ToString());
                    mapView.ShowBaseMap = false;
                    mapView.MapType = MapType.Street;
                }
            };
            actionStreetTyp.GestureRecognizers.Add(tappedStreetTyp);
            mapOptions.Children.Add(actionStreetTyp);


            ActionImage actionSatteliteTyp = new ActionImage(layoutImage: LayoutSettings.LayoutImage.MapIconsStatic, 
                iconText: FontAwesome.FAAfrika, layoutIconText: LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightMapIconStatic);
            actionSatteliteTyp.AltText = AppResourceTexts.sprmapsatellit;
            actionSatteliteTyp.VerticalOptions = LayoutOptions.CenterAndExpand;
            actionSatteliteTyp.IsVisible = false;

            TapGestureRecognizer tappedSatteliteTyp = new TapGestureRecognizer();
            tappedSatteliteTyp.Tapped += (s, e) =>
            {
                if (mapView.MapType != MapType.Satellite || mapView.ShowBaseMap)
                {
                    // Same flow as the street button, but for satellite imagery.
                    SqlDatabase.setSetting(0, userSetting.SettingType.MapType, MapType.Satellite.ToString());
                    mapView.ShowBaseMap = false;
                    mapView.MapType = MapType.Satellite;
                }
            };
            actionSatteliteTyp.GestureRecognizers.Add(tappedSatteliteTyp);
            mapOptions.Children.Add(actionSatteliteTyp);


            ActionImage actionBaseMapTyp = new ActionImage(layoutImage: LayoutSettings.LayoutImage.MapIconsStatic, 
                iconText: FontAwesome.FARoad, layoutIconText: LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightMapIconStatic);
            actionBaseMapTyp.AltText = AppResourceTexts.sprmapbase;
            actionBaseMapTyp.VerticalOptions = LayoutOptions.CenterAndExpand;
            actionBaseMapTyp.IsVisible = false;

            TapGestureRecognizer tappedBaseMapTyp = new TapGestureRecognizer();
            tappedBaseMapTyp.Tapped += (s, e) =>
            {
                // Stores the literal "Basemap" rather than a MapType name. The restore step below
                // checks for that exact string.
                if (!mapView.ShowBaseMap)
                {
                    SqlDatabase.setSetting(0, userSetting.SettingType.MapType, "Basemap");
                    // MapType is left as it is, so switching back later restores the previous type
                    // only through the other buttons.
                    mapView.ShowBaseMap = true;
                }
            };
            actionBaseMapTyp.GestureRecognizers.Add(tappedBaseMapTyp);
            mapOptions.Children.Add(actionBaseMapTyp);

            TapGestureRecognizer tappedKartenTyp = new TapGestureRecognizer();
            tappedKartenTyp.Tapped += (s, e) =>
            {
                // All buttons flip together. The base-map button is flipped only when the map
                // supports a base map, so otherwise it stays hidden.
                actionStreetTyp.IsVisible = !actionStreetTyp.IsVisible;
                actionSatteliteTyp.IsVisible = !actionSatteliteTyp.IsVisible;

                if (mapView.HasBaseMap)
                {
                    actionBaseMapTyp.IsVisible = !actionBaseMapTyp.IsVisible;
                }
                // The picker's accessibility text follows the street button: hidden means "show
                // map types" and visible means "close map types".
                actionKartenTyp.AltText = !actionStreetTyp.IsVisible ? AppResourceTexts.sprshowmaptypes : AppResourceTexts.sprclosemaptypes;
            };
            actionKartenTyp.GestureRecognizers.Add(tappedKartenTyp);
            #endregion            

            // Restores the saved choice, with Street as the default. Values written by the tap
            // handlers are either MapType names or "Basemap".
            string mapsetting = SqlDatabase.getSetting(0, userSetting.SettingType.MapType, MapType.Street.ToString());
            if (mapsetting == "Basemap")
            {
                if (HasBaseMap)
                {
                    mapView.ShowBaseMap = true;
                }
                else
                {
                    // The setting says Basemap but this municipality has none, so the view falls
                    // back to Street. The stored setting is not changed.
                    mapView.MapType = MapType.Street;
                }
            }
            else
            {
                // Parses a MapType name back to the enum value, as written by the Street and
                // Satellite handlers.
                mapView.MapType = (MapType)Enum.Parse(typeof(MapType), mapsetting);
            }

            if (Device.RuntimePlatform == Device.WPF)
            {
                // because mappinview works like webview on wpf, we must add a transparent Box
                BoxView boxView = new BoxView();
                // A transparent box stacked over the map takes the taps on WPF, where the map
                // itself does not raise MapClick like the other platforms.
                boxView.BackgroundColor = Color.Transparent;
                
                TapGestureRecognizer tappedMapOnWPF = new TapGestureRecognizer();
                tappedMapOnWPF.Tapped += (s, e) =>
                {
                    // The WPF tap handler builds single-pin data from mapPin and raises the same
                    // MapView switch through Caller.
                    List<mapViewDataPin> l = new List<mapViewDataPin>();
                    l.Add(mapPin);
                    mapViewData md = new mapViewData();
                    md.Pins = l;
                    Caller.OnSwitchContent(Caller, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.MapView, MapData = md});
                };

                boxView.GestureRecognizers.Add(tappedMapOnWPF);

                AbsoluteLayout.SetLayoutBounds(mapView, new Rectangle(0, 0, 1, 1));
                // On WPF the map and the box both use all-proportional bounds so they cover the
                // same area.
                AbsoluteLayout.SetLayoutFlags(mapView, AbsoluteLayoutFlags.All);

                AbsoluteLayout.SetLayoutBounds(boxView, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(boxView, AbsoluteLayoutFlags.All);

                result.Children.Add(mapView);
                result.Children.Add(boxView);
                // Map options are added after the tap box so their buttons sit above it and still
                // receive taps.
                result.Children.Add(mapOptions);
                return result;
            }
            else
            {
                // On other platforms the map sits inside mapStack, which fills the result; the
                // options added last are drawn over the map.
                AbsoluteLayout.SetLayoutBounds(mapView, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(mapView, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional);
                mapStack.Children.Add(mapView);

                result.Children.Add(mapStack);
                result.Children.Add(mapOptions);
                return result;
            }
        }
               
        /// <summary>
        /// CreatePopupPanel
        /// </summary>
        /// <param name="HeaderText"></param>
        /// <param name="Bez"></param>
        /// <param name="Text"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public AbsoluteLayout CreatePopupPanel(String HeaderText, String Bez, String Text, PopUpType Type)
        {
            #region popup

            // Local captured by the close handler below; it is never added to the popup tree.
            StackLayout st = new StackLayout();

            // Full-size overlay returned to the caller, who must add it to a parent layout.
            // Closing only hides it and does not remove it.
            AbsoluteLayout overlayPopUp = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutBounds(overlayPopUp, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(overlayPopUp, AbsoluteLayoutFlags.All);

            TapGestureRecognizer tapped = new TapGestureRecognizer();

            ActionImage closeview = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FATimes, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightActionClose);
            closeview.CircleSize = 35;
            closeview.CustomFontSize = 32;
            // Closing sets overlayPopUp.IsVisible to false. It does so through a background task
            // that posts back to the main thread, so the change runs in a later main-thread pass
            // rather than inside the tap handler.
            tapped.Tapped += (s, e) =>
            {
                if (st != null)
                {
                    st.Padding = new Thickness(0, 0, 0, 0);
                    st.BackgroundColor = Color.Transparent;
                }

                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        overlayPopUp.IsVisible = false;
                    });
                });
            };

            AbsoluteLayout blackBoxView = new AbsoluteLayout();

            blackBoxView.BackgroundColor = Color.Black;
            AbsoluteLayout.SetLayoutBounds(blackBoxView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(blackBoxView, (AbsoluteLayoutFlags.All));
            // A half-transparent black layer covers everything behind the message box and dims it.
            blackBoxView.Opacity = .5;

            StackLayout stackMessageBox = new StackLayout();
            stackMessageBox.VerticalOptions = LayoutOptions.Center;

            stackMessageBox.BackgroundColor = Color.White;
            // Centered by proportional position. Width is absolute at 90% of the container and
            // height is auto. Example: container 400 gives a 360-wide box.
            AbsoluteLayout.SetLayoutBounds(stackMessageBox, new Rectangle(.5, .5, LayoutSettings.appContainerWidth * .9, -1));
            AbsoluteLayout.SetLayoutFlags(stackMessageBox, (AbsoluteLayoutFlags.PositionProportional));

            Grid headerGrid = new Grid()
            {
                BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
                HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailHeader),
                Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                                    LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot))
            };

            // The first column sizes to the title and the second takes the rest, where the close
            // button is aligned to the end.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Second reference to the same grid instance, not a copy.
            Grid headerGrid1 = headerGrid;

            TextLabel headerLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle, null);
            headerLabel.VerticalOptions = LayoutOptions.Center;
            headerLabel.HorizontalOptions = LayoutOptions.Start;
            headerLabel.Text = HeaderText;

            headerGrid1.Children.Add(headerLabel, 0, 0);

            closeview.GestureRecognizers.Add(tapped);
            closeview.AltText = AppResourceTexts.sprclosewindow;
            AbsoluteLayout.SetLayoutBounds(closeview, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(closeview, (AbsoluteLayoutFlags.PositionProportional));
            closeview.VerticalOptions = LayoutOptions.Center;
            closeview.HorizontalOptions = LayoutOptions.End;

            headerGrid1.Children.Add(closeview, 1, 0);

            StackLayout popupViewStack = new StackLayout()
            {
                Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                                                    LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                                                    LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)),
                Orientation = StackOrientation.Horizontal,
                WidthRequest = LayoutSettings.appContainerWidth * .9
            };
            
            StackLayout spinString = new StackLayout();
            spinString.Spacing = 0;
            // The icon column takes 25% of the container width, or 15% for AugmentedReality.
            // Together with the message column (65% or 75%) it adds up to the 90% box width.
            spinString.WidthRequest = LayoutSettings.appContainerWidth * (Type == PopUpType.AugmentedReality ? .15 : .25);
            spinString.VerticalOptions = LayoutOptions.Center;
            spinString.HorizontalOptions = LayoutOptions.Center;

            ActionImage podIcon = new ActionImage(layoutImage: LayoutSettings.LayoutImage.ActionHotButton,
                iconText: FontAwesome.FAEye, layoutIconText: LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);

            // Example: width 400, Warning gives circle size 100 and font size 60; AugmentedReality
            // gives 60 and 36. The font is always 60% of the circle.
            podIcon.CircleSize = LayoutSettings.appContainerWidth * (Type == PopUpType.AugmentedReality ? .15 : .25);
            podIcon.CustomFontSize = podIcon.CircleSize * .6;

            // Error and any unlisted type share the award icon; Warning and AugmentedReality have
            // their own icons.
            switch (Type) {
                case PopUpType.Error:
                    podIcon.FAText = FontAwesome.FAAward;
                    break;
                case PopUpType.Warning:
                    podIcon.FAText = FontAwesome.FAExclamationTriangle;
                    break;
                case PopUpType.AugmentedReality:
                    podIcon.FAText = FontAwesome.FAEye;
                    break;
                default:
                    podIcon.FAText = FontAwesome.FAAward;
                    break;
            }
            podIcon.VerticalOptions = LayoutOptions.Center;
            podIcon.HorizontalOptions = LayoutOptions.Center;
            // Accessibility text joins the resource prefix and Bez with a single space.
            podIcon.AltText = AppResourceTexts.spriconfor + " " + Bez;
            
            spinString.Children.Add(podIcon);
            popupViewStack.Children.Add(spinString);

            TextLabel lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle, null);
            lbl.Text = Bez;
            lbl.HorizontalOptions = LayoutOptions.Center;

            TextLabel lblTxt = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText, null);
            lblTxt.Text = Text;
            lblTxt.HorizontalOptions = LayoutOptions.Center;
            
            StackLayout spinMessage = new StackLayout();
            // Example: width 400 gives 260, or 300 for AugmentedReality.
            spinMessage.WidthRequest = LayoutSettings.appContainerWidth * (Type == PopUpType.AugmentedReality ? .75 : .65);
            spinMessage.VerticalOptions = LayoutOptions.Center;
            spinMessage.Orientation = StackOrientation.Vertical;
            
            spinMessage.HorizontalOptions = LayoutOptions.End;

            spinMessage.Children.Add(lbl);
            spinMessage.Children.Add(lblTxt);

            popupViewStack.Children.Add(spinMessage);

            // Order matters: the dimming layer is added before the message box so the box draws on
            // top. Inside the box the header comes first, then the scrollable body.
            overlayPopUp.Children.Add(blackBoxView);
            stackMessageBox.Children.Add(headerGrid1);

            // The body scrolls so long text stays reachable while the popup itself keeps the
            // header visible.
            ScrollView scrollView = new ScrollView() { Content = popupViewStack };

            stackMessageBox.Children.Add(scrollView);
            overlayPopUp.Children.Add(stackMessageBox);
            return overlayPopUp;
            #endregion
        }

        /// <summary>
        /// FavoritnView getNearest GmdGnr
        /// </summary>
        /// <param name="gmdFilter"></param>
        /// <param name="ev"></param>
        public void GetNearestGemeindeForFilter(IEnumerable<int> gmdFilter, EventHandler<int> ev, bool allowed = true)
        {
            // If CheckPermission does not allow going on now, its callback re-enters this method
            // with the grant result. With granted false the && short-circuits, so no new
            // permission request is made and nothing happens.
            if (allowed && App.CheckPermission(new App.AppPermission[] { App.AppPermission.Location }, false, (bool granted) =>
            {
                GetNearestGemeindeForFilter(gmdFilter, ev, granted);
            }))
            {
                // Without a current location nothing is reported and ev is not called.
                App.GpsLocation gpsLocation = App.GetGpsLocation(false);
                if (gpsLocation != null)
                {
                    GemeindeData gmd = new GemeindeData(App.IndependentGnr);
                    List<gemeindeListItem> gemeinden = FavoritenView.gemeinden;
                    if (gemeinden != null && gemeinden.Any())
                    {
                        // Joins every entry of FavoritenView.gemeinden with the filter. It keeps
                        // matching numbers above zero, sorts ascending by distance from the GPS
                        // position, and keeps the first. FirstOrDefault yields null when nothing
                        // matches.
                        var res = (from lst in gemeinden
                                   from gm in gmdFilter
                                   where (lst.Gnr == gm) && (gm > 0)
                                   orderby gpsTools.Distance2Postition(gpsLocation.lat, gpsLocation.lng, lst.Latitude, lst.Longitude)
                                   select new List<int> { lst.Gnr }).Take(1).FirstOrDefault();

                        if (res != null && res.Any())
                        {
                            // ev receives this view as sender and the nearest number. It is called
                            // only when a match exists, so callers must not wait on it.
                            ev(this, res.FirstOrDefault());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies a display name from the filter list onto the item. Each entry's Value is unboxed
        /// as an int and compared to the item's number.
        /// </summary>
        public void SetGemeindename(List<ListBoxHelper.ListBoxEntry> gmdFilter, itemBase Item)
        {
            // Runs only when the list exists, the item number is positive and some entry matches.
            // With duplicate numbers, the first matching entry's Text wins.
            if (gmdFilter != null && Item.onrGnrAsInt > 0 &&
                                            (gmdFilter.Any(a => ((int)a.Value).Equals(Item.onrGnrAsInt))))
                Item.GemeindeName = gmdFilter.FirstOrDefault(a => ((int)a.Value).Equals(Item.onrGnrAsInt)).Text;

        }

        #endregion
    }
}
