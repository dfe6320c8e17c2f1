/*
 * Builds the detail page for one BeschluesseSolnorenItem, which is requested from the server by
 * document ID alone. The reply is awaited synchronously, loaded into itemData, and turned into
 * controls inside a single lambda run on the main thread. Action bar entries are registered before
 * LoadStartElements so that its hasActionBarItems() argument counts them. Blocks for number, date,
 * posting period, department and attachments follow, separated by lines. Each attachment row is
 * placed in slAnhaenge, the same stack the scroll action was given earlier.
 */
using System;
using System.Collections.Generic;
using gem2go.data.sql;
using gem2go.data;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;
using gem2go.data.json;



namespace Gem2Go.views
{
    class beschluesseSolnorenDetailView : MasterDetailView
    {
        /// <summary>
        /// Filled from the server reply and read by the UI-thread lambda that builds the page.
        /// </summary>
        private BeschluesseSolnorenItem itemData;


        public beschluesseSolnorenDetailView() : base()
        {


        }

        /// <summary>
        /// Target of the jump-to-attachments action and container of the attachment rows; the
        /// action receives it while it is still empty.
        /// </summary>
        private StackLayout slAnhaenge = new StackLayout();

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Only documentId is sent. data.SourceItem must be a BeschluesseSolnorenItem,
            // otherwise the cast throws InvalidCastException.
            Task<List<jsonBeschluesseSolnorenItem>> a = connection.getDataList<jsonBeschluesseSolnorenItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("documentId", ((BeschluesseSolnorenItem)data.SourceItem).DokumentId));
            
