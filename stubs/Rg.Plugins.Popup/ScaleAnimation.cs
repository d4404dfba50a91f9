// Stand-in for Rg.Plugins.Popup's ScaleAnimation, MoveAnimationOptions and the XAML type converters
// of its properties. There is no screen to animate on, so the animation is kept as set.
using System.Globalization;
using EasingTypeConverter = Rg.Plugins.Popup.Converters.TypeConverters.EasingTypeConverter;
using UintTypeConverter = Rg.Plugins.Popup.Converters.TypeConverters.UintTypeConverter;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation
    {
        [TypeConverter(typeof(UintTypeConverter))]
        public uint DurationIn { get; set; } = 200;

        [TypeConverter(typeof(UintTypeConverter))]
        public uint DurationOut { get; set; } = 200;

        [TypeConverter(typeof(EasingTypeConverter))]
        public Easing EasingIn { get; set; } = Easing.Linear;

        [TypeConverter(typeof(EasingTypeConverter))]
        public Easing EasingOut { get; set; } = Easing.Linear;

        public bool HasBackgroundAnimation { get; set; } = true;

        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;

        public double ScaleIn { get; set; } = 0.8;

        public double ScaleOut { get; set; } = 0.8;
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Converters.TypeConverters
{
    public class UintTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
            => uint.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public class EasingTypeConverter : TypeConverter
    {
        // The names are those of Xamarin.Forms' Easing fields (SinIn, SinOut, Linear, ...).
        public override object ConvertFromInvariantString(string value)
            => new Xamarin.Forms.EasingTypeConverter().ConvertFromInvariantString(value);
    }
}
