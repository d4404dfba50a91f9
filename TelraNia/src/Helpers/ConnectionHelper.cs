using Xamarin.Essentials;

namespace TelraNia.Helpers
{
    public static class ConnectionHelper
    {
        /// <summary>
        /// True when the device has internet access.
        /// </summary>
        public static bool CheckConnection()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
