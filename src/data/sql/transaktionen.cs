using System;

namespace gem2go.data.sql
{
    /// <summary>
    /// A bonus-card ride the driver (UserOnr) has started and not yet stopped, kept on the
    /// device so that it survives a restart; one per driver and municipality.
    /// </summary>
    public class transaktionen
    {
        public string Transaktionsnummer { get; set; }
        public int Gnr { get; set; }
        public int UserOnr { get; set; }
        public int FahrgastOnr { get; set; }
        public int Praemie { get; set; }
        public string PraemieBez { get; set; }
        public DateTime Transaktionstarted { get; set; }

        /// <summary>
        /// The start in local time (a start without time zone counts as UTC, as the server
        /// sends it).
        /// </summary>
        public DateTime TransaktionstartedLocalDate
        {
            get { return Transaktionstarted.ToLocalTime(); }
        }
    }
}
