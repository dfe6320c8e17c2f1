/*
 * Loads one life-situation guide from the server and shows its HTML text in a web view. Query
 * parameters are built from DetailLoadingData. The function "lebenslagepage" is called when a page
 * lk or content id is present, otherwise "lebenslage", and the result is used only if exactly one
 * item comes back. Link clicks inside the web view are routed: guide links reopen a guide detail
 * view with the typ, lk and contentid parsed from the URL, and http links open as a web action.
 */
namespace Gem2Go.views {
	using gem2go.data;
	using gem2go.data.json;
	using gem2go.data.sql;
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using Xamarin.Forms;


	public class lebenslageDetailView : MasterDetailView {

		private lebenlageItem itemData { get; set; }
		WebViewRender wvr;

		public lebenslageDetailView() : base() {
			// nothing to do here
		}

		protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data) {

			// Each parameter is added only when set; the detail object number is always sent
			// together with its onrgnr.
			List<KeyValuePair<string, string>> functionParams = new List<KeyValuePair<string, string>>();
			if (data.DetailOnr > 0) {
				functionParams.Add(new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()));
				functionParams.Add(new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString()));
			}
			if (!string.IsNullOrEmpty(data.LebenslagePageContentId)) {
				functionParams.Add(new KeyValuePair<string, string>("contentid", data.LebenslagePageContentId));
			}
			if (!string.IsNullOrEmpty(data.LebenslagePageLk)) {
				functionParams.Add(new KeyValuePair<string, string>("lk", data.LebenslagePageLk));
			}
			if (data.LebenslageTypId > 0) {
				functionParams.Add(new KeyValuePair<string, string>("typ", data.LebenslageTypId.ToString()));
			}

			// .Result blocks until the download finishes; the UI work afterwards is posted to the
			// main thread.
			List<jsonLebenslageListItem> lebenslage = connection.getDataList<jsonLebenslageListItem>(
				!string.IsNullOrEmpty(data.LebenslagePageLk) || !string.IsNullOrEmpty(data.LebenslagePageContentId)
					? "lebenslagepage"
					: "lebenslage",
				functionParams.ToArray()).Result;

			// A null, empty or multi-item result leaves the view empty.
			if (lebenslage != null && lebenslage.Count == 1) {

				Device.BeginInvokeOnMainThread(() => {
					itemData = new lebenlageItem();
					itemData.loadFromJson(connection.Gnr, false, lebenslage[0]);

					if (!string.IsNullOrEmpty(itemData.text)) {
						wvr = new WebViewRender { 
							AllowLinkKlick = true,
							NoWebViewResize = true,
							NoBounces = true,
						};
						wvr.VerticalOptions = LayoutOptions.FillAndExpand;
						wvr.HorizontalOptions = LayoutOptions.FillAndExpand;
						StackLayout sl = new StackLayout {
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
						};
						sl.Children.Add(wvr);
						addContainer(MasterDetailView.ContainerType.FullWidth, sl, true);
						// Returns true for links it hands on or swallows, and false for a null URL
						// or about:blank.
						wvr.OnNavigateTo += (s, u) => {
							if (u == null) {
								return false;
							}
							string url = u.ToString();

							// Matches both a plain "#" and its percent-encoded form "%23".
							if (url.Contains("#category=lebenslage") || url.Contains("%23category=lebenslage")) {
								int typId = 0;
								string lk = null;
								string contentid = null;
								// "typ=12" yields 12; lk allows word characters and hyphens,
								// contentid digits and dots. Parts that are absent stay 0 or null.
								Match m = Regex.Match(url, "typ=(\\d+)");
								if (m.Success && m.Groups.Count > 1) { int.TryParse(m.Groups[1].Value, out typId); }
								m = Regex.Match(url, "lk=([\\w-]+)");
								if (m.Success && m.Groups.Count > 1) { lk = m.Groups[1].Value; }
								m = Regex.Match(url, "contentid=([\\d\\.]+)");
								if (m.Success && m.Groups.Count > 1) { contentid = m.Groups[1].Value; }
								this.OnSwitchContent(this, new LoadContentEventArgs() {
									Target = LoadContentEventArgs.SwitchTarget.GenericView,
									TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.LebenslagenDetail,
									SourceItemData = this.itemData,
									LebenslageTypId = typId,
									LebenslagePageContentId = contentid,
									LebenslagePageLk = lk,
								});
								return true;

							} else if (url.StartsWith("http")) {
								this.OnSwitchContent(this, new MasterDetailView.ActionLoadEventArgs() {
									TypeOfAction = MasterDetailView.ActionType.Web,
									ActionValue = url,
								});
								return true;
							} else if (url.StartsWith("about:blank")) {
								return false;
							} else {
								// tap inner links wo open them
								return true;
							}

						};
						wvr.HtmlBodyContent = DeviceExtensions.OnPlatform<string>(
							itemData.text, 
							itemData.text.Replace("href=\"#category=lebenslage", "href=\"gem2go:///#category=lebenslage"),
							itemData.text.Replace("href=\"#category=lebenslage", "href=\"about:blank#category=lebenslage"));

					}
				});
			}

			
		}

	}
}
