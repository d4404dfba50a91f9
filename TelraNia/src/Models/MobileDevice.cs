/*
 * Device entry for data binding that tracks name, id, place name, a place-name flag and a
 * Position. Each setter stores a new value and raises PropertyChanged with that property's name.
 * Both steps are skipped when the value equals the stored one, so bound views refresh only on real
 * changes.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace TelraNia.Models
{
    public class MobileDevice : INotifyPropertyChanged
    {
        private string deviceName;

        private string deviceId;

        private Position position;

        private string placeName;

        private bool hasPlaceName;

        public string DeviceName
        {
            get => this.deviceName;
            set
            {
                // string.Equals is ordinal and case-sensitive, so changing "Phone" to "phone"
                // still raises the event, while two nulls count as equal.
                if (string.Equals(this.deviceName, value))
                {
                    return;
                }

                this.deviceName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DeviceName)));
            }
        }

        public string DeviceId
        {
            get => this.deviceId;
            set
            {
                if (string.Equals(this.deviceId, value))
                {
                    return;
                }

                this.deviceId = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DeviceId)));
            }
        }

        public Position Position
        {
            get => this.position;
            set
            {
                // Position does not override Equals, so this is a reference check. Assigning a new
                // Position with the same Lat and Lng still raises PropertyChanged.
                if (object.Equals(this.position, value))
                {
                    return;
                }

                this.position = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Position)));
            }
        }

        public string PlaceName
        {
            get => this.placeName;
            set
            {
                if (string.Equals(this.placeName, value))
                {
                    return;
                }

                this.placeName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.PlaceName)));
            }
        }

        public bool HasPlaceName
        {
            get => this.hasPlaceName;
            set
            {
                if (this.hasPlaceName == value)
                {
                    return;
                }

                this.hasPlaceName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.HasPlaceName)));
            }
        }

        /// <summary>
        /// Applies NonSerialized to the compiler-generated delegate field behind the event, so
        /// subscribers are not carried along by runtime serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes raising the event a no-op when nothing is subscribed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
