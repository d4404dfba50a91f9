/*
 * Maps a Flic library button object onto the app's own TAFlicButton model, so shared code can use
 * button data without the Android library types. The listener and the scan callback both call it
 * to build the messages they send.
 */
using IO.Flic.Flic2libandroid;
using TelraNia.Models.Flic;

namespace TelraNia.Droid.DependencyServices
{
    public static class FlicButtonHelpers
    {
        public static TAFlicButton ConvertToTAFlicButton(Flic2Button button)
        {
            // Null input yields null rather than throwing.
            if (button == null)
            {
                return null;
            }

            var tAFlicButton = new TAFlicButton()
            {
                Address = button.BdAddr,
                ConnectionState = button.ConnectionState,
                FirmwareVersion = button.FirmwareVersion,
                Name = button.Name,
                PressCount = button.PressCount,
                Uuid = button.Uuid,
                IsUnpaired = button.IsUnpaired,
            };

            // Battery data is copied only when the library has a reading; otherwise the model
            // keeps its default.
            if (button.LastKnownBatteryLevel != null)
            {
                tAFlicButton.LastKnownBatteryLevel = new Models.Flic.BatteryLevel()
                {
                    EstimatedPercentage = button.LastKnownBatteryLevel.EstimatedPercentage,
                    Voltage = button.LastKnownBatteryLevel.Voltage,
                    TimestampUtc = button.LastKnownBatteryLevel.TimestampUtcMs
                };
            }

            return tAFlicButton;
        }
    }
}
