/*
 * Lists the gebuehrItem records of a tile and decides where a tap leads. Records flagged
 * nurzustaendigkeit that have a positive zustaendigkeitOnr open Zustaendigkeit_Detail for that
 * onr. All other gebuehrItem rows open Gebuehr_Detail, and both targets carry the tile id from
 * _loaderData.
 */
using Gem2Go.views;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class gebuehrListView : MasterListView
    {
        public gebuehrListView()
            : base(true)
        {
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.Gebuehr_Detail;
        }

        /// <summary>
        /// Taps on items that are not a gebuehrItem do nothing.
        /// </summary>
        protected override void DoSwitchContent(object sender, EventArgs e)
        {
            var fnkt = ItemTappedFunction();
            if (((ItemTappedEventArgs)e).Item is gebuehrItem)
            {
                // Overwrites the tapped item's onr with zustaendigkeitOnr, so the detail view
                // loads that record; for example, 42 sets onr to "42". The change stays on the
                // same item object that the list shows.
                if (((gebuehrItem)((ItemTappedEventArgs)e).Item).nurzustaendigkeit && ((gebuehrItem)((ItemTappedEventArgs)e).Item).zustaendigkeitOnr > 0)
                {
                    fnkt = Gem2GoHttpConnection.Gem2GoFunktion.Zustaendigkeit_Detail;

                    gebuehrItem childItem = (gebuehrItem)((ItemTappedEventArgs)e).Item;
                    childItem.onr = childItem.zustaendigkeitOnr.ToString();

                    OnSwitchContent(sender, new LoadContentEventArgs()
                    {
                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                        TargetFunktion = fnkt,
                        KachelId = _loaderData.KachelId,
                        SourceItemData = childItem
                    });
                }
                else
                {
                    fnkt = Gem2GoHttpConnection.Gem2GoFunktion.Gebuehr_Detail;
                    OnSwitchContent(sender, new LoadContentEventArgs()
                    {
                        Target = LoadContentEventArgs.SwitchTarget.GenericView,
                        TargetFunktion = fnkt,
                        KachelId = _loaderData.KachelId,
                        SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item
                    });
                }
            }
        }

        /// <summary>
        /// The rows of this list show no subtitle line.
        /// </summary>
        protected override bool ListHasSubtitle()
        {
            return false;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // Result blocks until the response arrives. Every record becomes a row, and a null
            // list adds nothing.
            var branchenlist = connection.getDataList<jsonGebuehrListItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString()))
            .Result;

            if (branchenlist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (jsonGebuehrListItem j in branchenlist)
                    {
                        gebuehrItem i = new gebuehrItem();
                        i.loadFromJson(connection.Gnr, true, j);
                        Items.Add(i);
                    }
                });
            }
        }
    }
}
