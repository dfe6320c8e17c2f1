using System;
using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// An enquiry the device sent: list row (subject; date and category) and its detail page
    /// with text, place, files and the municipality's answers, which can be answered in turn.
    /// </summary>
    public class anfrageItem : itemBase
    {
        /// <summary>
        /// An answer of the municipality to the enquiry.
        /// </summary>
        public class anfrageAntwortItem : itemBase
        {
            public DateTime datum { get; set; } = DateTime.MinValue;
            public string text { get; set; }

            protected override string getTitle()
            {
                return null;
            }

            protected override string getSubTitle()
            {
                return null;
            }

            protected override string getImage()
            {
                return null;
            }

            protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
            {
                var json = source as jsonAnfrageListItem.jsonAnfrageAntwort;
                if (json == null)
                    return false;
                datum = json.datum ?? DateTime.MinValue;
                text = json.text;
                return true;
            }
        }

        /// <summary>
        /// The subject.
        /// </summary>
        public string bez { get; set; }
        public string text { get; set; }

        /// <summary>
        /// Sender's name, e-mail and phone, filled into an answer to the municipality's answer.
        /// </summary>
        public string absender { get; set; }
        public string email { get; set; }
        public string tel { get; set; }

        public DateTime datum { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The place the enquiry is about; NaN where it has none.
        /// </summary>
        public double latitude { get; set; } = double.NaN;
        public double longitude { get; set; } = double.NaN;

        public int typoonr { get; set; }
        public string typobez { get; set; }

        public string datei { get; set; }
        public string dateiExtension { get; set; }

        /// <summary>
        /// The attached files; null when there are none.
        /// </summary>
        public List<dateiItem> dateien { get; set; }

        /// <summary>
        /// The municipality's answers; null when there are none.
        /// </summary>
        public List<anfrageAntwortItem> antworten { get; set; }

        protected override string getTitle()
        {
            return bez;
        }

        /// <summary>
        /// "dd.MM.yyyy HH:mm, category"; either part alone where the other is missing.
        /// </summary>
        protected override string getSubTitle()
        {
            string date = datum == DateTime.MinValue ? null : datum.ToString("dd.MM.yyyy HH:mm");
            if (string.IsNullOrEmpty(typobez))
                return date;
            return date == null ? typobez : date + ", " + typobez;
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonAnfrageListItem;
            if (json == null)
                return false;
            bez = json.betreff;
            datum = json.datum ?? DateTime.MinValue;
            typoonr = json.typoonr;
            typobez = json.typobez;
            if (jsonIsList)
                return true;
            text = json.anfrage;
            absender = json.name;
            email = json.email;
            tel = json.tel;
            latitude = json.latitude ?? double.NaN;
            longitude = json.longitude ?? double.NaN;
            datei = json.datei;
            dateiExtension = json.dateiextension;

            dateien = null;
            if (json.dateien != null)
            {
                foreach (var jsonDatei in json.dateien)
                {
                    if (jsonDatei == null)
                        continue;
                    var datei = new dateiItem();
                    datei.loadFromJson(Gnr, true, jsonDatei);
                    (dateien = dateien ?? new List<dateiItem>()).Add(datei);
                }
            }

            antworten = null;
            if (json.antworten != null)
            {
                foreach (var jsonAntwort in json.antworten)
                {
                    if (jsonAntwort == null)
                        continue;
                    var antwort = new anfrageAntwortItem();
                    antwort.loadFromJson(Gnr, false, jsonAntwort);
                    (antworten = antworten ?? new List<anfrageAntwortItem>()).Add(antwort);
                }
            }
            return true;
        }
    }
}
