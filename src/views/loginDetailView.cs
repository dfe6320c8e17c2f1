/*
 * Lets the user log in to or out of a municipality's account; the server session id is stored in
 * the local database under the connection's Gnr. loadDetailData builds the form on the main
 * thread: a registration link, user and password inputs, a login button, and a logged-in label
 * with a logout button. ToggleForm shows either the input form or the logged-in controls. A stored
 * login with a non-empty session id starts the view in the logged-in state. After a successful
 * login or a logout, the view navigates to redirectfunkion or raises OnGemeindeSwitch to reload
 * the municipality.
 */
using gem2go.data;
using gem2go.data.sql;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class loginDetailView : MasterDetailView
    {
        Gem2GoHttpConnection httpConnection;
        busyIndicatorView busyLoader;
        EntryRender entryUserName, entryPasswort;
        Button btn, btnLogout;
        TextLabel lbl, lblPwd, lblLoggedInUser;
        Gem2GoHttpConnection.Gem2GoFunktion redirectfunkion;
        WebViewRender wvrLogin;
        public event SwitchGemeinde OnGemeindeSwitch;
        /// <summary>
        /// With the default undefiniert, a successful login reloads the municipality through
        /// OnGemeindeSwitch instead of opening a target view.
        /// </summary>
        public loginDetailView(busyIndicatorView biv, Gem2GoHttpConnection.Gem2GoFunktion redirectfunkion = Gem2GoHttpConnection.Gem2GoFunktion.undefiniert)
        {
            busyLoader = biv;
            this.redirectfunkion = redirectfunkion;
        }
        protected override void loadDetailData(Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
        {
            httpConnection = connection;
            Device.BeginInvokeOnMainThread(() => 
            {
                LoadStartElements(null, AppResourceTexts.frmLogin, null, !hasActionBarItems(), false);
                wvrLogin = new WebViewRender();
                string regLink = MainPage.instanceRootDomain + "system/web/benutzer.aspx?sprache" + connection.SprachId;
                string regText = string.Format(AppResourceTexts.lblRegister, regLink);
                wvrLogin.HtmlBodyContent = regText;
                addContainer(MasterDetailView.ContainerType.FullWidth, wvrLogin);
                StackLayout sl = new StackLayout();
                addContainer(MasterDetailView.ContainerType.FormInput, sl);
                entryUserName = new EntryRender() { Placeholder = "", TextColor = Color.Black };
                entryPasswort = new EntryRender() { Placeholder = "", TextColor = Color.Black, IsPassword = true };
                lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                lbl.Text = AppResourceTexts.frmUserName + "*:";
                sl.Children.Add(lbl);
                sl.Children.Add(entryUserName);
                lblPwd = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
                lblPwd.Text = AppResourceTexts.frmPassword + "*:";
                sl.Children.Add(lblPwd);
                sl.Children.Add(entryPasswort);

                btnLogout = LayoutSettings.getLayoutButton();
                btnLogout.Text = AppResourceTexts.frmLogout;
                btnLogout.IsVisible = false;
                btn = LayoutSettings.getLayoutButton();
                btn.Text = AppResourceTexts.frmLogin;
                // lblLoggedInUser is assigned further down in this same callback; the click
                // handler only reads it when a click happens, after construction has finished.
                btn.Clicked += async (sender, e) =>
                {
                    int i = 0;
                    string username = entryUserName.Text;
                    string pw = entryPasswort.Text;
                    if (i == 0)
                    {
                        busyLoader.setLoading(true);
                        try
                        {
                            // A null or empty session id counts as a rejected login.
                            string SessionId = await httpConnection.setLogin(username, pw);
                            if (!string.IsNullOrEmpty(SessionId))
                            {
                                userLoging user = new userLoging { Gnr = connection.Gnr, SessionId = SessionId, LastLoggedIn = DateTime.Now, UserName = username };
                                // The login is stored before connection.SessionId is set, so the
                                // database and the connection both hold the new session.
                                SqlDatabase.userLoginAdd(user);
                                lblLoggedInUser.Text = AppResourceTexts.frmLoggedIn + " " + user.UserName;
                                connection.SessionId = user.SessionId;
                                if (redirectfunkion != Gem2GoHttpConnection.Gem2GoFunktion.undefiniert)
                                    OnSwitchContent(this, new LoadContentEventArgs
                                    {
                                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                        TargetFunktion = redirectfunkion,
                                        SourceItemData = null
                                    });
                                else
                                    OnGemeindeSwitch(connection.Gnr, FavoritenView.GemeindeSwitchMode.ReloadGemeinde);
                            }
                            else
                            {
                                // On rejection, both the stored login and the connection's session
                                // are cleared before the error dialog is shown.
                                SqlDatabase.userLoginDel(connection.Gnr);
                                connection.SessionId = null;
                                App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.frmLoggedInError, App.MessageBoxButtons.Ok);
                            }
                            ToggleForm(!string.IsNullOrEmpty(SessionId));
                        }
                        catch (Exception)
                        {
                            App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.frmLoggedInError, App.MessageBoxButtons.Ok);
                        }
                        finally
                        {
                            // The busy indicator is turned off on every path, including the
                            // exception path.
                            busyLoader.setLoading(false);
                        }
                    }
                    else
                    { await scrollView.ScrollToAsync(0, 0, true); }
                };
                sl.Children.Add(btn);
                btnLogout.Clicked += async (sender, e) =>
                {
                    // Logout order is server logout, then local database, then connection session,
                    // and finally the form and the reload.
                    await httpConnection.setLogout();
                    SqlDatabase.userLoginDel(connection.Gnr);
                    connection.SessionId = null;
                    ToggleForm(false);
                    OnGemeindeSwitch(connection.Gnr, FavoritenView.GemeindeSwitchMode.ReloadGemeinde);
                };
                lblLoggedInUser = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                lblLoggedInUser.IsVisible = false;
                sl.Children.Add(lblLoggedInUser);
                sl.Children.Add(btnLogout);
                // A stored user with an empty session id still fills the label, but the form opens
                // in the logged-out state.
                userLoging user2 = SqlDatabase.userLoginGet(connection.Gnr);
                if (user2 != null)
                    lblLoggedInUser.Text = AppResourceTexts.frmLoggedIn + " " + user2.UserName;
                ToggleForm(user2 != null && !string.IsNullOrEmpty(user2.SessionId));
            });
        }

        /// <summary>
        /// Marshals to the main thread, so it can be called from the async login continuation. The
        /// registration link and the inputs are visible exactly when the label and logout button
        /// are not.
        /// </summary>
        void ToggleForm(bool loggedIn)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                wvrLogin.IsVisible = !loggedIn;
                btnLogout.IsVisible = lblLoggedInUser.IsVisible = loggedIn;
                btn.IsVisible = lbl.IsVisible = lblPwd.IsVisible = entryPasswort.IsVisible = entryUserName.IsVisible = !loggedIn;
            });
        }

        /// <summary>
        /// Returns true when the input is invalid. The text is trimmed from an Editor or
        /// EntryRender; if it is empty or does not match the pattern, the background turns red.
        /// Otherwise the background is reset and Value holds the trimmed text, e.g. "  abc " with
        /// "[a-z]+" gives Value "abc" and false.
        /// </summary>
        bool isInputInvalid(InputView input, string validationExpression, out string Value)
        {
            Value = null;
            if (input is Xamarin.Forms.Editor && !string.IsNullOrEmpty(((Xamarin.Forms.Editor)input).Text))
                Value = ((Xamarin.Forms.Editor)input).Text.Trim();
            if (input is EntryRender && !string.IsNullOrEmpty(((EntryRender)input).Text))
                Value = ((EntryRender)input).Text.Trim();
            // Regex.IsMatch succeeds on a match anywhere in the text unless the pattern is
            // anchored.
            if (string.IsNullOrEmpty(Value) || !Regex.IsMatch(Value, validationExpression))
            {
                input.BackgroundColor = Color.Red;
                return true;
            }
            else
                input.BackgroundColor = Color.Transparent;
            return false;
        }
        /// <summary>
        /// afterPrepare and Params are optional, so the calls in this view pass only the Gnr and
        /// the reload mode.
        /// </summary>
        public delegate void SwitchGemeinde(int gnr, FavoritenView.GemeindeSwitchMode switchMode, Action afterPrepare = null, App.AppStartParameter Params = null);
    }
}
