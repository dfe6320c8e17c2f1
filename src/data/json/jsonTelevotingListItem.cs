using System;
using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a poll (televoting): question, texts, date, whether this device may
    /// still vote, whether it has expired and shows its result, and the answers with their
    /// votes so far.
    /// </summary>
    public class jsonTelevotingListItem : jsonDataItem
    {
        /// <summary>
        /// An answer: its text, the votes it got and the colour of its result bar.
        /// </summary>
        public class jsonTelevotingWert : jsonDataItem
        {
            public int anzahl { get; set; }
        }

        public DateTime? datum { get; set; }

        /// <summary>
        /// 160: several answers may be chosen; else one.
        /// </summary>
        public int votingtyp { get; set; }

        /// <summary>
        /// 2 and 3: one vote per device, canvote tells whether this device may still vote.
        /// </summary>
        public int sicherheitsstufe { get; set; }
        public bool canvote { get; set; }
        public bool abgelaufen { get; set; }
        public bool showergebnis { get; set; }
        public string textvotesuccess { get; set; }
        public string textalreadyvoted { get; set; }
        public List<jsonTelevotingWert> werte { get; set; }
    }
}
