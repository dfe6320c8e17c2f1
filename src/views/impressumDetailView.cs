using System;
using Xamarin.Forms;
using gem2go.data;

namespace Gem2Go.views
{
    /// <summary>
    /// The imprint of the app (settings list "Über / Impressum"): the app's own text, so it needs
    /// no connection and no municipality.
    /// </summary>
    public class impressumDetailView : MasterDetailView
    {
        public impressumDetailView() { }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.LoadStartElements(null, AppResourceTexts.lblImprint, null, false, false);

                var html = new WebViewRender()
                {
                    HtmlBodyContent = AppResourceTexts.txtImpressum
                };
                this.addContainer(ContainerType.FullWidth, html);
            });
        }
    }
}
