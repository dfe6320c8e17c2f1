using System;
using SQLite;

namespace gem2go.data.sql
{
    /// <summary>
    /// A push subscription the device keeps: a tile (KachelGid, FunktionTypId), an object
    /// (Onr/OnrGnr, with ObjektAktionsDatum for one date of it and PushDate/PushDelay for the
    /// reminder), a category (TypoOnr) or a street (HnrId, StrassenName, Hausnummer).
    /// Dates are kept as UTC. DataRecordId is the stored row; above 0 means subscribed.
    /// </summary>
    public class pushTags
    {
        [PrimaryKey, AutoIncrement]
        public int DataRecordId { get; set; }

        public int Gnr { get; set; }
        public Guid KachelGid { get; set; }
        public int Onr { get; set; }
        public int OnrGnr { get; set; }
        public int FunktionTypId { get; set; }
        public string TypoOnr { get; set; }
        public string Bez { get; set; }
        public string StrassenName { get; set; }
        public string Hausnummer { get; set; }
        public string HnrId { get; set; }
        public int PushDelay { get; set; }
        public DateTime ObjektAktionsDatum { get; set; }
        public DateTime PushDate { get; set; }
    }
}
