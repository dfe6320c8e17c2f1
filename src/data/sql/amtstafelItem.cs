using System;
using System.Collections.Generic;
using System.Globalization;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A notice-board posting: list row (title, posting date), picture tile, detail page with
    /// texts, file and posting period.
    /// </summary>
    public class amtstafelItem : itemBase
    {
        private string _SubTitleFormat;

        /// <summary>
        /// Title text; empty, never null, as the search compares it.
        /// </summary>
        public string Bezeichnung { get; set; } = "";

        public string KurzText { get; set; }
        public string Text { get; set; }
        public string Foto { get; set; }

        /// <summary>
        /// The categories the posting belongs to.
        /// </summary>
        public List<jsonTypoListItem> Typolist { get; set; }

        public DateTime? AushangVon { get; set; }
        public DateTime? AushangBis { get; set; }

        public string Datei { get; set; }
        public string DateiBez { get; set; }
        public string DateiSize { get; set; }
        public string DateiExtension { get; set; }

        /// <summary>
        /// Format of the list-row subtitle, {0} the posting date (e.g. "Aushang vom {0}");
        /// without it the subtitle is the posting period.
        /// </summary>
        public string SubTitleFormat
        {
            get { return _SubTitleFormat; }
            set
            {
                _SubTitleFormat = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SubTitle));
            }
        }

        protected override string getTitle()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// With SubTitleFormat: the format filled with the posting date. Without: the posting
        /// period "dd.MM.yyyy - dd.MM.yyyy", only the start when there is no end. Null without
        /// a posting date.
        /// </summary>
        protected override string getSubTitle()
        {
            if (!AushangVon.HasValue)
                return null;
            var ci = CultureInfo.InvariantCulture;
            string von = AushangVon.Value.ToString("dd.MM.yyyy", ci);
            if (!string.IsNullOrEmpty(SubTitleFormat))
                return string.Format(SubTitleFormat, von);
            if (AushangBis.HasValue)
                return von + " - " + AushangBis.Value.ToString("dd.MM.yyyy", ci);
            return von;
        }

        protected override string getImage()
        {
            return Foto;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var aushang = source as jsonAmtstafelListItem;
            if (aushang == null)
                return false;

            Bezeichnung = aushang.bez ?? "";
            Foto = aushang.foto;
            Typolist = aushang.typolist;
            AushangVon = aushang.aushangvon;
            AushangBis = aushang.aushangbis;
            Datei = aushang.datei;
            DateiBez = aushang.dateibez;
            DateiSize = aushang.dateisize;
            DateiExtension = aushang.dateiextension;
            if (jsonIsList)
                return true;

            KurzText = aushang.kurztext;
            Text = aushang.text;
            return true;
        }
    }
}
