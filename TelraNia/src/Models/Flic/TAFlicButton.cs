/*
 * Observable model of one Flic button whose setters raise PropertyChanged only when a value
 * actually changes, so bound views refresh without redundant notifications. Each setter compares
 * the stored field with the new value and returns early on equality. Otherwise it stores the value
 * and passes the matching NameProperty event args to OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelraNia.Models.Flic
{
    public class TAFlicButton : INotifyPropertyChanged
    {
        private BatteryLevel lastKnownBatteryLevel;
        /// <summary>
        /// Name and StickerName start with non-null defaults, while Address and Uuid start as null
        /// until they are set.
        /// </summary>
        private string name = "New Flic button";
        private string address;
        private int connectionState;
        private int firmwareVersion;
        private int pressCount;
        private string uuid;
        private bool isUnpaired;
        private string stickerName = "";

        /// <summary>
        /// Keeps the event's delegate field out of binary serialization, so subscribers are not
        /// written along with the button's data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public BatteryLevel LastKnownBatteryLevel
        {
            get => this.lastKnownBatteryLevel;

            set
            {
                // BatteryLevel does not override Equals, so this compares references. Assigning a
                // fresh reading with identical values still raises the event, while assigning null
                // over null does not.
                if (object.Equals(this.lastKnownBatteryLevel, value))
                {
                    return;
                }

                this.lastKnownBatteryLevel = value;
                this.OnPropertyChanged(NameProperty.LastKnownBatteryLevel);
            }
        }

        public string Name
        {
            get => this.name;

            set
            {
                // Ordinal comparison is case-sensitive, so renaming "Flic" to "flic" counts as a
                // change and notifies listeners.
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.name = value;
                this.OnPropertyChanged(NameProperty.Name);
            }
        }

        public string Address
        {
            get => address;

            set
            {
                if (string.Equals(address, value, StringComparison.Ordinal))
                {
                    return;
                }

                address = value;
                OnPropertyChanged(NameProperty.Address);
            }
        }

        public int ConnectionState
        {
            get => connectionState;

            set
            {
                // Integer and bool setters use ==, so setting the same value again, for example
                // ConnectionState 2 to 2, raises nothing.
                if (connectionState == value)
                {
                    return;
                }

                connectionState = value;
                OnPropertyChanged(NameProperty.ConnectionState);
            }
        }

        public int FirmwareVersion
        {
            get => firmwareVersion;

            set
            {
                if (firmwareVersion == value)
                {
                    return;
                }

                firmwareVersion = value;
                OnPropertyChanged(NameProperty.FirmwareVersion);
            }
        }

        public int PressCount
        {
            get => pressCount;

            set
            {
                if (pressCount == value)
                {
                    return;
                }

                pressCount = value;
                OnPropertyChanged(NameProperty.PressCount);
            }
        }

        public string Uuid
        {
            get => uuid;

            set
            {
                if (string.Equals(uuid, value, StringComparison.Ordinal))
                {
                    return;
                }

                uuid = value;
                OnPropertyChanged(NameProperty.Uuid);
            }
        }

        public bool IsUnpaired
        {
            get => isUnpaired;

            set
            {
                if (isUnpaired == value)
                {
                    return;
                }

                isUnpaired = value;
                OnPropertyChanged(NameProperty.IsUnpaired);
            }
        }

        public string StickerName
        {
            get => stickerName;

            set
            {
                if (String.Equals(stickerName, value, StringComparison.Ordinal))
                {
                    return;
                }

                stickerName = value;
                OnPropertyChanged(NameProperty.StickerName);
            }
        }

        /// <summary>
        /// The null-conditional invoke skips raising when nothing is subscribed. The method is
        /// protected so derived types can raise notifications for their own properties.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => this.PropertyChanged?.Invoke(this, eventArgs);
    }
}
