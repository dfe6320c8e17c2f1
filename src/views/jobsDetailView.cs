/*
 * Builds the detail page for a job item that arrives as data.SourceItem; any other source type is
 * ignored. On the main thread it first sets up the action bar and header. It then adds, in order,
 * the job fields, the location and the provider logo, each only when its data is present. The tb
 * flag puts a separator line before every section except the first one added.
 */
using gem2go.data;
using Gem2Go.views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class jobsDetailView : MasterDetailView
    {
        /// <summary>
        /// Assigned from data.SourceItem inside the main-thread block.
        /// </summary>
        gem2go.data.sql.jobListItem itemData { get; set; }

        public jobsDetailView (string typId = null)
		{

        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {                        
            if (data != null && data.SourceItem is gem2go.data.sql.jobListItem)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var tb = false;

                    itemData = data.SourceItem as gem2go.data.sql.jobListItem;        

                    if (!string.IsNullOrEmpty(itemData.DetailUrl))
                    {
                        // Must run before LoadStartElements, whose last argument,
                        // !hasActionBarItems(), depends on whether this web action was added.
                        addActionBarItem(ActionType.Web, itemData.DetailUrl); 
                    }

                    // DateTime.MinValue stands for no date and passes null; any other date is
                    // shown as day.month.year.
                    LoadStartElements(null, itemData.Title, itemData.Datum != DateTime.MinValue ? itemData.Datum.ToString("dd.MM.yyyy") : null, !hasActionBarItems());                       
                    addActionsGrid();

                    TextLabel label;
                    // The section is entered when TypIds is not null, but its lines come from
                    // JobTyps, one label per entry Value.
                    if (itemData.TypIds != null)
                    {
                        // tb is still false at this point, so the first section never gets a line
                        // above it; the later sections use the same pattern.
                        if (tb)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        tb = true;
                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        label.Text = AppResourceTexts.lblBerufsfelder;
                        addContainer(ContainerType.Content, label);
                        foreach (KeyValuePair<int, string> typ in itemData.JobTyps)
                        {
                            label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                            label.Text = typ.Value;
                            addContainer(ContainerType.Content, label);
                        }
                    }
                    if (!string.IsNullOrEmpty(itemData.Ortname))
                    {
                        if (tb)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        tb = true;
                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        label.Text = AppResourceTexts.lblDienstort;
                        addContainer(ContainerType.Content, label);
                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                        label.Text = itemData.Ortname;
                        addContainer(ContainerType.Content, label);
                    }
                    if (!string.IsNullOrEmpty(itemData.ProviderLogoUrl))
                    {
                        if (tb)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        tb = true;
                        label = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        label.Text = AppResourceTexts.lblServiceVon;
                        addContainer(ContainerType.Content, label);
                        var layout = new AbsoluteLayout();                        
                        CachedImage img = new CachedImage(false, true);
                        LayoutSettings.setLayoutImage(img, LayoutSettings.LayoutImage.ExtLogo);
                        var converter = new ImageSourceValueConverter();
                        // The size comes from WidthRequest and HeightRequest, so setLayoutImage
                        // must run before this line. The url has objId=5 replaced by objId=4
                        // before resizing.
                        img.UrlSource = converter.getResizedImageUrl(itemData.ProviderLogoUrl.Replace("objId=5", "objId=4"), (int)img.WidthRequest, (int)img.HeightRequest, false);
                        layout.Children.Add(img);
                        // The position is proportional: 0.2 of the free width from the left, at
                        // the top. The -1 width and height are AbsoluteLayout.AutoSize.
                        AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0.2, 0.0, -1, -1));
                        AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.PositionProportional);
                        addContainer(ContainerType.Content, layout, true);
                    }
                });
            }
        }
    }
}
