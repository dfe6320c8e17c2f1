/*
 * Shows the detail page for one notdienstItem that arrives already loaded as data.SourceItem, so
 * nothing is fetched here. loadDetailData fills the page on the main thread. It adds a phone
 * action when a number exists, then the header, then optional sections: Zeiten as HTML, a contact
 * block, the Info text, VorHtml as HTML, and a map. A separator line is inserted only between
 * sections that track hadContent. getOnMapClickData reuses the stored item to build a single map
 * pin.
 */
using System;
using Gem2Go.views;
using gem2go.data;
using Gem2Go.views;
using Xamarin.Forms;
using System.Collections.Generic;

namespace Gem2Go.views
{
    public class notdienstDetailView : MasterDetailView
    {
        #region Constructor
        /// <summary>
        /// Assigned only inside the main-thread callback of loadDetailData, and null until that
        /// runs.
        /// </summary>
        private gem2go.data.sql.notdienstItem itemData
        {
            get;
            set;
        }

        public notdienstDetailView(string typId = null)
        {
        }
        #endregion Constructor

        #region Map
        /// <summary>
        /// Returns null while no item has been loaded; otherwise one pin at the item's coordinates
        /// titled with its Title.
        /// </summary>
        public override mapViewData getOnMapClickData()
        {
            if (this.itemData == null)
            {
                return null;
            }
            mapViewData md = new mapViewData();
            md.Pins = new List<mapViewDataPin>();
            md.Pins.Add(new mapViewDataPin
            {
                Latitude = itemData.Latitude,
                Longitude = itemData.Longitude,
                PinTitle = itemData.Title
            });

            return md;
        }

        #endregion Map

        #region Data Loading
        override protected void loadDetailData(gem2go.data.Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
        {
            // Only an already-built notdienstItem is accepted; any other source leaves the page
            // empty.
            if (data == null || !(data.SourceItem is gem2go.data.sql.notdienstItem))
            {
                return;
            }

            // All view construction below touches UI elements, so it is queued onto the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
           {

               // Starts false so the first section gets no line above it. For example, with no
               // Zeiten but a contact block and Info, the contact block gets no line and Info gets
               // one.
               bool hadContent = false;
               this.itemData = data.SourceItem as gem2go.data.sql.notdienstItem;
               // The cast keeps the same object, so these settings change the source item itself
               // rather than a copy.
               this.itemData.IsList = false;
               this.itemData.AllDayLongFormatString = AppResourceTexts.lblAllDay;
               this.itemData.UntilEndOfDayFormatString = AppResourceTexts.lblTimeFrom;

               ContactData cd = new ContactData
               {
                   Vorname = this.itemData.Vorname,
                   Nachname = this.itemData.Name,
                   TitelVorangestellt = this.itemData.Titel,
                   Telefon1 = this.itemData.Tel,
                   Strasse = this.itemData.Strasse,
                   Hausnummer = this.itemData.HNr,
                   Plz = this.itemData.Plz,
                   Ort = this.itemData.Ort
               };

               // The phone action has to be added before LoadStartElements, because that call
               // receives !hasActionBarItems() as an argument.
               if (!string.IsNullOrEmpty(this.itemData.Tel))
               {
                   addActionBarItem(ActionType.Telefon, cd);
               }
               // The header does not count as content, so hadContent is still false after it.
               this.LoadStartElements(null, this.itemData.Title, this.itemData.SubTitle, !this.hasActionBarItems(), true);
               addActionsGrid();

               if (!string.IsNullOrEmpty(this.itemData.Zeiten))
               {
                   if (hadContent)
                   {
                       addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                   }
                   hadContent = true;

                   var lblHeadZeiten = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                   lblHeadZeiten.Text = AppResourceTexts.lblNotdienstZeiten;
                   addContainer(ContainerType.Content, lblHeadZeiten);

                   var wvZeiten = new WebViewRender();
                   wvZeiten.HtmlBodyContent = this.itemData.Zeiten;
                   addContainer(ContainerType.FullWidth, wvZeiten);
               }

               // addContactBlock may return null, and only a non-null block becomes a section.
               StackLayout contactBlock = this.addContactBlock(AppResourceTexts.contactContact, new ContactBlockData
               {
                   Vorname = this.itemData.Vorname,
                   Nachname = this.itemData.Name,
                   TitelVorangestellt = this.itemData.Titel,
                   Telefon1 = this.itemData.Tel,
                   Strasse = this.itemData.Strasse,
                   Hausnummer = this.itemData.HNr,
                   Plz = this.itemData.Plz,
                   Ort = this.itemData.Ort
               });

               if (contactBlock != null)
               {

                   if (hadContent)
                   {
                       addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                   }
                   hadContent = true;


                   addContainer(ContainerType.Content, contactBlock, true, false);
               }

               if (!string.IsNullOrEmpty(this.itemData.Info))
               {
                   if (hadContent)
                   {
                       addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                   }
                   hadContent = true;
                   var text = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                   text.Text = this.itemData.Info;
                   this.addContainer(ContainerType.Content, text);
               }

               // This section neither checks nor sets hadContent, so it never gets a separator and
               // does not cause one for the map.
               if (!string.IsNullOrEmpty(this.itemData.VorHtml))
               {
                   var beilageHtml = new WebViewRender();

                   // When KioskGnr is positive, links are clickable. A URI starting with "http" is
                   // routed through OnSwitchContent to a generic HTML view and the handler returns
                   // true. Any other URI returns true unless it is exactly "about:blank".
                   if (App.KioskGnr > 0)
                   {
                       beilageHtml.AllowLinkKlick = true;
                       beilageHtml.OnNavigateTo +=
                           (object weburlsource, Uri weburi) =>
                           {
                               string osUri = weburi.ToString();

                               if (osUri.StartsWith("http"))
                               {
                                   OnSwitchContent
                                   (
                                       this,
                                       new LoadContentEventArgs
                                       {
                                           SourceItemData = new gem2go.data.sql.htmlLinkItem() { Url = osUri },
                                           TargetFunktion = gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.ACO_HTML_SIMPLE,
                                           Target = LoadContentEventArgs.SwitchTarget.GenericView
                                       }
                                   );
                                   return true;
                               }
                               else return (osUri != "about:blank");
                           };
                   }

                   beilageHtml.HtmlBodyContent = this.itemData.VorHtml;
                   addContainer(ContainerType.FullWidth, beilageHtml);
               }

               // Uses OR, so the map section appears when either coordinate is a number.
               if (!double.IsNaN(this.itemData.Latitude) || !double.IsNaN(this.itemData.Longitude))
               {
                   if (hadContent)
                   {
                       addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                   }
                   hadContent = true;

                   mapViewDataPin pin = new mapViewDataPin
                   {
                       Latitude = this.itemData.Latitude,
                       Longitude = this.itemData.Longitude,
                       PinTitle = this.itemData.Title
                   };
                   // The map also gets connection.Gnr, and the map bar button is enabled right
                   // after.
                   addContainer(ContainerType.Content, ViewContainer.GetMap(pin, connection.Gnr, this), true, false);
                   this.OnBarButtons(MainPage.BarButtons.ButtonMap, true);

               }


           });
            
        }
        #endregion Data Loading
    }
}
