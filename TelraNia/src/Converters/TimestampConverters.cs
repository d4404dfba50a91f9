using System;
using System.Globalization;
using Humanizer;
using TelraNia.Resources;
using Xamarin.Forms;

namespace TelraNia.Converter
{
    static class TimestampValue
    {
        /// <summary>
        /// The bound DateTime, DateTimeOffset (in local time) or date text; null for anything else.
        /// </summary>
        internal static DateTime? Read(object value)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime;
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.LocalDateTime;
                case string text when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeLocal, out var parsed):
                    return DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
                default:
                    return null;
            }
        }

        internal static CultureInfo Culture => AppResources.Culture ?? CultureInfo.CurrentUICulture;
    }

    /// <summary>
    /// A time → "5 minutes ago" in the app's culture.
    /// </summary>
    public class TimeStampToHumanTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var time = TimestampValue.Read(value);
            return time?.Humanize(culture: TimestampValue.Culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A time → date and time in the app's culture; the parameter "shortTimestamp" gives the short
    /// form.
    /// </summary>
    public class TimestampCultureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var time = TimestampValue.Read(value);
            if (time == null)
                return null;
            var local = time.Value.Kind == DateTimeKind.Utc ? time.Value.ToLocalTime() : time.Value;
            return "shortTimestamp".Equals(parameter as string)
                ? local.ToString("g", TimestampValue.Culture)
                : local.ToString("f", TimestampValue.Culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A time → short date and time in the app's culture.
    /// </summary>
    public class ShortTimestampCultureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new TimestampCultureConverter().Convert(value, targetType, "shortTimestamp", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A timeline group key (yyyyMMdd) → the day written out in the app's culture.
    /// </summary>
    public class SortedDateStringToCultureDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string key && DateTime.TryParseExact(key, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                return day.ToString("D", TimestampValue.Culture);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
