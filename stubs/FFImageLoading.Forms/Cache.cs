// Stand-in for FFImageLoading.Cache.CacheType (FFImageLoading) and the XAML converters of CachedImage's cache
// settings ("Memory"; a duration written as a number of milliseconds or as a TimeSpan).
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}

namespace FFImageLoading.Forms.Converters
{
    public class CacheTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            return (FFImageLoading.Cache.CacheType)Enum.Parse(typeof(FFImageLoading.Cache.CacheType), value.Trim(), true);
        }
    }

    public class CacheDurationConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            if (long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var milliseconds))
                return TimeSpan.FromMilliseconds(milliseconds);
            return TimeSpan.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }
    }
}
