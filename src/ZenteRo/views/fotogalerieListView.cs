/*
 * Fills the photo gallery list: it requests the galleries for a tile by guid, position and type
 * id, and waits for the result. Then, on the main thread, it converts each entry into a
 * fotogalerieItem and appends it to Items. Tapped entries open FotogalerieView, and rows show a
 * subtitle.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;
using gem2go.data.json;

namespace Gem2Go.views
{
    public class fotogalerieListView : MasterListView
    {
        public fotogalerieListView()
            : base(true) // brauchen den Pull2Refresh für die Galerien
        {
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.FotogalerieView;
        }

        protected override bool ListHasSubtitle()
        {
            return true;
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            List<jsonFotogalerieListItem> fotogalerielist = connection.getDataList<jsonFotogalerieListItem>(data.Funktion.ToString(),
                                                new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
                                                new KeyValuePair<string, string>("position", data.KachelPosition.ToString()),
                                                new KeyValuePair<string, string>("typ", data.TypoId.ToString())).Result;
            // A null result leaves the list unchanged; otherwise each call appends the full result
            // after the existing items.
            if (fotogalerielist != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var fml in fotogalerielist)
                    {
                        fotogalerieItem fi = new fotogalerieItem();
                        fi.loadFromJson(connection.Gnr, true, fml);
                        this.Items.Add(fi);
                    }
                });
            }
        }
    }
}
