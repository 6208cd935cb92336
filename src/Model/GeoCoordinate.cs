/*
 * Holds an immutable latitude and longitude in degrees and compares two such points on a spherical
 * Earth; a static helper turns the device's current position into a new instance.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelriVo.Model
{
    public class GeoCoordinate
    {
        private const double EarthRadiusInMeter = 6371000;

        public double Latitude { get; }
        public double Longitude { get; }

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        // Great-circle distance (haversine) in metres.
        public double GetDistanceTo(GeoCoordinate other)
        {
            double dLat = ToRadians(other.Latitude - Latitude);
            double dLon = ToRadians(other.Longitude - Longitude);
            // Worked example: two points one degree of latitude apart on one meridian give dLat ≈
            // 0.017453 and a ≈ 0.00007615, so the result is about 6371000 × 0.017453 ≈ 111195 m.
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(Latitude)) * Math.Cos(ToRadians(other.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusInMeter * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public static async Task<GeoCoordinate> GetCurrentLocation()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync();
                return location == null ? null : new GeoCoordinate(location.Latitude, location.Longitude);
            }
            catch
            {
                // Any exception, such as missing permission, becomes null, as does a null
                // location, so callers test for null instead of catching.
                return null;
            }
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180;
    }
}
