using System;

namespace gem2go.data.json
{
    /// <summary>
    /// Server-side review of a POI or route ("getpoireview", "getroutereview", and the ratings
    /// list inside a POI or route record).
    /// </summary>
    public class jsonRating : jsonDataItem
    {
        public string deviceid { get; set; }
        public int rating { get; set; }
        public string ratingtext { get; set; }
        public string answertext { get; set; }
        public string answeruser { get; set; }
        public DateTime? datum { get; set; }
        public bool? gesperrt { get; set; }
    }
}
