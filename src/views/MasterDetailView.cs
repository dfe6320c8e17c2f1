/*
 * Abstract base for scrollable detail pages. A root AbsoluteLayout holds a ScrollView whose
 * vertical StackLayout receives content blocks through addContainer, with a hidden search bar,
 * picker lists and popups layered on top. A caller passes a connection and a DetailLoadingData to
 * LoadDetailData. That method runs the subclass's loadDetailData on a background task, then raises
 * OnContentLoaded on the main thread with a success flag. Subclasses build the page from helpers
 * for a header image, an action bar, a contact block and reminder rows, and user taps leave the
 * view through OnSwitchContent as event-argument objects. Reminder rows share the three picker
 * lists, the pushTimeSet flag and pushSwitchesList, so getReminderPushSettings has to run before
 * addPushEventLine for the pickers to feed switch changes.
 */
using System;
using System.Linq;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using System.Collections.Generic;
using gem2go.data.json;
using gem2go.data;
using gem2go.data.sql;
using System.Text;
using System.Threading.Tasks;

namespace Gem2Go.views
{
	/// <summary>
	/// Subclasses must implement loadDetailData. Any subclass whose handlers reach DoSwitchContent
	/// must also override it, because the base version throws.
	/// </summary>
	public abstract class MasterDetailView : ViewContainer
	{
		#region Variablen

		/// <summary>
		/// Parameter bag handed through LoadDetailData to the subclass's loadDetailData and kept in
		/// _loaderData. In this class only DetailOnr, DetailOnrGnr, KatId, KalenderTyp and
		/// PageReload are read.
		/// </summary>
		public class DetailLoadingData
		{
			public Gem2GoHttpConnection.Gem2GoFunktion Funktion { get; set; }

			public int DetailOnrGnr { get; set; }

			public int DetailOnr { get; set; }

			public Guid KachelGuid { get; set; }

			public int KachelPosition { get; set; }

			public string NotDienstTyp { get; set; }

			public int GelbeSeiteTypId { get; set; }

			public string KalenderTyp { get; set; }

			public string KatId { get; set; }

			public int LebenslageTypId {get;set;}

			public string LebenslagePageLk { get; set; }

			public string LebenslagePageContentId { get; set; }

			public bool Schnitzeljagd { get; set; }
			
			public int HnrId { get; set; }

			public bool ShowAdditionalFilter { get; set; }

			public itemBase SourceItem { get; set; }

			public int SenderOnr { get; set; }

			public int ProviderId { get; set; }

			/// <summary>
			/// When true, LoadDetailData clears every block already in stackView before loading, so
			/// the page is rebuilt instead of appended to.
			/// </summary>
			public bool PageReload { get;set; }
		}


		/// <summary>
		/// Set only by LoadDetailData. Until the first load it is null, and getUrlParameter then
		/// returns an empty string.
		/// </summary>
		protected DetailLoadingData _loaderData {get; private set; }

		/// <summary>
		/// Shared by the two list templates, the header image and the addContainer thumbnails. Its
		/// preferred size is the list image size from LayoutSettings.
		/// </summary>
		private ImageSourceValueConverter imageSrcConverter;

		/// <summary>
		/// Replaced on every LoadStartElements call that shows a header image.
		/// </summary>
		private TapGestureRecognizer tgrHeaderImageClick;

		/// <summary>
		/// Root of Content. Later children draw over earlier ones, so the hot button, picker lists
		/// and calendar popup are added here after the scrolling body to appear above it.
		/// </summary>
		protected AbsoluteLayout alRootLayout;

		protected ScrollView scrollView;

		/// <summary>
		/// Vertical body with zero spacing. addContainer appends to it, so blocks appear in call
		/// order and gaps come only from container padding.
		/// </summary>
		protected StackLayout stackView;

		/// <summary>
		/// Floating hot button. It is created at most once per view, from the first phone, contact,
		/// mail or web action outside kiosk mode.
		/// </summary>
		ActionImage actionImage;

		/// <summary>
		/// Calendar chooser list from the save-appointment popup. OnBackButtonPressed hides it
		/// first when it is visible.
		/// </summary>
		ListView lvFilter;

		/// <summary>
		/// Stored by LoadDetailData and used by the header-image info request in LoadStartElements.
		/// </summary>
		private gem2go.data.Gem2GoHttpConnection connection;

		/// <summary>
		/// Search bar content; it is toggled together with alSlSearch and checked by
		/// OnBackButtonPressed.
		/// </summary>
		public StackLayout slSearchView;

		public AbsoluteLayout alSlSearch;

		/// <summary>
		/// Set from a non-empty header title in LoadStartElements and read by getPageTitle.
		/// </summary>
		string _pageTitle;

		/// <summary>
		/// Created lazily by addActionBarItem; while it is null, no actions have been registered.
		/// </summary>
		List<ActionBarItem> actionItemsData;

		/// <summary>
		/// Every reminder switch built by addPushEventLine. LoadDetailData replaces it with a new
		/// list on each load, so UpdatePushes only sees the switches of the current load.
		/// </summary>
		private List<PushSwitch> pushSwitchesList = new List<PushSwitch>();

        /// <summary>
        /// Picker lists created by getReminderPushSettings. They stay null when showPush is false,
        /// and switch changes then keep the tag's existing push date.
        /// </summary>
        protected ListView lvPushDay;
        protected ListView lvPushTimeHour;
        protected ListView lvPushTimeMinute;
		/// <summary>
		/// Ensures only the first stored reminder in addPushEventLine preselects the pickers; this
		/// class only ever sets it to true.
		/// </summary>
		protected bool pushTimeSet;

		/// <summary>
		/// Created in getSearchBar during construction, so it exists before toggleSearch or a
		/// subclass uses it.
		/// </summary>
		public EntryRender entrySearch;

		#endregion

		/// <summary>
		/// Builds the fixed layer structure. slRoot fills alRootLayout and holds the ScrollView.
		/// alSlSearch is added afterwards, with proportional width and automatic height, so the
		/// search bar covers only the top of the page.
		/// </summary>
		public MasterDetailView ()
		{
			imageSrcConverter = new ImageSourceValueConverter{ PreferedWidth = (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage), PreferedHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListImage) };

			alRootLayout = new AbsoluteLayout();

            StackLayout slRoot = new StackLayout();

			scrollView = new ScrollView();
			scrollView.VerticalOptions = LayoutOptions.FillAndExpand;
			scrollView.HorizontalOptions = LayoutOptions.FillAndExpand;

			// All-proportional bounds of (0, 0, 1, 1) make slRoot fill the whole root layout.
			AbsoluteLayout.SetLayoutBounds (slRoot, new Rectangle (0.0, 0.0, 1.0, 1.0));
			AbsoluteLayout.SetLayoutFlags (slRoot, AbsoluteLayoutFlags.All);
			
			alRootLayout.Children.Add (slRoot);
			slRoot.Children.Add(scrollView);

			stackView = new StackLayout () { Spacing = 0 };

			scrollView.Content = stackView;

			scrollView.BackgroundColor = Color.White;

			slSearchView = new StackLayout { IsVisible = false, Spacing = 0 };
			// Height -1 means automatic size. Only WidthProportional is set, so x, y and height
			// stay absolute: the bar sits at the top left at full width.
			AbsoluteLayout.SetLayoutBounds (slSearchView, new Rectangle (0.0, 0.0, 1.0, -1.0));
			AbsoluteLayout.SetLayoutFlags (slSearchView, AbsoluteLayoutFlags.WidthProportional);

			alSlSearch = new AbsoluteLayout() { IsVisible = false };
			AbsoluteLayout.SetLayoutBounds (alSlSearch, new Rectangle (0.0, 0.0, 1.0, -1.0));
			AbsoluteLayout.SetLayoutFlags (alSlSearch, AbsoluteLayoutFlags.WidthProportional);
			alSlSearch.Children.Add (slSearchView);
			alRootLayout.Children.Add (alSlSearch);

			// Building the search bar here means entrySearch is never null once the constructor
			// has finished.
			slSearchView.Children.Add (getSearchBar ());

			Content = alRootLayout;

			// Children, including overlays and animated images, are clipped to this view's bounds.
			IsClippedToBounds = true;
		}

		/// <summary>
		/// The indicator argument is not stored; this overload only runs the default constructor.
		/// </summary>
		public MasterDetailView (busyIndicatorView biv) : this()
		{
		}

		/// <summary>
		/// Builds a query fragment from the current loader data, with each part prefixed by
		/// '&amp;'. onrgnr is added only together with a positive onr, and an empty KatId or
		/// KalenderTyp is skipped. Example: DetailOnr 12, DetailOnrGnr 3, KatId "5" and KalenderTyp
		/// null give "&amp;onr=12&amp;onrgnr=3&amp;cid=5"; DetailOnr 0 with the same other values
		/// gives just "&amp;cid=5".
		/// </summary>
		public virtual string getUrlParameter()
		{
			if (_loaderData == null)
				return "";

			StringBuilder urlParam = new StringBuilder ();

			if (_loaderData.DetailOnr > 0) 
			{
				urlParam.AppendFormat ("&onr={0}", _loaderData.DetailOnr);

				if (_loaderData.DetailOnrGnr > 0)
					urlParam.AppendFormat ("&onrgnr={0}", _loaderData.DetailOnrGnr);
			}

			if (!string.IsNullOrEmpty (_loaderData.KatId))
				urlParam.AppendFormat ("&cid={0}", _loaderData.KatId);

			if (!string.IsNullOrEmpty (_loaderData.KalenderTyp))
				urlParam.AppendFormat ("&tid={0}", _loaderData.KalenderTyp);
			
			return urlParam.ToString();
		}

		/// <summary>
		/// The base version always throws, so it works only when overridden.
		/// </summary>
		protected virtual void DoSwitchContent (object sender, EventArgs e) 
		{
			throw new Exception("--funktion muss überladen werden--");
		}

		/// <summary>
		/// Returns the last non-empty header title given to LoadStartElements, or the fixed
		/// "-unkown-" text before one was set.
		/// </summary>
		public virtual string getPageTitle()
		{
			return _pageTitle ?? "-unkown-";
		}

		#region DataTemplates

