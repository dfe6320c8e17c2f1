/*
 * Loads a text entry and shows it in a web view whose links are redirected into the app's web
 * action. The request carries only the function name, the first returned entry is used, and all
 * view building runs on the main thread. How the text reaches the web view depends on
 * Gem2GoHttpConnection.IfVersionId. Up to 312, the text is set as HTML body content before the
 * view is added, together with an injected form script and style. Above 312, it is assigned as
 * Source only after the view has been added.
 */
using gem2go.data;
using Gem2Go;
using System;
using Xamarin.Forms;
using gem2go.data.sql;
using gem2go.data.json;



namespace Gem2Go.views
{
    public class vorDetailView : MasterDetailView
    {
        public vorDetailView()
        {
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // No query parameters are sent, unlike the other detail views. Result waits
            // synchronously for the list.
            var vorText = connection.getDataList<jsonTextListItem>(data.Funktion.ToString()).Result;
            if (vorText != null)
            {
                if (vorText.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() => {

                        textItem textitem = new textItem();
                        textitem.loadFromJson(connection.Gnr, false, vorText[0]);

                        // No image or subtitle is passed. The last argument is always true because
                        // this view adds no action-bar items.
                        LoadStartElements(null, textitem.Title, null, true);

                        if (!String.IsNullOrEmpty(textitem.Text))
                        {
                            WebViewRender webViewRender = new WebViewRender();
                            webViewRender.NoBounces = true;
                            webViewRender.LoadMetaData = true;

                            if (Gem2GoHttpConnection.IfVersionId <= 312)
                                webViewRender.HtmlBodyContent = textitem.Text;

                            webViewRender.NoWebViewResize = true;
                            webViewRender.AllowLinkKlick = true;
                            webViewRender.VerticalOptions = LayoutOptions.FillAndExpand;
                            webViewRender.HorizontalOptions = LayoutOptions.FillAndExpand;

                            // Any URL starting with http, which includes https, is passed on as a
                            // web action and the handler returns true. The handler returns false
                            // for about:blank and true for every other URL, without raising an
                            // action.
                            webViewRender.OnNavigateTo += (s, u) => {
                                string url = u.ToString();
                                if (url.StartsWith("http"))
                                {
                                    ActionLoadEventArgs args = new ActionLoadEventArgs();
                                    args.TypeOfAction = ActionType.Web;
                                    args.ActionValue = url;
                                    OnSwitchContent(this, args);
                                    return true;
                                } else
                                {
                                    if (url == ("about:blank")) {
                                        
                                        return false;
                                    }
                                    return true;

                                }

                            };

                            // The web view is wrapped in a StackLayout that fills both directions
                            // before it goes into a full-width container.
                            StackLayout stackLayout = new StackLayout();
                            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;    
                            stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                            stackLayout.Children.Add(webViewRender);
                            // ***  Nur in alter Version notwendig
                            if (Gem2GoHttpConnection.IfVersionId <= 312) {
                                webViewRender.ExtraScripts = "<script> function findForm(){ " +
                                                                   " if (document.forms && document.forms.length > 0) " +
                                                                   " { " +
                                                                   " for (var i = 0; i < document.forms.length; i++) " +
                                                                   " { " +
                                                                   " if (document.forms[i].getAttribute(\"action\").indexOf(\"http\") != 0)\t\t document.forms[i].action = \"https:\" + document.forms[i].getAttribute(\"action\"); " +
                                                                   " if (document.forms[i].getAttribute(\"method\") == \"POST\") " +
                                                                   " { " +
                                                                   " document.forms[i].method = \"GET\"; \t " +
                                                                   " var input = document.createElement(\"input\"); " +
                                                                   " input.type = \"hidden\"; " +
                                                                   " input.name = \"L\"; " +
                                                                   " input.value = \"vs_voranachb\"; " +
                                                                   " document.forms[i].appendChild(input); " +
                                                                   " } } " +
                                                                   " } " +
                                                                   " else { " +
                                                                   " setTimeout(function(){ findForm(); }, 1000); " +
                                                                   " } " +
                                                                   " } " +
                                                                   " findForm(); </script>"+
                                                                   "<style>.hfs_tariffWrapRight{ display:none;}</style>";
                            }
                               

                            addContainer(ContainerType.FullWidth, stackLayout, true, false);
                           
                            // For values above 312, the text is assigned as Source after
                            // addContainer, so the source is set only once the view is already in
                            // the layout.
                            if (Gem2GoHttpConnection.IfVersionId > 312)
                                webViewRender.Source = textitem.Text;

                        }

                    });

                }
            }
        }
    }
}
