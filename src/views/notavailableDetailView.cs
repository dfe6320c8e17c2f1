using System;
using Xamarin.Forms;
using gem2go.data;

namespace Gem2Go.views
{
    /// <summary>
    /// A tile without a function in the app (notavailable): its title and a note that its
    /// content is not offered here.
    /// </summary>
    public class notavailableDetailView : MasterDetailView
    {
        // The busy indicator is cleared by the page's ContentLoaded handler, as for the other
        // detail views.
        public notavailableDetailView(busyIndicatorView biv) { }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.LoadStartElements(null, data != null && data.SourceItem != null ? data.SourceItem.Title : null, null, false, false);

                TextLabel lblText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText, null);
                lblText.Text = AppResourceTexts.txtNotAvailable;
                this.addContainer(ContainerType.Content, new StackLayout { Children = { lblText } });
            });
        }
    }
}
