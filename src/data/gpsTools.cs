using System;

namespace gem2go.data
{
    /// <summary>
    /// Distances between GPS positions.
    /// </summary>
    public static class gpsTools
    {
        private const double EarthRadiusKm = 6371.0;

        /// <summary>
        /// The great-circle distance in km between two positions given in degrees (haversine).
        /// </summary>
        public static double Distance2Postition(double lat1, double lng1, double lat2, double lng2)
        {
            double dLat = ToRadians(lat2 - lat1);
            double dLng = ToRadians(lng2 - lng1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
