using System;
using System.Collections.Generic;
using System.Linq;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A job offer of an outside provider: list row and detail page.
    /// </summary>
    public class jobListItem : itemBase
    {
        private string bez;

        public DateTime Datum { get; set; }
        public string Ortname { get; set; }
        public string DetailUrl { get; set; }
        public string ProviderLogoUrl { get; set; }

        /// <summary>
        /// The offer's occupational fields; empty, never null.
        /// </summary>
        public List<int> TypIds { get; set; } = new List<int>();

        /// <summary>
        /// The offer's occupational fields with their names, set by loadTypen; fields the answer
        /// doesn't name are left out.
        /// </summary>
        public List<KeyValuePair<int, string>> JobTyps { get; private set; } = new List<KeyValuePair<int, string>>();

        /// <summary>
        /// Names the offer's occupational fields from the answer's filter list.
        /// </summary>
        public void loadTypen(jsonJobs jobs)
        {
            JobTyps = new List<KeyValuePair<int, string>>();
            foreach (int typId in TypIds)
            {
                var typ = jobs?.filter?.FirstOrDefault(f => f.typid == typId);
                if (typ != null)
                    JobTyps.Add(new KeyValuePair<int, string>(typId, typ.bez));
            }
            OnPropertyChanged(nameof(JobTyps));
        }

        protected override string getTitle()
        {
            return bez;
        }

        /// <summary>
        /// The date and place: "01.03.2024, Linz", each part only when set.
        /// </summary>
        protected override string getSubTitle()
        {
            return gelbeseiteItem.join(", ", Datum == DateTime.MinValue ? null : Datum.ToString("dd.MM.yyyy"), Ortname);
        }

        protected override string getImage()
        {
            return null;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var json = source as jsonJobs.job;
            if (json == null)
                return false;
            bez = json.bez;
            Datum = json.datum ?? DateTime.MinValue;
            Ortname = json.ortname;
            DetailUrl = json.detailurl;
            ProviderLogoUrl = json.providerlogourl;
            TypIds = json.typids ?? new List<int>();
            return true;
        }
    }
}
