/*
 * Fetches the record for DetailOnr and DetailOnrGnr, blocking on the request, then fills a
 * fuehrungspersonItem from it on the main thread. The page shows the item's image and title, plus
 * its Funktion text as a content block when that text is set.
 */
using Gem2Go.views;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class fuehrungspersonDetailView : MasterDetailView
    {
        TextLabel lbl;

        private fuehrungspersonItem FuehrungsPersonItem { get; set; }

        public fuehrungspersonDetailView()
            : base()
        {
            this.FuehrungsPersonItem = new fuehrungspersonItem();
        }

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Result blocks until the response arrives. The UI work is then queued to the main
            // thread.
            var fuehrungsPersonlist = connection.getDataList<jsonFuehrungsPersonListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString()))
            .Result;

            // Content is shown only when the response holds exactly one record. A null, empty or
            // multi-record response leaves the page empty.
            if (fuehrungsPersonlist != null && fuehrungsPersonlist.Count == 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    FuehrungsPersonItem.loadFromJson(connection.Gnr, false, fuehrungsPersonlist[0]);

                    this.LoadStartElements(FuehrungsPersonItem.Image, FuehrungsPersonItem.Title, null);

                    if (!string.IsNullOrEmpty(FuehrungsPersonItem.Funktion))
                    {
                        this.lbl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                        this.lbl.Text = FuehrungsPersonItem.Funktion;
                        addContainer(ContainerType.Content, this.lbl);
                    }
                });
            }
        }
    }
}
