/*
 * Requests the notifications for a tile and for this device. On the main thread, each record is
 * converted to a notificationItem and added to Items. Entries show with a subtitle, and a tap
 * opens NotificationDetailView.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class notificationListView : MasterListView
    {
        public notificationListView() : base(true)
        {
            

        }

        protected override bool ListHasSubtitle()
        {
            return true;
        }

        public override String getTrackingTitle()
        {
            // lblPushGenericInfo is a format string whose {0} receives the municipality label.
            return String.Format(AppResourceTexts.lblPushGenericInfo, AppResourceTexts.lblGemeinde);
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.NotificationDetailView;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, MasterListView.ListLoadingData data)
        {
            // Sends the tile guid and position plus the device identifier. The identifier uses the
            // same fallback and escaping as the notification detail page. .Result waits for the
            // reply.
            List<jsonNotificationListItem> notification = connection.getDataList<jsonNotificationListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), new KeyValuePair<string, string>("position", data.KachelPosition.ToString()), new KeyValuePair<string, string>("deviceId", Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId))).Result;

            // A null reply adds nothing, and an empty list also adds nothing.
            if (notification != null)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonNotificationListItem item in notification)
                    {
                        notificationItem appItem = new notificationItem();
                        appItem.loadFromJson(connection.Gnr, true, item);
                        Items.Add(appItem);
                    }
                });
            }
        }
    }
}
