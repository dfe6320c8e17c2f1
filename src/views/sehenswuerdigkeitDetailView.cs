/*
 * Shows the detail page of a single sight. loadDetailData fetches the record by detail number and
 * group number and blocks until the HTTP task returns. It then fills itemData from the first entry
 * on the main thread and builds the page. Contact data first becomes action-bar items, then
 * LoadStartElements and addActionsGrid set up the header, and the content blocks follow in a fixed
 * order: text, opening hours, address, contact, preview HTML and map. getOnMapClickData reads the
 * same itemData, so it reflects whatever the last load put there.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using cc = Gem2Go.LayoutSettings.LayoutColor;
using cw = Gem2Go.LayoutSettings.LayoutWidth;
using ch = Gem2Go.LayoutSettings.LayoutHeight;
using cl = Gem2Go.LayoutSettings.LabelLayout;

using gem2go.data;
using gem2go.data.sql;

using gem2go.data.json;
using static Gem2Go.views.MainPage;
using static gem2go.data.Gem2GoHttpConnection;

namespace Gem2Go.views
{
  public class sehenswuerdigkeitDetailView : MasterDetailView
  {
    /// <summary>
    /// Created empty in the constructor, so loadFromJson and getOnMapClickData always have an
    /// object to work on, even before any load has run.
    /// </summary>
    private sehenswuerdigkeitItem itemData { get; set; }

    /// <summary>
    /// Reused as the header label of the opening-hours block and replaced on each load.
    /// </summary>
    TextLabel lbl;

    public sehenswuerdigkeitDetailView(): base()
    {
      itemData = new sehenswuerdigkeitItem();
    }
    /// <summary>
    /// Builds a one-pin map from the loaded item. The coordinates are passed as they are, without
    /// the NaN check that the map block further down applies.
    /// </summary>
    public override mapViewData getOnMapClickData()
    {
      if (itemData == null)
        return null;
      mapViewData mapData = new mapViewData();
      mapData.Pins = new List<mapViewDataPin>();

      mapData.Pins.Add(new mapViewDataPin()
      {
        Latitude = itemData.Latitude,
        Longitude = itemData.Longitude,
        PinTitle = itemData.Title,
        PinFoto = itemData.foto,
        PinIcon = itemData.MapIcon,
        PinIconDesc = itemData.MapIconDesc,
      });
      return mapData;
    }
    protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
    {
      // .Result blocks the calling thread until the list arrives. Only the first entry is used,
      // and a null or empty list leaves the page without content.
      var branchenlist = connection.getDataList<jsonSehenswuerdigkeitListItem>(data.Funktion.ToString(),
                                                                            new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                                                                            new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
      if (branchenlist != null && branchenlist.Count > 0)
      {
        // All view changes are queued onto the main thread, because Xamarin.Forms views must be
        // changed there.
        Device.BeginInvokeOnMainThread(() =>
        {
          StackLayout lot;
          bool hasData = false;

          itemData.loadFromJson(connection.Gnr, false, branchenlist[0]);

          // At most one phone action is added. adrtel1 wins, and adrtel2 is used only when adrtel1
          // is empty.
          if (!string.IsNullOrEmpty(itemData.adrtel1))
          {
            addActionBarItem(ActionType.Telefon, new ContactData() { Telefon1 = itemData.adrtel1, Vorname = itemData.adrvorname, Nachname = itemData.adrnachname });
          }
          else if (!string.IsNullOrEmpty(itemData.adrtel2))
          {
            addActionBarItem(ActionType.Telefon, new ContactData() { Telefon1 = itemData.adrtel2, Vorname = itemData.adrvorname, Nachname = itemData.adrnachname });
          }

          if (!string.IsNullOrEmpty(itemData.adremail))
          {
            addActionBarItem(ActionType.Mail, new ContactData() { EMail = itemData.adremail, Vorname = itemData.adrvorname, Nachname = itemData.adrnachname });
          }

          if (!string.IsNullOrEmpty(itemData.adrvorname) ||
               !string.IsNullOrEmpty(itemData.adrnachname))
          {
            // A contact action is added when either name part is set. It carries both phone
            // numbers and the kon* address fields, not the adr* address.
            addActionBarItem(ActionType.Contact, new ContactData()
            {
              Vorname = itemData.adrvorname,
              Nachname = itemData.adrnachname,
              Mobile = itemData.adrtel2,
              Telefon1 = itemData.adrtel1,
              Strasse = itemData.konstrasse,
              Hausnummer = itemData.konhnr,
              Plz = itemData.konplz,
              Ort = itemData.konstadt
            });
          }

          // The action-bar items must be added before this call, because its last argument is
          // computed from whether any exist.
          LoadStartElements(itemData.Image, itemData.Title, null, !hasActionBarItems());

          addActionsGrid();
          #region Text

          // hasData starts false, so the text block never gets a divider above it. Setting hasData
          // to true here makes the opening-hours block add one.
          if (!string.IsNullOrEmpty(itemData.text))
          {
            var webTitle = new WebViewRender();
            webTitle.HtmlBodyContent = itemData.text;
            if (hasData) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
            hasData = true;
            addContainer(ContainerType.FullWidth, webTitle);
          }
          #endregion

          #region Öffnungszeiten

          if (!string.IsNullOrEmpty(itemData.oeffnungszeiten))
          {
            lot = new StackLayout();

            lbl = LayoutSettings.getLayoutLabel(cl.LabelDetailHeaderBlock);
            lbl.Text = AppResourceTexts.lblOpenTimes;
            lot.Children.Add(lbl);

            var webOffnung = new WebViewRender();
            webOffnung.HtmlBodyContent = itemData.oeffnungszeiten;

            lot.Children.Add(webOffnung);

            // The opening-hours block gets a divider only when the text block was added before it.
            if (hasData) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());

            addContainer(ContainerType.Content, lot, true, false, null);
          }
          #endregion
          #region Anbieter

          // The address block uses the adr* fields plus the web link, and it is added with a
          // divider only when addContactBlock returns a layout.
          lot = addContactBlock(AppResourceTexts.contactAdress, new ContactBlockData()
          {
            Plz = itemData.adrplz,
            Ort = itemData.adrort,
            Strasse = itemData.adrstrasse,
            Hausnummer = itemData.adrhnr,
            Web = itemData.adrlink,
            WebBez = itemData.adrlinkbez,
          });
          if (lot != null)
          {
            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
            addContainer(ContainerType.Content, lot, true, false, null);
          }
          #endregion
          #region Kontakt

          // The contact block mixes the company and names with the kon* street address and the
          // adr* phone numbers and email.
          lot = addContactBlock(AppResourceTexts.contactContact, new ContactBlockData()
          {
            Bezeichnung = itemData.adrfirma,
            Vorname = itemData.adrvorname,
            Nachname = itemData.adrnachname,
            Plz = itemData.konplz,
            Ort = itemData.konstadt,
            Strasse = itemData.konstrasse,
            Hausnummer = itemData.konhnr,
            Telefon1 = itemData.adrtel1,
            Telefon2 = itemData.adrtel2,
            EMail = itemData.adremail
          });

          if (lot != null)
          {
            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
            addContainer(ContainerType.Content, lot, true, false, null);
          }
          #endregion
          #region Vorschaudokument HTML
          if (!String.IsNullOrEmpty(itemData.VorHtml))
          {
            var web1 = new WebViewRender();
            // Links in the preview HTML are made clickable only when App.KioskGnr is positive.
            if (App.KioskGnr > 0)
            {
              web1.AllowLinkKlick = true;
              // Any URL starting with "http", https included, opens in a simple HTML view and
              // returns true. For other URLs the handler returns true, unless the URL is exactly
              // "about:blank". For example, "mailto:x" returns true and "about:blank" returns
              // false.
              web1.OnNavigateTo += (object s, Uri u) =>
              {
                var url = u.ToString();
                if (url.StartsWith("http"))
                {
                  OnSwitchContent(this, new LoadContentEventArgs()
                  {
                    SourceItemData = new htmlLinkItem() { Url = url },
                    TargetFunktion = Gem2GoFunktion.ACO_HTML_SIMPLE,
                    Target = LoadContentEventArgs.SwitchTarget.GenericView
                  });
                  return true;
                }
                return (url != "about:blank");
              };
            }
            web1.HtmlBodyContent = itemData.VorHtml;
            addContainer(ContainerType.FullWidth, web1);
          }
          #endregion
          #region Adressmap

          // The map block and the map bar button are added as soon as at least one of the two
          // coordinates is a number.
          if (!double.IsNaN(itemData.Latitude) || !double.IsNaN(itemData.Longitude))
          {
            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
            addContainer(ContainerType.Content, ViewContainer.GetMap(new mapViewDataPin()
            {
              Latitude = itemData.Latitude,
              Longitude = itemData.Longitude,
              PinTitle = itemData.Title,
              PinFoto = itemData.foto,
              PinIcon = itemData.MapIcon,
              PinIconDesc = itemData.MapIconDesc,
            }, connection.Gnr, this));
            OnBarButtons(MainPage.BarButtons.ButtonMap, true);
          }
          #endregion
        });
      }
    }
  }
}
