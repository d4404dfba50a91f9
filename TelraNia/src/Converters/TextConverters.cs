using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using TelraNia.Helpers;
using Xamarin.Forms;

namespace TelraNia.Converter
{
    /// <summary>
    /// Server text with \uXXXX escapes → readable text.
    /// </summary>
    public class DecodedTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EncoderHelper.DecodeEncodedNonAsciiCharacters(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Decodes the escapes, then turns HTML into plain text for the one-line previews: line
    /// breaks and paragraphs become spaces, tags go, entities are decoded.
    /// </summary>
    public class ConvertAndHtmlToText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = EncoderHelper.DecodeEncodedNonAsciiCharacters(value as string);
            if (string.IsNullOrEmpty(text))
                return text;
            text = Regex.Replace(text, @"<\s*(br|/p|/div|/li)\s*/?>", " ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            text = WebUtility.HtmlDecode(text);
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
