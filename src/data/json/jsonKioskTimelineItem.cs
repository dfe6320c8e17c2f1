namespace gem2go.data.json
{
    /// <summary>
    /// One entry of a kiosk timeline: the object whose pictures it shows (detailonr, onrgnr), the
    /// content type of that object (funktiontypid, see jsonGmdKonfig.KachelGruppeItem), how many
    /// of its pictures (nrofentries; 0 or less: all), how many ticks each stays up (duration) and
    /// the pane it plays in (positiontypid, a kachelgruppen_position; int.MinValue when the server
    /// gives none, which plays in the first pane).
    /// </summary>
    public class jsonKioskTimelineItem : jsonDataItem
    {
        public int detailonr { get; set; }
        public int funktiontypid { get; set; }
        public int nrofentries { get; set; }
        public int duration { get; set; }
        public int positiontypid { get; set; } = int.MinValue;
    }
}
