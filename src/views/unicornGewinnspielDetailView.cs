/*
 * Shows a contest-entry page that combines an HTML text block, an e-mail field and a send button,
 * and submits the trimmed address through the connection passed to loadDetailData. All controls
 * are built inside a main-thread callback. Links tapped in the web view are routed back through
 * OnSwitchContent, so they open as app actions or as a generated text view. The send handler
 * validates with isInputInvalid, shows busyLoader while the request runs, and on success stores a
 * contest flag, navigates back and shows a thank-you dialog.
 */
using System;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class unicornGewinnspielDetailView : MasterDetailView
    {
        EntryRender entryName;
        EntryRender entryEMail;
        /// <summary>
        /// Shared busy overlay supplied by the caller; it is switched on for the request and always
        /// off again in the finally block.
        /// </summary>
        private busyIndicatorView busyLoader;
        public unicornGewinnspielDetailView(busyIndicatorView biv)
        {
            busyLoader = biv;
        }

        public override string getPageTitle()
        {
            return "Gewinnspiel";
        }

        /// <summary>
        /// Ignores data. It uses connection only later, when the send button is clicked, so the
        /// connection must still be usable at that point.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // All layout work is queued to the UI thread because Xamarin.Forms views must be
            // created and attached there.
            Device.BeginInvokeOnMainThread(() =>
            {
                CachedImage img = new CachedImage(false, true);

                LoadStartElements("https://images.example/system/web/GetImage.ashx?fileid=826340&mode=O", "Gratulation!");

                WebViewRender wv = new WebViewRender()
                {
                    AllowLinkKlick = true,
                    NoWebViewResize = true,
                    NoBounces = true,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The handler returns false only for about:blank addresses. Every other address,
                // including gem2go links it does not recognise, yields true.
                wv.OnNavigateTo += (object s, Uri u) =>
                {
                    string uAdr = u.ToString();

                    // Web, mail and phone links are handed to the host as a Web action with the
                    // full address, so http, https, mailto and tel all take this path.
                    if (uAdr.StartsWith("http") || uAdr.StartsWith("mailto") || uAdr.StartsWith("tel"))
                    {
                        OnSwitchContent(this, new ActionLoadEventArgs()
                        {
                            TypeOfAction = ActionType.Web,
                            ActionValue = uAdr
                        });
                        return true;
                    }
                    if (uAdr.StartsWith("gem2go"))
                    {
                        // Matches the conditions link in HtmlBodyContent. The conditions are
                        // opened as a generic Text view built from an inline HTML textItem rather
                        // than loaded from the server.
                        if (uAdr.IndexOf("teilnahmebedingung") >= 0)
                        {
                            OnSwitchContent(this, new LoadContentEventArgs()
                            {
                                Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Text,
                                SourceItemData = new textItem()
                                {
                                    Text = @"<h2><strong>Teilnahmebedingungen:</strong></h2>
                                <br>■ Die Teilnahme ist jeder natürlichen Person ab einem Mindestalter von 18 Jahren erlaubt und kostenlos. Teilnehmer unter 18 Jahren benötigen das Einverständnis der Erziehungsberechtigten. Automatisierte Gewinnspiel-Dienste sowie Gewinnspielvereine sind von der Teilnahme ausgeschlossen.
                                <br>■ Die Gewinner werden nach dem Zufallsprinzip ermittelt und nach Ende des Gewinnspiels in einem eigenen Beitrag auf unserer Facebook-Seite (<a href='http://www.facebook.com/examplepage'>www.facebook.com/examplepage</a>) bekannt gegeben.
                                <br>■ Der Gewinner wird nach Ende dieses Gewinnspiels von uns per E-Mail benachrichtigt. Antwortet der Gewinner nicht innerhalb der nächsten 24 Stunden auf unsere E-Mail wird ein neuer Gewinner ausgelost.
                                <br>■ Teilnahmestart ist am 27.10.2018 und Teilnahmeschluss ist am 18.11.2018 um 23:59 Uhr.
                                <br>■ Es gibt keine Barablöse und der Rechtsweg ist ausgeschlossen
                                <br>■ Veranstalter des Gewinnspiels ist die Beispiel GmbH (Musterstraße 1, 1234 Musterstadt)
                                <br>■ Die Teilnehmer verpflichten sich, keine rechtswidrigen Kommentare zu hinterlassen.
                                <br>■ Wir behalten uns das Recht vor, das Gewinnspiel anzupassen, zu ändern oder abzubrechen, falls die Notwendigkeit besteht.
                                ",
                                }
                            });
                        }
                    }
                    else if (uAdr.StartsWith("about:blank"))
                    {
                        return false;
                    }
                    return true;
                };

                wv.HtmlBodyContent = "<p>Du hast unsere Lumi auf ihrem Einhorn gefunden, jetzt fehlt nur noch deine E-Mail-Adresse und schon bist du bei der Verlosung des\u00A0<strong>ALL INCLUSIVE Wellness-Aufenthalts für 2 Personen im Wert von 700 €</strong>\u00A0dabei.</p>"
                    + "<p><a href=\"gem2go://teilnahmebedingung\">Teilnahmebedingungen</a></p>";
                addContainer(ContainerType.FullWidth, wv);

                // Single form container. Children appear in the order they are added: label,
                // e-mail entry, then the send button.
                StackLayout slInputs = new StackLayout();
                addContainer(ContainerType.FormInput, slInputs);

                // Pre-filled from stored settings with key 0 and an empty-string default.
                entryName = new EntryRender()
                {
                    Placeholder = "Max Mustermann",
                    TextColor = Color.Black,
                    Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.UserName, "")
                };

                // Pre-filled with the stored address, so a returning user usually only needs to
                // press send.
                entryEMail = new EntryRender()
                {
                    Placeholder = "max@mustermann.at",
                    TextColor = Color.Black,
                    Text = SqlDatabase.getSetting<string>(0, userSetting.SettingType.UserEMail, "")
                };

                Label lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);

                // The asterisk marks the field as required, which isInputInvalid enforces.
                lbl.Text = AppResourceTexts.frmEMail + "*:";
                slInputs.Children.Add(lbl);
                slInputs.Children.Add(entryEMail);

                Button btnSend = LayoutSettings.getLayoutButton();
                btnSend.Text = AppResourceTexts.frmSend;

                // Captured by the click handler to block a second submission while one is still
                // running. Every path that sets it resets it to false.
                bool clicked = false;
                btnSend.Clicked += async (object sender, EventArgs e) =>
                {
                    bool inputInvalid = false;

                    if (!clicked)
                    {
                        clicked = true;

                        // Trims the entry and checks it against the contact e-mail pattern. The
                        // entry also turns red or transparent as a side effect.
                        inputInvalid = isInputInvalid(entryEMail, ContactData.emailValidationRegex, out string Email);

                        if (!inputInvalid)
                        {
                            busyLoader.setLoading(true);
                            try
                            {
                                // Any exception from the request is caught below and shown as the
                                // same error dialog as a false result.
                                bool success = await connection.setUniCornGewinnspiel(Email);
                                if (success)
                                {
                                    // Stored under key 0 before navigating away. The returns in
                                    // this try block still run the finally block, which hides the
                                    // loader and clears clicked.
                                    SqlDatabase.setSetting<bool>(0, userSetting.SettingType.UniCornContestEnabled, true);

                                    OnGoBack(e);

                                    // Every platform gets the same Ok and Facebook buttons.
                                    // Choosing Facebook opens the page as a Web action.
                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, "Danke für deine Teilnahme. Wir wünschen dir viel Glück!\r\nMehr Infos zum Gewinnspiel findest du auf unserer Facebook Seite!",
                                        DeviceExtensions.OnPlatform<App.MessageBoxButtons>(App.MessageBoxButtons.Ok | App.MessageBoxButtons.Facebook, App.MessageBoxButtons.Ok | App.MessageBoxButtons.Facebook, App.MessageBoxButtons.Ok | App.MessageBoxButtons.Facebook),
                                        (se, em) =>
                                        {
                                            if (em.ButtonClicked == DeviceExtensions.OnPlatform<App.MessageBoxButtons>(App.MessageBoxButtons.Facebook,
                                                                                                              App.MessageBoxButtons.Facebook,
                                                                                                              App.MessageBoxButtons.Facebook))
                                            {
                                                OnSwitchContent(sender, new ActionLoadEventArgs() { TypeOfAction = ActionType.Web, ActionValue = "https://www.facebook.com/examplepage" });
                                            }
                                        });
                                    return;
                                }
                                // A false result from the server gets the same generic save-error
                                // dialog as an exception.
                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotSaveAnfrage, App.MessageBoxButtons.Ok, null);
                                return;
                            }
                            catch (Exception)
                            {
                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotSaveAnfrage, App.MessageBoxButtons.Ok, null);
                                return;
                            }
                            finally
                            {
                                busyLoader.setLoading(false);
                                clicked = false;
                            }
                        }

                        // Reached only when validation failed. It re-enables the button and
                        // scrolls to the top.
                        clicked = false;
                        await scrollView.ScrollToAsync(0, 0, true);
                    }


                };
                slInputs.Children.Add(btnSend);
            });
        }

        /// <summary>
        /// Returns true when the input is missing or does not match the pattern, and outputs the
        /// trimmed text in Value. Only Editor and EntryRender inputs are read, and any other
        /// InputView always counts as invalid.
        /// </summary>
        private bool isInputInvalid(InputView input, string validationExpression, out string Value)
        {
            Value = null;

            if (input is Editor && !string.IsNullOrEmpty(((Editor)input).Text))
            {
                Value = ((Editor)input).Text.Trim();
            }

            if (input is EntryRender && !string.IsNullOrEmpty(((EntryRender)input).Text))
            {
                Value = ((EntryRender)input).Text.Trim();
            }

            // Text made only of spaces trims to empty and fails here, as does null. Regex.IsMatch
            // is unanchored unless the pattern itself anchors it.
            if (string.IsNullOrEmpty(Value) || !System.Text.RegularExpressions.Regex.IsMatch(Value, validationExpression))
            {
                // The red background is the only error feedback on the field. A later valid
                // attempt resets it to transparent.
                input.BackgroundColor = Color.Red;
                return true;
            }

            input.BackgroundColor = Color.Transparent;
            return false;
        }

    }

}
