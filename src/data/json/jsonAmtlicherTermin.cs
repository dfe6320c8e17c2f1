using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of an official appointment: title, place, dates, text and file.
    /// </summary>
    public class jsonAmtlicherTermin : jsonDataItem
    {
        public string bez { get; set; }
        public string text { get; set; }
        public string ort { get; set; }
        public List<VeranstaltungDatum> dates { get; set; }

        public string datei { get; set; }
        public string dateibez { get; set; }
        public string dateisize { get; set; }
        public string dateiextension { get; set; }
    }
}
