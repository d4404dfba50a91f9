using System;

namespace TelraNia.Helpers
{
    /// <summary>
    /// The backend addresses, one setting each: an environment variable, else the address the code
    /// has always named.
    /// </summary>
    public static class ApiAddresses
    {
        public static string Api => Read("TELRANIA_API_URL", "https://api.jalrenix.example");
        public static string Functions => Read("TELRANIA_FUNCTIONS_URL", "https://functions.jalrenix.example");
        public static string AlertApi => Read("TELRANIA_ALERT_API_URL", "https://alert-api.example");
        public static string CloudFunctions => Read("TELRANIA_CLOUD_FUNCTIONS_URL", "https://cloud-functions.example");
        public static string TrackingApi => Read("TELRANIA_TRACKING_URL", "https://tracking-api.example");

        private static string Read(string name, string coded)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? coded : value.TrimEnd('/');
        }
    }
}
