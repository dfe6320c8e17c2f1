/*
 * Builds the detail page for one gremium item. loadDetailData runs the requests and turns the
 * first JSON record into a gremiumItem. It then queues main thread work that shows the header, the
 * HTML text and the person lists. Each person list goes through getPersonal, which adds a
 * separator line, an optional header label and a tappable list view. A tapped person goes through
 * DoSwitchContent, which asks for the generic view with the Person function. The member,
 * substitute and advisory member lists are fetched one after another on the calling thread, each
 * only when the loaded item's show flag for it is set.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Gem2Go.views
{
    public class gremiumDetailView : MasterDetailView
    {
        /// <summary>
        /// Set in loadDetailData before any main thread callback is queued; the callbacks read this
        /// property when they run.
        /// </summary>
        gremiumItem itemData { get; set; }

        #region "constructor"

        public gremiumDetailView()
			: base() {
		}
		#endregion

        #region switch content

        /// <summary>
        /// Only ItemTappedEventArgs lead to a switch; any other event args are ignored. The tapped
        /// item is cast to itemBase, so the cast throws InvalidCastException for rows of another
        /// type. The personItem lists built by getPersonal are the callers here. The current tile
        /// position from _loaderData is passed on with the request.
        /// </summary>
        protected virtual void DoSwitchContent(object sender, EventArgs e, Gem2GoHttpConnection.Gem2GoFunktion fnkt)
        {
            if (e is ItemTappedEventArgs)
            {
                OnSwitchContent(sender, new LoadContentEventArgs
                {
                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                    TargetFunktion = fnkt,
                    KachelPosition = _loaderData.KachelPosition,
                    SourceItemData = (gem2go.data.sql.itemBase)((ItemTappedEventArgs)e).Item
                });
            }
        }
        #endregion

        #region "create content"
       
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            // Result blocks the calling thread until the list arrives, so every UI change below is
            // posted with Device.BeginInvokeOnMainThread instead of being made here.
            var jItemList = connection.getDataList<jsonGremiumItem>(data.Funktion.ToString(),
                new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

            // A null or empty answer adds no content at all; when several records arrive, only the
            // first is used.
            if (jItemList != null && jItemList.Count > 0)
            {
                //Detaildaten
                itemData = new gremiumItem();
                itemData.loadFromJson(connection.Gnr, false, jItemList[0]);
                // Header, text and the leading persons are posted as one callback, before any
                // member list below is posted.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadStartElements(itemData.foto, itemData.Title, null, true, false);

                    if (!String.IsNullOrEmpty(itemData.text))
                    {
                        addContainer(ContainerType.FullWidth, new WebViewRender { HtmlBodyContent = itemData.text });
                    }

                    //Personal verwalten    
                    var personSqlList = new List<personItem>();
                    // Only the first entry of obmann, obmannStv and schriftfuehrer is taken, in
                    // that order, and a missing or empty role is skipped; for example, with no
                    // obmannStv the list holds two persons.
                    if (itemData.obmann != null && itemData.obmann.Count > 0)
                        personSqlList.Add(itemData.obmann[0]);

                    if (itemData.obmannStv != null && itemData.obmannStv.Count > 0)
                        personSqlList.Add(itemData.obmannStv[0]);

                    if (itemData.schriftfuehrer != null && itemData.schriftfuehrer.Count > 0)
                        personSqlList.Add(itemData.schriftfuehrer[0]);

                    // A null header makes getPersonal leave out the header label; with no person
                    // found, nothing is added.
                    if (personSqlList.Count > 0)
                        getPersonal(null, personSqlList);
                });

                //Mitglieder
                if (itemData.showMitglieder)
                {
                    // The member list is requested with F1008_GetVeranstaltungsTermine, the
                    // record's onrAsInt and its mitgliedertypid as typ. The substitute and
                    // advisory lists below use the same request with their own type ids, each
                    // blocking on Result in turn.
                    var jMitgliedList = connection.getDataList<jsonFuehrungsPersonListItem>(Gem2GoHttpConnection.Gem2GoFunktion.F1008_GetVeranstaltungsTermine.ToString(),
                    new KeyValuePair<string, string>("detailonr", jItemList[0].onrAsInt.ToString()),
                    new KeyValuePair<string, string>("typ", jItemList[0].mitgliedertypid.ToString()),
                    new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

                    var mitgliederSqlList = new List<personItem>();
                    // A null answer is treated as an empty list.
                    foreach (var mitglied in jMitgliedList ?? new List<jsonFuehrungsPersonListItem>())
                    {
                        // Each JSON entry becomes a fuehrungspersonItem and only its first Person
                        // is kept; entries without a Person are dropped, so 3 entries with one
                        // empty Person give 2 rows.
                        var sqlItem = new fuehrungspersonItem();
                        sqlItem.loadFromJson(connection.Gnr, true, mitglied);

                        if (sqlItem.Person != null && sqlItem.Person.Count > 0)
                            mitgliederSqlList.Add(sqlItem.Person[0]);
                    }
                    if (mitgliederSqlList != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // A null mitgliederbez falls back to the resource label; an empty
                            // string is kept, and getPersonal then shows no header.
                            getPersonal((itemData.mitgliederbez != null ? itemData.mitgliederbez : AppResourceTexts.lblMitglieder), mitgliederSqlList);
                        });
                    }
                }
                //Mitglieder Ersatz
                if (itemData.showMitgliederErsatz)
                {
                    // Same request as the member list, with ersatzmitgliedertypid as typ.
                    var jMitgliedErsatzList = connection.getDataList<jsonFuehrungsPersonListItem>(Gem2GoHttpConnection.Gem2GoFunktion.F1008_GetVeranstaltungsTermine.ToString(),
                    new KeyValuePair<string, string>("detailonr", jItemList[0].onrAsInt.ToString()),
                    new KeyValuePair<string, string>("typ", jItemList[0].ersatzmitgliedertypid.ToString()),
                    new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

                    var ersatzmitgliederSqlList = new List<personItem>();
                    // Entries are converted in the same way as the members: first Person only,
                    // empty ones dropped.
                    foreach (var mitglied in jMitgliedErsatzList ?? new List<jsonFuehrungsPersonListItem>())
                    {
                        var sqlItem = new fuehrungspersonItem();
                        sqlItem.loadFromJson(connection.Gnr, true, mitglied);

                        if (sqlItem.Person != null && sqlItem.Person.Count > 0)
                            ersatzmitgliederSqlList.Add(sqlItem.Person[0]);
                    }

                    if (ersatzmitgliederSqlList != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The header falls back to lblErsatzmitglieder only when
                            // mitgliederErsatzbez is null.
                            getPersonal((itemData.mitgliederErsatzbez != null ? itemData.mitgliederErsatzbez : AppResourceTexts.lblErsatzmitglieder), ersatzmitgliederSqlList);
                        });
                    }
                }
                //Mitglieder Beratung
                if (itemData.showMitgliederBeratung)
                {
                    // Same request as the member list, with beratendemitgliedertypid as typ.
                    var jMitgliedBeratenderList = connection.getDataList<jsonFuehrungsPersonListItem>(Gem2GoHttpConnection.Gem2GoFunktion.F1008_GetVeranstaltungsTermine.ToString(),
                    new KeyValuePair<string, string>("detailonr", jItemList[0].onrAsInt.ToString()),
                    new KeyValuePair<string, string>("typ", jItemList[0].beratendemitgliedertypid.ToString()),
                    new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

                    var beratendeMitgliederSqlList = new List<personItem>();
                    foreach (var mitglied in jMitgliedBeratenderList ?? new List<jsonFuehrungsPersonListItem>())
                    {
                        var sqlItem = new fuehrungspersonItem();
                        sqlItem.loadFromJson(connection.Gnr, true, mitglied);

                        if (sqlItem.Person != null && sqlItem.Person.Count > 0)
                            beratendeMitgliederSqlList.Add(sqlItem.Person[0]);
                    }

                    if (beratendeMitgliederSqlList != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The header falls back to lblBeratendeMitglieder only when
                            // beratendemitgliederbez is null.
                            getPersonal((itemData.beratendemitgliederbez != null ? itemData.beratendemitgliederbez : AppResourceTexts.lblBeratendeMitglieder), beratendeMitgliederSqlList);
                        });
                    }
                }

            }
        }


        /// <summary>
        /// Adds views, so it must run on the main thread; every call here sits inside a
        /// BeginInvokeOnMainThread callback. A null or empty list adds nothing, not even the
        /// separator, so empty groups leave no trace. Otherwise it adds a line, then the header if
        /// it is not empty, then the list, in that order.
        /// </summary>
        void getPersonal(String header, List<personItem> personlist)
        {
            if (personlist != null && personlist.Count > 0)
            {
                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                if (!String.IsNullOrEmpty(header))
                {
                    TextLabel labelblock = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                    labelblock.Text = header;
                    addContainer(ContainerType.Content, labelblock);
                }
                var lvPersons = new ListViewCustomSeparator();
                // After the switch is requested, the selection is cleared so the tapped row does
                // not stay highlighted.
                lvPersons.ItemTapped += (sender, e) =>
                {
                    DoSwitchContent(sender, e, Gem2GoHttpConnection.Gem2GoFunktion.Person);//Person
                    lvPersons.SelectedItem = null;
                };
                // Every row gets the list item height from the layout settings; the int cast drops
                // any fraction.
                lvPersons.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
                lvPersons.ItemTemplate = getPersonItemTemplateItem(true);
                lvPersons.ItemsSource = personlist;

                addContainer(ContainerType.ListOnDetail, lvPersons);
            }
        }
        #endregion
    }
}
