/*
 * Shows the election results for one sprengelItem as a detail page. loadDetailData fetches a list
 * of jsonWahlListItem records through Gem2GoHttpConnection, loads the first one into a wahlItem,
 * and then builds the page from it on the main thread. The page has a header with the title,
 * optional HTML text, a turnout table and, when there are results, a table with one row per party.
 * Each table is split into a fixed left grid and a wider data grid inside a horizontal ScrollView;
 * the ScrollView content is assigned in a later main-thread dispatch. Values equal to
 * int.MinValue, DateTime.MinValue or DateTime.MaxValue count as missing and are shown as "-" or
 * blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using gem2go.data;
using gem2go.data.sql;

namespace Gem2Go.views
{
    /// <summary>
    /// Detail view built on MasterDetailView; it overrides loadDetailData and raises content
    /// switches through the inherited OnSwitchContent.
    /// </summary>
    public class sprengelDetailView : MasterDetailView
    {
        /// <summary>
        /// Holds the wahlItem built from the first record of the last fetch. It is replaced only
        /// inside the main-thread callback, so it is meaningful only after that callback has run.
        /// </summary>
        private wahlItem itemData { get; set; }

        /// <summary>
        /// No state is set up here; itemData stays null until a load has reached the main-thread
        /// callback.
        /// </summary>
        public sprengelDetailView()
            : base()
        {
        }

        /// <summary>
        /// Asks for a switch to the generic view with fnkt as TargetFunktion, and only for
        /// ItemTappedEventArgs; any other event args are ignored. The tapped Item is cast to
        /// itemBase and passed as the source item, so tapping an object of another type throws
        /// InvalidCastException.
        /// </summary>
        protected virtual void DoSwitchContent(Object sender, EventArgs e, Gem2GoHttpConnection.Gem2GoFunktion fnkt)
        {
            if (e is ItemTappedEventArgs)
            {
                OnSwitchContent(sender, new LoadContentEventArgs() { Target = LoadContentEventArgs.SwitchTarget.GenericView, TargetFunktion = fnkt, SourceItemData = (itemBase)(((ItemTappedEventArgs)e).Item) });
            }
        }

        /// <summary>
        /// Fetches and renders the detail data for a sprengelItem source; a null data or a source
        /// of another type leaves the page unchanged. The request uses data.Funktion as a string
        /// plus three parameters: DetailOnr, the WahlOnr of the sprengelItem and DetailOnrGnr.
        /// Reading Result blocks the calling thread until the list arrives, and a faulted task
        /// surfaces here as an AggregateException.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
        {
            if (null != data)
            {
                if (data.SourceItem is sprengelItem)
                {
                    List<gem2go.data.json.jsonWahlListItem> wahllist = connection.getDataList<gem2go.data.json.jsonWahlListItem>(data.Funktion.ToString(),
                                                                        new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
                                                                        new KeyValuePair<string, string>("wahlonr", ((sprengelItem)data.SourceItem).WahlOnr.ToString()),
                                                                        new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())
                                                                    ).Result;



                    // A null or empty list adds nothing. Otherwise only the first record is used,
                    // and all view building is queued to the main thread with
                    // BeginInvokeOnMainThread; this method does not wait for it.
                    if (null != wahllist && wahllist.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            bool bNoIconsLoaded = true;

                            itemData = new wahlItem();

                            // itemData is loaded from wahllist[0] together with the connection's
                            // Gnr, and every later step reads from itemData rather than from the
                            // JSON record.
                            itemData.loadFromJson(connection.Gnr, false, wahllist[0]);

                            // The header with the election title and the actions grid are set up
                            // before any of the addContainer calls below.
                            LoadStartElements(null, itemData.Title, null, !hasActionBarItems(), false);
                            addActionsGrid();

                            if (!string.IsNullOrEmpty(itemData.Text))
                            {
                                //add line
                                if (!bNoIconsLoaded)
                                    addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
                                bNoIconsLoaded = false;

                                // The election text is treated as an HTML body and shown in a
                                // WebViewRender that spans the full width.
                                WebViewRender detail = new WebViewRender();
                                detail.HtmlBodyContent = itemData.Text;
                                addContainer(ContainerType.FullWidth, detail);
                            }

                            #region wahlbeteiligung
                            // Turnout section: a header label, then a two-column grid. Its Auto
                            // column holds the date table and its Star column holds a horizontal
                            // ScrollView with the counts table, so the date column stays in place
                            // while the counts scroll sideways.
                            TextLabel lblWahlbeteiligung = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                            lblWahlbeteiligung.Text = "Wahlbeteiligung";
                            addContainer(ContainerType.Content, lblWahlbeteiligung);
                            ScrollView sBeteiligungView = new ScrollView();
                            sBeteiligungView.HorizontalOptions = LayoutOptions.FillAndExpand;
                            sBeteiligungView.Orientation = ScrollOrientation.Horizontal;
                            // Column 0 sizes to the date table and column 1 takes the remaining
                            // width for the ScrollView; a ColumnSpacing of 0 keeps the two tables
                            // flush.
                            Grid grdBeteiligung = new Grid()
                            {
                                ColumnDefinitions = {
                                                    new ColumnDefinition{Width = GridLength.Auto},
                                                    new ColumnDefinition{Width = GridLength.Star}
                                                },
                                ColumnSpacing = 0
                            };

                            // slBeteiligung and slWahlbet carry the date table into column 0.
                            // slDataBeteiligung carries the counts table and becomes the
                            // ScrollView content later.
                            StackLayout slBeteiligung = new StackLayout()
                            {
                                Padding = new Thickness(0, 0, 0, 0),
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };

                            StackLayout slDataBeteiligung = new StackLayout()
                            {
                                Padding = new Thickness(0, 0, 0, 0),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal
                            };

                            StackLayout slWahlbet = new StackLayout()
                            {
                                BackgroundColor = Color.White,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                Padding = new Thickness(0, 0, 0, 0)
                            };

                            StackLayout slStart = new StackLayout()
                            {
                                BackgroundColor = Color.White,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Padding = new Thickness(0, 0, 0, 0)
                            };

                            // Date table: one column, with rows for the header and the current
                            // election. The black background shows in the 1-unit padding and
                            // spacing around and between the cells.
                            Grid startBet = new Grid()
                            {
                                ColumnDefinitions = {
                                                    new ColumnDefinition{Width = GridLength.Auto}
                                                },
                                Padding = new Thickness(1, 1, 1, 1),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                RowDefinitions = {
                                                            new RowDefinition {Height = GridLength.Auto},
                                                            new RowDefinition {Height = GridLength.Auto}
                                },
                                ColumnSpacing = 1,
                                RowSpacing = 1,
                                BackgroundColor = Color.Black
                            };

                            // Counts table: six columns, in order Berechtigt, Abgegeben, Gültig,
                            // Ungültig, Fremd Wahlkarten and Wahlkarten. It starts with the same
                            // two rows as the date table, so row indices match across both tables.
                            Grid wahlBet = new Grid()
                            {
                                ColumnDefinitions = {
                                                    new ColumnDefinition{Width = GridLength.Auto},
                                                    new ColumnDefinition{Width = GridLength.Auto},
                                                    new ColumnDefinition{Width = GridLength.Auto},
                                                    new ColumnDefinition{Width = GridLength.Auto},
                                                    new ColumnDefinition{Width = GridLength.Auto},
                                                    new ColumnDefinition{Width = GridLength.Auto}
                                 },
                                Padding = new Thickness(1, 1, 1, 1),
                                RowDefinitions = {
                                                            new RowDefinition {Height = GridLength.Auto},
                                                            new RowDefinition {Height = GridLength.Auto}
                                },
                                ColumnSpacing = 1,
                                RowSpacing = 1,
                                BackgroundColor = Color.Black
                            };

                            // A reference election adds a third row to both tables at once; adding
                            // it to only one would leave the tables with different row counts.
                            if ((null != itemData.Refwahl) && (itemData.Refwahl.Count > 0))
                            {
                                wahlBet.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                startBet.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            }

                            // Row 0 holds the bold headers. Datum goes into the date table and the
                            // other headers into the counts table at fixed column indices.
                            TextLabel tDaBe = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                            tDaBe.Text = " Datum ";
                            startBet.Children.Add(tDaBe, 0, 0);

                            TextLabel tBeBe = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                            tBeBe.Text = " Berechtigt ";
                            wahlBet.Children.Add(tBeBe, 0, 0);

                            TextLabel tAbBe = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                            tAbBe.Text = " Abgegeben ";
                            wahlBet.Children.Add(tAbBe, 1, 0);

                            TextLabel tGuBe = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                            tGuBe.Text = " Gültig ";
                            wahlBet.Children.Add(tGuBe, 2, 0);

                            TextLabel tUnBe = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                            tUnBe.Text = " Ungültig ";
                            wahlBet.Children.Add(tUnBe, 3, 0);

                            // Column 4 is filled only when ShowFremdWahlkarten is set; otherwise
                            // it stays defined but empty, and Wahlkarten still goes to column 5.
                            if (itemData.ShowFremdWahlkarten)
                            {
                                TextLabel tFbBe = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                tFbBe.Text = " Fremd Wahlkarten ";
                                wahlBet.Children.Add(tFbBe, 4, 0);
                            }

                            TextLabel tWkBe = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                            tWkBe.Text = " Wahlkarten ";
                            wahlBet.Children.Add(tWkBe, 5, 0);

                            // Row 1 holds the current election. A date equal to DateTime.MinValue
                            // or DateTime.MaxValue counts as unset and gives an empty cell; any
                            // other date is shown as dd.MM.yyyy with a space on each side.
                            TextLabel tDaBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                            if ((DateTime.MinValue != itemData.Datum) && (DateTime.MaxValue != itemData.Datum))
                            {
                                tDaBeE.Text = " " + itemData.Datum.ToString("dd.MM.yyyy") + " ";
                            }
                            else
                            {
                                tDaBeE.Text = "";
                            }
                            startBet.Children.Add(tDaBeE, 0, 1);

                            // int.MinValue marks a missing count here and in every count cell
                            // below; such cells show "-" instead of a number.
                            TextLabel tBeBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                            tBeBeE.Text = (int.MinValue != itemData.Berechtigt) ? itemData.Berechtigt.ToString() : "-";
                            wahlBet.Children.Add(tBeBeE, 0, 1);

                            // Abgegeben is shown with its share of Berechtigt in percent,
                            // formatted with "{0:f}" using the current culture's decimal digits
                            // and separator. For example, 750 of 1000 gives " 750 (75.00%) " in an
                            // English culture or " 750 (75,00%) " in a German one. A missing
                            // Abgegeben gives " - (-) ", and any exception during the calculation
                            // falls back to "-" for the percent.
                            TextLabel tAbBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                            string baseString = "-";
                            if (int.MinValue != itemData.Abgegeben)
                            {
                                try
                                {
                                    baseString = string.Format("{0:f}", (Convert.ToDouble(itemData.Abgegeben) / Convert.ToDouble(itemData.Berechtigt)) * 100) + "%";
                                }
                                catch (Exception ec)
                                {
                                    baseString = "-";
                                }
                            }
                            tAbBeE.Text = (int.MinValue != itemData.Abgegeben) ? " " + itemData.Abgegeben.ToString() + " (" + baseString + ") " : " - (-) ";
                            wahlBet.Children.Add(tAbBeE, 1, 1);

                            // Gültig, Ungültig, Fremd Wahlkarten and Wahlkarten all follow the
                            // same pattern: the number padded with spaces, or " - " when it is
                            // missing.
                            TextLabel tGuBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                            tGuBeE.Text = (int.MinValue != itemData.Gueltig) ? " " + itemData.Gueltig.ToString() + " " : " - ";
                            wahlBet.Children.Add(tGuBeE, 2, 1);

                            TextLabel tUnBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                            tUnBeE.Text = (int.MinValue != itemData.Ungueltig) ? " " + itemData.Ungueltig.ToString() + " " : " - ";
                            wahlBet.Children.Add(tUnBeE, 3, 1);

                            if (itemData.ShowFremdWahlkarten)
                            {
                                TextLabel tFbBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                tFbBeE.Text = (int.MinValue != itemData.FremdWahlkarten) ? " " + itemData.FremdWahlkarten.ToString() + " " : " - ";
                                wahlBet.Children.Add(tFbBeE, 4, 1);
                            }

                            TextLabel tWkBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                            tWkBeE.Text = (int.MinValue != itemData.Wahlkarten) ? " " + itemData.Wahlkarten.ToString() + " " : " - ";
                            wahlBet.Children.Add(tWkBeE, 5, 1);

                            // tDaBeEV is created even without a reference election because its
                            // Text is read again for the results header. Without a reference it
                            // stays empty, but it is then never added to a grid or read.
                            TextLabel tDaBeEV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                            if ((null != itemData.Refwahl) && (itemData.Refwahl.Count > 0))
                            {
                                // Only the first reference election is shown, in row 2, with the
                                // same sentinel checks and percent calculation as row 1.
                                wahlItem vWahl = itemData.Refwahl[0];

                                if ((DateTime.MinValue != vWahl.Datum) && (DateTime.MaxValue != vWahl.Datum))
                                {
                                    tDaBeEV.Text = " " + vWahl.Datum.ToString("dd.MM.yyyy") + " ";
                                }
                                else
                                {
                                    tDaBeEV.Text = "";
                                }
                                startBet.Children.Add(tDaBeEV, 0, 2);

                                TextLabel tVaBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                tVaBeE.Text = (int.MinValue != vWahl.Berechtigt) ? " " + vWahl.Berechtigt.ToString() + " " : " - ";
                                wahlBet.Children.Add(tVaBeE, 0, 2);

                                TextLabel tVaAbBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                baseString = "-";
                                if (int.MinValue != vWahl.Abgegeben)
                                {
                                    try
                                    {
                                        baseString = string.Format("{0:f}", (Convert.ToDouble(vWahl.Abgegeben) / Convert.ToDouble(vWahl.Berechtigt)) * 100) + "%";
                                    }
                                    catch (Exception ec)
                                    {
                                        baseString = "-";
                                    }
                                }
                                tVaAbBeE.Text = (int.MinValue != vWahl.Abgegeben) ? " " + vWahl.Abgegeben.ToString() + " (" + baseString + ") " : " - (-) ";
                                wahlBet.Children.Add(tVaAbBeE, 1, 2);

                                TextLabel tVaGuBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                tVaGuBeE.Text = (int.MinValue != vWahl.Gueltig) ? " " + vWahl.Gueltig.ToString() + " " : " - ";
                                wahlBet.Children.Add(tVaGuBeE, 2, 2);

                                TextLabel tVaUnBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                tVaUnBeE.Text = (int.MinValue != vWahl.Ungueltig) ? " " + vWahl.Ungueltig.ToString() + " " : " - ";
                                wahlBet.Children.Add(tVaUnBeE, 3, 2);


                                // The Fremd Wahlkarten cell of the reference row follows the
                                // current election's ShowFremdWahlkarten flag, not a flag of
                                // vWahl.
                                if (itemData.ShowFremdWahlkarten)
                                {
                                    TextLabel tVaFbBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                    tVaFbBeE.Text = (int.MinValue != vWahl.FremdWahlkarten) ? " " + vWahl.FremdWahlkarten.ToString() + " " : " - ";
                                    wahlBet.Children.Add(tVaFbBeE, 4, 2);
                                }

                                TextLabel tVaWkBeE = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                tVaWkBeE.Text = (int.MinValue != vWahl.Wahlkarten) ? " " + vWahl.Wahlkarten.ToString() + " " : " - ";
                                wahlBet.Children.Add(tVaWkBeE, 5, 2);
                            }

                            // The date table goes into the fixed column right away. The counts
                            // table goes only into slDataBeteiligung, which is not yet attached to
                            // the ScrollView.
                            slWahlbet.Children.Add(startBet);
                            slBeteiligung.Children.Add(slWahlbet);
                            slDataBeteiligung.Children.Add(wahlBet);
                            grdBeteiligung.Children.Add(slBeteiligung, 0, 0);
                            grdBeteiligung.Children.Add(sBeteiligungView, 1, 0);
                            addContainer(ContainerType.Content, grdBeteiligung, true, false, null, null);

                            // The counts table is attached to the ScrollView by a main-thread
                            // dispatch queued from a thread-pool task. It therefore runs after the
                            // current main-thread callback has finished and after grdBeteiligung
                            // has been passed to addContainer, not during this build pass.
                            Task.Run(() =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    sBeteiligungView.Content = slDataBeteiligung;
                                });
                            });
                            #endregion

                            #region wahlergebniss
                            // The results section is added only when itemData.Ergebniss has
                            // entries. It uses the same split as the turnout section: party names
                            // stay fixed on the left and the vote columns scroll.
                            if ((null != itemData.Ergebniss) && (itemData.Ergebniss.Count > 0))
                            {
                                TextLabel lblWahlErgebniss = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailHeaderBlock);
                                lblWahlErgebniss.Text = "Ergebnis";
                                addContainer(ContainerType.Content, lblWahlErgebniss);

                                ScrollView sWahlErgView = new ScrollView();
                                sWahlErgView.HorizontalOptions = LayoutOptions.FillAndExpand;
                                sWahlErgView.Orientation = ScrollOrientation.Horizontal;
                                // Column 0 sizes to the party names and column 1 takes the rest of
                                // the width for the scrolling results.
                                Grid grdWahlErgebniss = new Grid()
                                {
                                    ColumnDefinitions = {
                                                    new ColumnDefinition{Width = GridLength.Auto},
                                                    new ColumnDefinition{Width = GridLength.Star}
                                                },
                                    ColumnSpacing = 0
                                };

                                StackLayout slWahlErgeb = new StackLayout()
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

                                // Party-name table: one column. Row 0 is blank, row 1 holds
                                // "Partei", and rows 2 onward hold one party each.
                                Grid startErg = new Grid()
                                {
                                    ColumnDefinitions = {
                                                    new ColumnDefinition{Width = GridLength.Auto}
                                                },
                                    Padding = new Thickness(1, 1, 1, 1),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    RowDefinitions = {
                                        new RowDefinition {Height = GridLength.Auto},
                                        new RowDefinition {Height = GridLength.Auto}
                                    },
                                    ColumnSpacing = 1,
                                    RowSpacing = 1,
                                    BackgroundColor = Color.Black
                                };

                                Grid wahlErg = new Grid()
                                {
                                    ColumnDefinitions = new ColumnDefinitionCollection { },
                                    Padding = new Thickness(1, 1, 1, 1),
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    RowDefinitions = {
                                        new RowDefinition {Height = GridLength.Auto},
                                        new RowDefinition {Height = GridLength.Auto}
                                    },
                                    ColumnSpacing = 1,
                                    RowSpacing = 1,
                                    BackgroundColor = Color.Black
                                };

                                // bMan and bRefMan add Mandate columns only when at least one
                                // party has a value above zero. A missing count of int.MinValue
                                // never passes that test, so an election without seat data shows
                                // no Mandate column.
                                bool bRef = false;
                                bool bMan = (itemData.Ergebniss.Any(a => a.Mandate > 0)) ? true : false;
                                bool bRefMan = (itemData.Ergebniss.Any(a => a.RefMandate > 0)) ? true : false;

                                // With a reference election the grid starts with three columns
                                // (current Stimmen, reference Stimmen and +/-) plus one column per
                                // set Mandate flag, so it has three to five columns. For example,
                                // with bMan true and bRefMan false the columns are Stimmen 0,
                                // Mandate 1, reference Stimmen 2 and +/- 3.
                                if ((null != itemData.Refwahl) && (itemData.Refwahl.Count > 0))
                                {
                                    wahlErg = new Grid()
                                    {
                                        ColumnDefinitions = {
                                                    new ColumnDefinition{Width = GridLength.Auto},
                                                    new ColumnDefinition{Width = GridLength.Auto},
                                                    new ColumnDefinition{Width = GridLength.Auto}
                                                },
                                        Padding = new Thickness(1, 1, 1, 1),
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        RowDefinitions = {
                                                    new RowDefinition {Height = GridLength.Auto},
                                                    new RowDefinition {Height = GridLength.Auto}
                                                },
                                        ColumnSpacing = 1,
                                        RowSpacing = 1,
                                        BackgroundColor = Color.Black
                                    };

                                    bRef = true;

                                    if (bMan)
                                    {
                                        wahlErg.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                                    }

                                    if (bRefMan)
                                    {
                                        wahlErg.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                                    }
                                }
                                else
                                {
                                    // Without a reference election only the current Stimmen column
                                    // and, when bMan is set, the Mandate column are defined.
                                    wahlErg = new Grid()
                                    {
                                        ColumnDefinitions = {
                                                    new ColumnDefinition{Width = GridLength.Auto}
                                                },
                                        Padding = new Thickness(1, 1, 1, 1),
                                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                                        RowDefinitions = {
                                                    new RowDefinition {Height = GridLength.Auto},
                                                    new RowDefinition {Height = GridLength.Auto}
                                                },
                                        ColumnSpacing = 1,
                                        RowSpacing = 1,
                                        BackgroundColor = Color.Black
                                    };

                                    if (bMan)
                                    {
                                        wahlErg.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                                    }
                                }

                                // One row per party is added to both grids on top of the two
                                // header rows. For n parties each grid then has n + 2 rows, and
                                // row i + 2 holds party i in both grids.
                                foreach (wahlErgebnissItem bWahl in itemData.Ergebniss)
                                {
                                    startErg.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                    wahlErg.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                }

                                TextLabel tWahDa = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                tWahDa.Text = " ";
                                startErg.Children.Add(tWahDa, 0, 0);

                                TextLabel tWahPa = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                tWahPa.Text = " Partei ";
                                startErg.Children.Add(tWahPa, 0, 1);

                                // Row 0 above the current Stimmen column repeats the current date
                                // text from the turnout table, so it is blank when that date was
                                // unset.
                                TextLabel tWahDaV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                tWahDaV.Text = tDaBeE.Text;
                                wahlErg.Children.Add(tWahDaV, 0, 0);

                                // iGrid is the running column index. The header pass and the data
                                // loop below advance it in the same order, so each value lands
                                // under its header; a new column must be added at the same point
                                // in both places.
                                int iGrid = 0;
                                TextLabel tWahSt = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                tWahSt.Text = " Stimmen ";
                                wahlErg.Children.Add(tWahSt, iGrid, 1);

                                if (bMan)
                                {
                                    iGrid++;
                                    TextLabel tWahManD = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                    tWahManD.Text = " ";
                                    wahlErg.Children.Add(tWahManD, iGrid, 0);

                                    TextLabel tWahMan = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                    tWahMan.Text = " Mandate ";
                                    wahlErg.Children.Add(tWahMan, iGrid, 1);
                                }

                                // This increment also runs without a reference election; the index
                                // is then never read again.
                                iGrid++;
                                if (bRef)
                                {
                                    // The reference date from the turnout table's reference row
                                    // heads the reference Stimmen column.
                                    TextLabel tWahDaVV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                    tWahDaVV.Text = tDaBeEV.Text;
                                    wahlErg.Children.Add(tWahDaVV, iGrid, 0);

                                    TextLabel tVWahSt = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                    tVWahSt.Text = " Stimmen ";
                                    wahlErg.Children.Add(tVWahSt, iGrid, 1);

                                    if (bRefMan)
                                    {
                                        iGrid++;
                                        TextLabel tWahRManD = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                        tWahRManD.Text = " ";
                                        wahlErg.Children.Add(tWahRManD, iGrid, 0);

                                        TextLabel tWahRMan = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                        tWahRMan.Text = " Mandate ";
                                        wahlErg.Children.Add(tWahRMan, iGrid, 1);
                                    }

                                    // The +/- header always takes the last column, after the
                                    // optional reference Mandate column.
                                    iGrid++;
                                    TextLabel tWahVD = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                    tWahVD.Text = " ";
                                    wahlErg.Children.Add(tWahVD, iGrid, 0);

                                    TextLabel tWahV = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTableBold);
                                    tWahV.Text = " +/- ";
                                    wahlErg.Children.Add(tWahV, iGrid, 1);
                                }

                                // Each party fills one row. Its name goes into the fixed grid,
                                // followed by Stimmen with sProzent and Mandate when bMan is set.
                                // With a reference election the row continues with RefStimmen with
                                // sRefProzent, RefMandate when bRefMan is set, and sDiffProzent.
                                // The percent strings are shown as they come from the item.
                                for (int i = 0; i < itemData.Ergebniss.Count; i++)
                                {
                                    TextLabel tWahP = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                    tWahP.Text = " " + itemData.Ergebniss[i].Bezeichnung + " ";
                                    startErg.Children.Add(tWahP, 0, i + 2);

                                    iGrid = 0;
                                    TextLabel tWahS = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                    // A missing Stimmen value shows " - (-) " and leaves sProzent
                                    // out entirely.
                                    tWahS.Text = (int.MinValue != itemData.Ergebniss[i].Stimmen) ? " " + itemData.Ergebniss[i].Stimmen.ToString() + " (" + itemData.Ergebniss[i].sProzent + ") " : " - (-) ";
                                    wahlErg.Children.Add(tWahS, iGrid, i + 2);

                                    if (bMan)
                                    {
                                        iGrid++;
                                        TextLabel tWahM = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                        // bMan is decided for the whole election, so a party with
                                        // a missing Mandate still gets a "-" cell whenever another
                                        // party has seats.
                                        tWahM.Text = (int.MinValue != itemData.Ergebniss[i].Mandate) ? " " + itemData.Ergebniss[i].Mandate.ToString() + " " : " - ";
                                        wahlErg.Children.Add(tWahM, iGrid, i + 2);
                                    }

                                    iGrid++;
                                    if (bRef)
                                    {
                                        TextLabel tVWahS = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                        tVWahS.Text = (int.MinValue != itemData.Ergebniss[i].RefStimmen) ? " " + itemData.Ergebniss[i].RefStimmen.ToString() + " (" + itemData.Ergebniss[i].sRefProzent + ") " : " - (-) ";
                                        wahlErg.Children.Add(tVWahS, iGrid, i + 2);

                                        if (bRefMan)
                                        {
                                            iGrid++;
                                            TextLabel tVWahM = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                            tVWahM.Text = (int.MinValue != itemData.Ergebniss[i].RefMandate) ? " " + itemData.Ergebniss[i].RefMandate.ToString() + " " : " - ";
                                            wahlErg.Children.Add(tVWahM, iGrid, i + 2);
                                        }

                                        iGrid++;
                                        TextLabel tWahSp = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTable);
                                        // sDiffProzent is printed as it is, with no missing-value
                                        // check.
                                        tWahSp.Text = " " + itemData.Ergebniss[i].sDiffProzent + " ";
                                        wahlErg.Children.Add(tWahSp, iGrid, i + 2);
                                    }
                                }

                                // The party names go into the fixed column right away; wahlErg
                                // goes only into slWahlErg, which is attached to the ScrollView
                                // later.
                                slWahlErgeb.Children.Add(startErg);
                                slWahlErg.Children.Add(wahlErg);

                                grdWahlErgebniss.Children.Add(slWahlErgeb, 0, 0);
                                grdWahlErgebniss.Children.Add(sWahlErgView, 1, 0);
                                addContainer(ContainerType.Content, grdWahlErgebniss, true, false, null, null);

                                // As with turnout, the results grid is passed to addContainer
                                // first, and its scrolling part is attached in a later main-thread
                                // dispatch after this callback has finished.
                                Task.Run(() =>
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        sWahlErgView.Content = slWahlErg;
                                    });
                                });
                            }
                            #endregion
                        });
                    }
                }
            }
        }
    }
}
