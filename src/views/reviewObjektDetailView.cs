/*
 * Shows the reviews for a route or point of interest and lets this device post or delete its own
 * review. The constructor turns off HTTP caching, and the back button turns it back on from the
 * saved setting. loadDetailData fetches the reviews, converts them into the shared ratings list,
 * then builds the form and the review list on the main thread. AddRating creates one review block
 * and wires up its delete icon. The send and delete handlers update the same ratings list and the
 * form's visibility. Both the form and the delete icons appear only while caching is off.
 */
using Gem2Go.views;

using gem2go.data;
using gem2go.data.json;
using sql = gem2go.data.sql;

using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Gem2Go.views
{
    /// <summary>
    /// Detail page for the reviews of one item, where the item comes from the DetailLoadingData
    /// passed to loadDetailData.
    /// </summary>
    public class reviewObjektDetailView : MasterDetailView
    {
        /// <summary>
        /// Busy overlay from the constructor, switched on and off around each send or delete
        /// request.
        /// </summary>
        busyIndicatorView biv;
        /// <summary>
        /// Text box for the review being written; the send handler reads it and clears it after a
        /// successful post.
        /// </summary>
        Editor editorRatingText;
        /// <summary>
        /// Container for the review form (stars, text, send button); it is shown or hidden
        /// depending on whether this device's newest review is locked.
        /// </summary>
        StackLayout slForm;
        /// <summary>
        /// Reviews for the current item, filled in loadDetailData and kept up to date when a review
        /// is sent or deleted; used to find this device's newest review.
        /// </summary>
        List<sql.ratingItem> ratings;
        /// <summary>
        /// Holds one block per review; AddRating appends blocks to it or inserts them at the top.
        /// </summary>
        StackLayout slReviews;

        /// <summary>
        /// Caching is switched off so the review lists and submit results are always fresh; the
        /// form and delete icons also depend on this flag being false.
        /// </summary>
        public reviewObjektDetailView(busyIndicatorView biv) : base()
        {
            //deactivate caching for ratings
            HttpRequest.EnableCaching = false;
            this.biv = biv;
        }

        /// <summary>
        /// A back press first closes any open push day/hour/minute picker and stops there. Only
        /// when no picker is visible does it restore the caching setting and leave the page.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            //deactivate push timepicker
            if (lvPushDay != null && lvPushDay.IsVisible || lvPushTimeHour != null && lvPushTimeHour.IsVisible || lvPushTimeMinute != null && lvPushTimeMinute.IsVisible)
            {
                // Hides all three lists at once, even if only one was open.
                lvPushDay.IsVisible = lvPushTimeHour.IsVisible = lvPushTimeMinute.IsVisible = false;
                // Returning true handles the back press, so caching stays off while the user is
                // still on this page.
                return true;
            }
            //restore cache setting
            HttpRequest.EnableCaching = SqlDatabase.getSetting<bool>(0, sql.userSetting.SettingType.settingCacheReviews, true);
            // Caching is restored from settingCacheReviews (default true) before the page closes,
            // so other views are not left without caching.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Runs the load step for the detail view. It blocks on the request with .Result, converts
        /// the replies, then switches to the main thread to build all controls. If there is no
        /// source item or the reply is null, it adds nothing.
        /// </summary>
        protected override void loadDetailData(Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
        {
            // Without a source item there is no object number to query, so nothing is loaded.
            if (data?.SourceItem != null)
            {
                //reviews loaden
                List<jsonRating> jsonRatings = connection.getDataList<jsonRating>(data.SourceItem is sql.routeItem ? "getroutereview" : "getpoireview", new KeyValuePair<string, string>("deviceId", Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId)),
                    new KeyValuePair<string, string>("detailonr", data.SourceItem.onrAsInt.ToString()), new KeyValuePair<string, string>("onrgnr", data.SourceItem.onrGnrAsInt.ToString())).Result;
                // A null list means the request failed, and no containers are added. An empty list
                // still builds the form with no reviews below it.
                if (jsonRatings != null)
                {
                    // The review container is created here, before any AddRating call, because
                    // AddRating adds blocks to it.
                    slReviews = new StackLayout();
                    slReviews.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                        (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                        LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                        (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));

                    // Each reply is loaded into a ratingItem with the connection's Gnr, so that
                    // the own-review check and the delete code work on the same objects that are
                    // displayed.
                    ratings = new List<sql.ratingItem>();
                    foreach (jsonRating jr in jsonRatings)
                    {
                        sql.ratingItem r = new sql.ratingItem();
                        r.loadFromJson(connection.Gnr, true, jr);
                        ratings.Add(r);
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Called only after the reply has arrived, so the header is built on the
                        // main thread together with the rest of the controls.
                        LoadStartElements(null, data.SourceItem.Title, null, false, true);


                        // Finds this device's newest review by comparing its deviceId with the
                        // escaped device id (AppUniqueDeviceId, or AppDeviceId if that is null)
                        // and taking the latest datum.
                        sql.ratingItem ownRating = ratings.Where(w => w.deviceId.Equals(Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId))).OrderByDescending(o => o.datum).FirstOrDefault();

                        slForm = new StackLayout();
                        // The form shows while caching is off, unless this device's newest review
                        // is locked. For example, a review just sent has locked = true, so the
                        // form stays hidden until that review is deleted.
                        slForm.IsVisible = !HttpRequest.EnableCaching && !(ownRating != null && ownRating.locked);
                        addContainer(ContainerType.FormInput, slForm, true);


                        // Five stars, whole numbers only, starting at 1.
                        Syncfusion.SfRating.XForms.SfRating sfRating = new Syncfusion.SfRating.XForms.SfRating();
                        sfRating.VerticalOptions = LayoutOptions.FillAndExpand;
                        sfRating.HorizontalOptions = LayoutOptions.FillAndExpand;
                        sfRating.ItemCount = 5;
                        sfRating.ItemSize = 25;
                        sfRating.Value = 1;
                        sfRating.Precision = Syncfusion.SfRating.XForms.Precision.Standard;
                        // Clearing the stars would give 0, which is not a valid score. The value
                        // is reset to 1 in a later main-thread call rather than inside the change
                        // handler itself, so the lowest possible rating is one star.
                        sfRating.ValueChanged += (sender, e) =>
                        {
                            if (e.Value == 0)
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    sfRating.Value = 1;
                                });
                        };
                        Syncfusion.SfRating.XForms.SfRatingSettings syfRatingSettings = new Syncfusion.SfRating.XForms.SfRatingSettings();
                        // Rated stars are outlined and filled in the same amber colour that
                        // AddRating uses for its star icons; unrated stars are outlined the same
                        // way with a white fill.
                        syfRatingSettings.RatedStroke = syfRatingSettings.UnRatedStroke = syfRatingSettings.RatedFill = Color.FromRgb(255, 195, 0);
                        syfRatingSettings.UnRatedFill = Color.FromHex("#FFFFFF");
                        sfRating.RatingSettings = syfRatingSettings;

                        slForm.Children.Add(sfRating);

                        editorRatingText = new Editor();
                        editorRatingText.HeightRequest = 180;
                        slForm.Children.Add(editorRatingText);

                        Button btnSend = LayoutSettings.getLayoutButton();
                        btnSend.Text = AppResourceTexts.frmSend;
                        slForm.Children.Add(btnSend);
                        slForm.Children.Add(LayoutSettings.getLayoutLine());

                        // Existing reviews are added in the order the server returned them. A
                        // review posted later is inserted at the top instead.
                        foreach (sql.ratingItem r in ratings)
                            AddRating(connection, data, r);

                        // Asks for confirmation before posting. Two platforms show Yes/No and the
                        // third shows Cancel/Ok, so the matching OnPlatform call picks Yes or Ok
                        // as the button that confirms.
                        btnSend.Clicked += async (sender, e) =>
                        {
                            App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, AppResourceTexts.frmSubmitBewerten, DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok),
                                    async (s, eb) =>
                                    {
                                        //Ja geklickt?
                                        if (eb.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
                                        {
                                            biv.setLoading(true);
                                            try
                                            {
                                                // proTags stays empty unless all three profile
                                                // settings contain a ';'. Then the second part of
                                                // each is used, in the order
                                                // platform;reason;transport;. For example, "1;Bike"
                                                // for platform, "2;Leisure" for reason and "3;Car"
                                                // for transport give "Bike;Leisure;Car;".
                                                string proTags = "";
                                                string[] ziele = SqlDatabase.getSetting<string>(0, sql.userSetting.SettingType.settingReasonObject,"").Split(new[] { ';' });
                                                string[] plattform = SqlDatabase.getSetting<string>(0, sql.userSetting.SettingType.settingPlattformObject, "").Split(new[] { ';' });
                                                string[] transport = SqlDatabase.getSetting<string>(0, sql.userSetting.SettingType.settingTransportationTypeObject, "").Split(new[] { ';' });

                                                if (ziele.Length > 1 && plattform.Length > 1 && transport.Length > 1)
                                                    proTags = plattform[1] + ";" + ziele[1] + ";" + transport[1] + ";";

                                                // The same endpoint is used for posting and
                                                // deleting; it is picked by whether the item is a
                                                // route. Review id 0 and delete = false mean a new
                                                // review. A positive return value is the id of the
                                                // new review.
                                                int ratingId = await connection.setRating(data.SourceItem.onrGnrAsInt, (int)sfRating.Value, editorRatingText.Text, proTags, 0, data.SourceItem.onrAsInt, false, data.SourceItem is sql.routeItem ? "setroutereview" : "setpoireview");
                                                if (ratingId > 0)
                                                {
                                                    // Builds the local copy of the review instead of
                                                    // reloading the list. It is marked locked and
                                                    // gesperrt, so the own-review check then hides the
                                                    // form.
                                                    sql.ratingItem newRating = new sql.ratingItem();
                                                    newRating.onr = ratingId.ToString();
                                                    newRating.Gnr = connection.Gnr;
                                                    newRating.onrgnr = data.SourceItem.onrgnr;
                                                    newRating.deviceId = Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId);
                                                    newRating.rating = (int)sfRating.Value;
                                                    newRating.ratingText = editorRatingText.Text;
                                                    newRating.datum = DateTime.UtcNow;
                                                    newRating.gesperrt = true;
                                                    newRating.locked = true;
                                                    ratings.Add(newRating);

                                                    // The control updates run on the main thread because
                                                    // this handler continues after an await. Resetting
                                                    // the stars to 1 matches the starting value of the
                                                    // form.
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        AddRating(connection, data, newRating, true);
                                                        slForm.IsVisible = false;
                                                        editorRatingText.Text = "";
                                                        sfRating.Value = 1;
                                                    });
                                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, AppResourceTexts.frmSubmitBewertenConfirmed, App.MessageBoxButtons.Ok, null);
                                                }
                                                else
                                                {
                                                    // A result of 0 or less counts as a failed post;
                                                    // exceptions below show the same message.
                                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.frmSubmitBewertungErr, App.MessageBoxButtons.Ok, null);
                                                }
                                            }
                                            catch (Exception exc)
                                            { App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.frmSubmitBewertungErr, App.MessageBoxButtons.Ok, null); }
                                            finally
                                            { biv.setLoading(false); }

                                        }
                                    });
                        };
                        // The review list is added after the form container.
                        addContainer(ContainerType.Content, slReviews, true);
                    });
                }
            }
        }

        /// <summary>
        /// Builds one review block: a header with filled and empty stars, the date and, for this
        /// device's own reviews, a delete icon; then the review text, which may be shortened, and
        /// an optional answer frame. insertFirst puts the block at the top of slReviews.
        /// </summary>
        void AddRating(Gem2GoHttpConnection connection, DetailLoadingData data, sql.ratingItem item, bool insertFirst=false)
        {

            TextLabel lblRatingStars = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFontAwesomeSolidSubList);
            lblRatingStars.TextColor = Color.FromRgb(255, 195, 0);
            lblRatingStars.Text = "";
            TextLabel lblEmptyRatingStars = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelFontAwesomeRegularSubList);
            lblEmptyRatingStars.TextColor = Color.FromRgb(255, 195, 0);
            lblEmptyRatingStars.Text = "";

            // Splits five stars across two labels. For a rating of 3, the solid label gets 3 stars
            // and the outline label gets 2. A rating of 0 gives five outline stars; a rating above
            // 5 gives five solid ones.
            for (int i = 0; i < 5; i++)
            {
                if (i < item.rating)
                    lblRatingStars.Text += FontAwesome.FAStar;
                else
                    lblEmptyRatingStars.Text += FontAwesome.FAStar;
            }
            TextLabel lblReviewDate = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelListSubItem);
            // The date is shown as day.month.year from localDate, for example " (05.03.2024)".
            lblReviewDate.Text = " (" + item.localDate.ToString("dd.MM.yyyy") + ")";

            StackLayout slReview = new StackLayout();

            Frame frText = new Frame();
            frText.HasShadow = false;
            frText.BackgroundColor = Color.LightGray;
            frText.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                    (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));

            // When there is an answer, the review frame is pulled in on the right and the answer
            // frame is pulled in on the left by the same amount (twice the right spacing), so the
            // two are offset from each other.
            if (!String.IsNullOrEmpty(item.answerText))
                frText.Margin = new Thickness(0, 0, LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight) * 2, 0);

            StackLayout slRatingHead = new StackLayout() { Spacing = 0, Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 0, 0) };

            slRatingHead.Children.Add(lblRatingStars);
            slRatingHead.Children.Add(lblEmptyRatingStars);
            slRatingHead.Children.Add(lblReviewDate);
            // A delete icon appears only while caching is off and only on reviews whose deviceId
            // matches this device's escaped id.
            if (!HttpRequest.EnableCaching && item.deviceId.Equals(Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId)))
            {
                FontAwesomeIconTextLabel lblDeleteIcon = LayoutSettings.getFontAwesomeIconsLabel(LayoutSettings.IconTextLabelLayout.IconTextLabelFontAwesomeLightListIconLarge);
                lblDeleteIcon.Text = FontAwesome.FATimesCircle;
                // Drawn at twice the date label's font size so it is easy to tap.
                lblDeleteIcon.CustomFontSize = lblReviewDate.CustomFontSize * 2;
                lblDeleteIcon.AltText = AppResourceTexts.sprcleartextfield;
                TapGestureRecognizer tgr = new TapGestureRecognizer();
                // The review is stored in CommandParameter so that the tap handler gets back the
                // exact object it must remove from ratings.
                tgr.CommandParameter = item;
                tgr.Tapped += (ts, e) =>
                {
                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, AppResourceTexts.frmDeleteBewerten, DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Yes | App.MessageBoxButtons.No, App.MessageBoxButtons.Cancel | App.MessageBoxButtons.Ok),
                        async (s, eb) =>
                        {
                            //Ja geklickt?
                            if (eb.ButtonClicked == DeviceExtensions.OnPlatform(App.MessageBoxButtons.Yes, App.MessageBoxButtons.Yes, App.MessageBoxButtons.Ok))
                            {
                                biv.setLoading(true);
                                try
                                {
                                    sql.ratingItem delItem = (sql.ratingItem)tgr.CommandParameter;
                                    int ratingId = delItem.onrAsInt;
                                    // Deletion goes through setRating with rating 0, empty text
                                    // and tags, the review's own id and delete = true. A result
                                    // above 0 counts as success.
                                    if (await connection.setRating(data.SourceItem.onrGnrAsInt, 0, "", "", ratingId, data.SourceItem.onrAsInt, true, data.SourceItem is sql.routeItem ? "setroutereview" : "setpoireview") > 0)
                                    {
                                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleNote, AppResourceTexts.frmDeleteBewertenConfirmed, App.MessageBoxButtons.Ok, null);
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            // ts is the icon label. Its parent is the header row,
                                            // and the header row's parent is the whole review
                                            // block, which is emptied and hidden instead of being
                                            // removed from slReviews.
                                            StackLayout slHSL = (StackLayout)((FontAwesomeIconTextLabel)ts).Parent.Parent;
                                            if (slHSL != null)
                                            {
                                                slHSL.Children.Clear();
                                                slHSL.IsVisible = false;
                                            }
                                            ratings.Remove(delItem);
                                            // After the removal, this device's newest remaining
                                            // review is looked up again. The form is shown again
                                            // if there is none, or if that review is not locked.
                                            sql.ratingItem ownRating = ratings.Where(w => w.deviceId.Equals(Uri.EscapeDataString(Gem2GoHttpConnection.AppUniqueDeviceId ?? Gem2GoHttpConnection.AppDeviceId))).OrderByDescending(o => o.datum).FirstOrDefault();
                                            if (ownRating == null ||
                                                (ownRating != null && !ownRating.locked))
                                                slForm.IsVisible = !HttpRequest.EnableCaching;
                                        });
                                    }
                                    else
                                    {
                                        App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.frmDeleteBewertungErr, App.MessageBoxButtons.Ok, null);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    App.GetMessageBoxDialog(AppResourceTexts.dlgTitleError, AppResourceTexts.frmDeleteBewertungErr, App.MessageBoxButtons.Ok, null);
                                }
                                finally
                                {
                                    biv.setLoading(false);
                                }
                            }
                        });
                };
                lblDeleteIcon.GestureRecognizers.Add(tgr);
                lblDeleteIcon.HorizontalOptions = LayoutOptions.EndAndExpand;
                slRatingHead.Children.Add(lblDeleteIcon);
            }
            slReview.Children.Add(slRatingHead);
            // The grey text frame is added only when there is review text; an answer-only review
            // keeps just the header and the answer.
            if (!String.IsNullOrEmpty(item.ratingText))
            {
                slReview.Children.Add(frText);

                TextLabel lblReviewTextUser = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                lblReviewTextUser.LineBreakMode = LineBreakMode.WordWrap;
                string txt = item.ratingText;
                bool textShortened = false;
                // Cuts the text to at most 200 characters. If it hits that limit (so a text of
                // exactly 200 characters also counts), it is cut back to the last space, '!', '.',
                // '?' or '-' and the "more" marker is added. For a 250-character text whose last
                // space before the cut is at position 190, 191 characters are kept. If none of
                // those characters occurs, LastIndexOfAny returns -1 and only the marker is left.
                txt = txt.Substring(0, Math.Min(200, txt.Length));
                if (textShortened = (txt.Length == 200))
                {
                    txt = txt.Substring(0, txt.LastIndexOfAny(new char[] { ' ', '!', '.', '?', '-' }) + 1) + "... >" + AppResourceTexts.lblMehr + "<";
                }
                lblReviewTextUser.Text = txt;
                if (textShortened)
                {
                    // The full text travels as the tap parameter; tapping the label replaces the
                    // shortened text with it.
                    TapGestureRecognizer tgrReview = new TapGestureRecognizer();
                    tgrReview.CommandParameter = item.ratingText;
                    tgrReview.Tapped += (sender, e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblReviewTextUser.Text = (string)((TappedEventArgs)e).Parameter;
                        });
                    };
                    lblReviewTextUser.GestureRecognizers.Add(tgrReview);
                }

                frText.Content = lblReviewTextUser;
            }

            // The light-blue answer frame is added only when answer text exists. The author line
            // inside it appears only if answerUser is set as well.
            if (!String.IsNullOrEmpty(item.answerText))
            {
                Frame frAnswer = new Frame();
                frAnswer.HasShadow = false;
                frAnswer.BackgroundColor = Color.LightSkyBlue;
                frAnswer.Padding = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingLeft),
                    (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingTop),
                    LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight),
                    (int)LayoutSettings.getLayoutHeight(LayoutSettings.LayoutHeight.DetailSpacingBot));

                frAnswer.Margin = new Thickness(LayoutSettings.getLayoutWidth(LayoutSettings.LayoutWidth.ContentSpacingRight) * 2,
                    0, 0, 0);




                StackLayout slAnswer = new StackLayout();
                TextLabel lblAnswerUser = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewTextBold);
                lblAnswerUser.Text = item.answerUser;
                TextLabel lblReviewTextAnswer = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText);
                lblReviewTextAnswer.LineBreakMode = LineBreakMode.WordWrap;
                lblReviewTextAnswer.Text = item.answerText;

                if (!String.IsNullOrEmpty(item.answerUser))
                    slAnswer.Children.Add(lblAnswerUser);
                slAnswer.Children.Add(lblReviewTextAnswer);
                frAnswer.Content = slAnswer;
                slReview.Children.Add(frAnswer);
            }

            // Each block ends with a separator line, so a review inserted at the top also keeps a
            // line below it.
            slReview.Children.Add(LayoutSettings.getLayoutLine());
            if (insertFirst)
                slReviews.Children.Insert(0, slReview);
            else
                slReviews.Children.Add(slReview);
        }
    }
}