                // Result blocks the calling thread until the request completes; a faulted task
                // throws an AggregateException here.
                List<jsonBeschluesseSolnorenItem> jsonItemData = a.Result;
                // Exactly one element is required; null, zero or several elements leave the page
                // unbuilt.
                if (jsonItemData != null && jsonItemData.Count == 1)
                {
                    bool hasContent = false;
                    itemData = new BeschluesseSolnorenItem();
                     
                    // Loaded before the lambda is queued, so the UI thread reads a complete item.
                    itemData.loadFromJson(connection.Gnr, false, jsonItemData[0]);
                    // Every control change below runs on the main thread, as Xamarin.Forms
                    // requires.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        // Both action bar entries are added first, because the call to
                        // LoadStartElements below reads hasActionBarItems().
                        if (itemData.Anhaenge.Count > 0)
                        {
                            addActionBarItem(MasterDetailView.ActionType.scrollViewScrollToPosAnhang, slAnhaenge);
                        
                        }
                        if (!string.IsNullOrEmpty(itemData.Datei))
                        {
                                // The display name is the part after the last slash: for a/b.pdf
                                // LastIndexOf returns 1, so Substring(2) gives b.pdf; a name
                                // without a slash gives -1 + 1 = 0 and is kept whole.
                                addActionBarItem(MasterDetailView.ActionType.File, new MasterDetailView.FileData { FileBez = itemData.Datei.Substring(itemData.Datei.LastIndexOf("/") + 1), FileUrl = itemData.Datei, FileSize = "unknown" , FileExtension = itemData.DateiTyp });
                               
                        }

                        // The fourth argument is true only if neither action bar entry was added.
                        LoadStartElements(null, itemData.Bezeichnung, null, !hasActionBarItems(), false);

                        #region Actions - Fill ActionGrid in MasterView
                        addActionsGrid();
                        #endregion


                        #region Kontent - Fill Detail Elements in MasterView - (Currently) Static Elements from Layout
                        // Header labels and value labels use these two styles in every block.
                        LayoutSettings.LabelLayout layoutHeaderLabelBlock = LayoutSettings.LabelLayout.LabelDetailHeaderBlock;
                        LayoutSettings.LabelLayout layoutViewLabel = LayoutSettings.LabelLayout.LabelDetailViewText;

                        #region Nummer-DatenBlock/////
                        // A number of 0 is treated as absent.
                        if (itemData.Nr != 0)
                        {
                            // The first shown block sets hasContent, and every later block draws a
                            // separator before itself; with four blocks shown, three lines appear.
                            if (hasContent)
                            {
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                            }
                            hasContent = true;

                            TextLabel lblHeader = LayoutSettings.getLayoutLabel(layoutHeaderLabelBlock);
                            lblHeader.Text = AppResourceTexts.lblNummer;
                            addContainer(ContainerType.Content, lblHeader);

                            TextLabel lblData = LayoutSettings.getLayoutLabel(layoutViewLabel);
                            lblData.Text = itemData.Nr.ToString();
                            addContainer(ContainerType.Content, lblData);
                        }
                        #endregion



                        #region Datum-DatenBlock/////
                        // Datum is displayed as received whenever it is non-empty.
                        if (!string.IsNullOrEmpty(itemData.Datum))
                        {
                            if (hasContent)
                            {
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                            }
                            hasContent = true;

                            TextLabel lblHeader = LayoutSettings.getLayoutLabel(layoutHeaderLabelBlock);
                            lblHeader.Text = AppResourceTexts.lblDatum;
                            addContainer(ContainerType.Content, lblHeader);

                            TextLabel lblData = LayoutSettings.getLayoutLabel(layoutViewLabel);
                            lblData.Text = itemData.Datum;
                            addContainer(ContainerType.Content, lblData);
                        }
                        #endregion

                        #region AushaengeDatum-DatenBlock/////
                        // Both DatumVon and DatumBis must be non-empty; a single missing end drops
                        // the block.
                        if (!string.IsNullOrEmpty(itemData.DatumVon) && !string.IsNullOrEmpty(itemData.DatumBis))
                        {
                            if (hasContent)
                            {
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                            }
                            hasContent = true;

                            TextLabel lblHeader = LayoutSettings.getLayoutLabel(layoutHeaderLabelBlock);
                            lblHeader.Text = AppResourceTexts.lblAushaengedatum;
                            addContainer(ContainerType.Content, lblHeader);

                            TextLabel lblData = LayoutSettings.getLayoutLabel(layoutViewLabel);
                            // X and Y are joined as "X - Y".
                            lblData.Text = itemData.DatumVon + " - " + itemData.DatumBis;
                            addContainer(ContainerType.Content, lblData);
                        }
                        #endregion

                        #region abteilungsmitteilungDaten////
                        // The department value appears under the lblKommision header.
                        if (!string.IsNullOrEmpty(itemData.Abteilung))
                        {
                            if (hasContent)
                            {
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                            }
                            hasContent = true;

                            TextLabel lblHeaderAbteilung = LayoutSettings.getLayoutLabel(layoutHeaderLabelBlock);
                            lblHeaderAbteilung.Text = AppResourceTexts.lblKommision;
                            addContainer(ContainerType.Content, lblHeaderAbteilung);

                            TextLabel lblViewAbteilung = LayoutSettings.getLayoutLabel(layoutViewLabel);
                            lblViewAbteilung.Text = itemData.Abteilung;
                            addContainer(ContainerType.Content, lblViewAbteilung);
                        }
                        #endregion

                        #region Anhang-DatenBlock/////
                        // One grid per attachment: a fixed-width icon column, a label column, and
                        // a spacer row below the content row.
                        if (itemData.Anhaenge != null && itemData.Anhaenge.Count > 0)
                        {
                            if (hasContent)
                            {
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                            }
                            hasContent = true;

                            TextLabel lblHeader = LayoutSettings.getLayoutLabel(layoutHeaderLabelBlock);
                            lblHeader.Text = AppResourceTexts.lblAnlagen;
                            addContainer(ContainerType.Content, lblHeader);

                            foreach (SolnorenAnhaenge anhang in itemData.Anhaenge)
                            {
                                Grid gridAnhaenge = new Grid
                                {
                                    ColumnDefinitions = new ColumnDefinitionCollection
                                {
                                    new ColumnDefinition{Width=LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) },
                                    new ColumnDefinition ()
                                },
                                    RowDefinitions = new RowDefinitionCollection
                                {
                                    new RowDefinition (),
                                    new RowDefinition{Height=LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot)}
                                }
                                };


                                TextLabel lblAnlagenBezeichnung = LayoutSettings.getLayoutLabel(layoutViewLabel);
                                lblAnlagenBezeichnung.Text = anhang.Bezeichnung;

                                // The handler captures anhang; the foreach variable is new on each
                                // iteration in C#, so each row opens its own file.
                                TapGestureRecognizer gesturDetailImg = new TapGestureRecognizer();
                                gesturDetailImg.Tapped += (s, e) =>
                                {
                                    // The size is reported as AppResourceTexts.lblUnknown, and the
                                    // name is cut after the last slash as for the main file.
                                    OnSwitchContent(this, new ActionLoadEventArgs
                                    {
                                        TypeOfAction = MasterDetailView.ActionType.File,
                                        ActionValue = new MasterDetailView.FileData { FileBez = anhang.Datei.Substring(anhang.Datei.LastIndexOf("/") + 1), FileUrl = anhang.Datei, FileSize = AppResourceTexts.lblUnknown, FileExtension = anhang.DateiTyp }
                                    });


                                };
                                // The label occupies column 1, row 0.
                                gridAnhaenge.Children.Add(lblAnlagenBezeichnung, 1, 0);

                                AbsoluteLayout absoluteLayoutVeranstaltungenListGridImage = new AbsoluteLayout();
                                CircledImage ciVeranstaltungenListGridImage = new CircledImage()
                                {
                                    AltText = AppResourceTexts.spriconfor + " " + lblAnlagenBezeichnung.Text,
                                };
                                LayoutSettings.setLayoutImage(ciVeranstaltungenListGridImage, LayoutSettings.LayoutImage.ListImage);
                                ciVeranstaltungenListGridImage.BorderColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.IconColor);

