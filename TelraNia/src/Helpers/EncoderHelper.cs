using System.Globalization;
using System.Text.RegularExpressions;

namespace TelraNia.Helpers
{
    public static class EncoderHelper
    {
        /// <summary>
        /// Turns the \uXXXX escapes that the server puts in place of non-ASCII characters back
        /// into the characters. Other text passes unchanged; null stays null.
        /// </summary>
        public static string DecodeEncodedNonAsciiCharacters(string value)
        {
            if (value == null)
                return null;
            return Regex.Replace(value, @"\\u(?<Value>[a-fA-F0-9]{4})",
                m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }
    }
}
