using System.Collections.Generic;
using gem2go.data.json;

namespace gem2go.data.sql
{
    /// <summary>
    /// A calendar entry (also a waste-calendar date or a calendar type): list row with its
    /// reminder switch, detail page and reminder source. A group entry holds its entries in
    /// kalenderitems.
    /// </summary>
    public class kalenderItem : itemBase
    {
        public string bez { get; set; }
        public string text { get; set; }
        public string interneInfo { get; set; }
        public string foto { get; set; }

        /// <summary>
        /// The entry's dates in order of their start; empty, never null.
        /// </summary>
        public List<VeranstaltungDatum> dates { get; set; } = new List<VeranstaltungDatum>();

        /// <summary>
        /// Whether the times of the dates are shown, not only the days.
        /// </summary>
        public bool showtime { get; set; }

        public int typid { get; set; }

        /// <summary>
        /// Number of the object the entry stands for; the detail is loaded with it instead of
        /// onr when it is greater than 0.
        /// </summary>
        public int objektlink { get; set; }

        /// <summary>
        /// The entries of a group entry; empty, never null.
        /// </summary>
        public List<kalenderItem> kalenderitems { get; set; } = new List<kalenderItem>();

        public string Datei { get; set; }
        public string DateiBez { get; set; }
        public string DateiSize { get; set; }
        public string DateiExtension { get; set; }

        /// <summary>
        /// Logos and web address of the external waste-calendar provider.
        /// </summary>
        public string umweltprofislogo { get; set; }
        public string bavlogo { get; set; }
        public string providerurl { get; set; }

        private string _objektlinkurl;

        protected override string getTitle()
        {
            return bez;
        }

        /// <summary>
        /// The date line of the entry's dates (see veranstaltungItem.DatesText).
        /// </summary>
        protected override string getSubTitle()
        {
            return veranstaltungItem.DatesText(dates, showtime);
        }

        protected override string getImage()
        {
            return foto;
        }

        /// <summary>
        /// The app link of the object the entry stands for, null when it opens itself.
        /// </summary>
        public override string getObjektlinkUrl()
        {
            return string.IsNullOrEmpty(_objektlinkurl) ? null : _objektlinkurl;
        }

        protected override bool loadJsonData(bool jsonIsList, jsonDataItem source)
        {
            var kal = source as jsonKalenderListItem;
            if (kal == null)
                return false;

            // List rows open the reminder page directly, so both forms take every field.
            bez = kal.bez;
            text = kal.text;
            interneInfo = kal.interneinfo;
            foto = kal.foto;
            dates = veranstaltungItem.SortedDates(kal.dates);
            showtime = kal.showtime == true;
            typid = kal.typid;
            objektlink = kal.objektlink;
            _objektlinkurl = kal.objektlinkurl;

            Datei = kal.datei;
            DateiBez = kal.dateibez;
            DateiSize = kal.dateisize;
            DateiExtension = kal.dateiextension;

            umweltprofislogo = kal.umweltprofislogo;
            bavlogo = kal.bavlogo;
            providerurl = kal.providerurl;

            kalenderitems = new List<kalenderItem>();
            if (kal.kalenderitems != null)
            {
                foreach (var entry in kal.kalenderitems)
                {
                    var item = new kalenderItem();
                    if (item.loadFromJson(Gnr, jsonIsList, entry))
                        kalenderitems.Add(item);
                }
            }
            return true;
        }
    }
}
