/*
 * Builds the detail page for a fundamtItem by filling the base view's layout in a fixed order.
 * loadDetailData acts only when the loading data carries a fundamtItem. It posts the work to the
 * main thread and stores the item. It then registers action bar entries for phone, mail and
 * contact, and adds the header and the action grid. After that it appends the optional sections:
 * opening hours, contact block, categories, provider logo and message text. A local flag puts a
 * separator line before each section after the first one that is shown.
 */
using System;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using Gem2Go.helpers;
using gem2go.data;
using gem2go.data.sql;
using Syncfusion.SfChart.XForms;

namespace Gem2Go.views
{
    /// <summary>
    /// The container, action bar and header helpers it calls are inherited from MasterDetailView.
    /// </summary>
    public class fundamtDetailView : MasterDetailView
    {
        #region Table Item Data
        /// <summary>
        /// Holds the item from the latest load, and every section below reads its fields from here.
        /// </summary>
        private fundamtItem itemData
        {
            get;
            set;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Gem2Go.views.fundamtDetailView"/> class.
        /// </summary>
        /// <param name="typId">Type id.</param>
        public fundamtDetailView(string typId = null) : base()
        {
        }
        #endregion

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // The type test also rejects a null SourceItem, so the cast a few lines below never
            // yields null.
            if (data != null && data.SourceItem is fundamtItem) 
            {
                // Only the UI building is queued for the main thread, so this method returns
                // before any views exist.
                Device.BeginInvokeOnMainThread(() => 
                {
                    // Despite its name, this becomes true once any section has been added. For
                    // example, with opening hours and a contact block, one separator line goes
                    // just before the contact block.
                    bool isFirstContainer = false;
                    TextLabel line;
                    StackLayout contactBlock = null;
                    itemData = data.SourceItem as fundamtItem;

                    //first check for actionbar
                    if (!string.IsNullOrEmpty(itemData.Tel))
                    {
                        addActionBarItem(ActionType.Telefon, new ContactData() { Telefon1 = itemData.Tel});
                    }
                    if (!string.IsNullOrEmpty(itemData.Email))
                    {
                        addActionBarItem(ActionType.Mail, new ContactData() { EMail = itemData.Email});
                    }
                    if (!string.IsNullOrEmpty(itemData.Title))
                    {
                        // The contact entry needs a Title plus a phone number or mail address. An
                        // item that has only a Title and a Fax gets no action bar entries at all.
                        if (!string.IsNullOrEmpty (itemData.Tel) || !string.IsNullOrEmpty(itemData.Email)) 
                        {
                            addActionBarItem(ActionType.Contact, new ContactData() 
                            {
                                Nachname = this.itemData.Fundbuero,
                                Strasse = this.itemData.Strasse,
                                Ort = this.itemData.Ort,
                                Telefon1 = this.itemData.Tel,
                                EMail = this.itemData.Email
                            });
                        }
                    }

                    //add detailHeader
                    LoadStartElements(null, itemData.Title, null, !hasActionBarItems(), false);

                    //add all action buttons
                    addActionsGrid();

                    //Add OpenTimes
                    if (!string.IsNullOrWhiteSpace(itemData.Oeffnungszeiten))
                    {
                        // Opening hours are the first optional section, so the flag is still false
                        // here on every load.
                        if (isFirstContainer)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        isFirstContainer = true;

                        line = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        line.Text = AppResourceTexts.lblOpenTimes;
                        addContainer(ContainerType.Content, line);

                        // The opening hours text is treated as an HTML body and shown at full
                        // width under its bold heading.
                        WebViewRender webView = new WebViewRender();
                        webView.HtmlBodyContent = itemData.Oeffnungszeiten;

                        addContainer(ContainerType.FullWidth, webView);
                    }

                    //add all kontakt data
                    contactBlock = addContactBlock(AppResourceTexts.contactAdress, new ContactBlockData() { 
                        Bezeichnung = itemData.Fundbuero,
                        Ort = itemData.Ort,
                        Strasse = itemData.Strasse,
                        Telefon1 = itemData.Tel,
                        FaxNummer = itemData.Fax,
                        EMail = itemData.Email,
                    });
                    // A null block adds nothing and leaves the flag as it was, so the next section
                    // gets no extra separator.
                    if (contactBlock != null) 
                    {
                        if (isFirstContainer) { addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); }
                        isFirstContainer = true;

                        addContainer(ContainerType.Content, contactBlock, true, false, null, null);
                    }

                    //add category description
                    if (itemData.TypId != int.MinValue)
                    {
                        if (isFirstContainer) { addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); }
                        isFirstContainer = true;

                        line = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        line.Text = AppResourceTexts.lblKategorie;
                        addContainer(ContainerType.Content, line);

                        foreach(var type in this.itemData.FundamtTyps)
                        {
                            line = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                            line.Text = type.Bezeichnung;
                            this.addContainer(ContainerType.Content, line);
                        }
                    }

                    //add provider information
                    if (!string.IsNullOrEmpty(itemData.ProviderLogoUrl))
                    {
                        if (isFirstContainer) { addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); }
                        isFirstContainer = true;

                        line = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        line.Text = AppResourceTexts.lblServiceVon;
                        addContainer(ContainerType.Content, line);

                        AbsoluteLayout logoLayout = new AbsoluteLayout();
                        ImageSourceValueConverter helper = new ImageSourceValueConverter();
                        CachedImage smallImage = new CachedImage(false);
                        LayoutSettings.setLayoutImage(smallImage, LayoutSettings.LayoutImage.ExtLogo);
                        // String.Replace swaps every "objId=5" in the URL for "objId=4". The
                        // resized URL is then requested at the width and height that
                        // setLayoutImage gave the image.
                        smallImage.UrlSource = helper.getResizedImageUrl(itemData.ProviderLogoUrl.Replace("objId=5", "objId=4"), (int)smallImage.WidthRequest, (int)smallImage.HeightRequest);
                        logoLayout.Children.Add(smallImage);
                        // With PositionProportional, x = 0.2 places the logo at 20% of the free
                        // horizontal space, at the top. Width and height of -1 let the image size
                        // itself.
                        AbsoluteLayout.SetLayoutBounds(smallImage, new Rectangle(0.2, 0,  -1, -1));
                        AbsoluteLayout.SetLayoutFlags(smallImage, AbsoluteLayoutFlags.PositionProportional);
                        // The logo sits in an AbsoluteLayout so that the proportional position
                        // above can take effect inside the content container.
                        addContainer(ContainerType.Content, logoLayout, true, false, null, null);
                    }

                    //add message text container
                    if (!string.IsNullOrEmpty(itemData.Meldungstext))
                    {
                        // The message text is always the last section, so it gets a separator
                        // whenever any earlier section was shown.
                        if (isFirstContainer)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        isFirstContainer = true;

                        // Like the opening hours, the message text is rendered as HTML at full
                        // width, but with no heading label.
                        WebViewRender webView = new WebViewRender();
                        webView.HtmlBodyContent = itemData.Meldungstext;

                        addContainer(ContainerType.FullWidth, webView);
                    }
                });
            }
        }
    }
}
