/*
 * Shows a quiz one question at a time and moves on only when the question on screen is answered
 * correctly. loadDetailData fetches the quiz and builds the header, an optional text, a continue
 * button and the slFragen container once. CreateFrage refills slFragen for each question and
 * rebuilds entries, allAnswers and checkboxes, which the button handler then reads to check the
 * answer. After the last question the handler clears App.solvingQuiz and opens the POI given by
 * the start parameter's RedirectOnr; the constructor sets that flag as soon as the view exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;
using gem2go.data;
using gem2go.data.sql;

using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace Gem2Go.views
{	
	public class quizDetailView : MasterDetailView
	{
        public quizDetailView()
        {
            App.solvingQuiz = true;
        }

        private WebViewRender wvrfrage;
        /// <summary>
        /// Position in itemData.Fragen of the question on screen; it starts at 0 and only grows
        /// when the button handler accepts an answer.
        /// </summary>
        public int index = 0;

        private StackLayout slFragen = new StackLayout();
        private List<string> answers = null;
        private List<string> allAnswers = null;
        /// <summary>
        /// Fill-in fields of the current question, one per @{...} gap, in the same order as
        /// allAnswers.
        /// </summary>
        private List<EntryRender> entries = null;
        /// <summary>
        /// Choice switches of the current question, one per answer item, each holding that item's
        /// Correct flag as its Value.
        /// </summary>
        private List<PushSwitch> checkboxes = null;
        /// <summary>
        /// Type of the question on screen, set by CreateFrage and read by the button handler to
        /// choose between the fill-in check and the choice check.
        /// </summary>
        private int typId = 0;

        protected override void loadDetailData(Gem2GoHttpConnection connection, DetailLoadingData data)
		{                                
			//load current item
			var startParam = (App.AppStartParameter)data.SourceItem;
			var instanceId = startParam.InstanceId;

			// Asks for the quiz by detail number and group number; Result is read right away, so
			// nothing is built before the reply is there.
			var qr = connection.getDataList<jsonQuiz>(data.Funktion.ToString(),
				new KeyValuePair<string, string>("detailonr", data.DetailOnr.ToString()),
				new KeyValuePair<string, string>("onrgnr", data.DetailOnrGnr.ToString())
			);

			var quiz = qr.Result;

			// A null reply or any count other than exactly one quiz leaves the view without
			// content.
			if (quiz != null && quiz.Count == 1)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					var itemData = new quizItem();
					itemData.loadFromJson(connection.Gnr, false, quiz[0]);

					// Still false when the quiz text is reached, so no separator is drawn above
					// that text; the line added after it is drawn in every case.
					bool appendLineSeparator = false;
					LoadStartElements(itemData.Foto, itemData.Title, null, !hasActionBarItems(), false);

					if (!String.IsNullOrEmpty(itemData.Text))
					{
						if (appendLineSeparator)
						{
							addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
						}
						appendLineSeparator = true;
						WebViewRender wvr = new WebViewRender();
						wvr.HtmlBodyContent = itemData.Text;
						addContainer(ContainerType.FullWidth, wvr);
					}
				
					addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());

					// With no questions nothing is shown here; entries and checkboxes stay null,
					// both checks in the handler are skipped, and the first tap finishes the quiz.
					if (itemData.Fragen.Count > index)//wenn frage vorhanden
					{
						CreateFrage(itemData.Fragen[index]);
					}

					Button btn = LayoutSettings.getLayoutButton();
					
                    btn.Text = AppResourceTexts.lblWeiter;

					// Checks the question on screen, then either shows the next one in slFragen
					// or, after the last, leaves the quiz; a wrong answer only shows an error
					// dialog and keeps index where it is.
					btn.Clicked += async delegate (object sender, EventArgs e)
					{

                        bool bPassed = true;

						// Fill-in type: each entry must equal the answer at the same position,
						// trimmed and case-insensitively. entries and allAnswers line up because both
						// come from the same @{...} markers.
						if (typId == 6952 && entries.Any())//eingabe text
						{
                            for (int i = 0; i < entries.Count; i++)
                            {
                                // Example: an expected answer "Wien" accepts " wien ", while an
                                // empty field whose Text is null fails.
                                if (entries[i].Text == null || !entries[i].Text.Trim().ToLower().Equals(allAnswers[i].Trim().ToLower()))
                                {
                                    bPassed = false;
                                    entries[i].BackgroundColor = Color.Red;
                                }
                                else
                                {
                                    entries[i].BackgroundColor = Color.Transparent;
                                }
                            }
						}
                        else if (checkboxes != null && checkboxes.Any()) 
                        {
                            foreach (var checkbox in checkboxes)
                            {
								// Off is the ticked state, so a ticked wrong answer or an unticked
								// correct one fails the question; it passes only when the ticked
								// set equals the correct set. Example: with A correct and B wrong,
								// ticking only A passes, ticking both fails on B.
								if ((checkbox.IsSwitchOn == itemBase.SwitchStatus.Off && ((bool)checkbox.Value) == false) ||
                                    (checkbox.IsSwitchOn == itemBase.SwitchStatus.On && ((bool)checkbox.Value) == true)
                                )
                                {
                                    bPassed = false;
                                }
                            }
                        }

                        if (bPassed)
                        {
                            index++;
                            if (itemData.Fragen.Count > index)//wenn frage vorhanden
                            {
                                CreateFrage(itemData.Fragen[index]);
							}                            
							else
                            {
                                // Last question passed: the quiz flag is cleared and the view
                                // switches to the POI given by RedirectOnr and onrgnr, marked as
                                // part of a Schnitzeljagd.
                                App.solvingQuiz = false;
                                OnSwitchContent(sender, new LoadContentEventArgs()
                                {
                                    Target = LoadContentEventArgs.SwitchTarget.GenericView,
                                    TargetFunktion = Gem2GoHttpConnection.Gem2GoFunktion.PoiView,
                                    SenderOnr = startParam.SenderOnr,
                                    Schnitzeljagd = true,
                                    SourceItemData = new poiItem() { onr = startParam.RedirectOnr.ToString(), onrgnr = startParam.onrgnr }
                                });
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
								App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.lblQuizError, App.MessageBoxButtons.Ok, null);
                            });
                        }
					};

					// slFragen is added only once, after the button; CreateFrage just replaces its
					// children, so later questions change without rebuilding the header or the
					// button.
					addContainer(ContainerType.FormInput, btn);

					addContainer(ContainerType.FullWidth, slFragen, true, false);
				});
			}
		}

        /// <summary>
        /// Replaces the content of slFragen with one question: heading and text, a separator, then
        /// one choice row per answer item or, for type 6952, the answer text flowed into rows of
        /// word labels with a text field at each gap. It also sets typId and the lists that the
        /// button handler checks.
        /// </summary>
        private void CreateFrage(quizFrageItem frageItem)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                slFragen.Children.Clear();
                slFragen.ForceLayout();

                if (frageItem != null)
                {
                    typId = frageItem.Typ;
                    string wvrbody = $@"<h3>{frageItem.Bez}</h3>";
		            if (!string.IsNullOrEmpty(frageItem.Text))
		            {
			            // Text that already starts with a paragraph tag is used as it is; anything
			            // else is wrapped in one so it sits below the heading.
			            if (frageItem.Text.StartsWith("<p>"))
				            wvrbody += frageItem.Text;
			            else
				            wvrbody += $@"<p>{frageItem.Text}</p>";
		            }
		
		            wvrfrage = new WebViewRender();
		            wvrfrage.HtmlBodyContent = wvrbody;
		            slFragen.Children.Add(wvrfrage);
		
		            StackLayout vl = new StackLayout() { Spacing = 0 };
                    vl.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                        0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0);

		            vl.Children.Add(LayoutSettings.getLayoutLine());
		            slFragen.Children.Add(vl);
		
		            // Fresh lists per question, so fields and answers of an earlier question never
		            // take part in checking this one.
		            entries = new List<EntryRender>();
		            allAnswers = new List<string>();
		            checkboxes = new List<PushSwitch>();
		
		            foreach (var item in frageItem.Antworten)
		            {
			            string sst = "";
			            sst = item.Antwort;		
						
			            // answers is replaced for every answer item, so after the loop it holds
			            // only the gaps of the last item; allAnswers collects the gaps of all items.
			            answers = new List<string>();
			            Regex.Split(sst, @"@{(.*?)}");
			            MatchCollection matchList = new Regex(@"@{(.*?)}", RegexOptions.IgnoreCase).Matches(sst);
			            // Walks the matches from last to first so removing one gap's content does
			            // not shift the indexes of earlier matches; Insert(0) keeps answers in
			            // text order. Example: "A @{x} B @{yz}" gives answers [x, yz] and leaves
			            // sst as "A @{} B @{}".
			            for (int i = matchList.Count - 1; i >= 0; i--)
			            {
                            answers.Insert(0, matchList[i].Groups[1].Value);
				            sst = sst.Remove(matchList[i].Groups[1].Index, matchList[i].Groups[1].Length);
			            }
			            allAnswers.AddRange(answers);
						
			            // Every type other than 6952 is shown as a choice: a switch beside the
			            // answer text rendered as HTML.
			            if (frageItem.Typ != 6952)
						{
                            StackLayout sl = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                            sl.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0);


                            // Value carries whether this answer is correct; the button handler
                            // compares it with the switch state.
                            var checkbox = new PushSwitch(null) { Value = item.Correct, VerticalOptions = LayoutOptions.CenterAndExpand };
							checkboxes.Add(checkbox);
							
							// Single-choice type: ticking one (PushSwitch draws Off ticked) clears the others.
							if(frageItem.Typ == 6950)
							{
								checkbox.OnSwitchStatusChanged += new PushSwitch.SwitchStatusChanged(delegate (Object s, PushSwitchSwitchedEventArgs e)
								{
									foreach (PushSwitch p in checkboxes)
									{
										if (p != (PushSwitch)s)
											p.IsSwitchOn = itemBase.SwitchStatus.On;
									}
								});																					
							}
								
							sl.Children.Add(checkbox);
                            StackLayout slWv = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

                            WebViewRender wvr = new WebViewRender() { AllowLinkKlick = true, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

							if (Device.RuntimePlatform == "Android")
							{ 
								wvr.NoWebViewResize = true;
								wvr.NoBounces = true;
							}

							// Links to the getimage.ashx or getremoteimage.ashx image handlers
							// open in the fullscreen photo view and return true; any other URL
							// returns true unless it is about:blank.
							wvr.OnNavigateTo += delegate (Object s, Uri u)
                            {                               
								string url = u.ToString();
								if (url.StartsWith("http"))
								{ 
									if (url.ToLower().Contains("getimage.ashx") || url.ToLower().Contains("getremoteimage.ashx"))
									{
										OnSwitchContent(this, 
											new LoadContentEventArgs()
											{
												Target = LoadContentEventArgs.SwitchTarget.FullscreenFotoView, 
												SourceItemData = new fotogalerieItem(){ Foto = url }
											});
										return true;
									}
								}
								return url != "about:blank";
                            };

                            wvr.HtmlBodyContent = sst;
				                            
				            slWv.Children.Add(wvr);
				            sl.Children.Add(slWv);
				            slFragen.Children.Add(sl);
							slWv.ForceLayout();
							sl.ForceLayout();
						}
						else if (answers.Any())
						{			
							// Splitting on the emptied markers gives one segment more than there
							// are gaps, so a field follows every segment but the last. Example: "A
							// @{} B @{}" gives ["A ", " B ", ""] and fields after the first two.
							string[] temp = sst.Split(new string[] { "@{}" }, StringSplitOptions.None);
                            StackLayout lhl = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                            lhl.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0);
                            
				            // Row budget is the container width minus the row's left and right
				            // padding; labels and fields are packed into a row until the next one
				            // would reach this width.
				            double remainingViewWidth = LayoutSettings.appContainerWidth - lhl.Padding.Left - lhl.Padding.Right;
				            int curSize = 0;

				            for (int i = 0; i < temp.Length; i++)
				            {
					            // Each word of the segment becomes its own label, so rows can
					            // break between words as well as around the fields.
					            foreach (string s in temp[i].Trim().Split(' '))
					            {
						            string html = s;
						            if (Device.RuntimePlatform == "iOS")
						            {
							            html += " ";
						            }
						
									TextLabel lab = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
									lab.Text = html;
									int elementWidth = App.CalculateWidth(html, lab.CustomFontSize);

									lab.VerticalOptions = LayoutOptions.CenterAndExpand;
									lab.HorizontalTextAlignment = TextAlignment.Center;
						            // Example: with a budget of 300 and 280 used, a word 30 wide
						            // does not fit (310), so the current row goes into slFragen
						            // and the word starts a new row with curSize 30. A word wider
						            // than the whole budget still gets a row of its own.
						            if (curSize + elementWidth < remainingViewWidth)
						            {
							            lab.WidthRequest = lab.MinimumWidthRequest = elementWidth;
							            lhl.Children.Add(lab);
							            curSize += elementWidth;
						            }
						            else
						            {
							            curSize = 0;
							            slFragen.Children.Add(lhl);
                                        lhl = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

                                        lhl.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                            0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0);

								        lab.WidthRequest = lab.MinimumWidthRequest = elementWidth;
							            lhl.Children.Add(lab);
							            curSize += elementWidth;
						            }
					            }
					
					            if (answers.Count > i)
					            {
						            EntryRender dtbMulti = new EntryRender() { TextColor = Color.Black };
						            // The field is as wide as the expected answer's text plus 10,
						            // so its size follows the answer it expects.
						            int eleSize = App.CalculateWidth(answers[i], dtbMulti.FontSize) + 10;
						            entries.Add(dtbMulti);
						            dtbMulti.WidthRequest = dtbMulti.MinimumWidthRequest = eleSize;
						            dtbMulti.HorizontalTextAlignment = TextAlignment.Center;

						            // Same packing rule as for the word labels: the field stays in
						            // the row if it fits, otherwise it starts a new one.
						            if (curSize + eleSize < remainingViewWidth)
						            {
							            lhl.Children.Add(dtbMulti);
							            curSize += eleSize;
						            }
						            else
						            {
							            curSize = 0;
							            slFragen.Children.Add(lhl);
                                        lhl = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                                        lhl.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                                            0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight), 0);

								        lhl.Children.Add(dtbMulti);
							            curSize += eleSize;
						            }
					            }									
				            }		
				            // The last, partly filled row is only added here; without this the
				            // trailing words and field would not be shown.
				            slFragen.Children.Add(lhl);			
			            }
		            }
                }

                slFragen.ForceLayout();
            });
        }
    }
}
