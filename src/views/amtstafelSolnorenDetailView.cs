/*
 * Builds the detail page for one AmtstafelSolnorenItem. loadDetailData requests the item from the
 * server by document ID and type IDs, waits for the reply on the calling thread, and then builds
 * every control on the UI thread. Action bar entries for jumping to the attachments and opening
 * the main file are registered first, because LoadStartElements reads hasActionBarItems(). The
 * content blocks follow in a fixed order: number, date, posting period, department and
 * attachments, with a separator line between shown blocks. The slAnhaenge field is used both by
 * the jump-to-attachments action and by the attachment block, so the action targets the stack that
 * is filled later.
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
    class amtstafelSolnorenDetailView : MasterDetailView
    {
        /// <summary>
        /// Type ID list sent unchanged to the server as the typeIds query value; it is set once in
        /// the constructor.
        /// </summary>
        private string TypeId;
        /// <summary>
        /// Filled from the server reply, then read by the UI-thread lambda that builds the page.
        /// </summary>
        private AmtstafelSolnorenItem itemData;


        public amtstafelSolnorenDetailView(string typeId) : base()
        {
            TypeId = typeId;

        }

        /// <summary>
        /// Holds one row per attachment. It is handed to the scroll action before any row exists
        /// and is filled later in the attachment block, so both refer to this same instance.
        /// </summary>
        private StackLayout slAnhaenge = new StackLayout();

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Requests the item by the source item's DokumentId plus this view's TypeId;
            // data.SourceItem must be an AmtstafelSolnorenItem or the cast throws
            // InvalidCastException.
            Task<List<jsonAmtstafelSolnorenItem>> a = connection.getDataList<jsonAmtstafelSolnorenItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("typeIds", TypeId), new KeyValuePair<string, string>("documentId", ((AmtstafelSolnorenItem)data.SourceItem).DokumentId));
            
                // Reading Result blocks the current thread until the request finishes; if the task
                // faulted, the exception surfaces here wrapped in an AggregateException.
                List<jsonAmtstafelSolnorenItem> jsonItemData = a.Result;
                // Only a reply with exactly one element is shown; null, an empty list or several
                // elements leave the page unbuilt.
                if (jsonItemData != null && jsonItemData.Count == 1)
                {
                    bool hasContent = false;
                    itemData = new AmtstafelSolnorenItem();

                   
            
                    // Copies the JSON fields into itemData before the UI lambda is queued, so the
                    // lambda sees a fully loaded item.
                    itemData.loadFromJson(connection.Gnr, false, jsonItemData[0]);
                    // Xamarin.Forms views may only be changed on the main thread, so all control
                    // creation and addContainer calls are marshalled there.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        // Action bar items must be registered before LoadStartElements, whose
                        // fourth argument is computed from hasActionBarItems().
                        if (itemData.Anhaenge.Count > 0)
                        {
                            addActionBarItem(MasterDetailView.ActionType.scrollViewScrollToPosAnhang, slAnhaenge);
                        
                        }
                        if (!string.IsNullOrEmpty(itemData.Datei))
                        {
                            // FileBez is the text after the last slash: for dir/sub/plan.pdf
                            // LastIndexOf gives 7, so Substring(8) yields plan.pdf; with no slash
                            // LastIndexOf is -1 and the whole string is kept.
                            addActionBarItem(MasterDetailView.ActionType.File, new MasterDetailView.FileData { FileBez = itemData.Datei.Substring(itemData.Datei.LastIndexOf("/") + 1), FileUrl = itemData.Datei, FileSize = "unknown", FileExtension = itemData.DateiTyp });
                        }

                        // The fourth argument is true only when neither action bar item above was
                        // added.
                        LoadStartElements(null, itemData.Bezeichnung, null, !hasActionBarItems(), false);

                        #region Actions - Fill ActionGrid in MasterView
                        addActionsGrid();
                        #endregion



                        #region Kontent - Fill Detail Elements in MasterView - (Currently) Static Elements from Layout
                        // Every block below pairs a header label in the block style with a value
                        // label in the view-text style.
                        LayoutSettings.LabelLayout layoutHeaderLabelBlock = LayoutSettings.LabelLayout.LabelDetailHeaderBlock;
                        LayoutSettings.LabelLayout layoutViewLabel = LayoutSettings.LabelLayout.LabelDetailViewText;

                        #region Nummer-DatenBlock/////
                        // An Nr of 0 counts as no number, so the block is skipped.
                        if (itemData.Nr != 0)
                        {
                            // hasContent turns on at the first shown block, and each later block
                            // gets a separator line before it; three shown blocks therefore
                            // produce two lines, and none sits above the first.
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
                        // Shown whenever Datum is non-empty; the string is displayed exactly as
                        // received.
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
                        // Both ends are required; if either is null or empty, the whole block is
                        // dropped.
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
                            // Values X and Y are shown as "X - Y".
                            lblData.Text = itemData.DatumVon + " - " + itemData.DatumBis;
                            addContainer(ContainerType.Content, lblData);
                        }
                        #endregion

                        #region abteilungsmitteilungDaten////
                        // Abteilung is shown under the lblKommision header text.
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
                        // Each attachment becomes a two-column grid in slAnhaenge, with the
                        // download icon in the fixed-width first column, its Bezeichnung in the
                        // second, and a spacer row below.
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

                                // Tapping anywhere on the row opens the attachment as a File
                                // action. In C# the foreach variable is fresh on each iteration,
                                // so each handler refers to its own attachment.
                                TapGestureRecognizer gesturDetailImg = new TapGestureRecognizer();
                                gesturDetailImg.Tapped += (s, e) =>
                                {
                                    // The file name is derived the same way as for the main file,
                                    // but the size text comes from AppResourceTexts.lblUnknown.
                                    OnSwitchContent(this, new ActionLoadEventArgs
                                    {
                                        TypeOfAction = MasterDetailView.ActionType.File,
                                        ActionValue = new MasterDetailView.FileData { FileBez = anhang.Datei.Substring(anhang.Datei.LastIndexOf("/") + 1), FileUrl = anhang.Datei, FileSize = AppResourceTexts.lblUnknown, FileExtension = anhang.DateiTyp }
                                    });


                                };
                                // The label goes into column 1, row 0, leaving column 0 for the
                                // icon.
                                gridAnhaenge.Children.Add(lblAnlagenBezeichnung, 1, 0);

                                AbsoluteLayout absoluteLayoutVeranstaltungenListGridImage = new AbsoluteLayout();
                                CircledImage ciVeranstaltungenListGridImage = new CircledImage()
                                {
                                    AltText = AppResourceTexts.spriconfor + " " + lblAnlagenBezeichnung.Text,
                                };
                                LayoutSettings.setLayoutImage(ciVeranstaltungenListGridImage, LayoutSettings.LayoutImage.ListImage);
                                ciVeranstaltungenListGridImage.BorderColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.IconColor);

                                // Position (0.5, 0.5) with PositionProportional centres the
                                // auto-sized circle inside the AbsoluteLayout.
                                AbsoluteLayout.SetLayoutBounds(ciVeranstaltungenListGridImage, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                                AbsoluteLayout.SetLayoutFlags(ciVeranstaltungenListGridImage, AbsoluteLayoutFlags.PositionProportional);

                                absoluteLayoutVeranstaltungenListGridImage.Children.Add(ciVeranstaltungenListGridImage);

                                FontAwesomeIconTextLabel fatlVeranstaltungenListGridImage = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightSettings);
                                fatlVeranstaltungenListGridImage.Text = FontAwesome.FAFileDownload;

                                // The glyph size is 60% of the circle's WidthRequest as it stands
                                // after setLayoutImage; a width of 40 gives 24.
                                fatlVeranstaltungenListGridImage.CustomFontSize = (ciVeranstaltungenListGridImage.WidthRequest) * 0.6;

                                // The glyph uses the same centred bounds as the circle, and
                                // because it is added after the circle it draws on top of it.
                                AbsoluteLayout.SetLayoutBounds(fatlVeranstaltungenListGridImage, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                                AbsoluteLayout.SetLayoutFlags(fatlVeranstaltungenListGridImage, AbsoluteLayoutFlags.PositionProportional);


                                absoluteLayoutVeranstaltungenListGridImage.Children.Add(fatlVeranstaltungenListGridImage);



                                StackLayout stackVeranstaltungenListGridImage = new StackLayout()
                                {
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Start
                                };

                                stackVeranstaltungenListGridImage.Children.Add(absoluteLayoutVeranstaltungenListGridImage);








                                // Added without coordinates, so it lands in column 0, row 0,
                                // beside the label.
                                gridAnhaenge.Children.Add(stackVeranstaltungenListGridImage);


                                // The recognizer is attached to the whole grid, so the label is
                                // tappable as well as the icon.
                                gridAnhaenge.GestureRecognizers.Add(gesturDetailImg);
                                slAnhaenge.Children.Add(gridAnhaenge);


                            }
                            // Added once after the loop, so this single container holds every
                            // attachment row built above.
                            addContainer(ContainerType.Content, slAnhaenge, true);
                        }
                        #endregion

                    #endregion
                    });
                
                }
            

        }

    }
}
