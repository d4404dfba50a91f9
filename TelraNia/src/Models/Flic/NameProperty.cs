/*
 * Each field is built once, when the class is first used, and takes its PropertyName from nameof.
 * Renaming a TAFlicButton property therefore updates the string or breaks the build, instead of
 * leaving a stale name behind.
 */
using System.ComponentModel;

namespace TelraNia.Models.Flic
{
    /// <summary>
    /// Ready-made change arguments, one per TAFlicButton property, so a change allocates none.
    /// </summary>
    internal static class NameProperty
    {
        /// <summary>
        /// One instance can be shared across all buttons because the arguments carry only a
        /// property name, not a sender or a value.
        /// </summary>
        public static readonly PropertyChangedEventArgs LastKnownBatteryLevel = new PropertyChangedEventArgs(nameof(TAFlicButton.LastKnownBatteryLevel));
        public static readonly PropertyChangedEventArgs Name = new PropertyChangedEventArgs(nameof(TAFlicButton.Name));
        public static readonly PropertyChangedEventArgs Address = new PropertyChangedEventArgs(nameof(TAFlicButton.Address));
        public static readonly PropertyChangedEventArgs ConnectionState = new PropertyChangedEventArgs(nameof(TAFlicButton.ConnectionState));
        public static readonly PropertyChangedEventArgs FirmwareVersion = new PropertyChangedEventArgs(nameof(TAFlicButton.FirmwareVersion));
        public static readonly PropertyChangedEventArgs PressCount = new PropertyChangedEventArgs(nameof(TAFlicButton.PressCount));
        public static readonly PropertyChangedEventArgs Uuid = new PropertyChangedEventArgs(nameof(TAFlicButton.Uuid));
        public static readonly PropertyChangedEventArgs IsUnpaired = new PropertyChangedEventArgs(nameof(TAFlicButton.IsUnpaired));
        /// <summary>
        /// A new notifying TAFlicButton property needs its own field here to be raised the same
        /// way.
        /// </summary>
        public static readonly PropertyChangedEventArgs StickerName = new PropertyChangedEventArgs(nameof(TAFlicButton.StickerName));
    }
}