		/// <summary>
		/// Each created cell is a two-column grid. The first, fixed list-image column holds a
		/// circular image bound to Image; the second holds a text stack bound to Title, SubTitle
		/// and SubTitleVisible. showPartei adds a third label bound to ParteiBez and
		/// ParteiBezVisible, so the bound item must expose those property names.
		/// </summary>
		protected DataTemplate getPersonItemTemplateItem(bool showPartei = false)
		{
			return new DataTemplate(() =>
			{
				Grid grdCont = new Grid ();
				grdCont.ColumnDefinitions = new ColumnDefinitionCollection { 
					new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) },
					new ColumnDefinition ()
				};

				var img = new CircledImage ();
				LayoutSettings.setLayoutImage (img, LayoutSettings.LayoutImage.ListImage);
				img.SetBinding (CachedImage.CacheUrlSource, "Image", BindingMode.OneWay, converter: imageSrcConverter);
				// Only Y is proportional, so the image sits at x 0, is centred vertically and
				// keeps its own size.
				AbsoluteLayout.SetLayoutBounds (img, new Rectangle (0.0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				AbsoluteLayout.SetLayoutFlags (img, AbsoluteLayoutFlags.YProportional);
				grdCont.Children.Add (new AbsoluteLayout { Children = { img } }, 0, 0);

				StackLayout slCont = new StackLayout {
                    VerticalOptions = LayoutOptions.CenterAndExpand
				};

				var lblTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListItem);
				// The title text arrives through the binding after the cell is built and changes
				// whenever the cell is reused. For that reason the image alt text is refreshed on
				// each Text change instead of being set once.
				lblTitle.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs ev) => 
				{
					if (ev.PropertyName == Label.TextProperty.PropertyName)
					{
						img.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text;
					}
				};
				lblTitle.SetBinding (Label.TextProperty, "Title");
				slCont.Children.Add (lblTitle);

			    var lblSubTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
				lblSubTitle.SetBinding (Label.TextProperty, "SubTitle");
				lblSubTitle.SetBinding (Label.IsVisibleProperty, "SubTitleVisible");
				slCont.Children.Add (lblSubTitle);

				if (showPartei)
				{
					var lblPartei = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
                    lblPartei.SetBinding(Label.TextProperty, "ParteiBez");
                    lblPartei.SetBinding(Label.IsVisibleProperty, "ParteiBezVisible");
                    slCont.Children.Add(lblPartei);
				}

				grdCont.Children.Add (slCont, 1, 0);

				return new ListBoxHelper.ViewCellListItem { View = grdCont };
			});
		}

		/// <summary>
		/// Same layout as the person template, except that the subtitle has no visibility binding
		/// and there is no party line.
		/// </summary>
		protected DataTemplate getKalenderItemTemplate()
		{
			return new DataTemplate(() =>
			{
				Grid grdCont = new Grid ();
				grdCont.ColumnDefinitions = new ColumnDefinitionCollection { 
					new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) },
					new ColumnDefinition ()
				};

				var img = new CircledImage ();
				LayoutSettings.setLayoutImage (img, LayoutSettings.LayoutImage.ListImage);
				img.SetBinding (CachedImage.CacheUrlSource, "Image", BindingMode.OneWay, converter: imageSrcConverter);
				AbsoluteLayout.SetLayoutBounds (img, new Rectangle (0.0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				AbsoluteLayout.SetLayoutFlags (img, AbsoluteLayoutFlags.YProportional);
				grdCont.Children.Add (new AbsoluteLayout { Children = { img } }, 0, 0);

				StackLayout slCont = new StackLayout {
                    VerticalOptions = LayoutOptions.CenterAndExpand
				};

				var lblTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListItem);
				lblTitle.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs ev) => 
				{
					if (ev.PropertyName == Label.TextProperty.PropertyName)
					{
						img.AltText = AppResourceTexts.sprbildfor + " " + lblTitle.Text;
					}
				};
				lblTitle.SetBinding (Label.TextProperty, "Title");
				slCont.Children.Add (lblTitle);

				var lblSubTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListSubItem);
				lblSubTitle.SetBinding (Label.TextProperty, "SubTitle");
				slCont.Children.Add (lblSubTitle);

				grdCont.Children.Add (slCont, 1, 0);

				return new ListBoxHelper.ViewCellListItem { View = grdCont };
			});
		}

		#endregion

		#region Content

		/// <summary>
		/// Adds the page header. An optional full-width image block comes first, then one content
		/// block with title and subtitle labels. Empty or null arguments skip their part, and when
		/// both texts are empty no text block is added. A non-empty title also becomes the page
		/// title. coloredBackground switches the block background and both text colours together.
		/// </summary>
		public void LoadStartElements(string headerImage, string headerTitle, string headerSubTitle = null, bool coloredBackground = false, bool headerSubTitleLineWrap = false)
		{
            if (!string.IsNullOrEmpty(headerTitle))
            {
                _pageTitle = headerTitle;
            }

            StackLayout slHeader = new StackLayout() { Spacing = 0, VerticalOptions = LayoutOptions.Center, BackgroundColor = coloredBackground ? LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundTitle2) : Color.White };

			if (!string.IsNullOrEmpty (headerTitle))
			{
				TextLabel lblHeaderTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
				lblHeaderTitle.TextColor = coloredBackground ? LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.TextColor2) : LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.TextColor1);
				lblHeaderTitle.Text = headerTitle;

				slHeader.Children.Add (lblHeaderTitle);
			}

			if (!string.IsNullOrEmpty (headerSubTitle))
			{
				TextLabel lblHeaderTitle = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailHeaderSubTitle);
				lblHeaderTitle.TextColor = coloredBackground ? LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.TextColor2) : LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.TextColor1);
				lblHeaderTitle.Text = headerSubTitle;

				// Without this flag the subtitle keeps the label layout's default line break mode.
				if (headerSubTitleLineWrap)
					lblHeaderTitle.LineBreakMode = LineBreakMode.WordWrap;

				slHeader.Children.Add (lblHeaderTitle);
			}

			if (!string.IsNullOrEmpty (headerImage))
			{
				// The image URL is sized to the container width and the detail image height, and
				// AspectFill crops the picture to fill that box.
				CachedImage imgStart = new CachedImage (false, true) {
                    HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailImage),
                    WidthRequest = LayoutSettings.appContainerWidth,
					UrlSource = imageSrcConverter.getResizedImageUrl (headerImage, (int)LayoutSettings.appContainerWidth, (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailImage), true),
					Aspect = Aspect.AspectFill
				};

				// Captured by the tap handler below and possibly overwritten by the info request.
				// A tap after the reply therefore carries the server alt text instead of the
				// title-based one.
				string AltText = null;

				if (!string.IsNullOrEmpty (headerTitle))
				{
					imgStart.AltText = AppResourceTexts.sprbildfor + " " + headerTitle + ". " + AppResourceTexts.sprclicktoopen;
					AltText = AppResourceTexts.sprbildfor + " " + headerTitle;
				}
				
				AbsoluteLayout alImage = new AbsoluteLayout ();
				
				StackLayout sl = new StackLayout { Children = { imgStart } };
				AbsoluteLayout.SetLayoutFlags (sl, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds (sl, new Rectangle (0.0, 0.0, 1.0, 1.0));
				alImage.Children.Add (sl);
				
				var lblFotoCopyRight = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelFotoOverlay);
				lblFotoCopyRight.VerticalOptions = LayoutOptions.FillAndExpand;
				lblFotoCopyRight.HorizontalOptions = LayoutOptions.EndAndExpand;
				lblFotoCopyRight.IsVisible = false;
				lblFotoCopyRight.BackgroundColor = Color.Black;

				StackLayout slTemp = new StackLayout { VerticalOptions=LayoutOptions.End, Opacity=0.5 };
				slTemp.Children.Add (lblFotoCopyRight);
				// With all flags proportional, y 1.0 aligns the strip's bottom edge with the
				// bottom of the image.
				AbsoluteLayout.SetLayoutBounds (slTemp, new Rectangle (0.0, 1.0, 1.0, 1.0));
				AbsoluteLayout.SetLayoutFlags (slTemp, AbsoluteLayoutFlags.All);
				alImage.Children.Add(slTemp);

				// Added before the text block, so the image appears above the title.
				addContainer (ContainerType.FullWidth, alImage, false);

				#region Image-Info

				// Only image URLs containing "getimage", ignoring case, are looked up. The full
				// URL is escaped into the fotourl parameter of the fotoinfo request, which uses
				// the connection field stored by LoadDetailData.
				if (headerImage.ToLower ().Contains ("getimage"))
				{
					Task.Factory.StartNew (async () => {

						List<jsonFotoInfo> fotoInfo = await connection.getDataList<jsonFotoInfo> (
							"fotoinfo",
							new KeyValuePair<string, string> ("fotourl", System.Uri.EscapeDataString (headerImage))
						);

						// The reply is applied on the main thread because it changes views. A null
						// or empty list leaves the defaults, and only the first entry is read.
						Device.BeginInvokeOnMainThread(() => 
						{
							if (fotoInfo != null && fotoInfo.Any ())
							{
								// Check on Copyright
								if (lblFotoCopyRight != null && !string.IsNullOrEmpty (fotoInfo[0].copyright))
								{
									lblFotoCopyRight.Text = " © ";
									lblFotoCopyRight.IsVisible = true;
								}

								// Check on Alt-Text
								if (!string.IsNullOrEmpty (fotoInfo[0].altbez))
								{
									imgStart.AltText = fotoInfo[0].altbez + ". " + AppResourceTexts.sprclicktoopen;
									AltText = fotoInfo[0].altbez;
								}
							}

							// Forces a relayout so the overlay that may now be visible gets
							// measured.
							alImage.ForceLayout ();
						});
					});
				}

				#endregion

				tgrHeaderImageClick = new TapGestureRecognizer();
				// Opens the header image in the full-screen photo view, preferring the captured
				// alt text and falling back to the image's own alt text.
				tgrHeaderImageClick.Tapped += (object sender, EventArgs e) => 
				{
					if (imgStart != null)
					{
						OnSwitchContent(sender, new LoadContentEventArgs() {
							Target = LoadContentEventArgs.SwitchTarget.FullscreenFotoView,
							SourceItemData = new fotogalerieItem () { Foto=imgStart.UrlSource, AltBez=!string.IsNullOrEmpty(AltText)?AltText:imgStart.AltText }
						});
					}
				};
				imgStart.GestureRecognizers.Add(tgrHeaderImageClick);
			}

			// The text block gets both top and bottom detail spacing.
			if (slHeader.Children.Count > 0)
				addContainer (ContainerType.Content, slHeader, true, true);
		}


		/// <summary>
		/// Entry point for loading. It stores the connection and data, optionally clears the body,
		/// resets the reminder switch list and runs the subclass's loadDetailData on a new
		/// background task. Any exception from loadDetailData is swallowed and reported only as
		/// loadSuccess false. In either case OnContentLoaded is raised on the main thread with the
		/// same connection and data.
		/// </summary>
		public void LoadDetailData(gem2go.data.Gem2GoHttpConnection connection, DetailLoadingData data, bool isRefresh = false)
		{
			this.connection = connection;
			this._loaderData = data;
			
			// Clearing happens before the background work starts, so old blocks never mix with new
			// ones.
			if (_loaderData != null && _loaderData.PageReload)
			{
				this.stackView.Children.Clear();
			}
			
			//Push-Switches
			pushSwitchesList = new List<PushSwitch>();
			
			// The task is started and not awaited, so this method returns before loading finishes;
			// callers learn the outcome only through OnContentLoaded.
			new Task(() => {

				bool loaded = false;

				try
				{
					loadDetailData(connection, data);
					loaded = true;

				} catch (Exception) {}

				Device.BeginInvokeOnMainThread(() => {
					this.OnContentLoaded (new ContentLoadedEventArgs() {
						loadSuccess = loaded,
						connection = connection,
						data = data
					});
				});

			}).Start();
		}

		/// <summary>
		/// Implemented by each subclass to fetch its data and add blocks. It runs on the background
		/// task started by LoadDetailData, and any exception it throws turns into a failed load.
		/// </summary>
		protected abstract void loadDetailData(gem2go.data.Gem2GoHttpConnection connection, DetailLoadingData data);

		/// <summary>
		/// Moves an image across the root layout in steps about 25 ms apart; each main-thread
		/// callback calls this method again until the image is hidden. Bounds are set with
		/// automatic size, and x and y act as proportional values only if the caller gave img
		/// proportional flags. yright is passed through unchanged.
		/// </summary>
		public void Animation(double x, double y, double rotateZ, bool xright, bool yright, bool rotateRight, TaggedImage img)
		{
			if (img != null)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					try
					{
						AbsoluteLayout.SetLayoutBounds (img, new Rectangle (x, y, -1, -1));
						img.Rotation = rotateZ;
						await Task.Delay(25);

						Random rdm = new Random ();

						// x moves by +0.005 when xright is set and by -0.0075 otherwise. The move
						// applies only while rotateRight is false; while rotating right, x stays
						// put. Example: x 0.5, xright true, rotateRight false gives 0.505.
						double npWith = xright ? x + 0.005 : x - 0.0075;
						double npRight = rotateRight ? x : npWith;

						double npTop = y;

						// Wrap-around: once x reaches -0.35 or less, the image restarts at 1.35
						// with a random top between 0.05 and 0.95, because Next(5, 96) yields 5 to
						// 95.
						if (npRight <= -0.35) 
						{
							npRight = 1.35;
							npTop = rdm.Next (5, 96) / 100.0;
						}

						double nRotate = img.Rotation;
						// Rotation swings by 2 degrees per step and turns back beyond ±15.
						// Example: rotation 14 turning right gives 16, which is over 15, so the
						// next step turns left to 14.
						nRotate = rotateRight ? nRotate + 2 : nRotate - 2;
						
						if (nRotate > 15)
							rotateRight = false;
						else if (nRotate < -15)
							rotateRight = true;

						// The chain stops as soon as img is hidden, and any exception during a
						// step also ends it silently.
						if (img != null && img.IsVisible)
							Animation (npRight, npTop, nRotate, xright, yright, rotateRight, img);
					}
					catch (Exception) {}
				});
			}
		}
	

		/// <summary>
		/// Selects the padding that addContainer applies. Content, Line and FormInput get left and
		/// right spacing, ContentToRight and ListOnDetail get left spacing only, and FullWidth gets
		/// none.
		/// </summary>
		public enum ContainerType 
		{
			Content,
			ContentToRight,
			Line,
			FullWidth,
			ListOnDetail,
			FormInput
		}

		/// <summary>
		/// Appends one block to stackView after optional wrapping and padding. A non-empty image
		/// wraps the block in a grid with a tappable thumbnail column. Top and bottom detail
		/// spacing are used only when requested; by default top is on and bottom is off. Every
		/// ContainerType overwrites the container's existing Padding.
		/// </summary>
		protected internal void addContainer(ContainerType type, Layout<View> container, bool useTopSpacing=true, bool useBotSpacing=false, string image=null, string altText=null)
		{
			if (!string.IsNullOrEmpty(image))
			{
				Grid grdCont = new Grid ();
				grdCont.ColumnDefinitions.Add (new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.SubListImage) });
				grdCont.ColumnDefinitions.Add (new ColumnDefinition());

				var img = new CircledImage ();
				LayoutSettings.setLayoutImage (img, LayoutSettings.LayoutImage.SubListImage);
				// The thumbnail URL is requested at list-image size.
				img.UrlSource = imageSrcConverter.getResizedImageUrl (image, (int)LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage), (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListImage), true);
				if (!string.IsNullOrEmpty (altText))
				{
					img.AltText = altText + ". " + AppResourceTexts.sprclicktoopen;
				}
				
				TapGestureRecognizer tgr = new TapGestureRecognizer();
				tgr.Tapped += (object sender, EventArgs e) => 
				{
					// The tap passes only the image URL to the photo view; altText is used just
					// for the accessibility text.
					OnSwitchContent(sender, new LoadContentEventArgs() {
						Target = LoadContentEventArgs.SwitchTarget.FullscreenFotoView,
						SourceItemData = new fotogalerieItem () { Foto=img.UrlSource }
					});
				};
				img.GestureRecognizers.Add(tgr);
				
				grdCont.Children.Add (new StackLayout { Padding = new Thickness(0, 5, 0, 0), Children = { img }, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start }, 0, 0);
				grdCont.Children.Add (container, 1, 0);

				// From here on, container is the wrapper grid, so the padding below lands on the
				// grid rather than on the caller's layout.
				container = grdCont;
			}

			// Example: Content with both spacings on gives Thickness(left spacing, top spacing,
			// right spacing, bottom spacing). FullWidth with the defaults gives Thickness(0, top
			// spacing, 0, 0).
			int PaddingTop = 0, PaddingBot = 0;

			if (useTopSpacing)
				PaddingTop = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop);

			if (useBotSpacing)
				PaddingBot = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot);

			if (type == ContainerType.ContentToRight)
				container.Padding = new Thickness (LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), PaddingTop, 0, PaddingBot);

			else if (type == ContainerType.Line || type == ContainerType.Content)
				container.Padding = new Thickness (LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), PaddingTop, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), PaddingBot);

			else if (type == ContainerType.ListOnDetail)
				container.Padding = new Thickness (LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), PaddingTop, 0, PaddingBot);

			else if (type == ContainerType.FormInput)
				container.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), PaddingTop, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), PaddingBot);

			else if (type == ContainerType.FullWidth)
				container.Padding = new Thickness (0, PaddingTop, 0, PaddingBot);

			stackView.Children.Add (container);
		}

		/// <summary>
		/// Wraps a single view in a StackLayout and adds it with top spacing. On platforms where
		/// the OnPlatform call yields true, a WebViewRender that does not yet allow link clicks is
		/// switched to allow them and gets a navigation hook. Because the flag is then set, the
		/// hook is never attached twice to the same view.
		/// </summary>
		protected void addContainer(ContainerType type, View layout)
		{
			StackLayout stContainer = new StackLayout ();
			stContainer.Children.Add (layout);

			if (DeviceExtensions.OnPlatform<bool>(true, true, false) && layout is WebViewRender && !((WebViewRender)layout).AllowLinkKlick)
			{
				((WebViewRender)layout).AllowLinkKlick = true;
				((WebViewRender)layout).OnNavigateTo += (object s, Uri u) => 
				{
					String url = u.ToString();

					// App Url
					if (url.StartsWith("gem2go://"))
						OnSwitchContent(this, new LoadContentByUrlEventArgs() { Url=url });

					// Browse Url
					else if (url.StartsWith("http") || url.StartsWith("mailto:") || url.StartsWith ("tel:"))
					{
						if (url.ToLower().Contains("getimage.ashx") || url.ToLower().Contains("getremoteimage.ashx"))
							OnSwitchContent(this, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.FullscreenFotoView, SourceItemData = new fotogalerieItem { Foto = url } });

						else
							OnSwitchContent(this, new ActionLoadEventArgs() { TypeOfAction = ActionType.Web, ActionValue = url });

						return true;
					}

					// child Url
					return (url != "about:blank");
				};
			}
			
			addContainer(type, stContainer, true);
		}

		#endregion

		#region ActionBar

		/// <summary>
		/// SkipOnActionBar hides an item from the row while still letting it drive the hot button.
		/// Items with IsHighPriority are never chosen for hiding.
		/// </summary>
		private class ActionBarItem
		{
			public ActionType actionType {get;set;}

			public object actionData {get;set;}

			public string actionText {get;set;}

			public bool IsHighPriority {get;set;}

			public bool SkipOnActionBar {get;set;}
		}

		/// <summary>
		/// Carries an ActionType and its payload to OnSwitchContent. In this class the payload is a
		/// URL string for Web, ContactData for Telefon and Mail from the contact block,
		/// CalendarData for Calender, and a pushTags for PushTagAdd and PushTagDel.
		/// </summary>
		public class ActionLoadEventArgs : EventArgs
		{
			public ActionType TypeOfAction { get; set; }

			public object ActionValue { get; set; }
		}

		/// <summary>
		/// Item wrapper for a file. The title is FileBez, the subtitle is FileSize, there is no
		/// image, and loadJsonData returns false, so it is not filled from JSON.
		/// </summary>
		public class FileData : itemBase
		{
			public string FileUrl { get; set; }

			public string FileBez { get; set; }

			public string FileSize { get; set; }

			public string FileExtension { get; set; }

			protected override string getTitle()
			{
				return FileBez;
			}

			protected override string getSubTitle()
			{
				return FileSize;
			}

			protected override string getImage()
			{
				return null;
			}

			protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
			{
				return false;
			}
		}

		/// <summary>
		/// Types without a case in addActionGridItem's switch (Calender, PushTagAdd, PushTagDel and
		/// AppFunction) get no column from it.
		/// </summary>
		public enum ActionType
		{
			PushTagAdd,
			PushTagDel,
			Telefon,
			Mail,
			Calender,
			Web,
			CalenderEvents,
			File,
			Contact,
			AppFunction,
			scrollViewScrollToPosKalender,
			scrollViewScrollToPosAnhang,
			Review,
			StartSchnitzeljagd,
			SNLogin,
			Bestenliste,
			ResetSchnitzeljagd,
			NextSnPoi
		}

		/// <summary>
		/// Add an action-item to the action-bar
		/// </summary>
		protected void addActionBarItem(ActionType type, object actionData, string sText = null)
		{
			if (actionItemsData == null)
				actionItemsData = new List<ActionBarItem>();

			// Items are kept in call order, which is also column order. The priority flag is fixed
			// here by type: CalenderEvents, File, Review, StartSchnitzeljagd, SNLogin,
			// Bestenliste, ResetSchnitzeljagd and NextSnPoi are kept, while the others may be
			// hidden when space runs out.
			actionItemsData.Add(new ActionBarItem() { actionData = actionData, actionText = sText, actionType = type, IsHighPriority = type==ActionType.CalenderEvents || type==ActionType.File || type==ActionType.Review || type==ActionType.StartSchnitzeljagd || type==ActionType.SNLogin || type==ActionType.Bestenliste || type==ActionType.ResetSchnitzeljagd || type==ActionType.NextSnPoi });
		}

		/// <summary>
		/// Decides whether the action row appears. It returns false with no items. Outside kiosk
		/// mode (KioskGnr 0) any item counts. With a positive KioskGnr only File, CalenderEvents or
		/// Review items count, and a negative KioskGnr always hides the row.
		/// </summary>
		protected bool hasActionBarItems()
		{
			if (actionItemsData != null && actionItemsData.Count > 0)
			{
				if (App.KioskGnr != 0)
				{
					// bei Kiosk muss es eine Datei oder ein Kalender-Event sein
					if (App.KioskGnr > 0)
						return (actionItemsData.Any(a => a.actionType == ActionType.File || a.actionType == ActionType.CalenderEvents || a.actionType == ActionType.Review));

					// bei Partner-App kein Button anzeigen
					return false;
				}
				
				return true;
			}

			return false;
		}

		/// <summary>
		/// Create the action-row
		/// </summary>
		protected void addActionsGrid()
		{
			// Nothing is built unless hasActionBarItems allows the row.
			if (!hasActionBarItems())
				return;

			Grid grdActions = new Grid
			{
				BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
				HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ActionRow),
				RowSpacing = 0
			};

			int iActionItems, iTotalWidth;

            iActionItems = actionItemsData.Count();
            iTotalWidth = (int)(LayoutSettings.appContainerWidth - LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft) - LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight));

            // Hides low-priority items one at a time, first in list order, while the visible count
            // times (ActionCol width + 1 for the separator) is at least the width between the
            // content margins. Example: width 300 and ActionCol 80 with four visible items gives 4
            // × 81 = 324 ≥ 300, so one is hidden; 3 × 81 = 243 then fits. The loop also stops
            // after at most one pass per item, or once no hideable item remains.
            while ((actionItemsData.Count(x => !x.SkipOnActionBar) * (LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ActionCol) + 1) >= iTotalWidth) && iActionItems-- > 0)
			{
				// remove all not high-priority items
				ActionBarItem abi = actionItemsData.FirstOrDefault(x => !x.IsHighPriority && !x.SkipOnActionBar);

				if (abi == null)
					break;

				abi.SkipOnActionBar = true;
			}

			// Hidden items are still passed on, because addActionGridItem can still turn them into
			// the hot button.
			foreach (ActionBarItem data in actionItemsData)
			{
				addActionGridItem(grdActions, data);
			}
		
			addContainer (ContainerType.Content, grdActions, false);
		}

		/// <summary>
		/// Add an element to the action-row
		/// </summary>
		/// <param name="actionGrid">Grid-container</param>
		private void addActionGridItem(Grid actionGrid, ActionBarItem data)
		{
			TextLabel lbl;

			FontAwesomeIconTextLabel imgFont = null;

			// On any device that is not a phone, phone actions are dropped entirely, hot button
			// included.
			if (Device.Idiom != TargetIdiom.Phone && data.actionType == ActionType.Telefon)
				 return;

			TapGestureRecognizer tgr = new TapGestureRecognizer();
			
			// The tap payload is prepared for non-scroll items. Most types open a view through
			// LoadContentEventArgs with their data cast to itemBase; StartSchnitzeljagd opens the
			// map with getOnMapClickData; the remaining types become an ActionLoadEventArgs
			// carrying the raw data.
			if (data.actionType != ActionType.scrollViewScrollToPosKalender && data.actionType != ActionType.scrollViewScrollToPosKalender)
			{
				if (data.actionType == ActionType.Review)
					tgr.CommandParameter = new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Review, SourceItemData = (itemBase)data.actionData };

				else if (data.actionType == ActionType.StartSchnitzeljagd)
					tgr.CommandParameter = new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.MapView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.detailSchnitzeljagd, MapData=getOnMapClickData() };

				else if (data.actionType == ActionType.SNLogin)
					tgr.CommandParameter = new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.smartNewsLogin, SourceItemData = (itemBase)data.actionData };

		        else if (data.actionType == ActionType.ResetSchnitzeljagd)
		            tgr.CommandParameter = new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.schnitzeljagdReset, SourceItemData = (itemBase)data.actionData };
                    
				else if (data.actionType == ActionType.NextSnPoi)
					tgr.CommandParameter = new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.listSchnitzeljagdHints, SourceItemData = (itemBase)data.actionData };

				else if (data.actionType == ActionType.Bestenliste)
					tgr.CommandParameter = new LoadContentEventArgs { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.smartNewsRangliste, SourceItemData = (itemBase)data.actionData };

				else if (data.actionType == ActionType.CalenderEvents)
					tgr.CommandParameter = new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Veranstaltung, SourceItemData = (itemBase)data.actionData };
				
				else
					tgr.CommandParameter = new ActionLoadEventArgs() { TypeOfAction = data.actionType, ActionValue = data.actionData };
			}

			// A column is built when the item is not hidden outside kiosk mode. With a positive
			// KioskGnr, File, CalenderEvents and Review items get one regardless of the hidden
			// flag.
			if ((!data.SkipOnActionBar && App.KioskGnr == 0) || (App.KioskGnr > 0 && (data.actionType == ActionType.File || data.actionType == ActionType.CalenderEvents || data.actionType == ActionType.Review)))
			{
				switch (data.actionType)
				{
					case ActionType.Telefon:
						lbl = new TextLabel () { Text = data.actionText ?? AppResourceTexts.actionTelefon };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = FontAwesome.FAPhone;
						break;

					case ActionType.Mail:
						lbl = new TextLabel () { Text = data.actionText ?? AppResourceTexts.actionMail };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = FontAwesome.FAEnvelope;
						break;

					case ActionType.CalenderEvents:
						lbl = new TextLabel ();
						if (!string.IsNullOrEmpty(data.actionText))
							lbl.Text = data.actionText;

						else if (data.actionData is veranstaltungItem)
							lbl.Text = ((veranstaltungItem)data.actionData).Dates.Count() > 1 ? AppResourceTexts.actionTermine : AppResourceTexts.actionCalender;

						else lbl.Text = AppResourceTexts.actionCalender;

						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = FontAwesome.FACalendar;
						break;

					case ActionType.scrollViewScrollToPosKalender:
						lbl = new TextLabel ();
						if (!string.IsNullOrEmpty(data.actionText))
							lbl.Text = data.actionText;
						else lbl.Text = AppResourceTexts.lblTermine;

						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = FontAwesome.FACalendar;
						break;

					case ActionType.scrollViewScrollToPosAnhang:
						lbl = new TextLabel ();
						lbl.Text = AppResourceTexts.lblAnlagen;

						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = FontAwesome.FAAngleDown;
						break;

					case ActionType.Contact:
						lbl = new TextLabel () { Text = data.actionText ?? AppResourceTexts.actionSaveContact };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = FontAwesome.FAUserCog;
						break;

					case ActionType.File:
						lbl = new TextLabel () { Text = data.actionText ?? AppResourceTexts.actionFile };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = FontAwesome.FAFileDownload;
						break;

					case ActionType.Web:
						lbl = new TextLabel () { Text = data.actionText ?? AppResourceTexts.actionWeb };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = FontAwesome.FAGlobe;
						break;

					case ActionType.Review:
						lbl = new TextLabel () { Text = data.actionText ?? AppResourceTexts.lblBewerten };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeSolidAction);
						imgFont.Text = FontAwesome.FAStar;
						break;

                    case ActionType.ResetSchnitzeljagd:
                        lbl = new TextLabel() { Text = AppResourceTexts.lblneustarten};
                        imgFont = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
                        imgFont.Text = FontAwesome.FAUndo;
                        break;

					case ActionType.StartSchnitzeljagd:
						// Label and icon reflect whether App.taskSchnitzelJagd is running when the
						// row is built; the tap handler below toggles both.
						lbl = new TextLabel () { Text = data.actionText ?? (App.taskSchnitzelJagd==null ? AppResourceTexts.lblSnStart : AppResourceTexts.lblSnStop) };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = (App.taskSchnitzelJagd == null) ? FontAwesome.FAPlay : FontAwesome.FAStop;
						break;

					case ActionType.SNLogin:
						// The icon shows sign-out when both stored settings are non-empty and
						// sign-in otherwise; the label text stays the same.
						string biv = SqlDatabase.getSetting<string> (0, userSetting.SettingType.SnUserBiv, "");
						string pass = SqlDatabase.getSetting<string> (0, userSetting.SettingType.SnUserPwd, "");

						bool bUserLogin = !string.IsNullOrEmpty (biv) && !string.IsNullOrEmpty (pass);

						lbl = new TextLabel () { Text = AppResourceTexts.lblProfil };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = (bUserLogin ? FontAwesome.FASignOut : FontAwesome.FASignIn);
						break;

					case ActionType.Bestenliste:
						lbl = new TextLabel () { Text = data.actionText ?? AppResourceTexts.lblBestenliste };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightAction);
						imgFont.Text = FontAwesome.FAAward;
						break;

					case ActionType.NextSnPoi:
						lbl = new TextLabel () { Text = data.actionText };
						imgFont = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeSolidAction);
						// Binoculars while App.nextPoi holds a value, the award icon when it
						// equals int.MinValue.
						imgFont.Text = (App.nextPoi != int.MinValue ? FontAwesome.FABinoculars : FontAwesome.FAAward);
						break;

					default:
						// Because of this return, types without a case get neither a column nor a
						// hot button.
						return;
				}

				CircledImage imgCircle = new CircledImage ();

				if (lbl != null)
				{
					imgCircle.AltText = AppResourceTexts.spriconfor + " " + lbl.Text;
				}

				LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailActionText, lbl);

				AbsoluteLayout alIcon = new AbsoluteLayout ();
				StackLayout stackIcon = new StackLayout () { VerticalOptions = LayoutOptions.Center };

				// The circle diameter is 4.1% of the app container height; for example, 800 gives
				// 32.8.
				imgCircle.WidthRequest = LayoutSettings.appContainerHeight * 0.041;
				imgCircle.HeightRequest = imgCircle.WidthRequest;

				imgCircle.BorderColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.IconColor);
				alIcon.Children.Add (imgCircle, new Rectangle (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

				// Every column after the first is preceded by a 1-wide separator column whose line
				// is centred and 54% of the row height.
				if (actionGrid.ColumnDefinitions.Count > 0)
				{
					BoxView seperator = new BoxView { WidthRequest = 1, Color = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.ActionForeground) };

					AbsoluteLayout alSep = new AbsoluteLayout ();
					AbsoluteLayout.SetLayoutBounds (seperator, new Rectangle (0, 0.5, 1, 0.54));
					AbsoluteLayout.SetLayoutFlags (seperator, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
					alSep.Children.Add (seperator);

					actionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = 1 });
					actionGrid.Children.Add (alSep, actionGrid.ColumnDefinitions.Count - 1, 0);
				}

				stackIcon.Children.Add (alIcon);
				if (imgFont != null)
				{
					AbsoluteLayout.SetLayoutBounds (imgFont, new Rectangle (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
					AbsoluteLayout.SetLayoutFlags (imgFont, AbsoluteLayoutFlags.PositionProportional);

					alIcon.Children.Add (imgFont);
				}

				stackIcon.Children.Add (lbl);

				// A single first column hugs the left edge; once a second item arrives, the first
				// column's stack is centred instead.
				if (actionGrid.ColumnDefinitions.Count == 0)
					stackIcon.HorizontalOptions = LayoutOptions.Start;
				else
					actionGrid.Children [0].HorizontalOptions = LayoutOptions.Center;

				// ColumnDefinitions.Count - 1 is the column just added, so items and separators
				// alternate: item 0, separator 1, item 2, and so on.
				actionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ActionCol) });
				actionGrid.Children.Add (stackIcon, actionGrid.ColumnDefinitions.Count - 1, 0);

				// Scroll actions scroll the body so the view in actionData ends at the bottom of
				// the screen; if actionData is not a View, the tap does nothing.
				if (data.actionType == ActionType.scrollViewScrollToPosKalender || data.actionType == ActionType.scrollViewScrollToPosAnhang)
				{
					if (data.actionData is View)
					{
						tgr.Tapped += (object sender, EventArgs e) => 
						{
                            scrollView.ScrollToAsync ((View)data.actionData, ScrollToPosition.End, true);
						};
					}
				}

				else if (data.actionType == ActionType.StartSchnitzeljagd)
				{
					tgr.Tapped += (object sender, EventArgs e) => 
					{
						// When the type equals 6992 and no SnUserBiv setting is stored, the user
						// is asked first. Confirming with Yes or Ok, chosen per platform, opens
						// the login view, and nothing is started in this tap.
						if (data.actionData != null && data.actionData is schnitzeljagdItem && ((schnitzeljagdItem)data.actionData).schnitzeljagdtyp == 6992 && string.IsNullOrEmpty(SqlDatabase.getSetting<string>(0, userSetting.SettingType.SnUserBiv, "")))
						{
							Device.BeginInvokeOnMainThread(() => 
							{
								App.GetMessageBoxDialog.Invoke(AppResourceTexts.dlgTitleNote, AppResourceTexts.txtCreateSNProfil, 
									DeviceExtensions.OnPlatform<App.MessageBoxButtons>(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok),
									new App.MessageBoxButtonCallback((se, em) => 
									{
										if (em.ButtonClicked == DeviceExtensions.OnPlatform<App.MessageBoxButtons>(App.MessageBoxButtons.Yes,App.MessageBoxButtons.Yes,App.MessageBoxButtons.Ok))
											OnSwitchContent(sender, new LoadContentEventArgs() {
												Target = LoadContentEventArgs.SwitchTarget.GenericView,
												TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.smartNewsLogin,
												SourceItemData = (itemBase)data.actionData
											});
									})
								);
							});

							return;
						}

						// Permission is checked on every tap, even when the task is only being
						// stopped.
						bool bLocationPermission = App.CheckPermission (new App.AppPermission[]{App.AppPermission.Location}, true, null);

						// A running task is stopped and the button returns to its start state.
						// Otherwise the button switches to stop, but only with location
						// permission. The task and the map view start only if actionData is also a
						// schnitzeljagdItem; label and icon change even when it is not.
						if (App.taskSchnitzelJagd != null)
						{
							lbl.Text = AppResourceTexts.lblSnStart;
							imgFont.Text = FontAwesome.FAPlay;

							App.StopSchnitzelJagdTask();
						}

						else
						{
							if (bLocationPermission)
							{
                                lbl.Text = AppResourceTexts.lblSnStop;
                                imgFont.Text = FontAwesome.FAStop;

                                if (data.actionData != null && data.actionData is schnitzeljagdItem)
                                {
                                    App.StartSchnitzelJagdTask(((schnitzeljagdItem)data.actionData).Gnr, ((schnitzeljagdItem)data.actionData).onrAsInt);
                                    OnSwitchContent(sender, (EventArgs)tgr.CommandParameter);
                                }
                            }
						}
					};
				}

				else if (data.actionType == ActionType.ResetSchnitzeljagd)
				{
					// Asks for confirmation and sends the prepared reset request only after Yes or
					// Ok.
					tgr.Tapped += (object sender, EventArgs e) =>
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							App.GetMessageBoxDialog.Invoke(AppResourceTexts.dlgTitleNote, AppResourceTexts.txtschnitzeljagdrestart,
								DeviceExtensions.OnPlatform<App.MessageBoxButtons>(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok),
								new App.MessageBoxButtonCallback((se, em) =>
								{
									if (em.ButtonClicked == DeviceExtensions.OnPlatform<App.MessageBoxButtons>(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
									{
										OnSwitchContent(sender, (EventArgs)tgr.CommandParameter);
									}
								})
							);
						});
					};
				}
				else
				{
					tgr.Tapped += (object sender, EventArgs e) => 
					{
						OnSwitchContent(sender, (EventArgs)tgr.CommandParameter);
					};
				}

				// The whole icon-and-label stack is the tap target.
				stackIcon.GestureRecognizers.Add(tgr);
			}

			else if (data.actionType == ActionType.scrollViewScrollToPosKalender || data.actionType == ActionType.scrollViewScrollToPosAnhang)
			{
				if (data.actionData is View)
				{
					tgr.Tapped += (object sender, EventArgs e) => {

						scrollView.ScrollToAsync ((View)data.actionData, ScrollToPosition.End, true);
					};
				}
			}

			else
			{
				tgr.Tapped += (object sender, EventArgs e) => {

					OnSwitchContent(sender, (EventArgs)tgr.CommandParameter);
				};
			}

			// Outside kiosk mode, the first phone, contact, mail or web item, hidden or not,
			// becomes a floating button on the root layout that shares the item's tap recognizer.
			// Later items leave the button unchanged.
			if (actionImage == null && App.KioskGnr == 0)
			{
				if (data.actionType == ActionType.Telefon)
				{
                    actionImage = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAPhone, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
                    actionImage.AltText = data.actionText ?? AppResourceTexts.actionTelefon;
				}
				else if (data.actionType == ActionType.Contact)
				{
					actionImage = new ActionImage (LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAUserCog, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
					actionImage.AltText = data.actionText ?? AppResourceTexts.actionSaveContact;
				}
				else if (data.actionType == ActionType.Mail)
				{
					actionImage = new ActionImage (LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAEnvelope, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
					actionImage.AltText = data.actionText ?? AppResourceTexts.actionMail;
				}
				else if (data.actionType == ActionType.Web)
				{
					actionImage = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FAGlobe, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
					actionImage.AltText = data.actionText ?? AppResourceTexts.actionWeb;

				}

				if (actionImage != null)
				{
					// A non-empty actionText replaces the alt text. The null fallback above does
					// not cover an empty string, and this check does.
					if (!string.IsNullOrEmpty(data.actionText))
						actionImage.AltText = data.actionText;
					
					// The position comes from the HotButton width and height settings, used as
					// proportional coordinates with automatic size.
					AbsoluteLayout.SetLayoutBounds (actionImage, new Rectangle (LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.HotButton), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.HotButton), -1, -1));
					AbsoluteLayout.SetLayoutFlags (actionImage, AbsoluteLayoutFlags.PositionProportional);
					alRootLayout.Children.Add (actionImage);
					actionImage.GestureRecognizers.Add (tgr);

				}
			}
		}

		#endregion
		
		#region ContactBlock

		protected class ContactBlockData 
		{ 
			public string Bezeichnung { get; set; }

			public string TitelVorangestellt { get; set; }

			public string Vorname { get; set; }

			public string Nachname { get; set; }

			public string TitelNachgestellt { get; set; }

			public string Strasse { get; set; }

			public string Hausnummer { get; set; }

			public string Plz { get; set; }

			public string Ort { get; set; }

			public string Telefon1 { get; set; }

			public string Telefon2 { get; set; }

			public string Mobile { get; set; }

			public string FaxNummer { get; set; }

			public string EMail { get; set; }

			public string EMailPrivat { get; set; }

			public string PEC { get; set; }

			public string Web { get; set; }

			public string WebBez { get; set; }
		}

		/// <summary>
		/// Builds a contact block under a header label, with one label per non-empty field: name,
		/// street, postcode and place, phones, fax, e-mails and website. It returns null when no
		/// field produced a label, since the header is then the only child. Otherwise the caller
		/// still has to add the returned layout.
		/// </summary>
		protected StackLayout addContactBlock(string Header, ContactBlockData data)
		{
			StackLayout slContact = new StackLayout ();

			TextLabel lblContactHeader = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
			lblContactHeader.Text = Header;
			slContact.Children.Add (lblContactHeader);

			TextLabel lblContactText;

			if (!string.IsNullOrEmpty (data.Bezeichnung))
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewTextBold);
				// Bezeichnung gets its own bold line above the person's name.
				lblContactText.Text = string.Format ("{0}", data.Bezeichnung);
				slContact.Children.Add (lblContactText);
			}

			// Name parts are joined with single spaces, and a trailing title follows after a
			// comma. Example: "Dr.", "X", "Y", "MSc" gives "Dr. X Y, MSc". With only the trailing
			// title the result is ", MSc".
			StringBuilder sbName = new StringBuilder ();
			if (!string.IsNullOrEmpty (data.TitelVorangestellt))
				sbName.AppendFormat ("{0}{1}", sbName.Length > 0 ? " " : "", data.TitelVorangestellt);
			
			if (!string.IsNullOrEmpty (data.Vorname))
				sbName.AppendFormat ("{0}{1}", sbName.Length > 0 ? " " : "", data.Vorname);

			if (!string.IsNullOrEmpty (data.Nachname))
				sbName.AppendFormat ("{0}{1}", sbName.Length > 0 ? " " : "", data.Nachname);

			if (!string.IsNullOrEmpty (data.TitelNachgestellt))
				sbName.AppendFormat (", {0}", data.TitelNachgestellt);

			if (sbName.Length > 0)
			{
				lblContactText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                lblContactText.Text = sbName.ToString().Trim();
				slContact.Children.Add (lblContactText);
			}

			#region Strasse

			// Street and house number each get a trailing space and the result is trimmed; "Main
			// St" and "5" give "Main St 5".
			StringBuilder Address = new StringBuilder();
			if (!string.IsNullOrEmpty (data.Strasse))
				Address.AppendFormat ("{0} ", data.Strasse);

			if (!string.IsNullOrEmpty (data.Hausnummer))
				Address.AppendFormat ("{0} ", data.Hausnummer);

			if (Address.Length > 0)
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
				lblContactText.Text = Address.ToString().Trim();
				slContact.Children.Add (lblContactText);
			}

			StringBuilder Place = new StringBuilder();
			if (!string.IsNullOrEmpty (data.Plz))
				Place.AppendFormat ("{0} ", data.Plz);

			if (!string.IsNullOrEmpty (data.Ort))
				Place.AppendFormat ("{0} ", data.Ort);

			if (Place.Length > 0)
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
                lblContactText.Text = Place.ToString().Trim();
				slContact.Children.Add (lblContactText);
			}

			#endregion

			#region Telefon

			if (!string.IsNullOrEmpty (data.Telefon1))
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
				// A single number uses the generic phone label; with both numbers set, the
				// numbered labels are used.
				lblContactText.Text = string.Format ("{0}: {1}", string.IsNullOrEmpty (data.Telefon2) ? AppResourceTexts.contactBlockTelefon : AppResourceTexts.contactBlockTelefon1, data.Telefon1);
				slContact.Children.Add (lblContactText);

				// Phone lines are tappable only on phones outside kiosk mode, and the payload
				// carries the number together with the name parts.
				if (Device.Idiom == TargetIdiom.Phone && App.KioskGnr == 0)
				{
					TapGestureRecognizer tgr = new TapGestureRecognizer ();

					tgr.Tapped += (object sender, EventArgs e) =>
					{
						// CommandParameter is assigned after this handler is attached but before
						// any tap can happen, so the handler always reads the filled payload.
						OnSwitchContent (sender, (ActionLoadEventArgs)tgr.CommandParameter);
					};

					// Only send the phone number, without "tel:"
					tgr.CommandParameter = new ActionLoadEventArgs () { TypeOfAction = ActionType.Telefon, ActionValue = new ContactData {
						Telefon1 = data.Telefon1,
						TitelVorangestellt = data.TitelVorangestellt,
						TitelNachgestellt = data.TitelNachgestellt,
						Vorname = data.Vorname,
						Nachname = data.Nachname
					}};

					lblContactText.GestureRecognizers.Add (tgr);
				}
			}

			if (!string.IsNullOrEmpty(data.Telefon2))
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
				lblContactText.Text = string.Format ("{0}: {1}", string.IsNullOrEmpty (data.Telefon1) ? AppResourceTexts.contactBlockTelefon : AppResourceTexts.contactBlockTelefon2, data.Telefon2);
				slContact.Children.Add (lblContactText);

				if (Device.Idiom == TargetIdiom.Phone && App.KioskGnr == 0)
				{
					TapGestureRecognizer tgr = new TapGestureRecognizer ();

					tgr.Tapped += (object sender, EventArgs e) =>
					{
						OnSwitchContent (sender, (ActionLoadEventArgs)tgr.CommandParameter);
					};

					// Only send the phone number, without "tel:"
					tgr.CommandParameter = new ActionLoadEventArgs () { TypeOfAction = ActionType.Telefon, ActionValue = new ContactData {
						Telefon1 = data.Telefon2,
						TitelVorangestellt = data.TitelVorangestellt,
						TitelNachgestellt = data.TitelNachgestellt,
						Vorname = data.Vorname,
						Nachname = data.Nachname
					}};

					lblContactText.GestureRecognizers.Add (tgr);
				}
			}

			#endregion
			
			#region Fax

			if (!string.IsNullOrEmpty(data.FaxNummer))
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
				lblContactText.Text = string.Format ("{0}: {1}", AppResourceTexts.contactBlockFax, data.FaxNummer);
				slContact.Children.Add (lblContactText);
			}
			
			#endregion
			
			#region EMail

			if (!string.IsNullOrEmpty (data.EMail))
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
				lblContactText.Text = string.Format ("{0}: {1}", AppResourceTexts.contactBlockEMail, data.EMail);
				slContact.Children.Add (lblContactText);

				// E-mail lines are tappable outside kiosk mode on every device type.
				if (App.KioskGnr == 0)
				{
					TapGestureRecognizer tgr = new TapGestureRecognizer ();
					
					tgr.Tapped += (object sender, EventArgs e) => {
						
						OnSwitchContent (sender, (ActionLoadEventArgs)tgr.CommandParameter);
					};
					
					// Only send the email address, without "mailto:"
					tgr.CommandParameter = new ActionLoadEventArgs () { TypeOfAction = ActionType.Mail, ActionValue = new ContactData {
						EMail = data.EMail,
						TitelVorangestellt = data.TitelVorangestellt,
						TitelNachgestellt = data.TitelNachgestellt,
						Vorname = data.Vorname,
						Nachname = data.Nachname
					} };
					
					lblContactText.GestureRecognizers.Add (tgr);
				}
			}

			if (!string.IsNullOrEmpty (data.EMailPrivat))
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
				lblContactText.Text = string.Format ("{0}: {1}", AppResourceTexts.contactBlockEMailPrivat, data.EMailPrivat);
				slContact.Children.Add (lblContactText);

				if (App.KioskGnr == 0)
				{
					TapGestureRecognizer tgr = new TapGestureRecognizer ();
					
					tgr.Tapped += (object sender, EventArgs e) => {
						
						OnSwitchContent (sender, (ActionLoadEventArgs)tgr.CommandParameter);
					};
					
					// Only send the email address, without "mailto:"
					tgr.CommandParameter = new ActionLoadEventArgs () { TypeOfAction = ActionType.Mail, ActionValue = new ContactData {
						EMail = data.EMailPrivat,
						TitelVorangestellt = data.TitelVorangestellt,
						TitelNachgestellt = data.TitelNachgestellt,
						Vorname = data.Vorname,
						Nachname = data.Nachname
					} };
					
					lblContactText.GestureRecognizers.Add (tgr);
				}
			}

			if (!string.IsNullOrEmpty (data.PEC))
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
				// PEC addresses go out as a Mail action, just like the other addresses.
				lblContactText.Text = string.Format ("{0}: {1}", AppResourceTexts.contactBlockPEC, data.PEC);
				slContact.Children.Add (lblContactText);

				if (App.KioskGnr == 0)
				{
					TapGestureRecognizer tgr = new TapGestureRecognizer ();
					
					tgr.Tapped += (object sender, EventArgs e) => {
						
						OnSwitchContent (sender, (ActionLoadEventArgs)tgr.CommandParameter);
					};
					
					// Only send the email address, without "mailto:"
					tgr.CommandParameter = new ActionLoadEventArgs () { TypeOfAction = ActionType.Mail, ActionValue = new ContactData {
						EMail = data.PEC,
						TitelVorangestellt = data.TitelVorangestellt,
						TitelNachgestellt = data.TitelNachgestellt,
						Vorname = data.Vorname,
						Nachname = data.Nachname
					} };
					
					lblContactText.GestureRecognizers.Add (tgr);
				}
			}
			
			#endregion

			#region Website

			if (!string.IsNullOrEmpty (data.Web))
			{
				lblContactText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailViewText);
				// A set WebBez is shown in place of the raw URL, but a tap always opens Web.
				lblContactText.Text = string.Format ("{0}: {1}", AppResourceTexts.contactBlockWeb, !string.IsNullOrEmpty(data.WebBez) ? data.WebBez : data.Web);
				slContact.Children.Add (lblContactText);

				if (App.KioskGnr == 0)
				{
					TapGestureRecognizer tgr = new TapGestureRecognizer ();
					
					tgr.Tapped += (object sender, EventArgs e) => {
						
						OnSwitchContent (sender, (ActionLoadEventArgs)tgr.CommandParameter);
					};
					
					tgr.CommandParameter = new ActionLoadEventArgs () { TypeOfAction = ActionType.Web, ActionValue = data.Web };
					
					lblContactText.GestureRecognizers.Add (tgr);
				}
			}

			#endregion
						
			// More than one child means at least one field was added below the header.
			if (slContact.Children.Count > 1)
				return slContact;

			return null;
		}

		#endregion
		
		#region Reminder-Push

		/// <summary>
		/// Reports whether one of the three picker lists is open, checking day, hour and minute in
		/// that order. With hide set, it closes the first open one found and leaves the others. It
		/// returns false when no list exists or none is visible.
		/// </summary>
		protected bool IsPushSettingsVisible(bool hide)
		{
			if (lvPushDay != null && lvPushDay.IsVisible)
			{
				if (hide)
					lvPushDay.IsVisible = false;
				
				return true;
			}
            
			if (lvPushTimeHour != null && lvPushTimeHour.IsVisible)
			{
				if (hide)
					lvPushTimeHour.IsVisible = false;
				
				return true;
			}
            
			if (lvPushTimeMinute != null && lvPushTimeMinute.IsVisible)
			{                
				if (hide)
					lvPushTimeMinute.IsVisible = false;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds the reminder row: a calendar icon spanning both rows and, with showPush, the day
		/// picker in row 0 and the hour:minute picker in row 1. The picker lists are added to
		/// alRootLayout so they pop up above the page, and each selection change calls
		/// UpdatePushes. Without showPush the three picker fields keep their previous values.
		/// </summary>
		protected AbsoluteLayout getReminderPushSettings(bool showPush)
		{
			// Two row Grid with three columns: icon, reminder settings, switch
			Grid grdEventSettings = new Grid { ColumnSpacing = 0, RowSpacing = 3 };
			grdEventSettings.ColumnDefinitions.Add (new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListIcon) });
			grdEventSettings.ColumnDefinitions.Add (new ColumnDefinition());
			grdEventSettings.ColumnDefinitions.Add (new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListSwitch) });

			AbsoluteLayout alActionArea = new AbsoluteLayout {
				BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction),
				HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ActionRow)
			};

			AbsoluteLayout.SetLayoutBounds (grdEventSettings, new Rectangle (0, 0.5, 1, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (grdEventSettings, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
			alActionArea.Children.Add (grdEventSettings);

			AbsoluteLayout alEventIcon = new AbsoluteLayout ();
			
			CircledImage imgRemind = new CircledImage();
			imgRemind.BorderColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.IconColor);
			imgRemind.AltText = AppResourceTexts.spriconfor + " " + AppResourceTexts.sprremindsetting;
			LayoutSettings.setLayoutImage(imgRemind, LayoutSettings.LayoutImage.ActionGridButton);
			AbsoluteLayout.SetLayoutBounds (imgRemind, new Rectangle (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (imgRemind, AbsoluteLayoutFlags.PositionProportional);
			alEventIcon.Children.Add (imgRemind);

			var imgFont = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightActionGridIcon);
			imgFont.Text = FontAwesome.FACalendar;
			AbsoluteLayout.SetLayoutBounds (imgFont, new Rectangle (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (imgFont, AbsoluteLayoutFlags.PositionProportional);
			alEventIcon.Children.Add (imgFont);

			StackLayout stCalendar = new StackLayout{ VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start};
			stCalendar.Children.Add (alEventIcon);

			// The icon spans column 0 and both rows.
			grdEventSettings.Children.Add (stCalendar, 0, 1, 0, 2);

			if (showPush)
			{
				StackLayout slDay = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 5, 0, 5) };
                // Values are day offsets relative to the event day: same day, or 1, 2, 5 or 7 days
                // before.
                List<ListBoxHelper.ListBoxEntry> lboxEntriesDay = new List<ListBoxHelper.ListBoxEntry>
				{
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateCurrent, Value = 0},
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateOneDay, Value = -1},
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateTwoDay, Value = -2},
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateFiveDay, Value = -5},
					new ListBoxHelper.ListBoxEntry {Text = AppResourceTexts.lblPushDateWeek, Value = -7}
				};
			    View vwCtrl;
				// The first argument is the value to preselect, here 0 for the same day.
				ListBoxHelper.getListBox (1, lboxEntriesDay, out vwCtrl, out lvPushDay, false, AppResourceTexts.sprremindtime, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
				lvPushDay.ItemSelected += (object s, SelectedItemChangedEventArgs e) => {
					UpdatePushes();
				};
				slDay.Children.Add(vwCtrl);

				alRootLayout.Children.Add (lvPushDay);

				grdEventSettings.Children.Add (slDay, 1,0);

                StackLayout slTime = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 5, 0, 5) };
				List<ListBoxHelper.ListBoxEntry> lboxEntriesHour = new List<ListBoxHelper.ListBoxEntry> ();
				
				for (int i = 0; i < 24; i++)
				{
					// Hours 0 to 23 are shown with two digits, so 5 reads "05"; the current hour
					// is preselected.
					lboxEntriesHour.Add (new ListBoxHelper.ListBoxEntry {Value = i, Text = i.ToString ("D2")});
				}

				ListBoxHelper.getListBox (DateTime.Now.Hour, lboxEntriesHour, out vwCtrl, out lvPushTimeHour, false, AppResourceTexts.sprremindhour, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
				lvPushTimeHour.ItemSelected += (object s, SelectedItemChangedEventArgs e) => {
					UpdatePushes();
				};
				slTime.Children.Add(vwCtrl);

				alRootLayout.Children.Add (lvPushTimeHour);

				var lbl = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailAction);
				lbl.Text = ":";
				slTime.Children.Add (lbl);
				List<ListBoxHelper.ListBoxEntry> lboxEntriesMin = new List<ListBoxHelper.ListBoxEntry> ();

				
				for (int i = 0; i < 4; i++)
				{
					// Only quarter hours are offered: 0, 15, 30 and 45.
					lboxEntriesMin.Add (new ListBoxHelper.ListBoxEntry {Value = i * 15, Text = (i * 15).ToString ("D2")});
				}

				ListBoxHelper.getListBox ( 0, lboxEntriesMin, out vwCtrl, out lvPushTimeMinute, false, AppResourceTexts.sprremindminute, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
				lvPushTimeMinute.ItemSelected += (object s, SelectedItemChangedEventArgs e) => {
					UpdatePushes();
				};
				slTime.Children.Add(vwCtrl);

				alRootLayout.Children.Add (lvPushTimeMinute);

				lbl = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelDetailAction);
				lbl.LineBreakMode = LineBreakMode.NoWrap;
				lbl.Text = AppResourceTexts.lblClock;
				slTime.Children.Add(lbl);

				grdEventSettings.Children.Add (slTime, 1, 1);
			}

			return alActionArea;
		}

		/// <summary>
		/// Re-sends switches whose status is SwitchStatus.Off after a picker change. The relative
		/// push date of the first such switch becomes the reference, and only switches with the
		/// same relative date are updated, each on the main thread. Exceptions are swallowed, so a
		/// failure skips the remaining switches.
		/// </summary>
		private void UpdatePushes()
		{
			try
			{
				List<PushSwitch> pushOn = pushSwitchesList.Where (w => w.IsSwitchOn == itemBase.SwitchStatus.Off).ToList ();
				if (pushOn != null)
				{
					DateTime dtDay = DateTime.MinValue;

					foreach (PushSwitch pwItem in pushOn)
					{
						if (dtDay == DateTime.MinValue)
							dtDay = GetPushDate (pwItem);


						if (dtDay == GetPushDate (pwItem))
						{
                            Device.BeginInvokeOnMainThread(() => {
                                pwItem.UpdatePush ();
							});
						}
					}
				}
			} catch (Exception) {}
		}

		/// <summary>
		/// Converts a push tag into the relative form the pickers use: the time of day placed on
		/// the year-2000 reference day, shifted by the day difference between push day and event
		/// day. Example: a push on the 9th at 08:30 for an event on the 10th gives the reference
		/// day minus one at 08:30. Dates in year 2000 or earlier are treated as already relative
		/// and only converted to local time.
		/// </summary>
		private DateTime GetPushDate(PushSwitch pwItem)
		{
			// Tag holds the pushTags that addPushEventLine put on the switch.
			pushTags tagPush = (pushTags)pwItem.Tag;

			// set push-date
			DateTime dtStart = tagPush.PushDate;
			if (dtStart.Year > 2000)
			{
				dtStart = tagPush.PushDate.ToLocalTime();
				DateTime dtTimeSpan = new DateTime(2000, 1, 1, dtStart.Hour, dtStart.Minute, 0, DateTimeKind.Local);

				DateTime dtSpanDate = new DateTime(tagPush.PushDate.Year, tagPush.PushDate.Month, tagPush.PushDate.Day).ToLocalTime();

				dtStart = dtTimeSpan.AddDays ((dtSpanDate - (new DateTime (tagPush.ObjektAktionsDatum.Year, tagPush.ObjektAktionsDatum.Month, tagPush.ObjektAktionsDatum.Day).ToLocalTime())).Days);
			}

			else dtStart = dtStart.ToLocalTime();
			
			return dtStart;
		}
		
		/// <summary>
		/// Builds the reminder text "label: choice HH:mm" from a push tag. Absolute dates are
		/// compared with the event day by calendar day, and relative dates by days since the
		/// reference day. Only differences of 0, -1, -2, -5 and -7 match a picker choice; any other
		/// difference, or an exception, yields an empty string. Example: a push on the 9th at 09:00
		/// for an event on the 10th gives -1, the one-day text and 09:00.
		/// </summary>
		protected string GetRemindTime(pushTags pushTag)
		{
			string PushText = "";

			try
			{
				int iDayDiff = int.MaxValue;

				DateTime dtDate = pushTag.PushDate;

				if (dtDate.Year > 2000)
				{
					dtDate = dtDate.ToLocalTime();

					DateTime dtMainDate = pushTag.ObjektAktionsDatum.ToLocalTime();

					iDayDiff = (int)Math.Floor (new DateTime (dtDate.Year, dtDate.Month, dtDate.Day).Subtract (new DateTime (dtMainDate.Year, dtMainDate.Month, dtMainDate.Day)).TotalDays);
				}
				else
				{
					dtDate = dtDate.ToLocalTime();

					iDayDiff = (int)Math.Floor (dtDate.Subtract (new DateTime (2000, 1, 1)).TotalDays);
				}

				switch (iDayDiff)
				{
					case 0:
						PushText = AppResourceTexts.lblPushDateCurrent;
						break;

					case -1:
						PushText = AppResourceTexts.lblPushDateOneDay;
						break;

					case -2:
						PushText = AppResourceTexts.lblPushDateTwoDay;
						break;

					case -5:
						PushText = AppResourceTexts.lblPushDateFiveDay;
						break;

					case -7:
						PushText = AppResourceTexts.lblPushDateWeek;
						break;
				}

				if (!string.IsNullOrEmpty (PushText))
				{	
					PushText = AppResourceTexts.lblReminder + ": " + PushText + " " + dtDate.ToString ("HH:mm");
				}
			}
			catch (Exception) {}

			return PushText;
		}

		/// <summary>
		/// Selects picker entries from a relative push date: the day entry equal to the floored
		/// days since the reference day, the exact hour, and the minute only if it is 0, 15, 30 or
		/// 45. Any part without a match keeps its current selection. Example: the reference day
		/// minus two at 07:15 selects -2, 07 and 15.
		/// </summary>
		protected void setPushTime(DateTime dtPush)
		{
			dtPush = dtPush.ToLocalTime ();

			if (lvPushDay != null)
			{
				ListBoxHelper.ListBoxEntry selectedPush = ((List<ListBoxHelper.ListBoxEntry>)lvPushDay.ItemsSource).FirstOrDefault (x => (int)x.Value == (int)Math.Floor (dtPush.Subtract (new DateTime (2000, 1, 1)).TotalDays));
				if (selectedPush != null)
					lvPushDay.SelectedItem = selectedPush;
			}

			if (lvPushTimeHour != null)
			{
				ListBoxHelper.ListBoxEntry selectedPush = ((List<ListBoxHelper.ListBoxEntry>)lvPushTimeHour.ItemsSource).FirstOrDefault (x => (int)x.Value == dtPush.Hour);
				if (selectedPush != null)
					lvPushTimeHour.SelectedItem = selectedPush;
			}

			if (lvPushTimeMinute != null)
			{
				ListBoxHelper.ListBoxEntry selectedPush = ((List<ListBoxHelper.ListBoxEntry>)lvPushTimeMinute.ItemsSource).FirstOrDefault (x => (int)x.Value == dtPush.Minute);

				if (selectedPush != null)
					lvPushTimeMinute.SelectedItem = selectedPush;
			}
		}

		/// <summary>
		/// Adds one event row: an add-to-calendar icon, the date text with an optional reminder
		/// line, and a reminder switch. With a non-zero KioskGnr the row has one column and no icon
		/// or switch. When dates has more than one entry, a series heading appears above the date
		/// text.
		/// </summary>
		protected void addPushEventLine(pushTags pushTag, string vaTitle, string vaText, string linkTitle, string ort, VeranstaltungDatum[] dates, bool disabled = false)
		{
			Grid grdCalEvent = new Grid{ ColumnSpacing = 0, BackgroundColor = Color.White };

			if (App.KioskGnr == 0)
			{
				grdCalEvent.ColumnDefinitions.Add (new ColumnDefinition { Width = LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ListIcon) });
				grdCalEvent.ColumnDefinitions.Add (new ColumnDefinition ());
				grdCalEvent.ColumnDefinitions.Add (new ColumnDefinition { Width = LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ListSwitch) });
			}
			else
			{
				grdCalEvent.ColumnDefinitions.Add (new ColumnDefinition ());
			}
		
			FontAwesomeIconTextLabel IconStack;
			PushSwitch psw = null;
			
			// set up the different fields
			IconStack = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIcon);
			IconStack.Text = FontAwesome.FAPlusCircle;
			IconStack.AltText = AppResourceTexts.sprsavetermin;

			TextLabel lblEventDate;

			lblEventDate = new TextLabel { Text = linkTitle };
			string remindText = "";
		
            var lblRemindDate = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
			lblRemindDate.VerticalOptions = LayoutOptions.CenterAndExpand;
			lblRemindDate.LineBreakMode = LineBreakMode.WordWrap;
			lblRemindDate.IsVisible = false;
			if (pushTag != null && App.KioskGnr == 0)
			{
				remindText = GetRemindTime (pushTag);
				if (!string.IsNullOrEmpty (remindText))
				{
					lblRemindDate.Text = remindText;
					lblRemindDate.IsVisible = true;
				}
				
				// An empty Bez on the tag is filled with the event title before the switch uses
				// the tag.
				if (string.IsNullOrEmpty (pushTag.Bez))
				{
					pushTag.Bez = vaTitle;
				}

				// The switch state is NA when disabled, Off when the tag has a positive
				// DataRecordId, and On otherwise.
				psw = new PushSwitch { HorizontalOptions=LayoutOptions.End, Tag = pushTag, IsSwitchOn = (disabled) ? gem2go.data.sql.itemBase.SwitchStatus.NA : ((pushTag.DataRecordId > 0) ? gem2go.data.sql.itemBase.SwitchStatus.Off : gem2go.data.sql.itemBase.SwitchStatus.On) };
				// When all three pickers exist, a switch change rebuilds the push date: the event
				// day in local time, or the reference day when it is unset, plus the picked hour
				// and minute, plus the day offset, stored as UTC. Example: an event on the 10th
				// with 08, 30 and -1 gives the 9th at 08:30 local. The change is then sent as
				// PushTagAdd or PushTagDel, and the reminder line follows the new state.
				psw.OnSwitchStatusChanged += (s, e) => 
				{
                    if (lvPushDay != null && lvPushTimeHour != null && lvPushTimeMinute != null)
					{
						pushTags ptag = (pushTags)((PushSwitch)s).Tag;
						DateTime dtMain = ptag.ObjektAktionsDatum;
                        if (dtMain == DateTime.MinValue || dtMain == DateTime.MaxValue)
                        {
                            dtMain = new DateTime(2000, 1, 1);
                        }
                        else dtMain = dtMain.ToLocalTime();

						var tagPush = (pushTags)((PushSwitch)s).Tag;

						DateTime dtLocal = new DateTime (dtMain.Year, dtMain.Month, dtMain.Day, (int)((ListBoxHelper.ListBoxEntry)lvPushTimeHour.SelectedItem).Value, (int)((ListBoxHelper.ListBoxEntry)lvPushTimeMinute.SelectedItem).Value, 0, DateTimeKind.Local);
						dtLocal = dtLocal.AddDays ((int)((ListBoxHelper.ListBoxEntry)lvPushDay.SelectedItem).Value);

						tagPush.PushDate = dtLocal.ToUniversalTime ();

					}
					
					OnSwitchContent (s, new ActionLoadEventArgs () { ActionValue = ((PushSwitch)s).Tag, TypeOfAction = (e.NewState) ? ActionType.PushTagAdd : ActionType.PushTagDel });

                    if (e.NewState)
					{
						remindText = GetRemindTime ((pushTags)((PushSwitch)s).Tag);
						if (!string.IsNullOrEmpty (remindText))
                            Device.BeginInvokeOnMainThread(() => { lblRemindDate.Text = remindText; lblRemindDate.IsVisible = true; });
                    }
                    else
					{
                        Device.BeginInvokeOnMainThread(() => { lblRemindDate.Text = ""; lblRemindDate.IsVisible = false; });
					}

				};

				// Only the first stored reminder in this view preselects the pickers, and it has
				// to come after getReminderPushSettings, otherwise setPushTime finds no lists.
				if (pushTag.DataRecordId > 0 && !pushTimeSet)
				{
					DateTime dtStart = pushTag.PushDate;
					if (dtStart.Year > 2000)
					{
						dtStart = pushTag.PushDate.ToLocalTime ();
						DateTime dtTimeSpan = new DateTime (2000, 1, 1, dtStart.Hour, dtStart.Minute, 0, DateTimeKind.Local);

						DateTime dtSpanDate = new DateTime (pushTag.PushDate.Year, pushTag.PushDate.Month, pushTag.PushDate.Day);

						dtStart = dtTimeSpan.AddDays ((dtSpanDate - (new DateTime (pushTag.ObjektAktionsDatum.Year, pushTag.ObjektAktionsDatum.Month, pushTag.ObjektAktionsDatum.Day).ToLocalTime ())).Days);
					}

					setPushTime (dtStart);

					pushTimeSet = true;
				}
			}
		
			if (App.KioskGnr == 0)
			{
				grdCalEvent.Children.Add (new AbsoluteLayout { Children = { IconStack }, VerticalOptions = LayoutOptions.Center }, 0, 0);
			}

			if (dates.Length > 1)
			{
				StackLayout stackEvent = new StackLayout { Orientation = StackOrientation.Vertical };
				TextLabel lblEventPlace = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
				lblEventPlace.Text = AppResourceTexts.lblTerminserie;
				stackEvent.Children.Add (lblEventPlace);

				LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelListSubItem, lblEventDate);
				lblEventDate.LineBreakMode = LineBreakMode.WordWrap;
				stackEvent.Children.Add (lblEventDate);

				stackEvent.Children.Add (lblRemindDate);

				// Uses column 0 in kiosk mode, where it is the only column.
				grdCalEvent.Children.Add (stackEvent, App.KioskGnr > 0 ? 0 : 1, 0 );
			} else
			{
				StackLayout stackEvent = new StackLayout { Orientation = StackOrientation.Vertical };

				LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem, lblEventDate);
				lblEventDate.VerticalOptions = LayoutOptions.CenterAndExpand;
				lblEventDate.LineBreakMode = LineBreakMode.WordWrap;

				stackEvent.Children.Add(lblEventDate);
				stackEvent.Children.Add(lblRemindDate);

				grdCalEvent.Children.Add (stackEvent, App.KioskGnr > 0 ? 0 : 1, 0 );
			}

			if (psw != null)
			{
				grdCalEvent.Children.Add (psw, 2, 0);
				pushSwitchesList.Add (psw);
			}

			addContainer (ContainerType.Content, grdCalEvent);

			TapGestureRecognizer tg2 = new TapGestureRecognizer ();

			// Tapping the icon requests a calendar entry with a -15 minute reminder. On WPF a
			// series is refused with a note. UWP and WPF send the request directly. Elsewhere the
			// request needs calendar read permission and at least one user calendar; a chooser
			// popup then collects the target calendar, and the request goes out on OK. Without
			// permission or calendars nothing happens.
			tg2.Tapped += (object sender, EventArgs arg) => {
				((CalendarData)((ActionLoadEventArgs)tg2.CommandParameter).ActionValue).RemindTimeMinutes = -15;

				if (Device.RuntimePlatform == Device.WPF && dates.Length > 1)
				{
					App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, AppResourceTexts.dlgNotSupportedMultipleAppointments, App.MessageBoxButtons.Ok, null);
					return;
				}

				if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.WPF)
				{
					OnSwitchContent(sender, (ActionLoadEventArgs)tg2.CommandParameter);

					return;
				}

				if (App.CheckPermission (new App.AppPermission[]{ App.AppPermission.CalenderRead }, true, null))
				{
					Dictionary<string, string> calendars = App.GetUserCalender();
					if (calendars != null && calendars.Any ())
					{
						List<ListBoxHelper.ListBoxEntry> kalender = new List<ListBoxHelper.ListBoxEntry>();
						foreach (var kalKeyPair in calendars)
						{
							kalender.Add(new ListBoxHelper.ListBoxEntry { Value = kalKeyPair.Key, Text = kalKeyPair.Value });
						}
						
						// Popup layers, bottom to top: a full-size overlay, a half-transparent
						// black backdrop, and a centred white box 80% of the container width with
						// a header, a close button and a scroll area.
						AbsoluteLayout overlayPopUp = new AbsoluteLayout();
						AbsoluteLayout.SetLayoutBounds(overlayPopUp, new Rectangle(0, 0, 1, 1));
						AbsoluteLayout.SetLayoutFlags(overlayPopUp, AbsoluteLayoutFlags.All);

						TapGestureRecognizer tgr = new TapGestureRecognizer();
						ActionImage imgClose = new ActionImage(LayoutSettings.LayoutImage.ActionHotButton, FontAwesome.FATimes, LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightActionClose);
						imgClose.CircleSize = 35;
						imgClose.CustomFontSize = 32;
						// Closing only hides the overlay; it stays in alRootLayout.
						tgr.Tapped += (s, ev) =>
						{
							Task.Run(() =>
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									overlayPopUp.IsVisible = false;
								});
							});
						};

						AbsoluteLayout popupBackgroundOverlay = new AbsoluteLayout();
						popupBackgroundOverlay.BackgroundColor = Color.Black;
						AbsoluteLayout.SetLayoutBounds(popupBackgroundOverlay, new Rectangle(0, 0, 1, 1));
						AbsoluteLayout.SetLayoutFlags(popupBackgroundOverlay, AbsoluteLayoutFlags.All);
						popupBackgroundOverlay.Opacity = 0.5;

						StackLayout popupContainer = new StackLayout();
						popupContainer.VerticalOptions = LayoutOptions.Center;
						popupContainer.BackgroundColor = Color.White;
						AbsoluteLayout.SetLayoutBounds(popupContainer, new Rectangle(0.5, 0.5, LayoutSettings.appContainerWidth * 0.8, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutFlags(popupContainer, AbsoluteLayoutFlags.PositionProportional);

						Grid grid = new Grid();
						grid.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
						grid.HeightRequest = LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailHeader);
						grid.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
						grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
						grid.ColumnDefinitions.Add(new ColumnDefinition());

                        TextLabel calendarHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
						calendarHeader.VerticalOptions = LayoutOptions.Center;
						calendarHeader.HorizontalOptions = LayoutOptions.Start;
						calendarHeader.Text = AppResourceTexts.lblSaveTermin;

						grid.Children.Add(calendarHeader, 0, 0);
						imgClose.GestureRecognizers.Add(tgr);
						imgClose.AltText = AppResourceTexts.sprclosewindow;
						AbsoluteLayout.SetLayoutBounds(imgClose, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
						AbsoluteLayout.SetLayoutFlags(imgClose, AbsoluteLayoutFlags.PositionProportional);
						imgClose.VerticalOptions = LayoutOptions.Center;
						imgClose.HorizontalOptions = LayoutOptions.End;
						grid.Children.Add(imgClose, 1, 0);

						StackLayout stackLayoutShop = new StackLayout();
						stackLayoutShop.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
						stackLayoutShop.Orientation = StackOrientation.Vertical;
						stackLayoutShop.WidthRequest = LayoutSettings.appContainerWidth * 0.8;
						stackLayoutShop.VerticalOptions = LayoutOptions.Center;
						stackLayoutShop.HorizontalOptions = LayoutOptions.Center;

						TextLabel lbtext = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
						lbtext.Text = AppResourceTexts.lblKalenderChoose;
						lbtext.HorizontalOptions = LayoutOptions.Center;
						stackLayoutShop.Children.Add(lbtext);

						// overlayPopup
						overlayPopUp.Children.Add(popupBackgroundOverlay);

						// Popup Container
						popupContainer.Children.Add(grid);

						ScrollView sv = new ScrollView();
						sv.Content = stackLayoutShop;
						popupContainer.Children.Add(sv);
						overlayPopUp.Children.Add(popupContainer);

						// add popup to the layout
						this.alRootLayout.Children.Add(overlayPopUp);

						if (kalender != null)
						{
							Grid gb = new Grid();
							gb.BackgroundColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.BackgroundAction);
							gb.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop), LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
							gb.ColumnDefinitions.Add(new ColumnDefinition());

							View kalFilterView;
							// The list view is added to the root layout as a popup, like the
							// reminder pickers, and lvFilter keeps the latest one so the back
							// button can close it.
							ListBoxHelper.getListBox(-1, kalender, out kalFilterView, out lvFilter, true, AppResourceTexts.permissionCalendar, false, LayoutSettings.LabelLayout.LabelFilterActionLarger);
							gb.Children.Add(kalFilterView, 0, 0);
							alRootLayout.Children.Add(lvFilter);
							StackLayout stackButton = new StackLayout() { Padding = new Thickness(0, 0, 0, LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)) };
							stackButton.Children.Add(gb);

							stackLayoutShop.Children.Add(stackButton);
							// Each selection is stored at once as the CalendarId setting, so it
							// persists even when the popup is closed without OK.
							lvFilter.ItemSelected += (s, ev) =>
							{
								string newSkipEventSearch = (string)((ListBoxHelper.ListBoxEntry)ev.SelectedItem).Value;
								SqlDatabase.setSetting<string>(0, userSetting.SettingType.CalendarId, newSkipEventSearch);
							};

							ListBoxHelper.ListBoxEntry kalSel = null;

							// Preselects the stored calendar if it is still offered, otherwise the
							// first one. Assigning SelectedItem can raise the handler above and
							// store that choice.
							string lastUsedCal = SqlDatabase.getSetting<string>(0, userSetting.SettingType.CalendarId,"");
							if (lastUsedCal != "" && kalender.Any(a => (string)a.Value == lastUsedCal))
							{
								kalSel = ((List<ListBoxHelper.ListBoxEntry>)lvFilter.ItemsSource).FirstOrDefault(x => (string)x.Value == lastUsedCal);
							}
							if (kalSel == null)
							{
								kalSel = ((List<ListBoxHelper.ListBoxEntry>)lvFilter.ItemsSource).FirstOrDefault();
							}
							lvFilter.SelectedItem = kalSel;
						}

						Button btnTermin = LayoutSettings.getLayoutButton();
						btnTermin.Text = AppResourceTexts.btnOk;
						btnTermin.Clicked += (s, eb) =>
						{
							Task.Run(() =>
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									overlayPopUp.IsVisible = false;
								});
							});
							// The payload carries no calendar; the choice was stored in the
							// CalendarId setting.
							OnSwitchContent(sender, (ActionLoadEventArgs)tg2.CommandParameter);
						};

						StackLayout stackNoBorder = new StackLayout();
						stackNoBorder.Padding = new Thickness(0, 0, 0, 0);
						stackNoBorder.Children.Add(btnTermin);
						stackLayoutShop.Children.Add(stackNoBorder);
					}
				}
			};

			// Filled before any tap can occur; the tap handler later sets RemindTimeMinutes on
			// this same CalendarData.
			tg2.CommandParameter = new ActionLoadEventArgs () { TypeOfAction = ActionType.Calender, ActionValue = new CalendarData { Daten = dates, Titel = vaTitle, Beschreibung = vaText, Ort = ort } };

			IconStack.GestureRecognizers.Add (tg2);
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// Maps 1 to Sunday through 7 to Saturday; any other number returns an empty string.
		/// </summary>
		protected string TextDayLong(int DayNr)
		{
			
			switch (DayNr)
			{
				case 1:
					return AppResourceTexts.lblSonntag;
				case 2:
					return AppResourceTexts.lblMontag;
				case 3:
					return AppResourceTexts.lblDienstag;
				case 4:
					return AppResourceTexts.lblMittwoch;
				case 5:
					return AppResourceTexts.lblDonnerstag;
				case 6:
					return AppResourceTexts.lblFreitag;
				case 7:
					return AppResourceTexts.lblSamstag;
				default:
					return "";
			}
		}

		/// <summary>
		/// Back closes the open calendar list first, then the search bar, and otherwise defers to
		/// the base; true means the press was handled here.
		/// </summary>
		public override bool OnBackButtonPressed ()
		{
			if (lvFilter != null && lvFilter.IsVisible)
			{
				lvFilter.IsVisible = false;
				return true;
			}
			if (slSearchView != null && slSearchView.IsVisible)
			{
				toggleSearch ();
				return true;
			}

			return base.OnBackButtonPressed ();
		}

		#endregion

		#region Searchbar

		/// <summary>
		/// Builds the search row: the entry in a flexible column and a clear icon in a fixed icon
		/// column, with a line beneath. The whole icon column is the tap area. Text changes go to
		/// EntrySearch_TextChanged for subclasses to handle.
		/// </summary>
		protected View getSearchBar()
		{
			Grid grdSearch = new Grid{
				RowSpacing=0, ColumnSpacing=0
			};
			grdSearch.ColumnDefinitions.Add(new ColumnDefinition());
			grdSearch.ColumnDefinitions.Add(new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListWidthIcons) });
			grdSearch.Padding = new Thickness (LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft), 0);

			entrySearch = new EntryRender();
			entrySearch.TextColor = Color.Black;
			entrySearch.Placeholder = AppResourceTexts.suchenNach;
			entrySearch.TextChanged += EntrySearch_TextChanged;

			AbsoluteLayout alEntry = new AbsoluteLayout { Padding = 0, VerticalOptions=LayoutOptions.CenterAndExpand, HorizontalOptions=LayoutOptions.FillAndExpand };
			// The entry takes 99% of its column's width at automatic height.
			AbsoluteLayout.SetLayoutBounds (entrySearch, new Rectangle (0.0, 0.0, 0.99, -1));
			AbsoluteLayout.SetLayoutFlags(entrySearch, AbsoluteLayoutFlags.WidthProportional);
			alEntry.Children.Add(entrySearch);

			grdSearch.Children.Add(alEntry, 0, 0);

			AbsoluteLayout alActions = new AbsoluteLayout();
			AbsoluteLayout.SetLayoutBounds(alActions, new Rectangle(0.0, 0.0, 1.0, 1.0));
			AbsoluteLayout.SetLayoutFlags(alActions, AbsoluteLayoutFlags.All);

			FontAwesomeIconTextLabel imgClear = LayoutSettings.getFontAwesomeIconsLabel (LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge);
			imgClear.Text = FontAwesome.FATimesCircle;
			imgClear.AltText = AppResourceTexts.sprcleartextfield;
			AbsoluteLayout.SetLayoutBounds (imgClear, new Rectangle (1.0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags (imgClear, AbsoluteLayoutFlags.PositionProportional);
			alActions.Children.Add(imgClear);
			TapGestureRecognizer tgrSearchClear = new TapGestureRecognizer();
			// Clearing sets the text to empty, which also raises TextChanged, and then focuses the
			// entry again.
			tgrSearchClear.Tapped += (s, e) => 
			{
                entrySearch.Text = "";

                Device.BeginInvokeOnMainThread(() =>
                {
                    entrySearch.Focus();
                });
			};
			alActions.GestureRecognizers.Add(tgrSearchClear);
			grdSearch.Children.Add(alActions, 1, 0);

			StackLayout slSearch = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };
            slSearch.Children.Add(grdSearch);
            slSearch.Children.Add(LayoutSettings.getLayoutLine());

			slSearch.MinimumHeightRequest = LayoutSettings.getLayoutHeight (LayoutSettings.LayoutHeight.SearchStack);

			return slSearch;
		}

		/// <summary>
		/// Shows or hides the search bar together with its container and returns the new
		/// visibility, or false when there is no bar. Both directions clear the text, which raises
		/// TextChanged. Showing focuses the entry and adds the active search bar button; hiding
		/// unfocuses it and removes that button.
		/// </summary>
		public bool toggleSearch()
		{
			if (slSearchView != null)
			{
				if (slSearchView.IsVisible)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						entrySearch.Unfocus();
					});
				}

				// Both layers flip to the same value, derived from the bar's state before the
				// toggle.
				slSearchView.IsVisible = alSlSearch.IsVisible = !slSearchView.IsVisible;

				if (slSearchView.IsVisible)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						entrySearch.Focus();
					});
					entrySearch.Text = "";
					OnBarButtons(MainPage.BarButtons.ButtonSearchActive, true);
				}
				else
				{
					entrySearch.Text = "";
					OnBarButtonsRemove(MainPage.BarButtons.ButtonSearchActive);
				}

				return slSearchView.IsVisible;
			}

			return false;
		}

		/// <summary>
		/// Empty hook that subclasses override to react to the entered search text.
		/// </summary>
		protected virtual void EntrySearch_TextChanged (object sender, TextChangedEventArgs e)
		{
		}

		#endregion
	}
}