                                // Proportional position (0.5, 0.5) centres the auto-sized circle
                                // in the AbsoluteLayout.
                                AbsoluteLayout.SetLayoutBounds(ciVeranstaltungenListGridImage, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                                AbsoluteLayout.SetLayoutFlags(ciVeranstaltungenListGridImage, AbsoluteLayoutFlags.PositionProportional);

                                absoluteLayoutVeranstaltungenListGridImage.Children.Add(ciVeranstaltungenListGridImage);

                                FontAwesomeIconTextLabel fatlVeranstaltungenListGridImage = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightSettings);
                                fatlVeranstaltungenListGridImage.Text = FontAwesome.FAFileDownload;

                                // The glyph is 60% of the circle's WidthRequest after
                                // setLayoutImage; a width of 50 gives 30.
                                fatlVeranstaltungenListGridImage.CustomFontSize = (ciVeranstaltungenListGridImage.WidthRequest) * 0.6;

                                // The glyph gets the same centred bounds and is added after the
                                // circle, so it is drawn over it.
                                AbsoluteLayout.SetLayoutBounds(fatlVeranstaltungenListGridImage, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                                AbsoluteLayout.SetLayoutFlags(fatlVeranstaltungenListGridImage, AbsoluteLayoutFlags.PositionProportional);


                                absoluteLayoutVeranstaltungenListGridImage.Children.Add(fatlVeranstaltungenListGridImage);



                                StackLayout stackVeranstaltungenListGridImage = new StackLayout()
                                {
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Start
                                };

                                stackVeranstaltungenListGridImage.Children.Add(absoluteLayoutVeranstaltungenListGridImage);








                                // Added without coordinates, so the AbsoluteLayout goes into
                                // column 0, row 0.
                                gridAnhaenge.Children.Add(absoluteLayoutVeranstaltungenListGridImage);


                                // Tapping anywhere in the grid, icon or label, triggers the file
                                // action.
                                gridAnhaenge.GestureRecognizers.Add(gesturDetailImg);
                                slAnhaenge.Children.Add(gridAnhaenge);


                            }
                            // Added once after the loop, with all attachment rows already inside.
                            addContainer(ContainerType.Content, slAnhaenge, true);
                        }
                        #endregion

                    #endregion
                    });
                
                }
            
            
        }

    }
}
