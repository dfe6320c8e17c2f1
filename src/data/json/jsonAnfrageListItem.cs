using System;
using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of an enquiry the device sent, under the names setAnfrage sends it with
    /// (betreff, anfrage, name, email, tel, latitude, longitude, typoOnr), plus what the server
    /// adds: its date, category name, files and the municipality's answers.
    /// </summary>
    public class jsonAnfrageListItem : jsonDataItem
    {
        /// <summary>
        /// An answer of the municipality.
        /// </summary>
        public class jsonAnfrageAntwort : jsonDataItem
        {
            public DateTime? datum { get; set; }
        }

        public string betreff { get; set; }
        public string anfrage { get; set; }
        public DateTime? datum { get; set; }
        public double? latitude { get; set; }
        public double? longitude { get; set; }

        /// <summary>
        /// The category (typo) and its name.
        /// </summary>
        public int typoonr { get; set; }
        public string typobez { get; set; }

        public List<jsonDateiListItem> dateien { get; set; }
        public List<jsonAnfrageAntwort> antworten { get; set; }
    }
}
