/*
 * Lists one privacy-information entry per municipality and opens its text in the generic Text
 * view. The municipalities depend on the run mode. Kiosk mode uses the kiosk's own configuration.
 * The TalroNo, IxraLio and CompanyGreen modes each use one fixed Gnr read from SqlDatabase. Any
 * other mode joins the stored favorites with FavoritenView.gemeinden. Each municipality becomes a
 * datenschutzItem with the same info text, added to Items on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using gem2go.data.sql;
using gem2go.data;

namespace Gem2Go.views
{
    public class datenschutzListView : MasterListView
    {
        public datenschutzListView()
            : base(true)
        {
        }

        protected override MasterListView.eListImageTyp ListPicturesTyp()
        {
            return MasterListView.eListImageTyp.None;
        }

        protected override bool ListHasSubtitle()
        {
            return true;
        }

        protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
        {
            return Gem2GoHttpConnection.Gem2GoFunktion.Text;
        }

        protected override void DoSwitchContent(object sender, EventArgs e)
        {
            // Only datenschutzItem taps lead anywhere; a tap on any other item type is ignored.
            // The tapped item is passed on as the source data for the Text view.
            if(((ItemTappedEventArgs)e).Item is datenschutzItem)
                OnSwitchContent(sender, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion=Gem2GoHttpConnection.Gem2GoFunktion.Text, SourceItemData = ((ItemTappedEventArgs)e).Item as datenschutzItem });
        }

        protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
        {
            List<gemeindeFavorite> favoriteList = new List<gemeindeFavorite>();
            // Kiosk mode takes priority over ApplicationRunAs. A missing configuration leaves the
            // list empty.
            if (App.KioskGnr > 0)
            {
                gemeindeKonfig g = SqlDatabase.gemeindeKonfigGet(App.KioskGnr);
                if (g != null)
                {
                    favoriteList.Add(new gemeindeFavorite() { Gnr = g.Gnr, Name = g.MobileName });
                }
            }
            else if (App.ApplicationRunAs == App.AppRunAs.TalroNo)
            {
                gemeindeKonfig g = SqlDatabase.gemeindeKonfigGet(2182);
                if (g != null)
                {
                    favoriteList.Add(new gemeindeFavorite() { Gnr = g.Gnr, Name = g.MobileName });
                }
            }
            else if (App.ApplicationRunAs == App.AppRunAs.IxraLio)
            {
                gemeindeKonfig g = SqlDatabase.gemeindeKonfigGet(3091);
                if (g != null)
                {
                    // Of the fixed-Gnr modes, only this one sets HasApp to true.
                    favoriteList.Add(new gemeindeFavorite() { Gnr = g.Gnr, Name = g.MobileName, HasApp = true });
                }
            }
            else if (App.ApplicationRunAs == App.AppRunAs.CompanyGreen)
            {
                gemeindeKonfig g = SqlDatabase.gemeindeKonfigGet(20112);
                if (g != null)
                {
                    favoriteList.Add(new gemeindeFavorite() { Gnr = g.Gnr, Name = g.MobileName });
                }
            }
            else
            {
                List<gemeindeListItem> gemeindelist = FavoritenView.gemeinden;

                // A null or empty municipality list leaves favoriteList empty, so nothing is
                // shown.
                if(gemeindelist != null && gemeindelist.Any())
                {
                    // The join keeps only favorites whose Gnr is in the loaded municipality list,
                    // and the most recently used come first. The flags are exclusive in order of
                    // priority: HasApp first, then HasAmtswege, then HasMapfinder. For example, a
                    // municipality with all three flags only keeps HasApp.
                    favoriteList = new List<gemeindeFavorite>(gemeindelist.Join(SqlDatabase.gemeindeFavoriteGetList(),
                                    gmd => gmd.Gnr,
                                    fav => fav.Gnr,
                                    (gmd, fav) => new gemeindeFavorite()
                                    {
                                        Gnr = gmd.Gnr,
                                        Name = gmd.Name,
                                        LastUsed = fav.LastUsed,
                                        HasApp = gmd.HasApp,
                                        HasAmtswege = (gmd.HasAmtswege && !gmd.HasApp),
                                        HasMapfinder = (gmd.HasMapfinder && (!gmd.HasAmtswege && !gmd.HasApp))
                                    }).OrderByDescending(x => x.LastUsed));
                }
            }

            if (favoriteList!=null && favoriteList.Any())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (gemeindeFavorite gmd in favoriteList)
                    {
                        // Every entry shows the same txtDatenschutzInfo text. Only the name, Gnr
                        // and HasApp differ, with onrgnr being the Gnr as a string.
                        datenschutzItem itm = new datenschutzItem()
                        {
                            Bezeichnung = gmd.Name.Trim(),
                            Text = AppResourceTexts.txtDatenschutzInfo,
                            Gnr = gmd.Gnr,
                            onrgnr = gmd.Gnr.ToString(),
                            HasApp = gmd.HasApp
                        };
                        Items.Add(itm);
                    }
                });
            }
        }
    }
}
