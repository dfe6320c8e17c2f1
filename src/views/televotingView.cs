/*
 * Shows televoting polls and lets the user vote. The list view converts fetched entries into rows.
 * The detail view fetches one poll, tagged with a device id and a tick value, and builds the page
 * on the main thread. When voting is allowed, it builds one tappable row per answer and a vote
 * button. An optional show-result button is added as well. Both buttons call setTelevoting, set
 * _loaderData.PageReload and reload the page. On that reload, the voting form is left out and
 * either a success text or the result grid appears. The selection state lives in the Tag of each
 * row's icon label, and the vote handler reads it back by row index.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;

namespace Gem2Go.views
{
    public class televotingDetailView : MasterDetailView
    {
		/// <summary>
		/// Polls whose votingtyp equals this value allow several answers and use square check
		/// icons; any other type uses circle icons and allows one answer.
		/// </summary>
		const int VotingTypeMultiple = 160;

		/// <summary>
		/// Busy indicator supplied by the constructor; the button handlers switch it on before
		/// calling the server.
		/// </summary>
		busyIndicatorView busyLoader;
		gem2go.data.sql.televotingItem itemData{ get; set;}
		/// <summary>
		/// Holds one Grid per entry in itemData.Werte, in the same order, so a child's index
		/// matches the answer's index.
		/// </summary>
		StackLayout slValues;
		/// <summary>
		/// Set on each tap to the index of the tapped row.
		/// </summary>
		int selectedIndex = -1;
		/// <summary>
		/// Set only by the show-result button; on the following reload it hides the success text.
		/// </summary>
		bool ButtonShowResultClicked = false;

		public televotingDetailView(busyIndicatorView biv) : base()
        {
			busyLoader = biv;
        }

		protected override void loadDetailData(gem2go.data.Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
		{
			// The ts parameter carries DateTime.Now.Ticks, which changes between requests.
			// deviceId uses AppUniqueDeviceId and falls back to AppDeviceId when it is null,
			// escaped for a query value.
			List<jsonTelevotingListItem> televotinglist = connection.getDataList<jsonTelevotingListItem>(
				data.Funktion.ToString(),
				new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
				new KeyValuePair<string, string>("ts", DateTime.Now.Ticks.ToString()),
				new KeyValuePair<string, string>("deviceId", Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId)),
				new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;

			if (televotinglist != null && televotinglist.Count > 0)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Button btn;
					bool bAddNewSection = false;
					bool bAddLine = false;

					itemData = new televotingItem();
					itemData.loadFromJson(connection.Gnr, false, televotinglist[0]);

					LoadStartElements(
						itemData.Image,
						itemData.Title,
						!string.IsNullOrEmpty(itemData.datum) ? itemData.datum : null,
						true,
						false
					);

					// First load shows itemData.text. A reload after voting shows textvotesuccess.
					// A reload after the show-result button gets null, so no text block is added.
					string text2show = _loaderData.PageReload ? (!ButtonShowResultClicked ? itemData.textvotesuccess : null) : itemData.text;

					if (!string.IsNullOrEmpty(text2show))
					{
						if (bAddLine)
						{
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());;
						}
						bAddLine = true;
						WebViewRender wvrTV = new WebViewRender()
						{
							HtmlBodyContent = text2show
						};
						addContainer(ContainerType.FullWidth, wvrTV);
					}

					// Security levels 2 and 3 need canvote to be true; any level below 2 or above
					// 3 lets the poll form through.
					if ((itemData.sicherheitsstufe < 2 || itemData.sicherheitsstufe > 3 || itemData.canvote) )
					{
						 // The form is built only on a first load of a poll that has not expired.
						 // bAddNewSection then stops the result grid below from being drawn under
						 // the form.
						 if (!itemData.abgelaufen && !_loaderData.PageReload)
						{
							bAddNewSection = true;
							if (bAddLine)
							{
                                addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
							}
							bAddLine = true;

							slValues = new StackLayout();
							addContainer(ContainerType.Content, slValues, true);

							// Each answer row is a 60-wide icon cell and a bold text cell. Its
							// icon label starts with Tag false, meaning unselected.
							foreach (televotingItemWert item in itemData.Werte)
							{
								Grid glItem = new Grid()
								{
									ColumnDefinitions = {
										new ColumnDefinition { Width = 60 },
										new ColumnDefinition()
									}
								};

								FontAwesomeIconTextLabel tlImage = new FontAwesomeIconTextLabel()
								{
									CustomFont = TextLabel.FontStyle.FontAwesomeRegular,
									CustomFontSize = 32,
									Text = (itemData.votingtyp == VotingTypeMultiple) ? FontAwesome.FASquare : FontAwesome.FACircle,
									TextColor = LayoutSettings.getLayoutColor(LayoutSettings.LayoutColor.IconColor),
									Tag = false
								};

								TextLabel tlText = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
								tlText.Text = item.Bezeichnung;
								tlText.VerticalOptions = LayoutOptions.Center;

								glItem.Children.Add(new AbsoluteLayout()
								{
									Children = {tlImage}
								}, 0, 0);
								glItem.Children.Add(tlText, 1, 0);

								slValues.Children.Add(glItem);

								TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
								glItem.GestureRecognizers.Add(tapRecognizer);
								tapRecognizer.Tapped += (sender, e) =>
								{
									// In single-choice mode, tapping sets Tag true only on the
									// tapped row and false on every other row. In multiple mode,
									// it flips just the tapped row.
									selectedIndex = slValues.Children.IndexOf((Grid)sender);
									if (itemData.votingtyp == VotingTypeMultiple)
									{
										// The icon is reached as Grid child 0, then AbsoluteLayout
										// child 0. This depends on the AbsoluteLayout being the
										// first child added to the row grid.
										FontAwesomeIconTextLabel tl = (FontAwesomeIconTextLabel)((AbsoluteLayout)((Grid)slValues.Children[selectedIndex]).Children[0]).Children[0];
										tl.Tag = !(bool)tl.Tag;
										tl.Text = ((bool)tl.Tag) ? FontAwesome.FACheckSquare : FontAwesome.FASquare;
									}
									else
									{
										foreach (Grid gItem in slValues.Children)
										{
											FontAwesomeIconTextLabel tl = (FontAwesomeIconTextLabel)((AbsoluteLayout)((Grid)gItem).Children[0]).Children[0];
											tl.Tag = (gItem == (Grid)sender);
											tl.Text = ((bool)tl.Tag) ? FontAwesome.FACheckCircle : FontAwesome.FACircle;
										}
									}
								}; 
							}

							btn = LayoutSettings.getLayoutButton();
							btn.Text = AppResourceTexts.lblTvVote;
							btn.Clicked += async (sender, e) =>
							{
								busyLoader.setLoading(true);
								List<int> lSelectedWertOnr = new List<int>();
								// Walks the rows by index, relying on slValues holding one row per
								// Werte entry in the same order, and collects onrAsInt of every
								// row whose Tag is true.
								for (int ii = 0;ii < itemData.Werte.Count; ii++)
								{
									if ((bool)((FontAwesomeIconTextLabel)((AbsoluteLayout)((Grid)slValues.Children[ii]).Children[0]).Children[0]).Tag)
									{
										lSelectedWertOnr.Add(itemData.Werte[ii].onrAsInt);
									}
								}
							
								try
								{
									await connection.setTelevoting(itemData.onrAsInt, lSelectedWertOnr);
									// PageReload set before reloading makes the next build show
									// textvotesuccess instead of the form.
									_loaderData.PageReload = true;
									LoadDetailData(connection, _loaderData, false);
								}
								catch (Exception exc)
								{
									// dlg: sorry Something went wrong
									App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotSaveTv,App.MessageBoxButtons.Ok);

									// Only the failure path clears the busy indicator here; on
									// success it stays on while the page reloads.
									busyLoader.setLoading(false);
								}
							}; 

							addContainer(ContainerType.Content, btn);

							if (itemData.showergebnis)
							{
								btn = LayoutSettings.getLayoutButton();
								btn.Text = AppResourceTexts.lblTvShowResult;
								btn.Clicked += async (sender, e) =>
								{
									busyLoader.setLoading(true);
									try
									{
										// Sends a null answer list. After the reload, PageReload
										// and ButtonShowResultClicked leave out both the form and
										// the text, so the result grid is shown.
										await connection.setTelevoting(itemData.onrAsInt, null);
										_loaderData.PageReload = true;
										ButtonShowResultClicked = true;
										LoadDetailData(connection, _loaderData, false);
									}
									catch (Exception exc)
									{
										App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.dlgErrCouldNotLoadData,App.MessageBoxButtons.Ok);
										busyLoader.setLoading(false);
									}
								}; 
								addContainer(ContainerType.Content, btn);
							}
						}
					}
					else if (!_loaderData.PageReload)
					{
						if (bAddLine)
						{
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						}
						bAddLine = true;
						WebViewRender wvrTV = new WebViewRender()
						{
							HtmlBodyContent = itemData.textalreadyvoted
						};
						addContainer(ContainerType.FullWidth, wvrTV);
					}

					// The result grid appears when results may be shown and no voting form was
					// added on this build. This covers reloads, expired polls and users who
					// already voted.
					if (itemData.showergebnis && !bAddNewSection)
					{
						if (bAddLine)
						{
                            addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						}
						bAddLine = true;

						TextLabel tl;
						int row = 0;
						// A double, so that Anzahl divided by the total gives a fraction rather
						// than integer division.
						double anzahl = 0;

						if (itemData.Werte != null)
						{
							foreach (televotingItemWert item in itemData.Werte)
							{
								anzahl +=  item.Anzahl;
							}
						}

						Grid grid = new Grid()
						{
							ColumnDefinitions = {
								new ColumnDefinition { Width = 60 },
								new ColumnDefinition()
							},
							RowSpacing = 2, ColumnSpacing = 2
						};

						addContainer(ContainerType.Content, grid, true);
						tl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
						tl.Text = AppResourceTexts.lblTvErgebnis;
						grid.Children.Add(tl, 0, row);
						Grid.SetColumnSpan(tl, 2);
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						row++;

						// With a total of 0, the per-answer rows are skipped, so no 0/0 share is
						// computed; only the heading and total rows remain.
						if (anzahl > 0)
						{
							foreach (televotingItemWert item in itemData.Werte)
							{
								// Each answer uses three rows: a 5-high spacer, its name spanning
								// both columns, then its percentage and a bar.
								grid.RowDefinitions.Add(new RowDefinition { Height = 5 });
								row++;
								tl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
								tl.Text = item.Bezeichnung;
								grid.Children.Add(tl, 0, row);
								Grid.SetColumnSpan(tl, 2);
								grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
								row++;
								tl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
								// For counts of 3 and 1, the total is 4, so the first answer shows
								// "75%" and the second "25%".
								tl.Text = string.Format("{0:0%}", item.Anzahl/anzahl);
								grid.Children.Add(tl, 0, row);

								AbsoluteLayout glb = new AbsoluteLayout();
								BoxView bv = new BoxView()
								{
									Color = item.getColor(item.Farbe)
								};
								// Width and height are proportional, so the bar fills the answer's
								// share of the second column, for example 0.75 of it for 3 of 4
								// votes.
								AbsoluteLayout.SetLayoutBounds(bv, new Rectangle(0,0,item.Anzahl/anzahl, 1));
								AbsoluteLayout.SetLayoutFlags(bv, AbsoluteLayoutFlags.HeightProportional | AbsoluteLayoutFlags.WidthProportional);
								glb.Children.Add(bv);

								grid.Children.Add(glb, 1, row);
								grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
								row++;
							}
						}

						// The total row is placed at the row index left after the answers, below
						// the last bar.
						tl = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
						tl.Text = String.Format(AppResourceTexts.lblTvTotal, anzahl);
						grid.Children.Add(tl, 0, row);
						Grid.SetColumnSpan(tl, 2);
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						row++;
					}
				});
			}
		}


    }

	public class televotingListView : MasterListView
	{
		public televotingListView() : base(true)
		{
		}
		protected override gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction()
		{
			return gem2go.data.Gem2GoHttpConnection.Gem2GoFunktion.TelevotingDetail;
		}

		/// <summary>
		/// Sends the tile's kachelgid and position. A null list adds nothing; otherwise each entry
		/// becomes a televotingItem row in Items on the main thread.
		/// </summary>
		protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data)
		{
			List<jsonTelevotingListItem> televotinglist = connection.getDataList<jsonTelevotingListItem>(
				data.Funktion.ToString(),
				new KeyValuePair<string, string>("kachelgid", data.KachelGuid.ToString()),
				new KeyValuePair<string, string>("position", data.KachelPosition.ToString())).Result;
			if (televotinglist != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					foreach (jsonTelevotingListItem item in televotinglist)
					{
						televotingItem lvitem = new televotingItem();
						lvitem.loadFromJson(connection.Gnr,true, item);
						Items.Add(lvitem);
					}
				});
			}
		}
	}
}
