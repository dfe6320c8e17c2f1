/*
 * Shows the municipality's own information page. loadDetailData requests this function's data with
 * no parameters. When exactly one record comes back, it fills the itemData created in the
 * constructor on the main thread and adds phone, mail and contact actions. It then appends
 * sections in order: opening status and hours, times, address block, extra HTML, map and
 * contact-data HTML, with a local flag adding a separator before each section that follows
 * another. getOnMapClickData turns the same item into one pin.
 */
using System;
using System.Collections.Generic;
using gem2go.data;
using static gem2go.data.Gem2GoHttpConnection;
using gem2go.data.sql;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class gemeindeinfoDetailView : MasterDetailView
    {

        #region properties

        /// <summary>
        /// Created once in the constructor and refilled by each load.
        /// </summary>
        private gemeindeinfoItem itemData { get; set; }

        #endregion

        #region initialization

        public gemeindeinfoDetailView() : base()
        {
            itemData = new gemeindeinfoItem();
        }
      

        #endregion

        #region methoden


        public override mapViewData getOnMapClickData()
        {
            if (itemData == null) return null;
            mapViewData ret = new mapViewData() { Pins = new List<mapViewDataPin>() };
            // The pin title falls back in order: Title, then Ortname, then lblGemeinde. Example:
            // an empty Title with Ortname set gives the place name as the title.
            ret.Pins.Add(
                new mapViewDataPin() {
                    Latitude = itemData.Latitude,
                    Longitude = itemData.Longitude,
                    PinTitle = !string.IsNullOrEmpty(itemData.Title) ? itemData.Title : !string.IsNullOrEmpty(itemData.Ortname) ? itemData.Ortname : AppResourceTexts.lblGemeinde,
                    PinIcon = itemData.MapIcon,
                    PinIconDesc  = itemData.MapIconDesc
                }
            );
            return ret;
        }
        #endregion

        #region load

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Sends an empty parameter array, so only the function name goes with the request, and
            // takes the call's Result before continuing.
            var res = connection.getDataList<gem2go.data.json.jsonGemeindeInfo>(data.Funktion.ToString(), new KeyValuePair<string, string>[0]).Result;

            // Only exactly one record is shown; any other result, including null, leaves the page
            // as it is.
            if (res != null && res.Count == 1)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    bool first = false;
                    TextLabel lbl;

                    // Loads into the existing item instead of creating a new one. The header below
                    // joins AmtsBez and Bezeichnung with a space and trims the result, so an empty
                    // AmtsBez yields just Bezeichnung.
                    itemData.loadFromJson(connection.Gnr, false, res[0]);

                    //Startbild Detailansicht
                    LoadStartElements(itemData.Image, (itemData.AmtsBez + " " + itemData.Bezeichnung).Trim(),null, false, false);

                    // At most one phone action is added: Tel1, otherwise Tel2.
                    if (!string.IsNullOrEmpty(itemData.Tel1))
                    {
                        addActionBarItem(ActionType.Telefon, new ContactData { Telefon1 = itemData.Tel1, Nachname = itemData.Bezeichnung });
                    }
                    else if (!string.IsNullOrEmpty(itemData.Tel2))
                    {
                        addActionBarItem(ActionType.Telefon, new ContactData { Telefon1 = itemData.Tel2, Nachname = itemData.Bezeichnung });
                    }

                    // Mail prefers ZertifizierteEmail over Email; with neither, no mail action is
                    // added.
                    if (!string.IsNullOrEmpty(itemData.ZertifizierteEmail))
                    {
                        addActionBarItem(ActionType.Mail, new ContactData { EMail = itemData.ZertifizierteEmail, Nachname = itemData.Bezeichnung });
                    }
                    else if (!string.IsNullOrEmpty(itemData.Email))
                    {
                        addActionBarItem(ActionType.Mail, new ContactData { EMail = itemData.Email, Nachname = itemData.Bezeichnung });
                    }

					// The contact action needs Bezeichnung. Its name gets AmtsBez and a space in
					// front only when AmtsBez is set, so "A" and "B" give "A B", and it uses the
					// same e-mail preference as the mail action.
					if (!string.IsNullOrEmpty(itemData.Bezeichnung))
					{
						addActionBarItem(
							ActionType.Contact,
							new ContactData
							{
								Nachname = (!string.IsNullOrEmpty(itemData.AmtsBez) ? itemData.AmtsBez + " " : "") + itemData.Bezeichnung,
								Mobile = itemData.Tel2,
								Telefon1 = itemData.Tel1,
								Strasse = itemData.Strasse,
								Plz = itemData.Plz,
								Ort = itemData.Ort,
								EMail = !string.IsNullOrEmpty(itemData.ZertifizierteEmail) ? itemData.ZertifizierteEmail : itemData.Email,
								Web = itemData.Url
							});
                    }

                    addActionsGrid();

                    // Shown when an hours text or a known status exists: a header with
                    // Oeffnungszeitenue, a green or red line for Open or Closed, and hours HTML
                    // only when present. first is still false here, so no separator is added above
                    // it.
                    if (!string.IsNullOrEmpty(itemData.Oeffnungszeiten) || itemData.Oeffnungsstatus != Oeffnungsstatus.NotSet)
                    {

                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;

                        lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = itemData.Oeffnungszeitenue;
                        this.addContainer(ContainerType.Content, lbl);

                        switch (itemData.Oeffnungsstatus)
                        {
                            case Oeffnungsstatus.Open:
                                lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lbl.Text = AppResourceTexts.lblNowOpen;
                                lbl.TextColor = Color.Green;
                                this.addContainer(ContainerType.Content, lbl);
                                break;
                            case Oeffnungsstatus.Closed:
                                lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lbl.Text = AppResourceTexts.lblNowClosed;
                                lbl.TextColor = Color.Red;
                                this.addContainer(ContainerType.Content, lbl);
                                break;
                        }

                        if (!string.IsNullOrEmpty(itemData.Oeffnungszeiten))
                        {
                            WebViewRender oeffnungszeiten = new WebViewRender();
                            oeffnungszeiten.HtmlBodyContent = itemData.Oeffnungszeiten;
                            this.addContainer(ContainerType.FullWidth, oeffnungszeiten);
                        }
                    }


                    if (!string.IsNullOrEmpty(itemData.Zeiten))
                    {

                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;

                        // The lblOpenTimes header is added only when Oeffnungszeiten is empty. A
                        // status shown above without an hours text therefore still leads to this
                        // second header.
                        if (string.IsNullOrEmpty(itemData.Oeffnungszeiten))
                        {
                            lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                            lbl.Text = AppResourceTexts.lblOpenTimes;
                            this.addContainer(ContainerType.Content, lbl);
                        }

                        WebViewRender openTimes = new WebViewRender();
                        openTimes.HtmlBodyContent = itemData.Zeiten;
                        this.addContainer(ContainerType.FullWidth, openTimes);
                    }

                    // The block is titled with itemData.Title and also passes ZertifizierteEmail
                    // as PEC. A null return skips both the block and its separator.
                    StackLayout adressenLayout = addContactBlock(itemData.Title, new ContactBlockData()
                    {
                        Plz = itemData.Plz,
                        Ort = itemData.Ort,
                        Strasse = itemData.Strasse,
                        Telefon1 = itemData.Tel1,
                        Telefon2 = itemData.Tel2,
                        EMail = itemData.Email,
                        PEC = itemData.ZertifizierteEmail,
                        Web = itemData.Url
                    });

                    if (adressenLayout != null)
                    {
                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;
                        this.addContainer(ContainerType.Content, adressenLayout);
                    }

                    // Unlike the other sections, the extra HTML neither checks nor sets first, so
                    // it gets no separator line.
                    if (!string.IsNullOrEmpty(itemData.VorHtml))
                    {
                        WebViewRender vorInfoHtml = new WebViewRender();
						if (App.KioskGnr > 0)
						{
							vorInfoHtml.AllowLinkKlick = true;
							vorInfoHtml.OnNavigateTo += (object s, Uri u) =>
							{
								string url = u.ToString();
								// In kiosk mode, http and https links open in the app through
								// getHtmlUrlFromJsonData and return true. Other non-blank URLs
								// return true without opening anything, and about:blank returns
								// false.
								if (url.StartsWith("http"))
								{
									OnSwitchContent(this, new LoadContentEventArgs
									{
										SourceItemData = new htmlLinkItem { Url = url },
										TargetFunktion = Gem2GoFunktion.getHtmlUrlFromJsonData,
										Target = LoadContentEventArgs.SwitchTarget.GenericView
									});
									return true;
								}
								else if (url != "about:blank")
								{
									return true;
								}
								else
								{
									return false;
								}
							};
						}
                        vorInfoHtml.HtmlBodyContent = itemData.VorHtml;
                        this.addContainer(MasterDetailView.ContainerType.FullWidth, vorInfoHtml);
                    }

                    //lokation
                    if (!Double.IsNaN(itemData.Latitude) || !Double.IsNaN(itemData.Longitude))
                    {
                        // The section and its separator are entered when either coordinate is a
                        // number, but the map is added only when both are. A single missing
                        // coordinate therefore leaves just a separator line.
                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;

						if (!Double.IsNaN(itemData.Latitude) && !Double.IsNaN(itemData.Longitude))
						{
							this.addContainer(ContainerType.Content, ViewContainer.GetMap(
								new mapViewDataPin()
								{
									Latitude = itemData.Latitude,
									Longitude = itemData.Longitude,
									PinTitle = !string.IsNullOrEmpty(itemData.Title) ? itemData.Title : !string.IsNullOrEmpty(itemData.Ortname) ? itemData.Ortname : AppResourceTexts.lblGemeinde,
									PinIcon = itemData.MapIcon,
									PinIconDesc = itemData.MapIconDesc
								}
								, connection.Gnr, this));
							// The map button is enabled only together with a shown map.
							OnBarButtons(MainPage.BarButtons.ButtonMap, true);
						}

                    }

                    // Contact-data HTML comes last, under its own lblContactData header and after
                    // a separator when anything came before.
                    if (!string.IsNullOrEmpty(itemData.KontaktDaten))
                    {

                        if (first)
                            this.addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        first = true;

                        lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        lbl.Text = AppResourceTexts.lblContactData;
                        this.addContainer(ContainerType.Content, lbl);

                        WebViewRender vorInfoHtml = new WebViewRender();
                        vorInfoHtml.HtmlBodyContent = itemData.KontaktDaten;
                        this.addContainer(MasterDetailView.ContainerType.FullWidth, vorInfoHtml);
                    }
                   
                });
            }
        }
        #endregion
    }
}
