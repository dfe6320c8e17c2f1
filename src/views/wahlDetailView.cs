/*
 * Builds the detail page for one election record. loadDetailData fetches the record by its detail
 * numbers and turns the first returned entry into a wahlItem. On the main thread it then appends
 * sections in a fixed order: title, action grid, optional HTML text, a turnout table, an optional
 * results table and an optional Sprengel list. Each table pairs a fixed left grid with a
 * horizontally scrolling right grid whose rows line up with it. A value of int.MinValue, or a date
 * equal to DateTime.MinValue or MaxValue, counts as missing and prints as a dash or as blank text.
 * Tapping a Sprengel row goes through DoSwitchContent to OnSwitchContent with the
 * ACO_SPRENGELDETAIL function.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Gem2Go.views.MasterDetailView;
using static gem2go.data.Gem2GoHttpConnection;

namespace Gem2Go.views
{
	public class wahlDetailView : MasterDetailView
	{
		/// <summary>
		/// Replaced on every loadDetailData run that returns data; the Ergebnis and Sprengel
		/// sections read their lists from it.
		/// </summary>
		private wahlItem itemData { get; set; }

		public wahlDetailView() : base() {}

		/// <summary>
		/// Does nothing unless e is ItemTappedEventArgs. The tapped item is cast to itemBase, so a
		/// bound item of another type throws InvalidCastException here. The request targets the
		/// generic view with the given function and passes the tapped item as its source.
		/// </summary>
		protected virtual void DoSwitchContent(object sender, EventArgs e, Gem2GoFunktion fnkt)
		{
			if (e is ItemTappedEventArgs)
			{
				OnSwitchContent(sender, new LoadContentEventArgs()
				{
					Target = LoadContentEventArgs.SwitchTarget.GenericView,
					TargetFunktion = fnkt,
					SourceItemData = (itemBase)((ItemTappedEventArgs)e).Item
				});
			}
		}

		/// <summary>
		/// The request uses data.Funktion as its name and DetailOnr and DetailOnrGnr as the
		/// detailonr and onrgnr parameters. When the result is null or empty, nothing is added to
		/// the page.
		/// </summary>
		protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
		{
			// .Result blocks the calling thread until the HTTP task finishes, so this method must
			// not run on the UI thread, or that thread stalls for the whole request.
			List<jsonWahlListItem> wahllist = connection.getDataList<jsonWahlListItem>(data.Funktion.ToString(),
					new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
					new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())).Result;
			if (wahllist != null && wahllist.Count > 0)
			{
				// All view creation and addContainer calls are posted to the main thread, because
				// Xamarin.Forms views may only be touched there. Sections appear in the order they
				// are added below.
				Device.BeginInvokeOnMainThread(() =>
				{
					// Set only by the Text and Sprengel sections. A divider line therefore comes
					// before the Sprengel list only when the HTML text was shown; the turnout and
					// results tables never set it.
					bool bSeparator = false;

					this.itemData = new wahlItem();
					// Only the first record of the returned list is used; any further entries are
					// ignored.
					this.itemData.loadFromJson(connection.Gnr, false, wahllist[0]);

					// The header gets a coloured background only when hasActionBarItems reports
					// none.
					LoadStartElements(
						null, headerTitle: this.itemData.Title,
						coloredBackground: !hasActionBarItems()
					);

					addActionsGrid();

					//------------------ Text 
					if (!String.IsNullOrEmpty(this.itemData.Text))
					{
						if (bSeparator)
						{ addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); }
						bSeparator = true;

						// Text is handed over as HTML body content rather than plain label text.
						WebViewRender wvDetail = new WebViewRender();
						wvDetail.HtmlBodyContent = this.itemData.Text;

						addContainer(ContainerType.FullWidth, wvDetail);
					}

					//------------------ Wahlbeteiligung 
					TextLabel lblBeteiligung = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
					lblBeteiligung.Text = "Wahlbeteiligung";
					addContainer(ContainerType.Content, lblBeteiligung);

					// The turnout table is split into two parts. The date column sits in the
					// Auto-width left cell of gMain, and the remaining figures sit in this
					// horizontal ScrollView in the Star cell, so the date stays visible while the
					// figures scroll sideways.
					ScrollView sBeteiligungView = new ScrollView()
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = ScrollOrientation.Horizontal
					};
					Grid gMain = new Grid()
					{
						ColumnDefinitions = new ColumnDefinitionCollection(){
							new ColumnDefinition() { Width = GridLength.Auto  },
							new ColumnDefinition() { Width = GridLength.Star  }
						},
						ColumnSpacing = 0
					};

					// Wraps slWahlBeteiligung, which holds the date grid for the fixed left cell.
					StackLayout slScrollBeteiligung = new StackLayout()
					{
						Padding = new Thickness(0, 0, 0, 0),
						HorizontalOptions = LayoutOptions.FillAndExpand
					};



					// Holds beteiligungGrid and becomes the ScrollView content later, in the
					// deferred step.
					StackLayout slDataBeteiligung = new StackLayout()
					{
						Padding = new Thickness(0, 0, 0, 0),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal
					};

					StackLayout slWahlBeteiligung = new StackLayout()
					{
						BackgroundColor = Color.White,
						HorizontalOptions = LayoutOptions.EndAndExpand,
						Padding = new Thickness(0, 0, 0, 0),
					};

					StackLayout slDaten = new StackLayout()
					{
						BackgroundColor = Color.White,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						Padding = new Thickness(0, 0, 0, 0),
					};




					// A black background showing through 1-unit spacing and padding draws the cell
					// borders. The same trick is used for every table grid below.
					Grid MainGridBeteiligung = new Grid()
					{
						ColumnDefinitions = new ColumnDefinitionCollection(){
							new ColumnDefinition() { Width = GridLength.Auto  }
						},
						Padding = new Thickness(1, 1, 1, 1),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						RowDefinitions = new RowDefinitionCollection(){
							new RowDefinition() { Height = GridLength.Auto  },
							new RowDefinition() { Height = GridLength.Auto  }
						},
						ColumnSpacing = 1,
						RowSpacing = 1,
						BackgroundColor = Color.Black
					};

					// Columns 0–5 are Berechtigt, Abgegeben, Gültig, Ungültig, Fremd Wahlkarten
					// and Wahlkarten. Row 0 holds headers, row 1 the current values and row 2,
					// when present, the Refwahl values.
					Grid beteiligungGrid = new Grid()
					{
						ColumnDefinitions = new ColumnDefinitionCollection(){
						new ColumnDefinition() { Width = GridLength.Auto  },
						new ColumnDefinition() { Width = GridLength.Auto  },
						new ColumnDefinition() { Width = GridLength.Auto  },
						new ColumnDefinition() { Width = GridLength.Auto  },
						new ColumnDefinition() { Width = GridLength.Auto  },
						new ColumnDefinition() { Width = GridLength.Auto  }
					},
						Padding = new Thickness(1, 1, 1, 1),
						RowDefinitions = new RowDefinitionCollection(){
						new RowDefinition() { Height = GridLength.Auto  },
						new RowDefinition() { Height = GridLength.Auto  }
					},
						ColumnSpacing = 1,
						RowSpacing = 1,
						BackgroundColor = Color.Black
					};

					// Adds the third row to both grids together, so the date cell and the figure
					// row of the Refwahl stay on the same line.
					if (this.itemData.Refwahl != null && this.itemData.Refwahl.Count > 0)
					{
						beteiligungGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
						MainGridBeteiligung.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
					}


					var Datum = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
					Datum.Text = " Datum ";
					MainGridBeteiligung.Children.Add(Datum, 0, 0);

					var Berechtigt = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
					Berechtigt.Text = " Berechtigt ";
					beteiligungGrid.Children.Add(Berechtigt, 0, 0);

					var Abgegeben = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
					Abgegeben.Text = " Abgegeben ";
					beteiligungGrid.Children.Add(Abgegeben, 1, 0);

					var Gueltig = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
					Gueltig.Text = " Gültig ";
					beteiligungGrid.Children.Add(Gueltig, 2, 0);

					var Ungueltig = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
					Ungueltig.Text = " Ungültig ";
					beteiligungGrid.Children.Add(Ungueltig, 3, 0);

					// Column 4 keeps its Auto definition even when this is false. It simply has no
					// child, so Wahlkarten stays at index 5 either way.
					if (this.itemData.ShowFremdWahlkarten)
					{
						var FremdWahlkarten = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
						FremdWahlkarten.Text = " Fremd Wahlkarten ";
						beteiligungGrid.Children.Add(FremdWahlkarten, 4, 0);
					}

					var Wahlkarten = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
					Wahlkarten.Text = " Wahlkarten ";
					beteiligungGrid.Children.Add(Wahlkarten, 5, 0);



					var DatumValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
					// Min and max dates stand for an unset date and are shown as an empty cell.
					if (this.itemData.Datum != DateTime.MinValue && this.itemData.Datum != DateTime.MaxValue)
					{
						DatumValue.Text = " " + this.itemData.Datum.ToString("dd.MM.yyyy") + " ";
					}
					else
					{
						DatumValue.Text = "";
					}
					MainGridBeteiligung.Children.Add(DatumValue, 0, 1);

					var BerechtigtValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
					// Unlike the other value cells, this one has no padding spaces around the
					// number.
					BerechtigtValue.Text = this.itemData.Berechtigt != int.MinValue ? this.itemData.Berechtigt.ToString() : "-";
					beteiligungGrid.Children.Add(BerechtigtValue, 0, 1);

					var AbgegebenValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
					String sProz = "-";
					if (this.itemData.Abgegeben != int.MinValue)
					{
						try
						{
							// Turnout share as a percentage in fixed-point format with two
							// decimals by default. Example: Abgegeben 800, Berechtigt 1000 gives
							// 800 / 1000 * 100 = 80 → "80.00%", with the decimal mark set by the
							// current culture. On an exception the text falls back to "-".
							sProz = String.Format("{0:f}", (Convert.ToDouble(this.itemData.Abgegeben) / Convert.ToDouble(this.itemData.Berechtigt) * 100.0)) + "%";
						}
						catch
						{
							sProz = "-";
						}
					}
					// Shows the count with its percentage, for example " 800 (80.00%) ". A missing
					// count shows " - (-) ".
					AbgegebenValue.Text = this.itemData.Abgegeben != int.MinValue ?
					" " + this.itemData.Abgegeben.ToString() + " (" + sProz + ") " : " - (-) ";
					beteiligungGrid.Children.Add(AbgegebenValue, 1, 1);

					var GueltigValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
					GueltigValue.Text = this.itemData.Gueltig != int.MinValue ? " " + this.itemData.Gueltig.ToString() + " " : " - ";
					beteiligungGrid.Children.Add(GueltigValue, 2, 1);

					var UngueltigValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
					UngueltigValue.Text = this.itemData.Ungueltig != int.MinValue ? " " + this.itemData.Ungueltig.ToString() + " " : " - ";
					beteiligungGrid.Children.Add(UngueltigValue, 3, 1);

					if (this.itemData.ShowFremdWahlkarten)
					{
						var FremdWahlkartenValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
						FremdWahlkartenValue.Text = this.itemData.FremdWahlkarten != int.MinValue ? " " + this.itemData.FremdWahlkarten.ToString() + " " : " - ";
						beteiligungGrid.Children.Add(FremdWahlkartenValue, 4, 1);
					}

					var WahlkartenValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
					WahlkartenValue.Text = this.itemData.Wahlkarten != int.MinValue ? " " + this.itemData.Wahlkarten.ToString() + " " : " - ";
					beteiligungGrid.Children.Add(WahlkartenValue, 5, 1);

					// Created even without a Refwahl, because the results header later copies its
					// Text into the Refwahl date column. That copy only happens when a Refwahl
					// exists, and in that case the text has been set here.
					var DatumValueRef = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
					if (this.itemData.Refwahl != null && this.itemData.Refwahl.Count > 0)
					{
						// Only the first Refwahl entry is shown.
						wahlItem refItem = this.itemData.Refwahl[0];
						if (refItem.Datum != DateTime.MinValue && refItem.Datum != DateTime.MaxValue)
						{
							DatumValueRef.Text = " " + refItem.Datum.ToString("dd.MM.yyyy") + " ";
						}
						else
						{
							DatumValueRef.Text = "";
						}
						MainGridBeteiligung.Children.Add(DatumValueRef, 0, 2);

						var BerechtigtValueRef = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
						BerechtigtValueRef.Text = refItem.Berechtigt != int.MinValue ? " " + refItem.Berechtigt.ToString() + " " : " - ";
						beteiligungGrid.Children.Add(BerechtigtValueRef, 0, 2);

						var AbgegebenValueRef = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
						String sPrRef = "-";
						if (refItem.Abgegeben != int.MinValue)
						{
							try
							{
								sPrRef = String.Format("{0:f}", (Convert.ToDouble(refItem.Abgegeben) / Convert.ToDouble(refItem.Berechtigt) * 100.0)) + "%";
							}
							catch
							{
								sPrRef = "-";
							}
						}
						AbgegebenValueRef.Text = refItem.Abgegeben != int.MinValue ?
						" " + refItem.Abgegeben.ToString() + " (" + sPrRef + ") " : " - (-) ";
						beteiligungGrid.Children.Add(AbgegebenValueRef, 1, 2);

						var GueltigValueRef = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
						GueltigValueRef.Text = refItem.Gueltig != int.MinValue ? " " + refItem.Gueltig.ToString() + " " : " - ";
						beteiligungGrid.Children.Add(GueltigValueRef, 2, 2);

						var UngueltigValueRef = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
						UngueltigValueRef.Text = refItem.Ungueltig != int.MinValue ? " " + refItem.Ungueltig.ToString() + " " : " - ";
						beteiligungGrid.Children.Add(UngueltigValueRef, 3, 2);

						// The column choice uses the current item's ShowFremdWahlkarten flag, not
						// the Refwahl's, so the Refwahl row fills exactly the columns the header
						// row has.
						if (this.itemData.ShowFremdWahlkarten)
						{
							var FremdWahlkartenValueRef = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
							FremdWahlkartenValueRef.Text = refItem.FremdWahlkarten != int.MinValue ? " " + refItem.FremdWahlkarten.ToString() + " " : " - ";
							beteiligungGrid.Children.Add(FremdWahlkartenValueRef, 4, 2);
						}

						var WahlkartenValueRef = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
						WahlkartenValueRef.Text = refItem.Wahlkarten != int.MinValue ? " " + refItem.Wahlkarten.ToString() + " " : " - ";
						beteiligungGrid.Children.Add(WahlkartenValueRef, 5, 2);
					}


					// Puts the date grid into the fixed left cell and the still-empty ScrollView
					// into the right cell. The ScrollView gets its content only in the deferred
					// step below.
					slWahlBeteiligung.Children.Add(MainGridBeteiligung);

					slScrollBeteiligung.Children.Add(slWahlBeteiligung);

					slDataBeteiligung.Children.Add(beteiligungGrid);

					gMain.Children.Add(slScrollBeteiligung, 0, 0);
					gMain.Children.Add(sBeteiligungView, 1, 0);

					addContainer(ContainerType.Content, gMain);
					// Task.Run posts the content assignment back to the main thread. It therefore
					// runs after the current main-thread callback has finished and gMain is
					// already on the page.
					Task.Run(() =>
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							sBeteiligungView.Content = slDataBeteiligung;
						});
					});


					//------------------ Ergebnisse 

					if (this.itemData.Ergebniss != null && this.itemData.Ergebniss.Count > 0)
					{

						// Reached only when the Ergebniss list is non-empty; otherwise the whole
						// results table is left out.
						TextLabel lblErgebnis = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
						lblErgebnis.Text = "Ergebnis";
						addContainer(ContainerType.Content, lblErgebnis);

						ScrollView sWahlErgView = new ScrollView()
						{
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Orientation = ScrollOrientation.Horizontal
						};
						// Same split as the turnout table. wahlGrid with the party names stays
						// fixed on the left, and MainGrid2 with the numbers scrolls on the right.
						Grid gMain2 = new Grid()
						{
							ColumnDefinitions = new ColumnDefinitionCollection(){
							new ColumnDefinition() { Width = GridLength.Auto  },
							new ColumnDefinition() { Width = GridLength.Star  }
						},
							ColumnSpacing = 0
						};

						StackLayout slScrollWahlErg = new StackLayout()
						{
							Padding = new Thickness(0, 0, 0, 0),
							HorizontalOptions = LayoutOptions.EndAndExpand
						};



						StackLayout slWahlErg = new StackLayout()
						{
							Padding = new Thickness(0, 0, 0, 0),
							HorizontalOptions = LayoutOptions.StartAndExpand,
							Orientation = StackOrientation.Horizontal
						};



						Grid MainGrid2 = new Grid()
						{
							ColumnDefinitions = new ColumnDefinitionCollection(),
							Padding = new Thickness(1, 1, 1, 1),
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							RowDefinitions = new RowDefinitionCollection(){
							new RowDefinition() { Height = GridLength.Auto  },
							new RowDefinition() { Height = GridLength.Auto  }
						},
							ColumnSpacing = 1,
							RowSpacing = 1,
							BackgroundColor = Color.Black
						};

						Grid wahlGrid = new Grid()
						{
							ColumnDefinitions = new ColumnDefinitionCollection(){
							new ColumnDefinition() { Width = GridLength.Auto  }
						},
							Padding = new Thickness(1, 1, 1, 1),
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							RowDefinitions = new RowDefinitionCollection(){
							new RowDefinition() { Height = GridLength.Auto  },
							new RowDefinition() { Height = GridLength.Auto  }
						},
							ColumnSpacing = 1,
							RowSpacing = 1,
							BackgroundColor = Color.Black
						};


						bool bRef = false;
						// A mandate column appears only when at least one result has a Mandate of
						// 1 or more. Zero or missing values in every row hide the column.
						bool bMandate = (from a in this.itemData.Ergebniss where a.Mandate >= 1 select a).Any();
						// Decides the Refwahl mandate column in the same way; it is only used when
						// a Refwahl exists.
						bool bRefMandate = (from a in this.itemData.Ergebniss where a.RefMandate >= 1 select a).Any();


						// With a Refwahl there are three base columns (Stimmen, Refwahl Stimmen,
						// +/-) plus one for each mandate flag; without one there is a single
						// Stimmen column plus the optional Mandate column. Example: bMandate true,
						// bRefMandate false and a Refwahl present gives 4 columns.
						if (this.itemData.Refwahl != null && this.itemData.Refwahl.Count > 0)
						{
							MainGrid2.ColumnDefinitions = new ColumnDefinitionCollection(){
							new ColumnDefinition() { Width = GridLength.Auto  },
							new ColumnDefinition() { Width = GridLength.Auto  },
							new ColumnDefinition() { Width = GridLength.Auto  }
						};
							if (bMandate)
							{
								MainGrid2.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
							}
							if (bRefMandate)
							{
								MainGrid2.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
							}
							bRef = true;
						}
						else
						{
							MainGrid2.ColumnDefinitions = new ColumnDefinitionCollection(){
							new ColumnDefinition() { Width = GridLength.Auto  }
						};
							if (bMandate)
							{
								MainGrid2.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
							}
						}


						// Adds one row per result to both grids, after the two header rows, so
						// party names and figures line up row by row.
						foreach (wahlErgebnissItem itmExErg in this.itemData.Ergebniss)
						{
							wahlGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
							MainGrid2.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
						}


						// Row 0 is left blank and row 1 says Partei, matching the two header rows
						// of MainGrid2 so that result rows start at index 2 in both grids.
						var Partei = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
						Partei.Text = " ";
						wahlGrid.Children.Add(Partei, 0, 0);

						var ParteiValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
						ParteiValue.Text = " Partei ";
						wahlGrid.Children.Add(ParteiValue, 0, 1);

						var DatumHeader = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
						// Copies the current election's date from the turnout section. This
						// section therefore has to be built after that one.
						DatumHeader.Text = DatumValue.Text;
						MainGrid2.Children.Add(DatumHeader, 0, 0);



						// Column cursor. It moves through Stimmen, Mandate, Refwahl Stimmen,
						// Refwahl Mandate and +/- in that order, skipping any column whose flag is
						// off.
						int iCst = 0;
						var Stimmen = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
						Stimmen.Text = " Stimmen ";
						MainGrid2.Children.Add(Stimmen, iCst, 1);


						if (bMandate)
						{
							iCst++;
							var Mandate = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
							Mandate.Text = " ";
							MainGrid2.Children.Add(Mandate, iCst, 0);


							var MandateValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
							MandateValue.Text = " Mandate ";
							MainGrid2.Children.Add(MandateValue, iCst, 1);

						}

						// Moves past the Stimmen (and Mandate) columns to where the Refwahl
						// columns begin.
						iCst++;

						if (bRef)
						{
							var StimmenValueRef = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
							// The Refwahl date label from the turnout section heads the Refwahl
							// columns.
							StimmenValueRef.Text = DatumValueRef.Text;
							MainGrid2.Children.Add(StimmenValueRef, iCst, 0);

							var RefStimmen = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
							RefStimmen.Text = " Stimmen ";
							MainGrid2.Children.Add(RefStimmen, iCst, 1);


							if (bRefMandate)
							{
								iCst++;
								var RefMandate = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
								RefMandate.Text = " ";
								MainGrid2.Children.Add(RefMandate, iCst, 0);


								var RefMandateValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
								RefMandateValue.Text = " Mandate ";
								MainGrid2.Children.Add(RefMandateValue, iCst, 1);
							}

							iCst++;
							var RefDiff = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
							RefDiff.Text = " ";
							MainGrid2.Children.Add(RefDiff, iCst, 0);


							var RefDiffValue = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
							RefDiffValue.Text = " +/- ";
							MainGrid2.Children.Add(RefDiffValue, iCst, 1);
						}



						// Fills result i into row i + 2, below the two header rows. Example: the
						// first result goes to row 2, the third to row 4.
						for (int i = 0; i < this.itemData.Ergebniss.Count; i++)
						{
							var ParteiV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
							ParteiV.Text = " " + this.itemData.Ergebniss[i].Bezeichnung + " ";
							wahlGrid.Children.Add(ParteiV, 0, i + 2);

							// Reset for each row, and then moved by the same flags as the header,
							// so every value lands under its heading.
							iCst = 0;
							var StimmenV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
							StimmenV.Text = this.itemData.Ergebniss[i].Stimmen != int.MinValue ?
							" " + this.itemData.Ergebniss[i].Stimmen.ToString() + " (" + this.itemData.Ergebniss[i].sProzent + ") " : " - (-) ";
							MainGrid2.Children.Add(StimmenV, iCst, i + 2);

							if (bMandate)
							{
								iCst++;
								var MandateV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
								MandateV.Text = this.itemData.Ergebniss[i].Mandate != int.MinValue ? " " + this.itemData.Ergebniss[i].Mandate.ToString() + " " : " - ";
								MainGrid2.Children.Add(MandateV, iCst, i + 2);
							}

							iCst++;
							if (bRef)
							{
								var RefStimmenV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
								RefStimmenV.Text = this.itemData.Ergebniss[i].RefStimmen != int.MinValue ?
								" " + this.itemData.Ergebniss[i].RefStimmen.ToString() + " (" + this.itemData.Ergebniss[i].sRefProzent + ") " : " - (-) ";
								MainGrid2.Children.Add(RefStimmenV, iCst, i + 2);


								if (bRefMandate)
								{
									iCst++;
									var RefMandateV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
									RefMandateV.Text = this.itemData.Ergebniss[i].RefMandate != int.MinValue ? " " + this.itemData.Ergebniss[i].RefMandate.ToString() + " " : " - ";
									MainGrid2.Children.Add(RefMandateV, iCst, i + 2);
								}


								iCst++;
								var RefDiffV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
								// sDiffProzent is shown as given, with no check for missing
								// values.
								RefDiffV.Text = " " + this.itemData.Ergebniss[i].sDiffProzent + " ";
								MainGrid2.Children.Add(RefDiffV, iCst, i + 2);
							}


						}

						// Numbers go into the scrolling part and party names into the fixed left
						// cell.
						slWahlErg.Children.Add(MainGrid2);

						slScrollWahlErg.Children.Add(wahlGrid);

						gMain2.Children.Add(slScrollWahlErg, 0, 0);
						gMain2.Children.Add(sWahlErgView, 1, 0);

						addContainer(ContainerType.Content, gMain2);
						// Same deferred pattern as the turnout table: the ScrollView content is
						// set only after gMain2 has been added.
						Task.Run(() =>
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								sWahlErgView.Content = slWahlErg;
							});
						});
					}


					//------------------ Sprengel
					if (this.itemData.Sprengeln != null && this.itemData.Sprengeln.Count > 0)
					{
						// Adds a divider only when the Text section was shown before.
						if (bSeparator)
						{ addContainer(ContainerType.Line, LayoutSettings.getLayoutLine()); }
						bSeparator = true;

						TextLabel lblSprengel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
						lblSprengel.Text = "Wahlsprengel im Detail";
						addContainer(ContainerType.Content, lblSprengel);

						StackLayout listLayoutSprengel = new StackLayout()
						{
							VerticalOptions = LayoutOptions.FillAndExpand
						};

						ListViewCustomSeparator itemList = new ListViewCustomSeparator();
						// Clearing SelectedItem after each tap removes the highlight and lets the
						// same row raise ItemTapped again.
						itemList.ItemTapped +=
							(object sender, ItemTappedEventArgs e) =>
							{
								DoSwitchContent(sender, e, Gem2GoFunktion.ACO_SPRENGELDETAIL);
								itemList.SelectedItem = null;
							};
						// Android uses a fixed row height from the layout settings. Other
						// platforms size rows from their content, which matches the word-wrapped
						// labels in the item template.
						if (Device.RuntimePlatform == "Android")
						{
							itemList.RowHeight = (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.ListItem);
						}
						else
						{
							itemList.HasUnevenRows = true;
						}
						// The built-in separator is hidden because each cell draws its own 1-unit
						// line in the template.
						itemList.SeparatorColor = Color.Transparent;
						itemList.SeparatorVisibility = SeparatorVisibility.None;
						itemList.ItemTemplate = getListItemTemplate();
						// Every Sprengel item must expose Bezeichnung for the template binding,
						// and must be an itemBase for the cast in DoSwitchContent.
						itemList.ItemsSource = this.itemData.Sprengeln;

						listLayoutSprengel.Children.Add(itemList);

						addContainer(ContainerType.ListOnDetail, listLayoutSprengel);
					}
				});
			}
		}

		/// <summary>
		/// The factory runs for each cell the list creates, so each row gets its own Grid, label
		/// and line.
		/// </summary>
		protected DataTemplate getListItemTemplate()
		{
			return new DataTemplate(() =>
			{
				// The first column takes the remaining width by default; nothing is placed in the
				// second (Auto) column.
				Grid cellLayout = new Grid()
				{
					ColumnDefinitions = new ColumnDefinitionCollection(){
						new ColumnDefinition(),
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};

				TextLabel txtName = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListItem);
				txtName.VerticalOptions = LayoutOptions.CenterAndExpand;
				// On Android the name is cut to two lines with an ellipsis to fit the fixed row
				// height; elsewhere it wraps freely.
				if (Device.RuntimePlatform == "Android")
				{
					txtName.LineBreakMode = LineBreakMode.TailTruncation;
					txtName.Lines = 2;
				}
				else
				{
					txtName.LineBreakMode = LineBreakMode.WordWrap;
				}

				txtName.SetBinding(Label.TextProperty, "Bezeichnung");
				cellLayout.Children.Add(txtName, 0, 0);

				BoxView boxView = new BoxView()
				{
					HeightRequest = 1,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = Color.Black
				};
				// Putting the line in row 1 makes the Grid add that row implicitly, so the line is
				// drawn under the name and spans only the first column.
				cellLayout.Children.Add(boxView, 0, 1);

				return new ListBoxHelper.ViewCellListItem() { View = cellLayout };
			});
		}
	}
}
