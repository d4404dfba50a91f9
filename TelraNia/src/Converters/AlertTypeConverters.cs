using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using TelraNia.Models.Enums;
using Xamarin.Forms;

namespace TelraNia.Converter
{
    static class AlertTypeValue
    {
        /// <summary>
        /// The alert type as its JSON name ("alarm", "alert", "sos", "position", "missionAlarm",
        /// ...), whether it is bound as the enum or as the text the server sends.
        /// </summary>
        internal static string Name(object value)
        {
            switch (value)
            {
                case AlertType alertType:
                    // The name the enum carries for JSON; none for a value outside it.
                    return typeof(AlertType).GetField(alertType.ToString())?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? "";
                case string text:
                    return text;
                default:
                    return "";
            }
        }

        internal static bool Is(object value, string name) => string.Equals(Name(value), name, StringComparison.OrdinalIgnoreCase);

        internal static Color Resource(string key) => (Color)Application.Current.Resources[key];
    }

    /// <summary>
    /// The colour of an alert type: yellow for alerts, red for alarms, mission alarms and SOS,
    /// green for the rest. The parameter picks "backgroundGradientStart",
    /// "backgroundGradientEnd" or "borderColor"; any other parameter gives the text colour.
    /// </summary>
    public class AlertTypeToPrimaryColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string colour = AlertTypeValue.Is(value, "alert") ? "Yellow"
                : AlertTypeValue.Is(value, "alarm") || AlertTypeValue.Is(value, "missionAlarm") || AlertTypeValue.Is(value, "sos") ? "Red"
                : "Green";

            switch (parameter as string)
            {
                case "backgroundGradientStart":
                    return AlertTypeValue.Resource(colour + "GradientStartColor");
                case "backgroundGradientEnd":
                    return AlertTypeValue.Resource(colour + "GradientEndColor");
                case "borderColor":
                    return AlertTypeValue.Resource(colour == "Green" ? "BlueDark" : colour + "Border");
                default:
                    return AlertTypeValue.Resource(colour == "Yellow" ? "YellowDark" : colour == "Red" ? "RedPrimary" : "BlueDark");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The list icon of an alert type (as a resource:// address, like the view models' icons); the parameter "closedAlert" gives the grey icon of a closed
    /// alert where there is one.
    /// </summary>
    public class AlertTypeToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var closed = "closedAlert".Equals(parameter as string);
            string icon;
            if (AlertTypeValue.Is(value, "alert"))
                icon = closed ? "alert_grey" : "alert_white";
            else if (AlertTypeValue.Is(value, "alarm"))
                icon = closed ? "alarm_grey" : "alarm_white";
            else
                icon = AlertDetailsIcon(value);
            return $"resource://TelraNia.Svg.{icon}.svg";
        }

        internal static string AlertDetailsIcon(object value)
        {
            switch (AlertTypeValue.Name(value))
            {
                case "alarm": return "alarm_white";
                case "missionAlarm": return "mission_alarm_white";
                case "sos": return "lifesaver_white";
                case "position":
                case "missionPosition": return "personPin_white";
                case "userTracking":
                case "trackingSubscriberNotification": return "trackMe_white";
                default: return "alert_white";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The white icon of an alert type, as the alert details header shows it.
    /// </summary>
    public class AlertTypeToAlertDetailsIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return $"resource://TelraNia.Svg.{AlertTypeToImageSourceConverter.AlertDetailsIcon(value)}.svg";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
