using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a calendar entry (also waste-calendar dates and calendar types). A
    /// group record carries its entries in kalenderitems; the first record of a list carries
    /// the calendar type's description in typtext.
    /// </summary>
    public class jsonKalenderListItem : jsonDataItem
    {
        public string interneinfo { get; set; }
        public List<VeranstaltungDatum> dates { get; set; }
        public bool? showtime { get; set; }
        public int typid { get; set; }
        public string typtext { get; set; }
        public List<jsonKalenderListItem> kalenderitems { get; set; }

        /// <summary>
        /// Number of the object the entry stands for (e.g. an event); 0 when none.
        /// </summary>
        public int objektlink { get; set; }

        /// <summary>
        /// App link ("…category=Funktion&amp;onr=N…") of the object the entry stands for.
        /// </summary>
        public string objektlinkurl { get; set; }

        public string umweltprofislogo { get; set; }
        public string bavlogo { get; set; }
        public string providerurl { get; set; }
    }
}
