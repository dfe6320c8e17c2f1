/*
 * Shows a form where a user types or scans a shopping card number and control number, asks the
 * card provider's web balance inquiry for the balance, and shows the result over a card image with
 * a styled transaction table. loadDetailData builds the controls on the main thread and fills them
 * with numbers saved less than a day ago. CheckCredit_Clicked checks that both fields are digits,
 * gets a JSESSIONID cookie from GetCookie on a background task, and hands it to CheckCard, which
 * posts the login form and reads the balance out of the returned HTML. StartQRCodeScanner adds a
 * scanner overlay to alRootLayout, and either a scan result or the back button removes it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using gem2go.data;
using gem2go.data.sql;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using System.Linq;

namespace Gem2Go.views
{
	public class shoppingcardView : MasterDetailView
	{
		EntryRender entryCardNr;
		EntryRender entryCardControlNr;
		WebViewRender wvr;
		AbsoluteLayout alScanner;
		StackLayout slSc;
		Button btn;
		/// <summary>
		/// Copied from the connection in loadDetailData so that CheckCard can save settings under
		/// the same number later.
		/// </summary>
		int gnr = 0;

		/// <summary>The card provider's balance inquiry (ending in "/"); the phone stand-in and the tests point it elsewhere.</summary>
		public static string BalanceInquiryUrl { get; set; } = "https://b2bpr.vaservices.eu/plb/PayLifeBalanceInquiry/";

		// Constructor
		public shoppingcardView() : base()
		{
		}

		// Overrides and Events
		protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
		{
			Device.BeginInvokeOnMainThread(() =>
				{
					// Überschrift
					LoadStartElements(null, data.SourceItem != null ? ((menuItem)data.SourceItem).Title : null);
					gnr = connection.Gnr;
					// Daten
					String cardNr = "";
					String cardControlNr = "";
					// The MinValue default makes the day difference huge, so nothing is prefilled
					// before the first successful check.
					DateTime cardDateCheck = SqlDatabase.getSetting<DateTime>(connection.Gnr, userSetting.SettingType.CardDateCheck, DateTime.MinValue);
					// Days counts whole days: a check 23 hours ago gives 0 and prefills the
					// fields, while 25 hours ago gives 1 and leaves them empty.
					if ((DateTime.Now - cardDateCheck).Days < 1)
					{
						cardNr = SqlDatabase.getSetting(connection.Gnr, userSetting.SettingType.CardNr, "");
						cardControlNr = SqlDatabase.getSetting(connection.Gnr, userSetting.SettingType.CardControlNr, "");
					}

					StackLayout slD = new StackLayout();

					// Kept in fields because CheckCredit_Clicked reads them, CheckCard posts and
					// saves them, and Qsr_OnScanResult writes scanned values into them.
					entryCardNr = new EntryRender { Placeholder = "", TextColor = Color.Black };
					entryCardNr.Text = cardNr;
					TextLabel label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
					label.Text = AppResourceTexts.lblCardNr;
					slD.Children.Add(label);
					slD.Children.Add(entryCardNr);

					entryCardControlNr = new EntryRender { Placeholder = "", TextColor = Color.Black };
					entryCardControlNr.Text = cardControlNr;
					label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
					label.Text = AppResourceTexts.lblCardKontrollNr;
					slD.Children.Add(label);
					slD.Children.Add(entryCardControlNr);

					addContainer(ContainerType.FormInput, slD, true);

					// Barcode
					Button qrscan = LayoutSettings.getLayoutButton();
					qrscan.Text = AppResourceTexts.lblBarcodeScannen;
					qrscan.Clicked += Qrscan_Clicked;
					addContainer(ContainerType.FormInput, qrscan);

					// Online Check
					btn = LayoutSettings.getLayoutButton();
					btn.Text = AppResourceTexts.lblGuthabenabfragen;
					btn.Clicked += CheckCredit_Clicked;
					addContainer(ContainerType.FormInput, btn);

					// Balance
					slSc = new StackLayout();
					slSc.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
						LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
						LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
						LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));
					addContainer(ContainerType.Content, slSc, true);


					// Shows the transaction table HTML that CheckCard builds.
					wvr = new WebViewRender { NoBounces = true };
					if (Device.RuntimePlatform == Device.iOS)
					{
						wvr.NoWebViewResize = true;
						wvr.VerticalOptions = LayoutOptions.FillAndExpand;
						wvr.HorizontalOptions = LayoutOptions.FillAndExpand;
					}
					addContainer(ContainerType.FullWidth, wvr);
				});
		}

		private void CheckCredit_Clicked(object sender, EventArgs e)
		{
			// Clears the previous result and disables the button while the request runs; the
			// button comes back in CheckCard's finally block or in the input-error branch.
			Device.BeginInvokeOnMainThread(() =>
			{
				btn.IsEnabled = false;
				this.slSc.Children.Clear();
				this.wvr.HtmlBodyContent = "";
			});
			Boolean input_error = false;
			entryCardNr.BackgroundColor = Color.Transparent;
			entryCardControlNr.BackgroundColor = Color.Transparent;
			// The pattern needs at least one digit, so an empty field also fails and turns red.
			if (!Regex.IsMatch(entryCardNr.Text, "^[0-9]+$"))
			{
				entryCardNr.BackgroundColor = Color.Red;
				input_error = true;
			}
			if (!Regex.IsMatch(entryCardControlNr.Text, "^[0-9]+$"))
			{
				entryCardControlNr.BackgroundColor = Color.Red;
				input_error = true;
			}

			if (!input_error)
			{
				// The network work runs off the UI thread, and the cookie is fetched first because
				// CheckCard sends it along with the login.
				Task.Run(() =>
				{
					Cookie cookie = GetCookie().Result;
					if (cookie != null)
					{
						// The base URL ends in "/", so the login action path is appended directly.
						CheckCard(BalanceInquiryUrl + "j_security_check", true, cookie);
					}
				});
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					btn.IsEnabled = true;
					App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.lblCheckInput, App.MessageBoxButtons.Ok, null);
				});
			}
		}

		private async Task<Cookie> GetCookie()
		{
			try
			{
				var client = new HttpClient();
				client.Timeout = new TimeSpan(0, 0, 15); //15 seconds
				Uri uri = new Uri(BalanceInquiryUrl);

				// Only the headers are read, because only the Set-Cookie value is used.
				HttpResponseMessage response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
				if (response != null && response.IsSuccessStatusCode && response.Headers != null)
				{
					IEnumerable<string> cookies;
					if (response.Headers.TryGetValues("Set-Cookie", out cookies))
					{
						// Only the first Set-Cookie header is parsed. For example,
						// "JSESSIONID=abc; Path=/plb; Secure" becomes "abc;/plb;Secure", which
						// gives value "abc", path "/plb" and Secure set to true.
						String sCookie = cookies.FirstOrDefault();

						sCookie = sCookie.Replace("JSESSIONID=", "").Replace("Path=", "");
						sCookie = Regex.Replace(sCookie, @"\s+", "");
						String[] parts = sCookie.Split(';');

						Cookie jsCookie = new Cookie("JSESSIONID", parts[0]);
						if (parts.Length > 1)
						{
							jsCookie.Path = parts[1];
						}
						jsCookie.Secure = sCookie.Contains("Secure");
						return jsCookie;
					}
				}
				return null;
			}
			catch (Exception)
			{
				// Any failure, including the 15-second timeout, gives null.
				return null;
			}
		}

		/// <summary>
		/// Being async void, its exceptions do not reach the caller; the catch block swallows them
		/// and the finally block always re-enables the button.
		/// </summary>
		private async void CheckCard(string url, bool login, Cookie cookie)
		{
			try
			{
				Uri uri = new Uri(url);
				var cookies = new CookieContainer();
				using (var handler = new HttpClientHandler { CookieContainer = cookies })
				using (var client = new HttpClient(handler) { BaseAddress = uri })
				{
					FormUrlEncodedContent content = null;
					if (login)
					{
						content = new FormUrlEncodedContent(new[]
						{
							new KeyValuePair<string, string>("j_username", entryCardNr.Text),
							new KeyValuePair<string, string>("j_password", entryCardControlNr.Text)
						});
					}
					// Cookie setzen
					cookies.Add(uri, cookie);

					// The cookie container already holds the session cookie for this URI, so the
					// posted credentials go with that session.
					var result = await client.PostAsync(uri, content);
					string resultContent = await result.Content.ReadAsStringAsync();

					String balance = "";
					// The balance is scraped from the HTML. For example, "Remaining
					// Balance:</td><td><b>12,50 EUR" is cut at the marker and then after "<b>",
					// giving "12,50 EUR"; digits, commas and dots are kept up to the space, so the
					// balance is "12,50".
					if (!String.IsNullOrEmpty(resultContent) && resultContent.Contains("Remaining Balance"))
					{
						resultContent = resultContent.Substring(resultContent.IndexOf("Remaining Balance"));
						if (resultContent.IndexOf("<b>") >= 0)
						{
							resultContent = resultContent.Substring(resultContent.IndexOf("<b>") + 3);
						}
						foreach (char c in resultContent)
						{
							if (!Char.IsDigit(c) && c != ',' && c != '.')
							{
								break;
							}
							balance += c.ToString();
						}
					}

					String transaction = "";
					try
					{
						// This takes the first table after the balance marker, or in the whole
						// page if there was no marker. If there is no "<table", the exception
						// leaves transaction empty. Links are then removed within a line, because
						// "." does not match a newline.
						transaction = resultContent.Substring(resultContent.IndexOf("<table"));
						transaction = transaction.Substring(0, transaction.IndexOf("</table>"));
						transaction += "</table>";
						transaction = Regex.Replace(transaction, @"<a.*?</a>", "");
					}
					catch (Exception)
					{
					}

					Device.BeginInvokeOnMainThread(() =>
					{
						// The result counts as a balance only if it starts with a digit, so a lone
						// "." or "," shows the error dialog. Only then are the numbers and the
						// check time saved for the one-day prefill.
						if (!String.IsNullOrEmpty(balance) && char.IsDigit(balance, 0))
						{
							// Daten abspeichern
							SqlDatabase.setSetting(gnr, userSetting.SettingType.CardDateCheck, DateTime.Now);
							SqlDatabase.setSetting(gnr, userSetting.SettingType.CardNr, entryCardNr.Text);
							SqlDatabase.setSetting(gnr, userSetting.SettingType.CardControlNr, entryCardControlNr.Text);
							// Ausgabe

							var lblBalance = new Label();
							LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFormInputLabel);
							lblBalance.VerticalTextAlignment = TextAlignment.Center;
							lblBalance.HorizontalTextAlignment = TextAlignment.Center;
							// A narrow container with a long balance gets a smaller font: at a
							// width of 320 or less, "1234,50" (7 characters) uses 16, otherwise 20
							// is used.
							lblBalance.FontSize = LayoutSettings.appContainerWidth <= 320 && balance.Length > 5 ? 16 : 20;
							lblBalance.FontAttributes = FontAttributes.Bold;
							lblBalance.TextColor = Color.Black;
							lblBalance.Text = "€" + balance;



							// The same image is used on every platform; the third argument adds
							// the Assets folder to its path.
							Image image = new Image { Source = ImageSource.FromFile(DeviceExtensions.OnPlatform<string>("sc.png", "sc.png", "Assets/sc.png")), HeightRequest = 200, HorizontalOptions = LayoutOptions.Center };



							RelativeLayout rl = new RelativeLayout();
							rl.HeightRequest = 200;
							slSc.Children.Add(rl);

							rl.Children.Add(image,
								xConstraint: Constraint.Constant(0),
								yConstraint: Constraint.Constant(0),
								widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
								heightConstraint: Constraint.RelativeToParent(parent => parent.Height)
							);
							// Overlays the balance on the card image, starting at 66.5% of the
							// image width, 85 units wide and as tall as the image.
							rl.Children.Add(lblBalance,
								xConstraint: Constraint.RelativeToView(image, (pobjRelativeLayout, pobjView) => (pobjView.Width * 0.665) + pobjView.X),
								yConstraint: Constraint.RelativeToView(image, (pobjRelativeLayout, pobjView) => (pobjView.Y)),
								widthConstraint: Constraint.RelativeToView(image, (pobjRelativeLayout, pobjView) => 85),
								heightConstraint: Constraint.RelativeToView(image, (pobjRelativeLayout, pobjView) => (pobjView.Height))
							);


							// Kassabons anzeigen
							if (!String.IsNullOrEmpty(transaction) && transaction.Length > 1180)
							{
								// The CSS draws cell borders, hides columns 2 and 4 to 7, and
								// colours odd rows gray.
								transaction = @"<style type=""text/css"">table{border-collapse:collapse;} table, table td {border: 1px solid black;} td:nth-child(2), td:nth-child(4), td:nth-child(5), td:nth-child(6), td:nth-child(7) { display: none;} tr:nth-child(odd) { background-color: gray; color: white; }</style>" + transaction + "<br>";
								wvr.HtmlBodyContent = transaction;
							}
						}
						else
						{
							App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.lblCalralioCardErr, App.MessageBoxButtons.Ok, null);
						}
					});
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					btn.IsEnabled = true;
				});
			}
		}

		public override bool OnBackButtonPressed()
		{
			// While the scanner overlay is in the root layout, back only closes it and returns
			// true, so the page stays open.
			if (alScanner != null && alRootLayout.Children.IndexOf(alScanner) >= 0)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					alRootLayout.Children.Remove(alScanner);
				});
				return true;
			}
			else
			{
				return base.OnBackButtonPressed();
			}
		}

		void Qrscan_Clicked(object sender, System.EventArgs e)
		{
			// The scanner starts either right away when CheckPermission returns true or later when
			// its callback reports that the permission was allowed.
			if (App.CheckPermission(new App.AppPermission[1] { App.AppPermission.Camera }, true, delegate (bool allowed) {
				if (allowed)
				{
					StartQRCodeScanner();
				}
			}))
			{
				StartQRCodeScanner();
			}
		}

		private void StartQRCodeScanner()
		{

			Device.BeginInvokeOnMainThread(() =>
			{
				QrScanRender scanView = new QrScanRender();
				scanView.Formats = new List<BarcodeFormat>{ BarcodeFormat.CODE_128, BarcodeFormat.QR_CODE };
				scanView.OnScanResult += Qsr_OnScanResult;
				alScanner = new AbsoluteLayout();
				AbsoluteLayout.SetLayoutBounds(alScanner, new Rectangle(0, 0, 1, 1));
				AbsoluteLayout.SetLayoutFlags(alScanner, AbsoluteLayoutFlags.All);
				alRootLayout.Children.Add(alScanner);

				// The height is known only after layout; before that, the scan view keeps its own
				// size request.
				if (alScanner.Height > 1)
				{
					scanView.HeightRequest = alScanner.Height;
				}

				alScanner.Children.Add(scanView);
			});
		}

		bool Qsr_OnScanResult(object sender, Result res)
		{
			// Every result, even an unusable one, closes the overlay and clears the shown balance.
			Device.BeginInvokeOnMainThread(() =>
			{
				this.slSc.Children.Clear();
				this.wvr.HtmlBodyContent = "";
				alRootLayout.Children.Remove(alScanner);
			});
			if (res == null)
			{
				return true;
			}
			if (!String.IsNullOrEmpty(res.Text))
			{
				String barcode = res.Text;
				if (barcode.StartsWith("http"))
				{
					String[] parts = new Uri(barcode).AbsolutePath.Split('/');
					barcode = "";
					foreach (string part in parts)
					{
						string p = part.Replace("/", "");
						if (!String.IsNullOrEmpty(p))
						{
							barcode += p;
						}
					}
				}
				// A 25-character code is split into a 19-digit card number and a 6-digit control
				// number; any other length gets the message below.
				if (!String.IsNullOrEmpty(barcode) && barcode.Length == 25)
				{
					try
					{
						entryCardNr.Text = barcode.Substring(0, barcode.Length - 6);
						entryCardControlNr.Text = barcode.Substring(barcode.Length - 6, 6);
					}
					catch (Exception)
					{
					}
					return true;
				}
			}
			App.GetMessageBoxDialog("Hinweis", "Der erkannte Code wird leider nicht unterstützt!", App.MessageBoxButtons.Ok, null);
			// Returns false after the unsupported-code message; null or accepted codes return
			// true.
			return false;
		}
	}
}
