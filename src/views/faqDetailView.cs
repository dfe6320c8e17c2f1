/*
 * Fetches one FAQ entry by kiosk number and detail number, then shows its title in the header and
 * its text as HTML. Title and text are both format strings. Placeholder {0} receives the app
 * title. Placeholder {1} receives the region label or the municipality label, chosen by
 * App.IsShell for the connection's number.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class faqDetailView : MasterDetailView
    {
        public faqDetailView() : base()
        {
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            Gem2GoHttpConnection.Gem2GoFunktion function;
            function = data.Funktion;

            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("kioskgnr", App.KioskGnr.ToString()));
            parameters.Add(new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()));

            List<jsonFaqListItem> faqs = connection.getDataList<jsonFaqListItem>(function.ToString(), parameters.ToArray()).Result;

            // Only a reply with exactly one record is shown. Zero or several records leave the
            // page empty.
            if (faqs != null && faqs.Count == 1)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    // hasContainer is set only after the text block, so no separator line is drawn
                    // before this single block.
                    bool hasContainer = false;

                    faqItem item = new faqItem();
                    item.loadFromJson(connection.Gnr, false, faqs[0]);

                    // Example: a Bezeichnung of "About {0} in your {1}" gets the app title and,
                    // for a shell number, the region label. Braces other than these placeholders
                    // make String.Format throw FormatException.
                    item.Bezeichnung = String.Format(item.Bezeichnung, AppResourceTexts.appTitle, App.IsShell(connection.Gnr) ? AppResourceTexts.lblRegion : AppResourceTexts.lblGemeinde);
                    LoadStartElements(null, item.Title, null, true);

                    if (!String.IsNullOrEmpty(item.Text))
                    {
                        if (hasContainer)
                        {
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                        }
                        hasContainer = true;

                        WebViewRender html;

                        html = new WebViewRender();
                        // Same placeholder filling as the title, applied to the HTML body.
                        html.HtmlBodyContent = String.Format(item.Text, AppResourceTexts.appTitle, App.IsShell(connection.Gnr) ? AppResourceTexts.lblRegion : AppResourceTexts.lblGemeinde);
                        addContainer(ContainerType.FullWidth, html);
                    }
                });
            }
        }
    }
}
