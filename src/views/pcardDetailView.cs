/*
 * Builds a card detail page whose content depends on the kind of account the server reports.
 * loadDetailData fetches the card list and, if it is empty, either shows a login form or throws.
 * Otherwise it loads the first entry into itemData and switches on eUser. noUser shows the card
 * text with a logout button, isUser shows the holder's data and a QR code, and isFahrer shows a
 * reward list plus start, stop and cancel buttons for a transaction. The running transaction lives
 * in a field shared by the button handlers and is mirrored in SqlDatabase. Login, logout, stop and
 * cancel finish by reloading through LoadDetailData, or by going back when the view came from a
 * scan.
 */
using Gem2Go.helpers;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Gem2Go.views
{
    /// <summary>
    /// Detail view for a card; all UI is added through the base class's addContainer, in the order
    /// the calls run, so reordering calls reorders the page.
    /// </summary>
    public class pcardDetailView : MasterDetailView
    {
        /// <summary>
        /// Shared loader owned by the caller; every server action below turns it on before awaiting
        /// and off in a finally block, so it is cleared even when the call throws.
        /// </summary>
        private busyIndicatorView busyLoader;
        private ListViewCustomSeparator lvPraemien;
        /// <summary>
        /// First entry of the server's card list; set on the main thread inside loadDetailData and
        /// read later by the button handlers, so it must be assigned before any handler can fire.
        /// </summary>
        private pcardItem itemData { get; set; }
        /// <summary>
        /// Item last tapped in the reward list; only drives the row highlight, while the start
        /// button reads lvPraemien.SelectedItem instead.
        /// </summary>
        private praemienItem selPraemie;
        private Button btnStartTranscation, btnStopTranscation, btnCancelTranscation;
        private AbsoluteLayout alQr, alLogout;
        private TextLabel lblListHeader;
        /// <summary>
        /// Current transaction shared by the start, stop and cancel handlers and by
        /// ShowTransaction; null means none is running, and the visibility rules in the isFahrer
        /// branch test it.
        /// </summary>
        private transaktionen transaction;
        /// <summary>
        /// When true, a successful stop or cancel raises OnGoBack instead of reloading this page.
        /// </summary>
        private bool hasScanView;
        /// <summary>
        /// Two-column grid holding the transaction details; it must exist before ShowTransaction
        /// runs, because that method clears and refills it.
        /// </summary>
        private Grid gridTransactionen;
        /// <summary>
        /// Optional title handed to LoadStartElements when the card data arrives; null when the
        /// caller gives none.
        /// </summary>
        private string header;

        /// <summary>
        /// Only stores its arguments; no UI is built until loadDetailData runs.
        /// </summary>
        public pcardDetailView(busyIndicatorView busyLoader, bool hasScanView = false, string header=null)
        {
            this.busyLoader = busyLoader;
            this.hasScanView = hasScanView;
            this.header = header;
        }

        /// <summary>
        /// Runs the card request and waits on .Result, so this call blocks until the server
        /// answers. fahrgastOnr is sent only when the source item carries a positive onr, otherwise
        /// as an empty string. For example, SourceItem.onrAsInt 42 sends "42", while a null
        /// SourceItem sends "". The reload paths below clear SourceItem for this reason.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            List<jsonPcardListItem> pcardlist = connection.getDataList<jsonPcardListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("fahrgastOnr", (data.SourceItem != null && data.SourceItem.onrAsInt > 0) ? data.SourceItem.onrAsInt.ToString() : ""),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;

            // A null or empty list means no card data; the else branch below decides between login
            // and an error.
            if (pcardlist != null && pcardlist.Count > 0)
            {
                // All UI construction is posted to the main thread, so the fields it sets are not
                // yet assigned when this method returns.
                Device.BeginInvokeOnMainThread(() =>
                {

                    itemData = new pcardItem();
                    // Only the first list entry is used; any further entries are ignored.
                    itemData.loadFromJson(connection.Gnr, false, pcardlist[0]);

                    LoadStartElements(itemData.Image, header, null, !this.hasActionBarItems());

                    // Shared header elements are added first so that the branch content below
                    // appears under them.
                    addActionsGrid();
                    switch (itemData.eUser)
                    {
                        // Holders of kind noUser see the card's HTML text and a logout button that
                        // is made visible at once, unlike in the driver branch.
                        case global::gem2go.data.sql.pcardItem.PCardUser.noUser:

                            WebViewRender htmlInfo = new WebViewRender();
                            htmlInfo.HtmlBodyContent = itemData.Text;
                            addContainer(ContainerType.FullWidth, htmlInfo);

                            // ShowAbmelden creates alLogout hidden, so the next line must follow
                            // it to make the button visible.
                            ShowAbmelden(connection);
                            alLogout.IsVisible = true;

                            break;
                        case global::gem2go.data.sql.pcardItem.PCardUser.isUser:
                            //Anzeige QR mit gnr und onr
                            this.GenerateUser(itemData);
                            // The QR code carries a gem2go deep link made of the card's Gnr and
                            // onr; for Gnr 5 and onr 42 the value ends in "gnr=5&onr=42".
                            addContainer(ContainerType.Content, GenerateQR("gem2go://detailview?category=pcardView&gnr=" + itemData.Gnr + "&onr=" + itemData.onrAsInt));

                            break;
                        // Driver flow: resume or show a transaction, list the rewards, add the
                        // three transaction buttons, the scanner tile and logout, then set the
                        // visibility according to the current state.
                        case global::gem2go.data.sql.pcardItem.PCardUser.isFahrer:

                            //Anzeige Transaktion
                            transaction = SqlDatabase.transaktionGet(connection.Gnr, itemData.onrAsInt);
                            // A locally stored transaction takes precedence over the server's.
                            // Only when none is stored is the first server transaction adopted and
                            // saved, so later stop and cancel can delete it by Gnr and UserOnr.
                            if (transaction == null && itemData.Transaktion != null && itemData.Transaktion.Any())
                            {
                                transaction = itemData.Transaktion.First();
                                SqlDatabase.transaktionAdd(transaction);
                            }

                            // When the server returns a passenger, that passenger's data is shown
                            // instead of the driver's; only the first passenger is used.
                            if (itemData.Fahrgast != null && itemData.Fahrgast.Any())
                            {
                                pcardItem fahrgastData = itemData.Fahrgast.First();
                                this.GenerateUser(fahrgastData);

                            }

                            // The first column is sized to the labels in it, and the second takes
                            // the remaining width.
                            gridTransactionen = new Grid
                            {
                                ColumnDefinitions =
                                {                                
                                    new ColumnDefinition { Width = new GridLength(0,GridUnitType.Auto) },
                                    new ColumnDefinition(),
                                },
                                ColumnSpacing = 15
                            };

                            // ShowTransaction fills the grid created just above, so the grid has
                            // to be built first.
                            if (transaction != null)
                            {
                                ShowTransaction(transaction);
                            }

                            // The grid is hidden when no transaction is running. It is still added
                            // now so that SwitchButtons can show it later without rebuilding the
                            // page.
                            gridTransactionen.IsVisible = (transaction != null);
                            addContainer(ContainerType.Content, gridTransactionen, true);

                            //Praemie auswählen
                            getPraemien(AppResourceTexts.lblSelectdKategorie, itemData.Praemien);


                            //Start Transaction
                            btnStartTranscation = LayoutSettings.getLayoutButton();
                            // The start handler captures connection, itemData and lvPraemien. A
                            // transaction is only requested when a reward is selected and a
                            // session exists.
                            btnStartTranscation.Text = AppResourceTexts.lblTransStart;
                            btnStartTranscation.Clicked += async (object sender, EventArgs e) =>
                            {
                                // lvPraemien is only created when the card has rewards. With an
                                // empty list the category message is shown.
                                if (lvPraemien != null && lvPraemien.SelectedItem != null && !string.IsNullOrEmpty(connection.SessionId))
                                {
                                    // A null transaction number from the server and a thrown
                                    // exception both end in the same connection error dialog. In
                                    // both cases the transaction field keeps its earlier value.
                                    try
                                    {
                                        busyLoader.setLoading(true);
                                        praemienItem selItem = (praemienItem)lvPraemien.SelectedItem;

                                        // The passenger onr is 0 when no passenger is present; the
                                        // reward's onr and Betrag come from the selected list
                                        // item.
                                        string transaktionsnr = await connection.setStartTransaktion((itemData.Fahrgast!=null && itemData.Fahrgast.Any()) ? itemData.Fahrgast[0].onrAsInt : 0, selItem.onrAsInt, selItem.Betrag);
                                        if (transaktionsnr != null)
                                        {
                                            // The local record keeps the driver's onr as UserOnr.
                                            // That pair of Gnr and UserOnr is the key that
                                            // transaktionGet and transaktionDel use.
                                            transaction = new transaktionen
                                            {
                                                Transaktionsnummer = transaktionsnr,
                                                UserOnr = itemData.onrAsInt,
                                                Gnr = connection.Gnr,
                                                Praemie = selItem.onrAsInt,
                                                PraemieBez = selItem.Bezeichnung,
                                                Transaktionstarted = DateTime.Now,
                                                FahrgastOnr = (itemData.Fahrgast != null && itemData.Fahrgast.Any()) ? itemData.Fahrgast[0].onrAsInt : 0
                                            };
                                            // Saved before the UI switches, so a reload of the
                                            // page finds the running transaction through
                                            // transaktionGet and resumes it.
                                            SqlDatabase.transaktionAdd(transaction);

                                            //Switch UI
                                            ShowTransaction(transaction);
                                            // false means running-transaction state: the stop,
                                            // cancel and detail grid are shown, and the list,
                                            // start, QR and logout are hidden.
                                            SwitchButtons(false);
                                        }
                                        else
                                        {
                                            // Dialogs are posted to the main thread because this
                                            // code runs after an await.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.errorNoConnection, App.MessageBoxButtons.Ok);
                                            });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.errorNoConnection, App.MessageBoxButtons.Ok);
                                        });
                                    }
                                    finally
                                    {
                                        busyLoader.setLoading(false);
                                    }
                                }
                                else
                                {
                                    // Shown when no reward is selected or there is no session,
                                    // even though the dialog text only speaks about the category.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.errSelectKategorie, App.MessageBoxButtons.Ok);
                                    });
                                }
                            };
                            addContainer(ContainerType.Content, btnStartTranscation);

                            //Stop Transaction
                            btnStopTranscation = LayoutSettings.getLayoutButton();
                            // Stop and cancel start hidden; SwitchButtons(false) reveals them once
                            // a transaction exists.
                            btnStopTranscation.IsVisible = false;
                            btnStopTranscation.Text = AppResourceTexts.lblTransStop;
                            // Stop ends the transaction on the server through setStopTransaktion
                            // without the second argument. Any return value of 0 or more counts as
                            // success.
                            btnStopTranscation.Clicked += async (object sender, EventArgs e) =>
                            {
                                try
                                {
                                    busyLoader.setLoading(true);
                                    // Without a transaction or a session nothing is sent and no
                                    // message appears; only the busy indicator flickers.
                                    if (transaction != null && !string.IsNullOrEmpty(connection.SessionId))
                                    {

                                        int ret = await connection.setStopTransaktion(transaction.Transaktionsnummer);
                                        if (ret >= 0)
                                        {
                                            // The local record is removed only after the server
                                            // accepted the stop, so a failed stop keeps the
                                            // transaction resumable.
                                            SqlDatabase.transaktionDel(transaction.Gnr, transaction.UserOnr);
                                            if (hasScanView)
                                            {
                                                // Opened from the scanner, the view leaves instead
                                                // of reloading.
                                                OnGoBack(new EventArgs());
                                            }
                                            else
                                            {

                                                // Clearing SourceItem makes the reload send an empty
                                                // fahrgastOnr, so the page is rebuilt without the
                                                // scanned passenger.
                                                this._loaderData.PageReload = true;
                                                this._loaderData.SourceItem = null;
                                                // LoadDetailData is the base class's entry point; it
                                                // is handed the stored _loaderData with PageReload
                                                // set.
                                                this.LoadDetailData(connection, this._loaderData, false);
                                            }

                                        }
                                        else
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.errorNoConnection, App.MessageBoxButtons.Ok);
                                            });
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.errorNoConnection, App.MessageBoxButtons.Ok);
                                    });
                                }
                                finally
                                {
                                    busyLoader.setLoading(false);
                                }
                            };
                            addContainer(ContainerType.Content, btnStopTranscation);

                            //Cancel transaction
                            btnCancelTranscation = LayoutSettings.getLayoutButton();
                            btnCancelTranscation.Text = AppResourceTexts.lblTransCancel;
                            btnCancelTranscation.IsVisible = false;
                            // Cancel mirrors the stop handler, differing only in the true passed
                            // to setStopTransaktion.
                            btnCancelTranscation.Clicked += async (object sender, EventArgs e) =>
                            {

                                try
                                {

                                    busyLoader.setLoading(true);
                                    if (transaction != null && !string.IsNullOrEmpty(connection.SessionId))
                                    {
                                        // The success test, the local delete and the navigation
                                        // match the stop handler, so changes to one path usually
                                        // apply to the other.
                                        int ret = await connection.setStopTransaktion(transaction.Transaktionsnummer, true);
                                        if (ret >= 0)
                                        {
                                            SqlDatabase.transaktionDel(transaction.Gnr, transaction.UserOnr);
                                            if (hasScanView)
                                            {
                                                OnGoBack(new EventArgs());
                                            }
                                            else
                                            {
                                                this._loaderData.PageReload = true;
                                                this._loaderData.SourceItem = null;
                                                this.LoadDetailData(connection, this._loaderData, false);
                                            }

                                        }
                                        else
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.errorNoConnection, App.MessageBoxButtons.Ok);
                                            });

                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.errorNoConnection, App.MessageBoxButtons.Ok);
                                    });
                                }
                                finally
                                {
                                    busyLoader.setLoading(false);
                                }
                            };
                            addContainer(ContainerType.Content, btnCancelTranscation);

                            // Tapping the scanner tile asks the host to switch to the QR scanner
                            // through StartQRScanner.
                            var tapGestureScanner = new TapGestureRecognizer();
                            tapGestureScanner.Tapped += (s, e) =>
                                {
                                    StartQRScanner();

                                };

                            // The tile is a circle 30% of the container width with a camera icon
                            // at 25% of the height and a caption at 75%. For a container width of
                            // 400 the circle is 120 units and the caption 96 units wide.
                            alQr = new AbsoluteLayout();
                            CircledImage imgBgQr = new CircledImage();
                            LayoutSettings.setLayoutImage(imgBgQr, LayoutSettings.LayoutImage.ListImage);
                            imgBgQr.WidthRequest = LayoutSettings.appContainerWidth * 0.3;
                            imgBgQr.HeightRequest = LayoutSettings.appContainerWidth * 0.3;
                            imgBgQr.FillColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.ActionButtonFillColor);
                            AbsoluteLayout.SetLayoutBounds(imgBgQr, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                            AbsoluteLayout.SetLayoutFlags(imgBgQr, AbsoluteLayoutFlags.PositionProportional);
                            alQr.Children.Add(imgBgQr);

                            FontAwesomeIconTextLabel FAQRlbl = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
                            FAQRlbl.Text = FontAwesome.FACamera;
                            AbsoluteLayout.SetLayoutBounds(FAQRlbl, new Rectangle(0.5, 0.25, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                            AbsoluteLayout.SetLayoutFlags(FAQRlbl, AbsoluteLayoutFlags.PositionProportional);
                            alQr.Children.Add(FAQRlbl);

                            TextLabel lblQr = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelQrCodeScanner);
                            lblQr.Text = AppResourceTexts.lblScanQrCode;
                            // The caption is kept at 80% of the circle's width so it wraps inside
                            // the circle.
                            lblQr.WidthRequest = imgBgQr.WidthRequest * 0.8;
                            AbsoluteLayout.SetLayoutBounds(lblQr, new Rectangle(0.5, 0.75, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                            AbsoluteLayout.SetLayoutFlags(lblQr, AbsoluteLayoutFlags.PositionProportional);
                            alQr.Children.Add(lblQr);

                            alQr.GestureRecognizers.Add(tapGestureScanner);
                            // Shown only when no transaction is running and the server sent no
                            // passenger list at all. An empty but non-null passenger list also
                            // hides it.
                            alQr.IsVisible = (transaction == null && itemData.Fahrgast == null);

                            addContainer(ContainerType.Content, alQr, true);

                            //Logout
                            ShowAbmelden(connection);
                            alLogout.IsVisible = (transaction == null && itemData.Fahrgast == null);

                            // With a running transaction the page goes straight to its running
                            // state; alQr, alLogout and the buttons all exist by now, so
                            // SwitchButtons affects each of them.
                            if (transaction != null)
                            {
                                SwitchButtons(false);
                            }
                            else if (itemData.Fahrgast == null || itemData.Fahrgast.Any() && itemData.Fahrgast[0].Abgelaufen == true)
                            {
                                if (lvPraemien != null)
                                {
                                    lvPraemien.IsVisible = false;
                                }
                                if (lblListHeader != null)
                                {
                                    lblListHeader.IsVisible = false;
                                }
                                if (btnStartTranscation != null)
                                {
                                    btnStartTranscation.IsVisible = false;
                                }
                            }


                            break;
                    }
                }
				);


            }
            else
            {
                // With an empty result, a missing session means the user must log in. With a
                // session, the exception goes to the caller.
                if (String.IsNullOrEmpty(connection.SessionId))
                {
                    this.ShowLogin(connection);
                }
                else
                {
                    throw new Exception("No Connection");
                }

            }
        }

        /// <summary>
        /// Adds a "user" heading, a row with an icon frame on the left and name plus expiry on the
        /// right, then a separator line. It is used for the card holder and, in the driver flow,
        /// for the first passenger.
        /// </summary>
        public void GenerateUser(pcardItem pcard)
        {
            //Anzeige Userdaten
            TextLabel lblUser = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
            lblUser.Text = AppResourceTexts.lblBenutzer;
            addContainer(ContainerType.Content, lblUser);

            // The first column has the list-image width so the icon frame lines up with list
            // images elsewhere.
            Grid gridUser = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ListImage) },
                    new ColumnDefinition(),
                },
                ColumnSpacing = 15
            };

            Grid gridUserData = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 15,

            };

            //UserImage
            FontAwesomeIconTextLabel icUser = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightSettings);
            // A Geschlecht of 521 selects the FAFemale icon; every other value, including 0,
            // selects FAMale.
            icUser.Text = pcard.Geschlecht == 521 ? FontAwesome.FAFemale : FontAwesome.FAMale;
            icUser.TextColor = Color.Black;
            // The icon is 9% of the container height inside a frame of 11%. For a height of 700
            // that is 63 inside 77 units.
            icUser.CustomFontSize = LayoutSettings.appContainerHeight * 0.09;
            icUser.VerticalOptions = LayoutOptions.Center;
            icUser.HorizontalOptions = LayoutOptions.Center;
            ExtendedFrame frameUser = new ExtendedFrame();
            frameUser.Content = icUser;
            frameUser.OutlineColor = Color.Black;
            frameUser.BorderWidth = 3;
            frameUser.BorderRadius = 0;
            frameUser.VerticalOptions = LayoutOptions.Center;
            frameUser.HorizontalOptions = LayoutOptions.Center;
            frameUser.Padding = 0;
            frameUser.WidthRequest = LayoutSettings.appContainerHeight * 0.11;
            frameUser.HeightRequest = LayoutSettings.appContainerHeight * 0.11;

            //Name
            TextLabel lblName = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
            lblName.Text = pcard.Vorname + " " + pcard.Nachname;
            lblName.VerticalOptions = LayoutOptions.Center;

            //AblaufDatum
            TextLabel lblAb = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
            // An expired card shows the expiry label followed by the expired text in red.
            // Otherwise the local expiry date is shown as day.month.year.
            if (pcard.Abgelaufen)
            {
                lblAb.Text = AppResourceTexts.lblAblaufdatum + ": " + AppResourceTexts.lblAbgelaufen;
                lblAb.TextColor = Color.Red;
            }
            else
            {
                lblAb.Text = AppResourceTexts.lblAblaufdatum + ": " + pcard.AblaufdatumLocalDate.ToString("dd.MM.yyyy");

            }
            lblAb.VerticalOptions = LayoutOptions.Center;

            // Name goes in row 0 and expiry in row 1 of the inner grid; the inner grid sits in
            // column 1 beside the icon.
            gridUserData.Children.Add(lblName, 0, 0);
            gridUserData.Children.Add(lblAb, 0, 1);
            gridUser.Children.Add(frameUser, 0, 0);
            gridUser.Children.Add(gridUserData, 1, 0);
            addContainer(ContainerType.Content, gridUser, true);
            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
        }

        /// <summary>
        /// Replaces the page content with a registration hint and a username/password form. A
        /// successful login stores the session and reloads the page through LoadDetailData.
        /// </summary>
        public void ShowLogin(Gem2GoHttpConnection connection)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadStartElements(null, AppResourceTexts.frmLogin, null, !this.hasActionBarItems());

                //Info
                WebViewRender htmlInfo = new WebViewRender();
                // The link points to the user page under instanceRootDomain for the connection's
                // language. It is placed into lblRegister with string.Format, so that text must
                // contain a {0} placeholder.
                string loginInfoUrl = MainPage.instanceRootDomain + "system/web/benutzer.aspx?sprache=" + connection.SprachId;
                string loginInfo = string.Format(AppResourceTexts.lblRegister, loginInfoUrl);

                htmlInfo.HtmlBodyContent = loginInfo;
                addContainer(ContainerType.FullWidth, htmlInfo);

                //Formular 
                StackLayout slFormiLogin = new StackLayout();
                addContainer(ContainerType.FormInput, slFormiLogin, true);

                EntryRender entryUserName = new EntryRender() { Placeholder = "", TextColor = Color.Black };
                EntryRender entryPasswort = new EntryRender() { Placeholder = "", TextColor = Color.Black, IsPassword = true };

                TextLabel label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                label.Text = AppResourceTexts.frmUserName + "*:";
                slFormiLogin.Children.Add(label);
                slFormiLogin.Children.Add(entryUserName);

                TextLabel label2 = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                label2.Text = AppResourceTexts.frmPassword + "*:";
                slFormiLogin.Children.Add(label2);
                slFormiLogin.Children.Add(entryPasswort);

                Button btnLogin = LayoutSettings.getLayoutButton();
                btnLogin.Text = AppResourceTexts.frmLogin;
                btnLogin.Clicked += async (object sender, EventArgs e) =>
                {
                    // fehlerIndex starts at 0 and nothing in the handler changes it.
                    int fehlerIndex = 0;

                    string username = entryUserName.Text;
                    string passwort = entryPasswort.Text;

                    if (fehlerIndex == 0)
                    {
                        busyLoader.setLoading(true);
                        try
                        {
                            // The login result is a session id; null or empty means the
                            // credentials were refused.
                            string sessionId = await connection.setLogin(username, passwort);
                            if (!string.IsNullOrEmpty(sessionId))
                            {
                                userLoging loging = new userLoging
                                {
                                    Gnr = connection.Gnr,
                                    SessionId = sessionId,
                                    LastLoggedIn = DateTime.Now,
                                    UserName = username
                                };
                                // The login is stored per Gnr in SqlDatabase, and the id is set on
                                // the connection before the reload so that the next request is
                                // sent with the session.
                                SqlDatabase.userLoginAdd(loging);
                                connection.SessionId = loging.SessionId;
                                this._loaderData.PageReload = true;
                                this._loaderData.SourceItem = null;
                                this.LoadDetailData(connection, this._loaderData, false);
                            }
                            else
                            {
                                // On a refused login any stored login for this Gnr is removed and
                                // the session cleared, so the page does not keep a stale session.
                                SqlDatabase.userLoginDel(connection.Gnr);
                                connection.SessionId = null;
                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.frmLoggedInError, App.MessageBoxButtons.Ok);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A thrown exception shows the same error but leaves the stored login
                            // and the connection's session untouched.
                            App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.frmLoggedInError, App.MessageBoxButtons.Ok);
                        }
                        finally
                        {
                            busyLoader.setLoading(false);
                        }
                    }
                    else
                    {
                        await this.scrollView.ScrollToAsync(0, 0, true);
                    }
                };
                slFormiLogin.Children.Add(btnLogin);

            });
        }

        /// <summary>
        /// Creates the logout tile hidden and adds it to the page; callers decide its visibility
        /// afterwards. Each call replaces the alLogout field.
        /// </summary>
        public void ShowAbmelden(Gem2GoHttpConnection connection)
        {
            alLogout = new AbsoluteLayout();
            alLogout.IsVisible = false;
            CircledImage imgBgLogout = new CircledImage();
            LayoutSettings.setLayoutImage(imgBgLogout, LayoutSettings.LayoutImage.ListImage);
            // Same layout as the scanner tile: a circle 30% of the container width, with the icon
            // at 33% and the caption at 66% of its height.
            imgBgLogout.WidthRequest = LayoutSettings.appContainerWidth * 0.3;
            imgBgLogout.HeightRequest = LayoutSettings.appContainerWidth * 0.3;
            imgBgLogout.FillColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.ActionButtonFillColor);
            AbsoluteLayout.SetLayoutBounds(imgBgLogout, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(imgBgLogout, AbsoluteLayoutFlags.PositionProportional);
            alLogout.Children.Add(imgBgLogout);

            FontAwesomeIconTextLabel FAOutlbl = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightBigAction);
            FAOutlbl.Text = FontAwesome.FASignOut;
            AbsoluteLayout.SetLayoutBounds(FAOutlbl, new Rectangle(0.5, 0.33, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(FAOutlbl, AbsoluteLayoutFlags.PositionProportional);
            alLogout.Children.Add(FAOutlbl);

            TextLabel lblOut = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelQrCodeScanner);
            lblOut.Text = AppResourceTexts.frmLogout;
            lblOut.WidthRequest = imgBgLogout.WidthRequest * 0.8;
            AbsoluteLayout.SetLayoutBounds(lblOut, new Rectangle(0.5, 0.66, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(lblOut, AbsoluteLayoutFlags.PositionProportional);
            alLogout.Children.Add(lblOut);

            var tapGestureLogout = new TapGestureRecognizer();
            // The tap logs out on the server, removes the stored login, clears the session and
            // reloads. With no session the reload reaches ShowLogin whenever the card list comes
            // back empty.
            tapGestureLogout.Tapped += async (s, e) =>
               {
                   await connection.setLogout();
                   SqlDatabase.userLoginDel(connection.Gnr);
                   connection.SessionId = null;
                   this._loaderData.PageReload = true;
                   this._loaderData.SourceItem = null;
                   this.LoadDetailData(connection, this._loaderData, false);
               };

            alLogout.GestureRecognizers.Add(tapGestureLogout);
            addContainer(ContainerType.Content, alLogout, true);

        }

        /// <summary>
        /// Asks the host to switch to the QR scanner; an empty menuItem is passed as the source
        /// item.
        /// </summary>
        public void StartQRScanner()
        {
            this.OnSwitchContent(this, new LoadContentEventArgs
            {
                Target = LoadContentEventArgs.SwitchTarget.QrScanner,
                SourceItemData = new menuItem()
            });
        }

        /// <summary>
        /// Posts a switch to the generic view for v1_benutzer_aendern, with v1_start as the
        /// redirect target.
        /// </summary>
        public void RedirectToLogin()
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                this.OnSwitchContent(this, new LoadContentEventArgs
                {
                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                    TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.v1_benutzer_aendern,
                    RedirectFunktion = Gem2GoHttpConnection.Gem2GoFunktion.v1_start,
                    SourceItemData = null
                });


            });
        }

        /// <summary>
        /// Square QR image at 80% of the container width, truncated to an int. For a width of 401,
        /// 320.8 gives 320, used both for the encoding size and for the requested view size.
        /// </summary>
        public ZXingBarcodeImageView GenerateQR(string codeValue)
        {
            int qrCodeWith = (int)((LayoutSettings.appContainerWidth) * 0.8);
            ZXingBarcodeImageView barcode = new ZXingBarcodeImageView();
            barcode.BarcodeFormat = ZXing.BarcodeFormat.QR_CODE;
            barcode.BarcodeOptions = new ZXing.QrCode.QrCodeEncodingOptions
            {
                Height = qrCodeWith,
                Width = qrCodeWith
            };
            barcode.BarcodeValue = codeValue;
            barcode.VerticalOptions = LayoutOptions.CenterAndExpand;
            barcode.HorizontalOptions = LayoutOptions.CenterAndExpand;
            barcode.WidthRequest = qrCodeWith;
            barcode.HeightRequest = qrCodeWith;

            return barcode;
        }

        /// <summary>
        /// Builds the optional header label and the single-selection reward list. Both stay null
        /// when the list is null or empty, which is why the later visibility code checks them for
        /// null.
        /// </summary>
        private void getPraemien(string header, List<praemienItem> praemienlist)
        {
            if (praemienlist != null && praemienlist.Count > 0)
            {

                if (!string.IsNullOrEmpty(header))
                {
                    lblListHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderTitle);
                    lblListHeader.Text = header;
                    addContainer(ContainerType.Content, lblListHeader);
                }

                lvPraemien = new ListViewCustomSeparator();
                lvPraemien.SelectionMode = ListViewSelectionMode.Single;
                // A tap records the item and repaints every row: LightGray for the tapped item and
                // White for the others. The template binds the row background to each item's Color
                // property.
                lvPraemien.ItemTapped += (object sender, ItemTappedEventArgs e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (selPraemie != (praemienItem)e.Item)
                            {
                                selPraemie = (praemienItem)e.Item;
                            }


                            // The loop walks ItemsSource, which is the same list object passed in
                            // as praemienlist.
                            foreach (var item in lvPraemien.ItemsSource)
                            {
                                if ((praemienItem)item == selPraemie)
                                {
                                    ((praemienItem)item).Color = Color.LightGray;
                                }
                                else
                                {
                                    ((praemienItem)item).Color = Color.White;
                                }
                            }
                        }
                        );

                    };


                // Row height comes from the shared list-item height. The list itself is limited to
                // 30% of the container height, so longer lists scroll.
                lvPraemien.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                lvPraemien.ItemTemplate = getPraemienItemTemplateItem();
                lvPraemien.ItemsSource = praemienlist;
                lvPraemien.BackgroundColor = Color.Transparent;
                lvPraemien.HeightRequest = LayoutSettings.appContainerHeight * 0.3;
                addContainer(ContainerType.Content, lvPraemien);

            }

        }

        /// <summary>
        /// The template binds by property name, so praemienItem must expose Color, Title, SubTitle
        /// and SubTitleVisible.
        /// </summary>
        private DataTemplate getPraemienItemTemplateItem()
        {
            return new DataTemplate(() =>
                {
                    StackLayout slBackground = new StackLayout();
                    slBackground.Orientation = StackOrientation.Horizontal;
                    // Both stack layouts bind their background to Color, so the highlight set in
                    // the tap handler fills the whole row.
                    slBackground.SetBinding(StackLayout.BackgroundColorProperty, "Color");

                    StackLayout slItemStackLayout = new StackLayout();
                    slItemStackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
                    slItemStackLayout.SetBinding(StackLayout.BackgroundColorProperty, "Color");

                    TextLabel lblItemTitle = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                    lblItemTitle.SetBinding(Label.TextProperty, "Title");
                    lblItemTitle.HorizontalTextAlignment = TextAlignment.Center;
                    slItemStackLayout.Children.Add(lblItemTitle);

                    TextLabel lblItemSubtex = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                    lblItemSubtex.SetBinding(Label.TextProperty, "SubTitle");
                    // The subtitle label is hidden whenever the item's SubTitleVisible is false.
                    lblItemSubtex.SetBinding(Label.IsVisibleProperty, "SubTitleVisible");
                    lblItemSubtex.HorizontalTextAlignment = TextAlignment.Center;
                    slItemStackLayout.Children.Add(lblItemSubtex);

                    slBackground.Children.Add(slItemStackLayout);
                    var templateItem = new ListBoxHelper.ViewCellListItem();

                    templateItem.View = slBackground;

                    return templateItem;

                }

            );
        }

        /// <summary>
        /// Toggles between two states: true shows the scanner, logout, reward header, list and
        /// start button, and false shows cancel, stop and the transaction grid. Each element is
        /// null-checked because only the driver flow creates all of them. The change runs on the
        /// main thread.
        /// </summary>
        public void SwitchButtons(bool Show)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (alQr != null)
                {
                    alQr.IsVisible = Show;
                }

                if (alLogout != null)
                {
                    alLogout.IsVisible = Show;
                }

                if (lvPraemien != null)
                {
                    lvPraemien.IsVisible = Show;
                }
                if (lblListHeader != null)
                {
                    lblListHeader.IsVisible = Show;

                }
                if (btnStartTranscation != null)
                {
                    btnStartTranscation.IsVisible = Show;
                }
                if (btnCancelTranscation != null)
                {
                    btnCancelTranscation.IsVisible = !Show;
                }

                if (btnStopTranscation != null)
                {
                    btnStopTranscation.IsVisible = !Show;
                }

                if (gridTransactionen != null)
                {
                    gridTransactionen.IsVisible = !Show;
                }
            }
            );
        }

        /// <summary>
        /// Clears and refills three label/value rows in gridTransactionen: start time, elapsed time
        /// and reward name. The grid must already exist.
        /// </summary>
        public void ShowTransaction(transaktionen transactionItem)
        {
            gridTransactionen.Children.Clear();

                            TextLabel lblLabel1 = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                            lblLabel1.Text = AppResourceTexts.lblStartzeit;
                            lblLabel1.VerticalOptions = LayoutOptions.Center;

                            TextLabel lblLabel2 = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                            lblLabel2.Text = transaction.TransaktionstartedLocalDate.ToString("dd.MM.yyyy HH:mm");
                            lblLabel2.VerticalOptions = LayoutOptions.Center;

                            TextLabel lblLabel3 = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                            lblLabel3.Text = AppResourceTexts.lblRouteDauer;
                            lblLabel3.VerticalOptions = LayoutOptions.Center;

                            TextLabel lblLabel4 = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                            // Elapsed time is measured against the local start time at the moment
                            // this runs and is not refreshed afterwards.
                            TimeSpan routeTime = DateTime.Now - transaction.TransaktionstartedLocalDate;
                            // Minutes and seconds are each padded to two digits, so 5 minutes 7
                            // seconds shows as "05:07".
                            lblLabel4.Text = routeTime.Minutes.ToString("00") + ":" + routeTime.Seconds.ToString("00");
                            lblLabel4.VerticalOptions = LayoutOptions.Center;

                            TextLabel lblLabel5 = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                            lblLabel5.Text = AppResourceTexts.lblKategorie;
                            lblLabel5.VerticalOptions = LayoutOptions.Center;

                            TextLabel lblLabel6 = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
                            lblLabel6.Text = transaction.PraemieBez;
                            lblLabel6.VerticalOptions = LayoutOptions.Center;

                            // Labels go in column 0 and values in column 1, for rows 0 to 2.
                            gridTransactionen.Children.Add(lblLabel1, 0, 0);
                            gridTransactionen.Children.Add(lblLabel2, 1, 0);

                            gridTransactionen.Children.Add(lblLabel3, 0, 1);
                            gridTransactionen.Children.Add(lblLabel4, 1, 1);

                            gridTransactionen.Children.Add(lblLabel5, 0, 2);
                            gridTransactionen.Children.Add(lblLabel6, 1, 2);

        }
    }
}
