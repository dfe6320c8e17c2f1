using System.Collections.Generic;

namespace gem2go.data.json
{
    /// <summary>
    /// Server record of an official appointment: title, place, dates, text and file.
    /// </summary>
    public class jsonAmtlicherTermin : jsonDataItem
    {
        public List<VeranstaltungDatum> dates { get; set; }
    }
}
