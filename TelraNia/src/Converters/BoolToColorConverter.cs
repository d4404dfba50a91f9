/*
 * Picks one of two colours for a bound bool, with the pair fixed when the converter is made, so
 * each colour pair needs its own instance.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelraNia
{
    /// <summary>
    /// A bool → one of two colours given when the converter is made.
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        readonly Color _trueColor;
        readonly Color _falseColor;

        public BoolToColorConverter(Color trueColor, Color falseColor)
        {
            _trueColor = trueColor;
            _falseColor = falseColor;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives the true colour; false, null or any value that is not a bool
            // gives the false colour.
            return value is bool b && b ? _trueColor : _falseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
