// Stand-in for System.Device.Location.GeoCoordinate (System.Device.dll), which Mono lacks.
// Written for this project: only the members the program calls.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        private const double EarthRadiusMetres = 6376500.0;

        public double Latitude { get; }
        public double Longitude { get; }
        public double Altitude { get; }

        public GeoCoordinate(double latitude, double longitude) : this(latitude, longitude, double.NaN) { }

        public GeoCoordinate(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        /// <summary>
        /// Great-circle distance in metres (haversine); the altitude is not used.
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double lat1 = Latitude * Math.PI / 180, lat2 = other.Latitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (other.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
            return EarthRadiusMetres * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
