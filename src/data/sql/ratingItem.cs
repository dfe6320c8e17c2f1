using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// One review of a POI or route: stars, text, the operator's answer and whether it still
    /// waits for release.
    /// </summary>
    public class ratingItem : itemBase
    {
        public string deviceId { get; set; }
        public int rating { get; set; }
        public string ratingText { get; set; }
        public string answerText { get; set; }
        public string answerUser { get; set; }

        /// <summary>
        /// When the review was written, in UTC (the server's value, or DateTime.UtcNow for a review
        /// just sent from this device).
        /// </summary>
        public DateTime datum { get; set; }

        /// <summary>
        /// datum in the phone's local time; a value already marked local is kept as it is.
        /// </summary>
        public DateTime localDate
        {
            get
            {
                if (datum.Kind == DateTimeKind.Local)
                    return datum;
                return DateTime.SpecifyKind(datum, DateTimeKind.Utc).ToLocalTime();
            }
        }

        /// <summary>
        /// Locked by the operator: not yet released (the server's flag).
        /// </summary>
        public bool gesperrt { get; set; }

        /// <summary>
        /// The review is pending, so this device may not write another one yet.
        /// </summary>
        public bool locked { get; set; }

        protected override string getTitle()
        {
            return ratingText;
        }

        protected override string getSubTitle()
        {
            return datum == DateTime.MinValue ? null : localDate.ToString("dd.MM.yyyy");
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonRating;
            if (json == null)
                return false;
            deviceId = json.deviceid ?? "";
            rating = json.rating;
            ratingText = json.ratingtext;
            answerText = json.answertext;
            answerUser = json.answeruser;
            datum = json.datum ?? DateTime.MinValue;
            gesperrt = json.gesperrt == true;
            locked = gesperrt;
            return true;
        }

        /// <summary>
        /// The reviews of an object as items; null when the server sent no review list (the object
        /// can't be reviewed), empty when it can but has none yet.
        /// </summary>
        internal static List<ratingItem> loadList(int gnr, List<jsonRating> ratings)
        {
            if (ratings == null)
                return null;
            var list = new List<ratingItem>();
            foreach (var json in ratings)
            {
                var item = new ratingItem();
                item.loadFromJson(gnr, true, json);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The mean of the stars with one decimal in the current culture ("4,5" in German); empty
        /// without reviews.
        /// </summary>
        internal static string getRatingValue(List<ratingItem> ratings)
        {
            if (ratings == null || ratings.Count == 0)
                return "";
            return ratings.Average(r => r.rating).ToString("0.0", CultureInfo.CurrentCulture);
        }
    }
}
