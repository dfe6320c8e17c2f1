/*
 * Shows a single HTML link in a web view. The link comes from the passed-in item, or is fetched
 * when the server returns exactly one entry. On the main thread, URLs containing a certain
 * fragment get a plain WebView; any other URL gets a WebViewRender inside a gray full-width
 * container. In both, a link to the item URL's host opens a new generic view through
 * ACO_HTML_SIMPLE, and other absolute links are handed off as a web action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class htmlDetailView : MasterDetailView
    {
        WebViewRender wvr;
        htmlLinkItem itemData { get; set; }


        public htmlDetailView () { }


        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
			// Cleared first, so a failed fetch shows nothing instead of an earlier item.
			itemData = null;

            if(data.SourceItem is htmlLinkItem) {
                itemData = data.SourceItem as htmlLinkItem;

            } else {
				List<jsonHtmlLink> htmllinkList = connection.getDataList<jsonHtmlLink>(data.Funktion.ToString()).Result;
				// Zero or several results leave itemData null, and no view is built.
				if (htmllinkList != null && htmllinkList.Count == 1)
				{
					itemData = new htmlLinkItem();
					itemData.loadFromJson(connection.Gnr, false, htmllinkList[0]);
				}
			}

            if (itemData != null)
            {
				Device.BeginInvokeOnMainThread(() =>
				{


                    // This branch sets Content directly and returns, which skips the WebViewRender
                    // setup below.
                    if(itemData.Url.Contains("vor.at")) {
							WebView wv = new WebView
							{
								VerticalOptions = LayoutOptions.FillAndExpand,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Source = itemData.Url,
							};

							Content = wv;

							wv.Navigating += (object sender, WebNavigatingEventArgs ev) =>
							{
								// Only well-formed absolute URLs are intercepted. Relative or
								// malformed ones are not cancelled.
								if(Uri.IsWellFormedUriString(ev.Url, UriKind.Absolute)) {

									Uri baseUri = new Uri(itemData.Url);
									Uri linkUri = new Uri(ev.Url);
									// Same-host links open a new generic view with that URL. A
									// link to any other host becomes a web action.
									if(linkUri.Host == baseUri.Host) {

										OnSwitchContent(this, new LoadContentEventArgs
										{
											Target = LoadContentEventArgs.SwitchTarget.GenericView,
											TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.ACO_HTML_SIMPLE,
											SourceItemData = new htmlLinkItem
											{
												Url = ev.Url,
											}

										});

									}
									else if(linkUri.IsAbsoluteUri) {
										OnSwitchContent(this,
										new ActionLoadEventArgs
										{
											TypeOfAction = ActionType.Web,
											ActionValue = ev.Url
										});
									}

									// Cancelled in both cases, so the WebView itself never leaves
									// the first page through an intercepted link.
									ev.Cancel = true;
								}


							};
							return;
					}

					wvr = new WebViewRender {
						AllowLinkKlick = true,
                        NoWebViewResize = true,
                        NoBounces = true,
                        LoadMetaData = true,
					};

					wvr.VerticalOptions = LayoutOptions.FillAndExpand;
					wvr.HorizontalOptions = LayoutOptions.FillAndExpand;

					StackLayout sl = new StackLayout
					{
						BackgroundColor = Color.Gray,
					};
					sl.HorizontalOptions = LayoutOptions.FillAndExpand;
					sl.VerticalOptions = LayoutOptions.FillAndExpand;
					sl.Children.Add(wvr);


					addContainer(ContainerType.FullWidth, sl, false, false);

                    wvr.OnNavigateTo += delegate (object s, Uri u)
                    {
						// Null URIs and one specific route prefix return false, the same result as
						// about:blank below. Neither triggers a switch.
						if (u == null || (u.OriginalString != null && u.OriginalString.StartsWith("https://wegfinder.at/route/from"))) return false;


						// The item URL is parsed again on every navigation to compare hosts.
						if(u.Host == new Uri(itemData.Url).Host) {

							OnSwitchContent(this, new LoadContentEventArgs
							{
								Target = LoadContentEventArgs.SwitchTarget.GenericView,
								TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.ACO_HTML_SIMPLE,
								SourceItemData = new htmlLinkItem
								{
									Url = u.OriginalString,
								}

							});

							return true;

						}
						else if(u.ToString().StartsWith("about:blank")) {
							return false;
						}
						else if(u.IsAbsoluteUri) {
							OnSwitchContent(this,
							new ActionLoadEventArgs
							{
								TypeOfAction = ActionType.Web,
								ActionValue = u.OriginalString
							});
							return true;
						}
						// Relative URIs also return true, but no action is taken.
						return true;
					};

					// The source is set only after the navigation handler has been attached.
					wvr.Source = itemData.Url;

				});
            }
        }
	}
}
