using System;
using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of a bonus card (the logged-in user, or a passenger a driver scanned): who it
    /// is, when the card expires, and for a driver the passenger, the rewards to choose from and
    /// the ride still open.
    /// </summary>
    public class jsonPcardListItem : jsonDataItem
    {
        /// <summary>
        /// A reward: its name and the amount it costs.
        /// </summary>
        public class jsonPraemie : jsonDataItem
        {
            public double betrag { get; set; }
        }

        /// <summary>
        /// A ride started and not yet stopped (start time in UTC).
        /// </summary>
        public class jsonTransaktion
        {
            public string transaktionsnummer { get; set; }
            public int fahrgastonr { get; set; }
            public int praemie { get; set; }
            public string praemiebez { get; set; }
            public DateTime transaktionstarted { get; set; }
        }

        /// <summary>
        /// 0: no user (text only), 1: card holder, 2: driver.
        /// </summary>
        public int usertyp { get; set; }

        public string nachname { get; set; }

        /// <summary>
        /// 521: female.
        /// </summary>
        public int geschlecht { get; set; }

        /// <summary>
        /// The card's expiry (UTC); null when it doesn't expire.
        /// </summary>
        public DateTime? ablaufdatum { get; set; }

        public List<jsonPcardListItem> fahrgast { get; set; }
        public List<jsonPraemie> praemien { get; set; }
        public List<jsonTransaktion> transaktion { get; set; }
    }
}
