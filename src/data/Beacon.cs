using System;

namespace gem2go.data
{
    /// <summary>
    /// A beacon the platform's scanner reports (App.GetBeacons): its id, the measured distance
    /// in metres, its battery voltage and when the app last counted it as found.
    /// </summary>
    public class Beacon
    {
        public string Id { get; set; }
        public double Distance { get; set; }
        public float Voltage { get; set; }
        public DateTime LastSeen { get; set; }

        /// <summary>
        /// Marks the beacon as out of reach, so no distance limit matches it.
        /// </summary>
        public void SetDistanceToMax()
        {
            Distance = double.MaxValue;
        }
    }
}
