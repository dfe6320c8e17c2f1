/*
 * Loads a list of people for a tile and adds them to the view's Items. loadListData requests
 * records by tile GUID, type and position, then, on the main thread, turns each record into a
 * personItem. Tapped items are opened with the Person function.
 */
using Gem2Go;
using Gem2Go.views;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class personListView : MasterListView
    {
        #region "Constructor..."

        public personListView() : base(useItemAnimation: true)
        {

        }

        #endregion

        #region "base-Funktions..."

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            // Every tapped item leads to the Person function, whatever the list's type.
            return Gem2GoHttpConnection.Gem2GoFunktion.Person;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // Result blocks until the list arrives; when the list is null, nothing is added.
            var personlist = connection.getDataList<jsonPersonListItem>(data.Funktion.ToString(), new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                new KeyValuePair<string, string>("typ", data.TypId.ToString()),
                new KeyValuePair<string, string>("position", data.KachelPosition.ToString())
            }).Result;

            if (personlist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
               {
                   foreach (var jsonPerson in personlist)
                   {
                       personItem item = new personItem();

                       item.loadFromJson(connection.Gnr, true, jsonPerson);
                                                      
                       // Type 210 switches the item's subtitle to the BuechereimAmt format; items
                       // of every other type keep their default format.
                       if(data.TypId == 210)
                        {
                            item.SubTitleFormat = personItem.SubTitleFormatTyp.BuechereimAmt;
                        }
                       
                       // Items are appended in the order the service returned them.
                       Items.Add(item);
                   }
               });
            }
        }

        #endregion
    }
}
