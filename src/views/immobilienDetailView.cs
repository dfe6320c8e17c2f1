/*
 * Builds the detail page for a real-estate item and supplies map data for it. loadDetailData
 * accepts only an immobilieListItem as the source item. On the main thread it stores that item and
 * adds sections in this order: a web action for the detail URL, the start elements, the HTML
 * description, a grid of labelled details, a map and a provider logo block. getOnMapClickData
 * reads the stored item, so it returns null until loading has run. A separator line goes before
 * the description, grid and logo only when an earlier one of those was added; the map section
 * always adds one.
 */
namespace Gem2Go.views {
	using Gem2Go.helpers;
	using Xamarin.Forms;
	using gem2go.data;
	using gem2go.data.json;
	using System.Collections.Generic;
	using System.Text;


	public class immobilienDetailView : MasterDetailView {

		/// <summary>
		/// Set only inside loadDetailData's main-thread callback and null before that runs.
		/// </summary>
		private gem2go.data.sql.immobilieListItem itemData { get; set; }

		public immobilienDetailView(string typId = null) : base() {
		}

		public override mapViewData getOnMapClickData() {
			// Before loading there is no item, so the caller gets null; otherwise the result is
			// one pin at the item's coordinates, titled with its title.
			if (this.itemData == null) {
				return null;
			}
			return new mapViewData() { 
				Pins = new List<mapViewDataPin>() { 
					new mapViewDataPin() { 
						Latitude = itemData.Latitude, 
						Longitude = itemData.Longitude, 
						PinTitle = itemData.Title,
					},
				},
			};
		}


		protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data) {
			// Missing data or a source item of another type builds nothing.
			if (data == null || !(data.SourceItem is gem2go.data.sql.immobilieListItem)) {
				return;
			}
			// All view creation and insertion runs on the main thread.
			Device.BeginInvokeOnMainThread(() => {
				TextLabel lbl;
				// Records whether a section already exists, so the next section is preceded by a
				// separator line.
				bool lineAdded = false;
				StackLayout layout = new StackLayout();
				itemData = data.SourceItem as gem2go.data.sql.immobilieListItem;

				// add only external url.
				if (!string.IsNullOrEmpty(itemData.DetailUrl)) {
					// Must come before LoadStartElements, whose last argument is computed from
					// hasActionBarItems().
					addActionBarItem(ActionType.Web, itemData.DetailUrl);
				}

				LoadStartElements(itemData.BildUrl, itemData.Title, null, !this.hasActionBarItems());
				addActionsGrid();

				// add description
				if (!string.IsNullOrEmpty(itemData.Beschreibung)) {
					if (lineAdded) {
						addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
					}
					lineAdded = true;
					WebViewRender wvr = new WebViewRender();
					wvr.HtmlBodyContent = itemData.Beschreibung;
					addContainer(ContainerType.FullWidth, wvr);
				}

				// Three columns: an auto-width label, a fixed 5-unit gap and a value column
				// filling the rest.
				Grid grdData = new Grid() { 
					VerticalOptions = LayoutOptions.FillAndExpand,
					ColumnSpacing = 0,
					RowSpacing = 0,
				};
				grdData.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grdData.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
				grdData.ColumnDefinitions.Add(new ColumnDefinition());
				// Each call adds two children, so Children.Count / 2 gives the current row. On the
				// first call the label goes in at count 0 (row 0) and the value at count 1 (1/2 =
				// row 0). On the second call the counts are 2 and 3, giving row 1. When ale is
				// given, lbl holds the value label at that point, so only the value is tappable
				// and raises OnSwitchContent with ale.
				System.Action<Grid, string, string, ActionLoadEventArgs> addData = (Grid g, string label, string value, ActionLoadEventArgs ale) => {
					lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
					lbl.Text = label;
					g.Children.Add(lbl, 0, g.Children.Count / 2);
					lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
					lbl.Text = value;
					g.Children.Add(lbl, 2, g.Children.Count / 2);
					g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					if (ale != null) {
						TapGestureRecognizer tgr = new TapGestureRecognizer();
						tgr.Tapped += (s, e) => { OnSwitchContent(this, ale); };
						lbl.GestureRecognizers.Add(tgr);
					}
				};

				if (!string.IsNullOrEmpty(itemData.FilterArtText)) {
					addData(grdData, AppResourceTexts.lblImmoArt, itemData.FilterArtText, null);
				}
				if (!string.IsNullOrEmpty(itemData.FilterTypText)) {
					addData(grdData, AppResourceTexts.lblImmoTyp, itemData.FilterTypText, null);
				}
				// Zero or negative room counts and prices are treated as absent.
				if (itemData.AnzahlZimmer > 0) {
					addData(grdData, AppResourceTexts.lblImmoZimmer, itemData.AnzahlZimmer.ToString(), null);
				}
				if (!string.IsNullOrEmpty(itemData.Flaeche)) {
					// A unit suffix is appended, e.g. "85" becomes "85m²".
					addData(grdData, AppResourceTexts.lblImmoFlaeche, string.Format("{0}m²", itemData.Flaeche), null);
				}
				if (itemData.KaufPreis > 0) {
					addData(grdData, AppResourceTexts.lblImmoKaufpreis, string.Format("{0}€", itemData.KaufPreis), null);
				}
				if (!string.IsNullOrEmpty(itemData.Kaufpreis_qm)) {
					addData(grdData, AppResourceTexts.lblImmoKaufpreisQm, string.Format("{0}€/m²", itemData.Kaufpreis_qm), null);
				}
				if (!string.IsNullOrEmpty(itemData.MietPreis)) {
					addData(grdData, AppResourceTexts.lblImmoMiete, string.Format("{0}€", itemData.MietPreis), null);
				}
				if (!string.IsNullOrEmpty(itemData.ObjektArt)) {
					addData(grdData, AppResourceTexts.lblImmoObjektart, itemData.ObjektArt, null);
				}
				// The address row is shown only when both postcode and town are set, while street
				// and house number are optional. With Strasse "A", Hnr "1", Plz "P" and Ort "O"
				// the text becomes "A 1\r\nP O". Without street and house number it is just "P O".
				if (!string.IsNullOrEmpty(itemData.Plz) && !string.IsNullOrEmpty(itemData.Ort)) {
					StringBuilder sbAddress = new StringBuilder();
					if (!string.IsNullOrEmpty(itemData.Strasse)) {
						sbAddress.AppendFormat("{0}", itemData.Strasse);
					}
					if (!string.IsNullOrEmpty(itemData.Hnr)) {
						// The format puts argument 1 before argument 0, so the space comes first
						// and is used only if a street was already written.
						sbAddress.AppendFormat("{1}{0}", itemData.Hnr, sbAddress.Length > 0 ? " " : "");
					}
					if (sbAddress.Length > 0) {
						if (!string.IsNullOrEmpty(itemData.Plz) || !string.IsNullOrEmpty(itemData.Ort)) {
							sbAddress.Append("\r\n");
						}
					}
					if (!string.IsNullOrEmpty(itemData.Plz)) {
						sbAddress.AppendFormat("{0}", itemData.Plz);
					}
					if (!string.IsNullOrEmpty(itemData.Ort)) {
						sbAddress.AppendFormat("{1}{0}", itemData.Ort, !string.IsNullOrEmpty(itemData.Plz) ? " " : "");
					}
					addData(grdData, AppResourceTexts.lblImmoObjektadresse, sbAddress.ToString(), null);
				}
				if (!string.IsNullOrEmpty(itemData.ProviderName)) {
					// The provider name is tappable only when a provider URL exists; that URL then
					// also gets its own row below.
					ActionLoadEventArgs lp = string.IsNullOrEmpty(itemData.ProviderUrl) ? null : new ActionLoadEventArgs { TypeOfAction = ActionType.Web, ActionValue = itemData.ProviderUrl };
					addData(grdData, AppResourceTexts.lblImmoAnbieter, itemData.ProviderName, lp);
				}
				if (!string.IsNullOrEmpty(itemData.ProviderUrl)) {
					ActionLoadEventArgs lp = new ActionLoadEventArgs { TypeOfAction = ActionType.Web, ActionValue = itemData.ProviderUrl };
					addData(grdData, AppResourceTexts.lblImmoWeb, itemData.ProviderUrl, lp);
				}

				// The header label and grid are added only if at least one row was filled.
				if (grdData.Children.Count > 0) {
					if (lineAdded) {
						addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
					}
					lineAdded = true;
					lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
					lbl.Text = AppResourceTexts.lblDetails;
					addContainer(ContainerType.Content, lbl);
					addContainer(ContainerType.Content, grdData, true, false);
				}

				// The map is shown when either coordinate is a number rather than NaN, and the map
				// bar button is switched on with it.
				if (!double.IsNaN(itemData.Latitude) || !double.IsNaN(itemData.Longitude)) {
					addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
					addContainer(ContainerType.Content, ViewContainer.GetMap(new mapViewDataPin { Latitude = itemData.Latitude, Longitude = itemData.Longitude, PinTitle = itemData.Title }, connection.Gnr, this), true, false);
					this.OnBarButtons(MainPage.BarButtons.ButtonMap, true);
				}
				
				if (!string.IsNullOrEmpty(itemData.ProviderLogoUrl)) {
					if (lineAdded) {
						addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
					}
					lineAdded = true;
					lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
					lbl.Text = AppResourceTexts.lblServiceVon;
					addContainer(ContainerType.Content, lbl);

					AbsoluteLayout abs = new AbsoluteLayout();

					// Image
					ImageSourceValueConverter isvc = new ImageSourceValueConverter();
					CachedImage img = new CachedImage(false, true);
					// Must run before the URL is built, because the resize uses the WidthRequest
					// and HeightRequest it sets.
					LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ExtLogo);
					// "objId=5" in the logo URL is replaced by "objId=4" before the URL is resized
					// to the image's requested size.
					img.UrlSource = isvc.getResizedImageUrl(itemData.ProviderLogoUrl.Replace("objId=5", "objId=4"), (int)img.WidthRequest, (int)img.HeightRequest, false);
					abs.Children.Add(img);
					// The position is proportional (x 0.2, y 0), and -1 for width and height means
					// auto-size.
					AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0.2, 0, -1, -1));
					AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.PositionProportional);

					addContainer(ContainerType.Content, abs, true, false);
				}

			});
		}

	}

}
