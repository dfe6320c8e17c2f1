/*
 * Builds a photo list grouped by municipality. It first picks the municipality numbers: one from
 * local config in kiosk mode or in one of three run modes, otherwise the user's favourites,
 * ordered by last use. It then fetches photos for all of them in one request and, on the main
 * thread, adds one group per municipality, headed by the chosen name. Tapping a photo opens it
 * full screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using ZXing.Net.Mobile.Forms;

namespace Gem2Go.views
{
    public class bildnachweisListView : MasterListView
    {
        public bildnachweisListView() : base(true) { }
        /// <summary>
        /// Rows in this list show photo thumbnails.
        /// </summary>
        protected override MasterListView.eListImageTyp ListPicturesTyp()
        {
            return eListImageTyp.Foto;
        }

        protected override bool ListHasSubtitle()
        {
            return true;
		}
		/// <summary>
		/// Tapped items map to the function that shows a single photo.
		/// </summary>
		protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
		{
			return Gem2GoHttpConnection.Gem2GoFunktion.fotogalerieAnzeigenEins;
		}
        protected override void DoSwitchContent(object sender, EventArgs e)
        {
			// Only a tapped fotoinfoItem leads anywhere; any other item type is ignored silently.
			ItemTappedEventArgs eventTapped = e as ItemTappedEventArgs;


			fotoinfoItem fotoinfo = null;
			if (eventTapped.Item is fotoinfoItem) fotoinfo = eventTapped.Item as fotoinfoItem;
            if (fotoinfo != null)
            {
                // Only the photo is copied into a fresh fotogalerieItem, so the fullscreen view
                // receives gallery-shaped data.
                OnSwitchContent(sender, new LoadContentEventArgs()
                {
					Target = LoadContentEventArgs.SwitchTarget.FullscreenFotoView,
                    SourceItemData = new fotogalerieItem()
					{
						Foto = fotoinfo.foto,
					}
				});
            }
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            // Holds the number and display name of each municipality whose photos are requested.
            // If it stays empty, for example because a config lookup returned null, nothing is
            // loaded.
            List<gem2go.data.sql.gemeindeFavorite> favoriteList = new List<gem2go.data.sql.gemeindeFavorite>();

            // Kiosk
            if (App.KioskGnr > 0) {

                gemeindeKonfig gk = SqlDatabase.gemeindeKonfigGet(App.KioskGnr);
                if (gk != null) favoriteList.Add(new gem2go.data.sql.gemeindeFavorite { Gnr = gk.Gnr, Name = gk.MobileName});

			} else if(App.ApplicationRunAs == App.AppRunAs.TalroNo) {
				gemeindeKonfig gk = SqlDatabase.gemeindeKonfigGet(2182);
				if(gk != null) favoriteList.Add(new gem2go.data.sql.gemeindeFavorite { Gnr = gk.Gnr, Name = gk.MobileName });

			} else if(App.ApplicationRunAs == App.AppRunAs.IxraLio) {
                gemeindeKonfig gk = SqlDatabase.gemeindeKonfigGet(3091);
                if (gk != null) favoriteList.Add(new gem2go.data.sql.gemeindeFavorite { Gnr = gk.Gnr, Name = gk.MobileName });

			} else if(App.ApplicationRunAs == App.AppRunAs.CompanyGreen) {
				gemeindeKonfig gk = SqlDatabase.gemeindeKonfigGet(20112);
				if(gk != null) favoriteList.Add(new gem2go.data.sql.gemeindeFavorite { Gnr = gk.Gnr, Name = gk.MobileName });

			} else { // Favoriten

                // The inner join keeps only municipalities that are both listed and stored as
                // favourites, with the most recently used first. A null or empty list leaves
                // favoriteList empty.
                List<gemeindeListItem> gmds = FavoritenView.gemeinden;
                if(gmds != null && gmds.Any())
                    favoriteList = (from gmd in gmds
                                    join fav in SqlDatabase.gemeindeFavoriteGetList() on gmd.Gnr equals fav.Gnr
                                    select new gem2go.data.sql.gemeindeFavorite
                                    {
                                        Gnr = gmd.Gnr,
                                        Name = gmd.Name,
                                        LastUsed = fav.LastUsed,
                                    })
                                   .OrderByDescending(x => x.LastUsed)
                                   .ToList();

            }


            if (favoriteList != null && favoriteList.Any())
            {
                // One call covers every municipality: favourites 101 and 205 give gnrs "101,205".
                // .Result blocks until the response arrives.
                var gemeindefotolist = connection.getDataList<jsonGemeindeFotos>(
                            data.Funktion.ToString(),
                            new KeyValuePair<string, string>("gnrs", string.Join(",", favoriteList.Select(s => s.Gnr).ToArray()))
                            ).Result;
                if (gemeindefotolist != null)
                {
                    // GroupItems and the rebind change bound UI state, so they run on the main
                    // thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        // If no municipality returned any photo, no groups are added and the list
                        // is not rebound.
                        if(gemeindefotolist.Any(a => a.fotos != null && a.fotos.Any()))
                        {
                            foreach (jsonGemeindeFotos gf in gemeindefotolist) {
                                gemeindefotoItem gmdFotos = new gemeindefotoItem();
                                // Loads with the connection's own Gnr, not the favourite's number.
                                gmdFotos.loadFromJson(connection.Gnr, true, gf);
                                // Entries whose onrGnrAsInt matches no favourite are dropped. The
                                // group header uses the favourite's name instead of the server's
                                // bez. Groups follow the server's order, not the favourite order.
                                if (gmdFotos.fotos != null && favoriteList.Where(w => w.Gnr == gmdFotos.onrGnrAsInt).FirstOrDefault() != null) { 
                                    gmdFotos.bez = favoriteList.Where(w => w.Gnr == gmdFotos.onrGnrAsInt).FirstOrDefault().Name;
                                    groupItem tmpGrp = new groupItem(gmdFotos.bez);

                                    foreach (fotoinfoItem ii in gmdFotos.fotos) {
                                        tmpGrp.Add(ii);
                                    }

                                    GroupItems.Add(tmpGrp);
                                }
                            }

                            // Rebinds once, after every group has been added.
                            RebindListSource(true);
                        }
                    });
                }
            }
        }
    }
}
