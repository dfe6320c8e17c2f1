/*
 * Lists official appointments. loadListData requests all entries for the tile id and tile position
 * and blocks until they arrive. On the main thread it converts each JSON entry into an appointment
 * item and appends it to Items. A tapped entry is opened with the function that ItemTappedFunction
 * returns.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using data = gem2go.data;

namespace Gem2Go.views
{
    /// <summary>
    /// View für amtlichen Termin Übersicht
    /// </summary>
    public class amtlicherTerminListView : MasterListView
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public amtlicherTerminListView() : base(true) { }
        /// <summary>
        /// Nutzdaten Typ für Itemauswahl
        /// </summary>
        /// <returns>Nutzdaten Typ</returns>
        override protected data.Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            // Function used to load the detail page of a tapped entry.
            return data.Gem2GoHttpConnection.Gem2GoFunktion.AmtlichesTermine_View;
        }
        /// <summary>
        /// Amtliche Termine laden
        /// </summary>
        /// <param name="connection">Http Verbindung</param>
        /// <param name="data">übergebene Daten</param>
        protected override void loadListData(data.Gem2GoHttpConnection connection, ListLoadingData data)
        {
            List<data.json.jsonAmtlicherTermin> aemtlicherTermin = connection.getDataList<data.json.jsonAmtlicherTermin>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()), new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
            // A null result adds nothing, and an empty list also leaves Items unchanged.
            if (aemtlicherTermin != null)
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    foreach (data.json.jsonAmtlicherTermin addd in aemtlicherTermin)
                    {
                        data.sql.amtlicherTerminItem dbAddd = new data.sql.amtlicherTerminItem();
                        // List items are loaded with true as the second argument, whereas the
                        // detail view passes false for the same type.
                        dbAddd.loadFromJson(connection.Gnr, true, addd);
                        Items.Add(dbAddd);
                    }
                });
            }
        }
    }
}
