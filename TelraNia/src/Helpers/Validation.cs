using System.Text.RegularExpressions;

namespace TelraNia.Helpers
{
    public static class Validation
    {
        /// <summary>
        /// A mobile number as typed on the login page: an optional leading "+", then 4 to 15
        /// digits; spaces and dashes between the digits are allowed.
        /// </summary>
        public static bool ValidateMsisdn(string msisdn)
        {
            if (string.IsNullOrWhiteSpace(msisdn))
                return false;
            var digits = Regex.Replace(msisdn.Trim(), @"[\s-]", "");
            return Regex.IsMatch(digits, @"^\+?[0-9]{4,15}$");
        }
    }
}
