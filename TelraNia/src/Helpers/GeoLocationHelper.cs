using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace TelraNia.Helpers
{
    public static class GeoLocationHelper
    {
        /// <summary>
        /// Reverse geocodes a position into one line, for example "Storgata 1, 0155 Oslo, Norway".
        /// Gives null when no place is found or the lookup fails.
        /// </summary>
        public static async Task<string> GetAddress(double lat, double lng)
        {
            try
            {
                var placemarks = await Geocoding.GetPlacemarksAsync(lat, lng);
                var placemark = placemarks?.FirstOrDefault();
                if (placemark == null)
                    return null;

                var street = string.Join(" ", new[] { placemark.Thoroughfare, placemark.SubThoroughfare }.Where(x => !string.IsNullOrEmpty(x)));
                var town = string.Join(" ", new[] { placemark.PostalCode, placemark.Locality }.Where(x => !string.IsNullOrEmpty(x)));
                return string.Join(", ", new[] { street, town, placemark.CountryName }.Where(x => !string.IsNullOrEmpty(x)));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }
    }
}
