// Stands in for Xamarin.Essentials' Geocoding and Placemark: with no geocoding service on this phone, only the
// places the host or a test makes known are found; a reverse lookup gives them nearest first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Placemark
    {
        public Location Location { get; set; }

        public string CountryName { get; set; }

        public string PostalCode { get; set; }

        public string Locality { get; set; }

        public string Thoroughfare { get; set; }

        public string SubThoroughfare { get; set; }
    }

    public static class Geocoding
    {
        const double EarthRadiusKm = 6371.0;

        public static List<Placemark> KnownPlaces { get; } = new List<Placemark>();

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            lock (KnownPlaces)
                return Task.FromResult<IEnumerable<Placemark>>(KnownPlaces
                    .Where(p => p.Location != null)
                    .OrderBy(p => DistanceKm(latitude, longitude, p.Location.Latitude, p.Location.Longitude))
                    .ToList());
        }

        // Great-circle distance by the haversine formula.
        static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double Rad(double degrees) => degrees * Math.PI / 180.0;
            var dLat = Rad(lat2 - lat1);
            var dLon = Rad(lon2 - lon1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
