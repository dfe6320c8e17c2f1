/*
 * Lists either AmtstafelSolnorenListItem categories or the AmtstafelSolnorenItem entries of one
 * category, and routes taps to the next view. loadListData either reuses entries already supplied
 * in ListLoadingData or fetches the category list from the server, then adds the items to Items on
 * the UI thread. DoSwitchContent chooses the target from the tapped item's type: a category opens
 * another list for its TypId, and anything else opens the detail function with this view's typId.
 */
using System;
using System.Collections.Generic;
using gem2go.data.sql;
using gem2go.data;
using System.Net.Http;
using Xamarin.Forms;
using gem2go.data.json;

namespace Gem2Go.views
{
    public class amtstafelSolnorenListView : MasterListView
    {


        /// <summary>
        /// Set to true only on the path that shows supplied entries; ListHasSubtitle reports
        /// whatever value it holds at that moment.
        /// </summary>
        private bool hasSubTitle = false;
        private string typId = "";

        public amtstafelSolnorenListView(bool setRowHeight, string typId)
            : base(setRowHeight)
        {
            this.typId = typId;
            


        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.amtstafelContentSolnorenView;
        }

        protected override bool ListHasSubtitle()
        {
            return hasSubTitle;
        }


        protected override void DoSwitchContent(object sender, EventArgs e)
        {
            Gem2GoHttpConnection.Gem2GoFunktion contentfunktion = ItemTappedFunction();

            // Defaults to the view's own typId and is replaced by the category's TypId when a
            // category is tapped.
            string typeIds = typId;
            if (((ItemTappedEventArgs)e).Item is AmtstafelSolnorenListItem)
            {
                contentfunktion = Gem2GoHttpConnection.Gem2GoFunktion.amtstafelContentSolnorenList;
                typeIds = ((AmtstafelSolnorenListItem)((ItemTappedEventArgs)e).Item).TypId;
            }
            if (e is ItemTappedEventArgs)
            {
                OnSwitchContent(sender, new LoadContentEventArgs
                {
                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                    TargetFunktion = contentfunktion,
                    KachelId = _loaderData.KachelId,
                    SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item,
                    TypeIds = typeIds
                });
            }

        }



        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // This path is taken when the caller already supplied the entries; ListItems must be a
            // List<AmtstafelSolnorenItem> or the cast throws.
            if (data.Funktion == Gem2GoHttpConnection.Gem2GoFunktion.amtstafelContentSolnorenList && data.ListItems != null)
            {
                hasSubTitle = true;

                List<AmtstafelSolnorenItem> amtstafeln = (List<AmtstafelSolnorenItem>)data.ListItems;

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (amtstafeln != null)
                    {
                        foreach (AmtstafelSolnorenItem thisAmtstafel in amtstafeln)
                        {

                            Items.Add(thisAmtstafel);
                        }
                    }
                });
            }
            else
            {
                // Otherwise the category list is fetched without parameters, and Result blocks
                // until it arrives.
                List<jsonAmtstafelSolnorenListItem> amtstafelList = connection.getDataList<jsonAmtstafelSolnorenListItem>(data.Funktion.ToString(), null).Result;

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (amtstafelList != null)
                    {
                        foreach (jsonAmtstafelSolnorenListItem thisAmtstafel in amtstafelList)
                        {
                            // Each JSON entry is converted into a list item before it is added.
                            AmtstafelSolnorenListItem item = new AmtstafelSolnorenListItem();
                            item.loadFromJson(connection.Gnr, false, thisAmtstafel);
                            Items.Add(item);
                        }
                    }
                });
            }


        }

    }

}
