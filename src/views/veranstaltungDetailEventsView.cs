/*
 * Builds the detail page for three kinds of dated items: events, calendar entries and official
 * appointments. Each case reads the community's stored push tags first. It then waits briefly on a
 * background task and switches to the main thread to add the header, the reminder settings and one
 * push line per date. Items with several dates also get a summary line covering the whole range.
 * The busy indicator passed to the constructor is switched on before the page is built and off
 * once all lines are added. The back button first closes any open day, hour or minute picker list
 * before normal back navigation.
 */
using gem2go.data;
using gem2go.data.json;
using gem2go.data.sql;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Gem2Go.views
{
  /// <summary>
  /// Detail view that turns a loaded item into a header plus push-reminder lines, one for each of
  /// the item's dates.
  /// </summary>
  public class veranstaltungDetailEventsView : MasterDetailView
  {
    private busyIndicatorView biv;
    /// <summary>
    /// The indicator is kept so LoadData can show it while large date lists are turned into layout.
    /// </summary>
    public veranstaltungDetailEventsView(busyIndicatorView biv)
    {
      this.biv = biv;
    }

    /// <summary>
    /// Returning true consumes the back press, so the first press only hides the three picker lists
    /// and a later press navigates back.
    /// </summary>
    public override bool OnBackButtonPressed()
    {
      if (lvPushDay != null && lvPushDay.IsVisible || lvPushTimeHour != null && lvPushTimeHour.IsVisible || lvPushTimeMinute != null && lvPushTimeMinute.IsVisible)
      {
        lvPushDay.IsVisible =
        lvPushTimeHour.IsVisible =
        lvPushTimeMinute.IsVisible = false;
        return true;
      }
      return base.OnBackButtonPressed();
    }

    /// <summary>
    /// The connection is not used here; a null data object leaves the page untouched.
    /// </summary>
    protected override void loadDetailData(Gem2GoHttpConnection connection, MasterDetailView.DetailLoadingData data)
    {
      if (data != null)
      {
        LoadData(data);
      }
    }

    /// <summary>
    /// Picks one of three branches by the runtime type of SourceItem; any other type adds nothing
    /// to the page.
    /// </summary>
    private void LoadData(MasterDetailView.DetailLoadingData data)
    {
      // Declared once and reused for the summary line and then for every per-date line, so each
      // assignment replaces the previous tag.
      pushTags pushTag = null;
      if (data.SourceItem is veranstaltungItem)
      {
        // Loaded on the calling thread before Task.Run; the lambdas later search this list for
        // tags matching the item's Onr and OnrGnr.
        var pushTags = SqlDatabase.gemeindePushList(MainPage.instanceConfig.Gnr);
        var itemData = (veranstaltungItem)data.SourceItem;
        Task.Run(async () =>
        {
          // Only items with more than 10 dates wait, 500 ms before and 500 ms after turning the
          // indicator on; with 11 dates the page starts building after about one second, with 10
          // dates at once.
          await Task.Delay(itemData.Dates.Count > 10 ? 500 : 0);  // einen moment warten, bis der layoutchanged aufgerufen wurde
          biv.setLoading(true); 
          await Task.Delay(itemData.Dates.Count > 10 ? 500 : 0);  // große datenmengen muessen warten
          // The whole layout is built inside this callback because Xamarin.Forms views must be
          // changed on the main thread.
          Device.BeginInvokeOnMainThread(() =>
          {
            // With an empty date list, d is null, so an empty header date is passed on and both
            // the summary and the loop add nothing.
            VeranstaltungDatum d = itemData.Dates.FirstOrDefault();
            var startDateStr = new StringBuilder();
            if (d != null)
            {
              if (itemData.Dates.Count > 1) startDateStr.Append(AppResourceTexts.lblTerminNext + " ");
              // DayOfWeek counts Sunday as 0, so adding 1 yields 1 to 7; a Monday start passes 2
              // to TextDayLong, followed by the date as dd.MM.yyyy.
              startDateStr.AppendFormat("{0}: {1}", AppResourceTexts.lblTermin, TextDayLong((int)d.dtVon.DayOfWeek + 1) + " " + d.dtVon.ToString("dd.MM.yyyy"));
              if (itemData.ShowTime)
              {
                // Dates[0] is the same date as d, so the time suffix always belongs to the first
                // date shown in the header.
                if (itemData.Dates[0].isGanztaegig)
                {
                  startDateStr.Append(AppResourceTexts.lblAllDay);
                }
                else if (itemData.Dates[0].dtBis.Hour == 23 && itemData.Dates[0].dtBis.Minute == 59 && itemData.Dates[0].dtBis.Second == 59)
                {
                  // bis setzte voraus, dass der 60 sekunden geht, dann wird statt von-bis ein von bis dahin angezeigt
                  startDateStr.AppendFormat(AppResourceTexts.lblTimeFrom, itemData.Dates[0].dtVon.ToString("HH:mm"));
                }
                else
                {
                  // A normal range, for example start 19:00 and end 21:30, gives " 19:00 - 21:30";
                  // an end of exactly 23:59:59 takes the branch above and shows only the start
                  // time through lblTimeFrom.
                  startDateStr.AppendFormat(" {0} - {1}", itemData.Dates[0].dtVon.ToString("HH:mm"), itemData.Dates[0].dtBis.ToString("HH:mm"));
                }
              }
            }

            LoadStartElements(itemData.Foto, itemData.Title, startDateStr.ToString(), false,true);

            // The reminder label and the reminder settings are added only when KioskGnr is 0.
            if (App.KioskGnr == 0)
            {
              var pushLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText, null);
              pushLabel.Text = AppResourceTexts.lblPushReminder;
              addContainer(ContainerType.Content, pushLabel);
              addContainer(ContainerType.Content, getReminderPushSettings(true), false, false, null, null);
            }

            var sb = new StringBuilder();
            // Joins venue, street, house number, postal code and town in that order, skipping
            // empty parts; a comma goes before a part only if text already exists, so venue "Hall"
            // and town "X" become "Hall, X".
            if (!string.IsNullOrEmpty(itemData.Venue)) sb.AppendFormat("{0}{1}", sb.Length > 0 ? ", " : "", itemData.Venue);
            if (!string.IsNullOrEmpty(itemData.AdrStrasse)) sb.AppendFormat("{0}{1}", sb.Length > 0 ? ", " : "", itemData.AdrStrasse);
            if (!string.IsNullOrEmpty(itemData.AdrhNr)) sb.AppendFormat("{0}{1}", sb.Length > 0 ? ", " : "", itemData.AdrhNr);
            if (!string.IsNullOrEmpty(itemData.AdrPlz)) sb.AppendFormat("{0}{1}", sb.Length > 0 ? ", " : "", itemData.AdrPlz);
            if (!string.IsNullOrEmpty(itemData.AdrOrt)) sb.AppendFormat("{0}{1}", sb.Length > 0 ? ", " : "", itemData.AdrOrt);

            // With more than one date, the event box line is added before the per-date lines.
            var mehrereTermine = itemData.Dates.Count > 1;
            if (mehrereTermine)
            {
              // event box anzeigen
              pushTag = pushTags.Where(x => x.Onr == itemData.onrAsInt && x.OnrGnr == itemData.onrGnrAsInt && x.ObjektAktionsDatum == DateTime.MinValue).FirstOrDefault();
              if (pushTag == null)
              {
                // The new tag gets no ObjektAktionsDatum, while the per-date tags below get the
                // start of their date.
                pushTag = new pushTags()
                {
                  Gnr = MainPage.instanceConfig.Gnr,
                  Onr = itemData.onrAsInt,
                  OnrGnr = itemData.onrGnrAsInt,
                  PushDelay = 0
                };
              }
              // Bez is overwritten with the current title even on a stored tag.
              pushTag.Bez = itemData.Title;
              // The range runs from the first date's start to the last date's end, for example
              // "<day> dd.MM.yyyy - <day> dd.MM.yyyy", and the line receives the full date array.
              addPushEventLine(pushTag, itemData.Title, itemData.Text,
                TextDayLong((int)itemData.Dates[0].dtVon.DayOfWeek + 1) + " " + itemData.Dates[0].dtVon.ToString("dd.MM.yyyy") + " - " + TextDayLong((int)itemData.Dates[itemData.Dates.Count - 1].dtBis.DayOfWeek + 1) + " " + itemData.Dates[itemData.Dates.Count - 1].dtBis.ToString("dd.MM.yyyy"),
                sb.ToString(), itemData.Dates.ToArray());
            }
            for (int cc = 0; cc < itemData.Dates.Count; cc++)
            {
              // The stored date is converted with ToLocalTime before comparison, so a tag matches
              // only if its local time equals the date's start exactly.
              pushTag = pushTags.Where(x => x.Onr == itemData.onrAsInt && x.OnrGnr == itemData.onrGnrAsInt && x.ObjektAktionsDatum.ToLocalTime() == itemData.Dates[cc].dtVon).FirstOrDefault();
              if (pushTag == null)
              {
                pushTag = new pushTags();
                pushTag.Gnr = MainPage.instanceConfig.Gnr;
                pushTag.Onr = itemData.onrAsInt;
                pushTag.OnrGnr = itemData.onrGnrAsInt;
                pushTag.ObjektAktionsDatum = itemData.Dates[cc].dtVon;
                pushTag.PushDelay = 0;
              }
              pushTag.Bez = itemData.Title;

              // cc > 0 can only hold when there is more than one date, so separators appear only
              // for multi-date items, including one between the summary and the first date; a
              // single date gets none.
              if (mehrereTermine || cc > 0) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
              // The format strings are set on each date before its ToString() supplies the text of
              // the line.
              itemData.Dates[cc].UntilEndOfDayFormatString = AppResourceTexts.lblTimeFrom;
              if (itemData.GanztaegigAnzeigen) itemData.Dates[cc].AllDayLongFormatString = AppResourceTexts.lblAllDay;
              addPushEventLine(pushTag, itemData.Title, itemData.Text, itemData.Dates[cc].ToString(), sb.ToString(), new VeranstaltungDatum[] { itemData.Dates[cc] });
            }
            // Turned off only after every per-date line has been added.
            biv.setLoading(false);
          });
        });
      }
      else if (data.SourceItem is kalenderItem)
      {
        // The calendar branch follows the event branch, with the differences noted below.
        var pushTags = SqlDatabase.gemeindePushList(MainPage.instanceConfig.Gnr);
        var itemData = (kalenderItem)data.SourceItem;
        Task.Run(async () =>
        {
          // Same threshold as for events: more than 10 dates means two 500 ms waits.
          await Task.Delay(itemData.dates.Count > 10 ? 500 : 0);  // einen moment warten, bis der layoutchanged aufgerufen wurde
          biv.setLoading(true);
          await Task.Delay(itemData.dates.Count > 10 ? 500 : 0);  // große datenmengen muessen warten
          Device.BeginInvokeOnMainThread(() =>
          {
            VeranstaltungDatum d = itemData.dates.FirstOrDefault();
            var startDateStr = new StringBuilder();
            if (d != null)
            {
              if (itemData.dates.Count > 1) startDateStr.Append(AppResourceTexts.lblTerminNext + " ");
              startDateStr.AppendFormat("{0}: {1}", AppResourceTexts.lblTermin, TextDayLong((int)d.dtVon.DayOfWeek + 1) + " " + d.dtVon.ToString("dd.MM.yyyy"));
              // As with events, the time suffix is added only when showtime is set.
              if (itemData.showtime)
              {
                if (itemData.dates[0].isGanztaegig)
                {
                  startDateStr.Append(AppResourceTexts.lblAllDay);
                }
                else if (itemData.dates[0].dtBis.Hour == 23 && itemData.dates[0].dtBis.Minute == 59 && itemData.dates[0].dtBis.Second == 59)
                {
                  // bis setzte voraus, dass der 60 sekunden geht, dann wird statt von-bis ein von bis dahin angezeigt
                  startDateStr.AppendFormat(AppResourceTexts.lblTimeFrom, itemData.dates[0].dtVon.ToString("HH:mm"));
                }
                else
                {
                  startDateStr.AppendFormat(" {0} - {1}", itemData.dates[0].dtVon.ToString("HH:mm"), itemData.dates[0].dtBis.ToString("HH:mm"));
                }
              }
            }

            // The calendar item supplies its own photo, unlike the official appointment branch
            // below.
            LoadStartElements(itemData.foto, itemData.Title, startDateStr.ToString(), false, true);

            // Items whose switch status is EnabledByDelayReminder get no separate reminder
            // settings block; their lines are given a true flag instead.
            if (App.KioskGnr == 0 && itemData.PushSwitchStatus != itemBase.SwitchStatus.EnabledByDelayReminder)
            {
              var pushLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText, null);
              pushLabel.Text = AppResourceTexts.lblPushReminder;
              addContainer(ContainerType.Content, pushLabel);
              addContainer(ContainerType.Content, getReminderPushSettings(true), false, false, null, null);
            }

            var mehrereTermine = itemData.dates.Count > 1;

            if (mehrereTermine)
            {
              // event box anzeigen
              if (itemData.PushSwitchStatus == itemBase.SwitchStatus.EnabledByDelayReminder && data.HnrId != int.MinValue)
              {
                // Matches on function type Reminder and on HnrId compared as a string, not on Onr
                // or date.
                pushTag = pushTags.Where(x => x.FunktionTypId == (int)EventTypes.Reminder && x.HnrId == data.HnrId.ToString()).FirstOrDefault();
              }
              else
              {
                pushTag = pushTags.Where(x => x.Onr == itemData.onrAsInt && x.OnrGnr == itemData.onrGnrAsInt && x.ObjektAktionsDatum == DateTime.MinValue).FirstOrDefault();
              }
              if (pushTag == null)
              {
                pushTag = new pushTags() { Gnr = MainPage.instanceConfig.Gnr, Onr = itemData.onrAsInt, OnrGnr = itemData.onrGnrAsInt, PushDelay = 0 };
              }
              // Unlike the other branches, an existing non-empty Bez is kept and the title fills
              // in only a missing one.
              if (String.IsNullOrEmpty(pushTag.Bez))
              {
                pushTag.Bez = itemData.Title;
              }
              // The bez text is passed in the slot the event branch fills with the joined address,
              // and the trailing flag passes the delay-reminder status on.
              addPushEventLine(pushTag, itemData.Title, null,
                TextDayLong((int)itemData.dates[0].dtVon.DayOfWeek + 1) + " " + itemData.dates[0].dtVon.ToString("dd.MM.yyyy") + " - " + TextDayLong((int)itemData.dates[itemData.dates.Count - 1].dtBis.DayOfWeek + 1) + " " + itemData.dates[itemData.dates.Count - 1].dtBis.ToString("dd.MM.yyyy"),
                itemData.bez, itemData.dates.ToArray(), itemData.PushSwitchStatus == itemBase.SwitchStatus.EnabledByDelayReminder);
            }
            for (int cc = 0; cc < itemData.dates.Count; cc++)
            {
              // Under the delay-reminder status every date resolves to the same reminder tag, so
              // all per-date lines share one tag.
              if (itemData.PushSwitchStatus == itemBase.SwitchStatus.EnabledByDelayReminder && data.HnrId != int.MinValue)
              {
                pushTag = pushTags.Where(x => x.FunktionTypId == (int)EventTypes.Reminder && x.HnrId == data.HnrId.ToString()).FirstOrDefault();
              }
              else {
                pushTag = pushTags.Where(x => x.Onr == itemData.onrAsInt && x.OnrGnr == itemData.onrGnrAsInt && x.ObjektAktionsDatum.ToLocalTime() == itemData.dates[cc].dtVon).FirstOrDefault();
              }
              if (pushTag == null)
              {
                // A new tag here gets no Bez, since this branch sets Bez only for the summary tag.
                pushTag = new pushTags();
                pushTag.Gnr = MainPage.instanceConfig.Gnr;
                pushTag.Onr = itemData.onrAsInt;
                pushTag.OnrGnr = itemData.onrGnrAsInt;
                pushTag.ObjektAktionsDatum = itemData.dates[cc].dtVon;
                pushTag.PushDelay = 0;
              }

              if (mehrereTermine || cc > 0) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
              itemData.dates[cc].UntilEndOfDayFormatString = AppResourceTexts.lblTimeFrom;
              // Neither the item text nor a place is passed for single dates, and the
              // delay-reminder flag is passed on as in the summary.
              addPushEventLine(pushTag, itemData.Title, null, itemData.dates[cc].ToString(), null, new VeranstaltungDatum[] { itemData.dates[cc] }, itemData.PushSwitchStatus == itemBase.SwitchStatus.EnabledByDelayReminder);
            }

            biv.setLoading(false);
          });
        });
      }
      else if (data.SourceItem is amtlicherTerminItem)
      {
        var pushTags = SqlDatabase.gemeindePushList(MainPage.instanceConfig.Gnr);
        var itemData = (amtlicherTerminItem)data.SourceItem;
        Task.Run(async () =>
        {
          // Same delay scheme: zero wait for up to 10 dates, 500 ms twice for more.
          await Task.Delay(itemData.Dates.Count > 10 ? 500 : 0);  // einen moment warten, bis der layoutchanged aufgerufen wurde
          biv.setLoading(true);
          await Task.Delay(itemData.Dates.Count > 10 ? 500 : 0);  // große datenmengen muessen warten
          Device.BeginInvokeOnMainThread(() =>
          {
            VeranstaltungDatum d = itemData.Dates.FirstOrDefault();
            var startDateStr = new StringBuilder();
            if (d != null)
            {
              if (itemData.Dates.Count > 1) startDateStr.Append(AppResourceTexts.lblTerminNext + " ");
              startDateStr.AppendFormat("{0}: {1}", AppResourceTexts.lblTermin, TextDayLong((int)d.dtVon.DayOfWeek + 1) + " " + d.dtVon.ToString("dd.MM.yyyy"));
              // There is no ShowTime check here, so the time suffix is always appended for
              // official appointments.
              if (itemData.Dates[0].isGanztaegig)
              {
                startDateStr.Append(AppResourceTexts.lblAllDay);
              }
              else if (itemData.Dates[0].dtBis.Hour == 23 && itemData.Dates[0].dtBis.Minute == 59 && itemData.Dates[0].dtBis.Second == 59)
              {
                // bis setzte voraus, dass der 60 sekunden geht, dann wird statt von-bis ein von bis dahin angezeigt
                startDateStr.AppendFormat(AppResourceTexts.lblTimeFrom, itemData.Dates[0].dtVon.ToString("HH:mm"));
              }
              else
              {
                startDateStr.AppendFormat(" {0} - {1}", itemData.Dates[0].dtVon.ToString("HH:mm"), itemData.Dates[0].dtBis.ToString("HH:mm"));
              }
            }

            // No photo is passed for official appointments.
            LoadStartElements(null, itemData.Title, startDateStr.ToString(), false, true);

            if (App.KioskGnr == 0)  // bei kiosk gibts keine reminder
            {
              var pushLabel = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelDetailViewText, null);
              pushLabel.Text = AppResourceTexts.lblPushReminder;
              addContainer(ContainerType.Content, pushLabel);
              addContainer(ContainerType.Content, getReminderPushSettings(true), false, false, null, null);
            }

            var mehrereTermine = itemData.Dates.Count > 1;
            if (mehrereTermine)
            {
              // event box anzeigen
              pushTag = pushTags.Where(x => x.Onr == itemData.onrAsInt && x.OnrGnr == itemData.onrGnrAsInt && x.ObjektAktionsDatum == DateTime.MinValue).FirstOrDefault();
              if (pushTag == null)
              {
                pushTag = new pushTags()
                {
                  Gnr = MainPage.instanceConfig.Gnr,
                  Onr = itemData.onrAsInt,
                  OnrGnr = itemData.onrGnrAsInt,
                  PushDelay = 0
                };
              }
              pushTag.Bez = itemData.Title;
              // The title is passed in the place slot, and the delay-reminder flag is fixed to
              // false.
              addPushEventLine(pushTag, itemData.Title, null,
                TextDayLong((int)itemData.Dates[0].dtVon.DayOfWeek + 1) + " " + itemData.Dates[0].dtVon.ToString("dd.MM.yyyy") + " - " + TextDayLong((int)itemData.Dates[itemData.Dates.Count - 1].dtBis.DayOfWeek + 1) + " " + itemData.Dates[itemData.Dates.Count - 1].dtBis.ToString("dd.MM.yyyy"),
                itemData.Title, itemData.Dates.ToArray(), false);
            }
            for (int cc = 0; cc < itemData.Dates.Count; cc++)
            {
              // Per-date tags are matched on the local start time, as in the event branch.
              pushTag = pushTags.Where(x => x.Onr == itemData.onrAsInt && x.OnrGnr == itemData.onrGnrAsInt && x.ObjektAktionsDatum.ToLocalTime() == itemData.Dates[cc].dtVon).FirstOrDefault();
              if (pushTag == null)
              {
                pushTag = new pushTags();
                pushTag.Gnr = MainPage.instanceConfig.Gnr;
                pushTag.Onr = itemData.onrAsInt;
                pushTag.OnrGnr = itemData.onrGnrAsInt;
                pushTag.ObjektAktionsDatum = itemData.Dates[cc].dtVon;
                pushTag.PushDelay = 0;
              }

              if (mehrereTermine || cc > 0) addContainer(ContainerType.Line, LayoutSettings.getLayoutLine());
              itemData.Dates[cc].UntilEndOfDayFormatString = AppResourceTexts.lblTimeFrom;
              // Called without the flag argument, as in the event branch.
              addPushEventLine(pushTag, itemData.Title, null, itemData.Dates[cc].ToString(), null, new VeranstaltungDatum[] { itemData.Dates[cc] });
            }

            // Hides the busy indicator after the last date line has been added.
            biv.setLoading(false);
          });
        });
      }
    }

    /// <summary>
    /// Wandelt die im Parameter uebergebenen Daten in eine Zeichenkette um
    /// </summary>
    /// <param name="vd">Zu formatierendes Datum</param>
    /// <returns>Zeichenkette des Datums</returns>
    [Obsolete("kann veranstaltungdatum.tostring()")]
    private string formateDateRange(VeranstaltungDatum vd)
    {
      // Produces "dd.MM.yyyy", followed by " HH:mm - HH:mm" from start and end unless the date is
      // all-day.
      var startDateStr = new StringBuilder();
      startDateStr.Append(vd.dtVon.ToString("dd.MM.yyyy"));
      if (!vd.isGanztaegig) startDateStr.AppendFormat(" {0} - {1}", vd.dtVon.ToString("HH:mm"), vd.dtBis.ToString("HH:mm"));
      return startDateStr.ToString();
    }
  }
}
