/*
 * Fetches one person's record over the app's HTTP connection and builds a detail page from it.
 * loadDetailData asks the service for the record by detail number, group number and tile position,
 * waits for the reply, and continues only when exactly one record comes back. On the main thread
 * it fills the shared itemData from that record. It then adds action bar items, the header and a
 * series of optional blocks, with a line between each block and the one before. getPageTitle reads
 * the same itemData, so it returns the person's title only after a load has filled it.
 */
using Gem2Go;
using Gem2Go.views;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class personDetailView : MasterDetailView
    {
        #region "Properties..."

        /// <summary>
        /// Holds the record the page shows. The constructor creates it empty and loadDetailData
        /// fills it in place, so getPageTitle reads whatever the last load stored there.
        /// </summary>
        private personItem itemData { get; set; } = null;

        #endregion

        #region "Constructor..."

        public personDetailView() : base()
        {
            // Starts with an empty item so that getPageTitle and the load never see null; Title
            // stays empty until loadFromJson runs.
            itemData = new personItem();
        }

        #endregion

        #region "base-Functions..."

        /// <summary>
        /// Returns the loaded person's title when there is one, and otherwise the base page's
        /// title, for example before the load has filled itemData.
        /// </summary>
        public override string getPageTitle()
        {
            if(itemData!=null && !string.IsNullOrEmpty(itemData.Title))
            {
                return itemData.Title;
            }
            return base.getPageTitle();
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // The function name comes from data.Funktion, and the detail number, its group number
            // and the tile position go as parameters; Result blocks this call until the list
            // arrives.
            var personlist = connection.getDataList<jsonPersonListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())
            }).Result;
            // Any other outcome, whether null, no record or several records, leaves the page
            // unchanged.
            if (personlist != null && personlist.Count == 1)
            {
                // All changes to itemData and all view building run on the UI thread, because
                // Xamarin.Forms elements are created and attached there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Records whether a block has been added yet, so a separator line goes only
                    // between blocks and never above the first one.
                    bool blocksWithContent = false;
                    // Fills itemData from the single record using the connection's Gnr; here the
                    // flag is false, while the list view passes true.
                    itemData.loadFromJson(connection.Gnr, false, personlist[0]); 

                    // The same contact record is passed to every action bar item below.
                    ContactData mContactData = new ContactData()
                    {
                        Telefon1 = itemData.Tel,
                        TitelVorangestellt = itemData.Titel,
                        TitelNachgestellt = itemData.HTitel,
                        Nachname = itemData.Nachname,
                        Vorname = itemData.Vorname,
                        EMail = itemData.Email,
                        Mobile = itemData.Mobil,
                        Strasse = itemData.Strasse,
                        Ort = itemData.Ort,
                        Plz = itemData.Plz
                    };

                    // At most one phone action is added: the landline when it is present,
                    // otherwise the mobile number, so a person with both gets one entry.
                    if(!string.IsNullOrEmpty(itemData.Tel))
                    {
                        addActionBarItem(ActionType.Telefon, mContactData);
                    }
                    else if (!string.IsNullOrEmpty(itemData.Mobil))
                    {
                        addActionBarItem(ActionType.Telefon, mContactData );
                    }
                    if (!string.IsNullOrEmpty(itemData.Email))
                    {
                        addActionBarItem(ActionType.Mail, mContactData);
                    }

                    // The contact action is offered only when a surname is present.
                    if (!string.IsNullOrEmpty(itemData.Nachname))
                    {
                        addActionBarItem(ActionType.Contact, mContactData);
                    }

                    // Runs after the action bar items are added so that hasActionBarItems reflects
                    // them; the header gets a colored background only when no action item was
                    // added.
                    LoadStartElements(itemData.Foto,headerTitle: itemData.Title, headerSubTitle: itemData.Funktion, coloredBackground: !hasActionBarItems(), headerSubTitleLineWrap: false);

                    addActionsGrid();

                    // Partei
                    if (!string.IsNullOrEmpty(itemData.ParteiBez))
                    {
                        // Each optional block follows the same pattern: a line if an earlier block
                        // exists, then the flag is set, then a heading label and the content are
                        // added.
                        if (blocksWithContent)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        blocksWithContent = true;

                        var mLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        mLabel.Text = AppResourceTexts.lblPartei;
                        addContainer(ContainerType.Content, mLabel);

                        mLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                        mLabel.VerticalOptions = LayoutOptions.End;
                        mLabel.Text = itemData.ParteiBez;
                        addContainer(ContainerType.Content, mLabel);

                    }

                    // Amtsgebäude
                    if (!string.IsNullOrEmpty(itemData.Amtsgebaeude))
                    {
                        if (blocksWithContent)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        blocksWithContent = true;

                        var mLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        // Unlike the other blocks, this heading text comes from the record itself
                        // rather than from a resource text.
                        mLabel.Text = itemData.AmtsgebaeudeUe;
                        addContainer(ContainerType.Content, mLabel);

                        // The office building content is handed over as an HTML body and shown in
                        // a full-width web view.
                        WebViewRender mWebView = new WebViewRender();
                        mWebView.HtmlBodyContent = itemData.Amtsgebaeude;
                        addContainer(ContainerType.FullWidth, mWebView);

                    }

                    // Raum
                    if (!string.IsNullOrEmpty(itemData.Raum))
                    {
                        if (blocksWithContent)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }

                        blocksWithContent = true;

                        var mLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        mLabel.Text = AppResourceTexts.lblRaum;
                        addContainer(ContainerType.Content, mLabel);

                        WebViewRender mWebView = new WebViewRender();
                        mWebView.HtmlBodyContent = itemData.Raum;
                        addContainer(ContainerType.FullWidth, mWebView);

                    }

                    // Zeiten
                    if (!string.IsNullOrEmpty(itemData.Zeiten))
                    {
                        if (blocksWithContent)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }

                        blocksWithContent = true;

                        var mLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        mLabel.Text = AppResourceTexts.lblZeiten;
                        addContainer(ContainerType.Content, mLabel);

                        WebViewRender mWebView = new WebViewRender();
                        mWebView.HtmlBodyContent = itemData.Zeiten;
                        addContainer(ContainerType.FullWidth, mWebView);

                    }

                    // Allgemein
                    if (!string.IsNullOrEmpty(itemData.Text))
                    {
                        if (blocksWithContent)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }

                        blocksWithContent = true;

                        var mLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                        mLabel.Text = AppResourceTexts.lblAllgemein;
                        addContainer(ContainerType.Content, mLabel);

                        WebViewRender mWebView = new WebViewRender();
                        mWebView.HtmlBodyContent = itemData.Text;
                        addContainer(ContainerType.FullWidth, mWebView);

                    }

                    // The contact block gets the name, address and all known phone and email
                    // fields; Telefon2 falls back to the private phone only when Mobil is null.
                    var mContactInfo = addContactBlock(AppResourceTexts.contactContact, new ContactBlockData()
                    {
                        Nachname = itemData.Nachname,
                        Vorname = itemData.Vorname,
                        TitelVorangestellt = itemData.Titel,
                        TitelNachgestellt = itemData.HTitel,
                        EMail = itemData.Email,
                        EMailPrivat = itemData.EmailPrivat,
                        Telefon1 = itemData.Tel,
                        Telefon2 = itemData.Mobil ?? itemData.TelPrivat,
                        Strasse = itemData.Strasse,
                        Ort = itemData.Ort,
                        Plz = itemData.Plz
                    });

                    // When addContactBlock returns null, neither a contact block nor a separator
                    // is added; otherwise the contact block comes last, after a line if any
                    // earlier block was shown.
                    if (mContactInfo != null)
                    {
                        if (blocksWithContent)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }

                        blocksWithContent = true;

                        addContainer(ContainerType.Content, mContactInfo);
                    }
                });
            }
        }
        #endregion
    }
}
