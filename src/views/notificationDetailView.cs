/*
 * Fetches one notification by detail number, number group and device identifier. It shows the
 * notification's title in the header, then a date row when a date is set, then the HTML body. All
 * view building is queued onto the main thread after the request has completed.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class notificationDetailView : MasterDetailView
    {
        public notificationDetailView() : base()
        {
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            Gem2GoHttpConnection.Gem2GoFunktion function;
            function = data.Funktion;

            // deviceId uses AppUniqueDeviceId and falls back to AppDeviceId when that is null.
            // Uri.EscapeDataString turns reserved characters into percent codes, so "a+b" is sent
            // as "a%2Bb".
            List<jsonNotificationListItem> notificationlist = connection.getDataList<jsonNotificationListItem>(function.ToString(), new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()), new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString()), new KeyValuePair<string, string>("deviceId", Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId))).Result;

            // Only exactly one record is shown. A null reply, zero records or several records
            // leave the page empty.
            if (notificationlist != null && notificationlist.Count == 1)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    bool hasContainer = false;

                    TextLabel lblL;
                    notificationItem item = new notificationItem();
                    item.loadFromJson(connection.Gnr, false, notificationlist[0]);


                    LoadStartElements(null, item.Title, null, true);

                    // DateTime.MinValue marks a missing date, and then no date row is added.
                    if (item.Datum != DateTime.MinValue)
                    {
                        StackLayout layout;

                        layout = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal
                        };

                        lblL = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                        lblL.Text = AppResourceTexts.lblDatum + ": ";
                        layout.Children.Add(lblL);

                        lblL = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                        // Day and month are two digits and the year four digits, separated by
                        // literal dots.
                        lblL.Text = item.Datum.ToString("dd.MM.yyyy");
                        layout.Children.Add(lblL);

                        // The date row does not set hasContainer, so no separator line is drawn
                        // between the date and the text.
                        addContainer(ContainerType.Content, layout);
                    }

                    if (!String.IsNullOrEmpty(item.Text))
                    {
                        // hasContainer is still false at this point, so the separator branch does
                        // not run for the single text block.
                        if (hasContainer)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        hasContainer = true;

                        WebViewRender html;

                        html = new WebViewRender();
                        html.HtmlBodyContent = item.Text;
                        addContainer(ContainerType.FullWidth, html);
                    }
                });
            }
        }
    }
}
