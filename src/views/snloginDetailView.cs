/*
 * Shows a login form for nickname and email or, once a nickname is stored, the logged-in name with
 * a logout button. Login validates both fields, stores them as settings, restarts a running
 * Schnitzeljagd task and switches to the Schnitzel view with the same source item; logout clears
 * the settings, stops the task and switches the same way. ToggleForm flips which controls are
 * visible and needs every one of them created, so loadDetailData calls it last.
 */
using gem2go.data;
using gem2go.data.sql;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Gem2Go.views
{
	public class snloginDetailView : MasterDetailView
	{
		private Gem2GoHttpConnection httpConnection;
		/// <summary>
		/// Busy indicator passed in by the caller, shown while a login is being stored.
		/// </summary>
		busyIndicatorView busyLoader;
		EntryRender entryNickName = null;
		EntryRender entryEmail = null;
		Button btn = null;
		Button btnLogout = null;
		TextLabel lbl = null;
		TextLabel lblNickName = null;
		TextLabel lblLoggedInUser = null;

		public snloginDetailView(busyIndicatorView biv)
		{
			busyLoader = biv;
		}

		protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
		{
			httpConnection = connection;

			Device.BeginInvokeOnMainThread(() =>
			{
				StackLayout sl = new StackLayout();
				addContainer(ContainerType.FormInput, sl, true, false);

				entryNickName = new EntryRender() { Placeholder = "", TextColor = Color.Black };
				entryEmail = new EntryRender() { Placeholder = "max@mustermann.at", TextColor = Color.Black };

				lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
				lbl.Text = "Nickname*:";

				sl.Children.Add(lbl);
				sl.Children.Add(entryNickName);

				lblNickName = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel); 
				lblNickName.Text = "Email*:";

				sl.Children.Add(lblNickName);
				sl.Children.Add(entryEmail);

				btnLogout = LayoutSettings.getLayoutButton(); 
				btnLogout.Text = AppResourceTexts.frmLogout;
				btnLogout.IsVisible = false;

				btn = LayoutSettings.getLayoutButton();
				btn.Text = AppResourceTexts.frmLogin;
				btn.Clicked += async delegate (object sender, EventArgs e)
				{
					bool inputInvalid = false;
					string nickname, email;
                
					// The single | runs both checks, so both fields are validated and coloured
					// even when the first already fails; the result is true if either one is
					// invalid.
					bool loginError = inputInvalid | isInputInvalid(entryNickName, @"\w+", out nickname) |
						isInputInvalid(entryEmail, ContactData.emailValidationRegex, out email);

					if (!loginError)
					{
						busyLoader.setLoading(true);

						try
						{
							SqlDatabase.setSetting<string>(0, userSetting.SettingType.LoggedInNickName, nickname);
							SqlDatabase.setSetting<string>(0, userSetting.SettingType.LoggedInEmail, email);

							lblLoggedInUser.Text = $"{AppResourceTexts.frmLoggedIn} {nickname}";
							ToggleForm(true);

							// A running task is stopped and started again with App.ScannerGnr and
							// App.SchnitzeljagdOnr after the new user has been stored.
							if (App.taskSchnitzelJagd != null)
							{
								App.StopSchnitzelJagdTask();
								App.StartSchnitzelJagdTask(App.ScannerGnr, App.SchnitzeljagdOnr);
							}

							OnSwitchContent(sender, new LoadContentEventArgs()
							{
								Target = LoadContentEventArgs.SwitchTarget.GenericView,
								TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Schnitzel,
								SourceItemData = data.SourceItem
							});
						}
						catch (Exception)
						{
							App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.frmLoggedInError, App.MessageBoxButtons.Ok, null);
						}
						finally
						{
							busyLoader.setLoading(false);
						}

					}
					else
					{ 
						// On invalid input the view scrolls back to the top, where both input
						// fields are.
						await scrollView.ScrollToAsync(0,0, true);
					}
				};

				sl.Children.Add(btn);
				
				btnLogout.Clicked += async delegate (object sender, EventArgs e)
				{		 
					// Empty strings stand for being logged out; this view treats an empty nickname
					// that way, and the ranking then falls back to anonymous values for type 6993.
					SqlDatabase.setSetting<string>(0, userSetting.SettingType.LoggedInNickName, "");
					SqlDatabase.setSetting<string>(0, userSetting.SettingType.LoggedInEmail, "");

					if (App.taskSchnitzelJagd != null)
					{
						App.StopSchnitzelJagdTask();
					}

					OnSwitchContent(sender, new LoadContentEventArgs()
					{
						Target = LoadContentEventArgs.SwitchTarget.GenericView,
						TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.Schnitzel,
						SourceItemData = data.SourceItem
					});
				};

				lblLoggedInUser = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
				lblLoggedInUser.IsVisible = false;
				sl.Children.Add(lblLoggedInUser);
				sl.Children.Add(btnLogout);

				// Only the stored nickname decides which state is shown; the stored email is not
				// checked here.
				string loggedInUser = SqlDatabase.getSetting<string>(0, userSetting.SettingType.LoggedInNickName, "");
				
				if (!string.IsNullOrEmpty(loggedInUser))
				{
					lblLoggedInUser.Text = $"{AppResourceTexts.frmLoggedIn} {loggedInUser}";
				}

				ToggleForm(!string.IsNullOrEmpty(loggedInUser));
			});
		}

		void ToggleForm(bool loggedIn)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				btn.IsVisible = lbl.IsVisible = lblNickName.IsVisible = entryNickName.IsVisible = entryEmail.IsVisible = !loggedIn;
				btnLogout.IsVisible = lblLoggedInUser.IsVisible = loggedIn;
        		});
		}

		/// <summary>
		/// Returns true for invalid input and gives the trimmed text in Value. An empty or
		/// whitespace-only text, or one the pattern matches nowhere, turns the field red; a valid
		/// one resets it to transparent. Regex.IsMatch searches anywhere in the text, so \w+
		/// accepts any nickname with at least one word character.
		/// </summary>
		bool isInputInvalid(InputView input, string validationExpression, out string Value)
		{
			Value = null;

			if (input is Editor)
			{
				if (!String.IsNullOrEmpty(((Editor)input).Text))
				{
					Value = ((Editor)input).Text.Trim();
				}
			}
			if (input is EntryRender)
			{
				if (!String.IsNullOrEmpty(((EntryRender)input).Text))
				{
					Value = ((EntryRender)input).Text.Trim();
				}
			}

			if (String.IsNullOrEmpty(Value) || !Regex.IsMatch(Value, validationExpression))
			{
				input.BackgroundColor = Color.Red;
				return true;
			}
			else
			{
				input.BackgroundColor = Color.Transparent;
				return false;
			}
		}
	}
}
