/*
 * Fetches all FAQ entries for the app's kiosk number. On the main thread, each entry is converted
 * to a faqItem, its Bezeichnung is filled the same way as on the FAQ detail page, and it is added
 * to Items. Entries show without a subtitle, and a tap opens FAQDetailView.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class faqListView : MasterListView
    {
        public faqListView() : base(true)
        {
            
        }

        protected override bool ListHasSubtitle()
        {
            return false;
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.FAQDetailView;

        }

        protected override void loadListData(Gem2GoHttpConnection connection, MasterListView.ListLoadingData data)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            // Only kioskgnr is sent. The tile guid and position in data are not passed.
            parameters.Add(new KeyValuePair<string, string>("kioskgnr", App.KioskGnr.ToString()));

            List<jsonFaqListItem> faqs = connection.getDataList<jsonFaqListItem>(data.Funktion.ToString(), parameters.ToArray()).Result;

            if (faqs != null)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonFaqListItem item in faqs)
                    {
                        faqItem appItem = new faqItem();
                        appItem.loadFromJson(connection.Gnr, true, item);
                        // {0} gets the app title, and {1} gets the region or municipality label
                        // depending on App.IsShell. Unbalanced braces throw FormatException inside
                        // the main-thread action.
                        appItem.Bezeichnung = String.Format(appItem.Bezeichnung, AppResourceTexts.appTitle, App.IsShell(connection.Gnr) ? AppResourceTexts.lblRegion : AppResourceTexts.lblGemeinde);
                        Items.Add(appItem);
                    }
                });
            }

        }
    }
}
