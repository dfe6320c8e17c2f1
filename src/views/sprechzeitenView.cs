/*
 * Shows sprechzeiten entries in two views. The list view converts each JSON entry fetched for a
 * tile into a row. The detail view fetches one entry by detailonr and onrgnr and builds the page
 * from it. Requests block on Result, and all layout work runs on the main thread. The page has up
 * to two sections, general times and a per-person block, each with an optional header label. A
 * shared bAddLine flag puts a separator line between sections.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class sprechzeitenDetailView : MasterDetailView
    {
		/// <summary>
		/// Entry the detail page shows; it is rebuilt from the first fetched element on every load.
		/// </summary>
		gem2go.data.sql.sprechzeitenItem itemData{ get; set;}
        public sprechzeitenDetailView() : base()
        {
        }

		protected override void loadDetailData(gem2go.data.Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
		{
			List<jsonsprechzeiten> sprechzeitenlist = connection.getDataList<jsonsprechzeiten>(
				data.Funktion.ToString(),
				new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
				new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

			// A null or empty result leaves the page as it was.
			if (sprechzeitenlist != null && sprechzeitenlist.Count > 0)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					bool bAddLine = false;

					itemData = new sprechzeitenItem();
					itemData.loadFromJson(connection.Gnr, false, sprechzeitenlist[0]);

					// Passes null as subtitle, because this entry type has no date line.
					LoadStartElements(
						itemData.Image,
						itemData.Title,null,
						true,
						false
					);

					// The zeiten section appears only when there is HTML for it; headerzeiten,
					// when set, is placed above it as a header label.
					if (!string.IsNullOrEmpty(itemData.zeiten))
					{
						if (bAddLine)
						{
							addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						}
						bAddLine = true;

						if (!string.IsNullOrEmpty(itemData.headerzeiten))
						{
							TextLabel labelText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
							labelText.Text = itemData.headerzeiten;
							addContainer(ContainerType.Content, labelText);
						}

						WebViewRender wvrZeiten = new WebViewRender()
						{
							HtmlBodyContent = itemData.zeiten
						};
						addContainer(ContainerType.FullWidth, wvrZeiten);
					}

					// For example, with zeiten set and two persons, the page shows the zeiten
					// section, a separator, the optional sprechtageheader, the first person,
					// another separator, then the second person.
					if (itemData.personen != null && itemData.personen.Count > 0)
					{
						if (bAddLine)
						{
							addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						}
						bAddLine = true;

						if (!string.IsNullOrEmpty(itemData.sprechtageheader))
						{
							TextLabel labelText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
							labelText.Text = itemData.sprechtageheader;
							addContainer(ContainerType.Content, labelText);
						}

						foreach (Personal person in itemData.personen)
						{
							// This compares references, so every person after the first object in
							// the list gets a separator line above it.
							if (person != itemData.personen[0])
							{
								addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
							}

							// Only name and telephone fill the contact block; a null result adds
							// no container, but the person's own HTML times are still shown.
							StackLayout slView = addContactBlock(null, new ContactBlockData(){ Nachname = person.name, Telefon1 = person.tel});
							if (slView != null)
							{
								addContainer(ContainerType.Content, slView, true);
							}

							if (!string.IsNullOrEmpty(person.zeiten))
							{
								WebViewRender wvrZeiten = new WebViewRender()
								{
									HtmlBodyContent = person.zeiten
								};
								addContainer(ContainerType.FullWidth, wvrZeiten);
							}
						}
					}
				});
			}
		}
    }

	public class sprechzeitenListView : MasterListView
	{
		public sprechzeitenListView() : base(true)
		{
		}
		protected override gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
		{
			return gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.fDetailSprechzeit;
		}

		/// <summary>
		/// A null list adds nothing. Each JSON entry is loaded through loadFromJson with true and
		/// appended to Items on the main thread.
		/// </summary>
		protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
		{
			List<jsonsprechzeiten> sprechzeitenlist = connection.getDataList<jsonsprechzeiten>(
				data.Funktion.ToString(),
				new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
				new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
			if (sprechzeitenlist != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					foreach (jsonsprechzeiten item in sprechzeitenlist)
					{
						gelbeseiteItem lvitem = new gelbeseiteItem();
						lvitem.loadFromJson(connection.Gnr,true, item);
						Items.Add(lvitem);
					}
				});
			}
		}
	}
}
