/*
 * Holds one calendar entry: Titel, Beschreibung and Ort texts, a reminder time in minutes and its
 * VeranstaltungDatum dates.
 */
using gem2go.data.json;

namespace Gem2Go
{
    public class CalendarData
    {
        public string Titel { get; set; }
        public string Beschreibung { get; set; }
        public string Ort { get; set; }
        public int RemindTimeMinutes { get; set; }
        public VeranstaltungDatum[] Daten { get; set; }
    }
}
