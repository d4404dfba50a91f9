/*
 * Located device as returned by the web service and bound to views. Each JSON-mapped property
 * raises PropertyChanged only when its value changes, and IsIos is derived from DeviceOs rather
 * than stored. Wire names keep the service's casing, such as deviceOS, sentTS and updateTS, which
 * is why the naming warning is suppressed. PlaceName has no JSON mapping and starts as an empty
 * string.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace TelraNia.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "because the naming is used by the webservice")]
    public class PositioningDevice : INotifyPropertyChanged
    {
        private bool isIos;

        private string deviceOs;

        private string deviceId;

        private Position position;

        private string userName;

        private DateTime sentTs;

        private string status;

        private string deviceName;

        private long messageId;

        private DateTime updateTs;

        private long userId;

        private string channel;

        /// <summary>
        /// Starts as an empty string rather than null, so bindings that read PlaceName before it is
        /// set get an empty string.
        /// </summary>
        private string placeName = "";

        /// <summary>
        /// Maps the service key deviceOS, whose capitalization differs from the property name.
        /// </summary>
        [JsonProperty("deviceOS")]
        public string DeviceOs
        {
            get => this.deviceOs;
            set
            {
                if (string.Equals(this.deviceOs, value))
                {
                    return;
                }

                this.deviceOs = value;
                // IsIos has no setter of its own, so its change is announced here whenever
                // DeviceOs changes. Without this line, bindings on IsIos would keep showing the
                // old result.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsIos)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DeviceOs)));
            }
        }

        [JsonProperty("deviceId")]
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

        [JsonProperty("position")]
        public Position Position
        {
            get => this.position;
            set
            {
                // Position has no Equals override, so this compares references. A freshly
                // deserialized Position with equal coordinates still counts as a change and raises
                // the event.
                if (object.Equals(this.position, value))
                {
                    return;
                }

                this.position = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Position)));
            }
        }

        [JsonProperty("userName")]
        public string UserName
        {
            get => this.userName;
            set
            {
                if (string.Equals(this.userName, value))
                {
                    return;
                }

                this.userName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.UserName)));
            }
        }

        [JsonProperty("sentTS")]
        public DateTime SentTs
        {
            get => this.sentTs;
            set
            {
                // DateTime.Equals compares ticks only. Two values with the same ticks but a
                // different Kind count as equal and raise no event.
                if (DateTime.Equals(this.sentTs, value))
                {
                    return;
                }

                this.sentTs = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.SentTs)));
            }
        }

        [JsonProperty("status")]
        public string Status
        {
            get => this.status;
            set
            {
                if (string.Equals(this.status, value))
                {
                    return;
                }

                this.status = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Status)));
            }
        }

        [JsonProperty("deviceName")]
        public string DeviceName
        {
            get => this.deviceName;
            set
            {
                if (string.Equals(this.deviceName, value))
                {
                    return;
                }

                this.deviceName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DeviceName)));
            }
        }

        [JsonProperty("messageId")]
        public long MessageId
        {
            get => this.messageId;
            set
            {
                if (this.messageId == value)
                {
                    return;
                }

                this.messageId = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.MessageId)));
            }
        }

        [JsonProperty("updateTS")]
        public DateTime UpdateTs
        {
            get => this.updateTs;
            set
            {
                // Same tick-only comparison as SentTs, so a change in Kind alone is not reported.
                if (DateTime.Equals(this.updateTs, value))
                {
                    return;
                }

                this.updateTs = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.UpdateTs)));
            }
        }

        [JsonProperty("userId")]
        public long UserId
        {
            get => this.userId;
            set
            {
                if (this.userId == value)
                {
                    return;
                }

                this.userId = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.UserId)));
            }
        }

        [JsonProperty("channel")]
        public string Channel
        {
            get => this.channel;
            set
            {
                if (string.Equals(this.channel, value))
                {
                    return;
                }

                this.channel = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Channel)));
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

        /// <summary>
        /// Computed on every read from DeviceOs. Its change notification is raised by the DeviceOs
        /// setter.
        /// </summary>
        public bool IsIos
        {
            get
            {
                // Case-insensitive under the invariant culture: "iOS" and "IOS" give true, while
                // null, empty or "android" give false. The empty check keeps Equals from being
                // called on a null string.
                if (!string.IsNullOrEmpty(this.DeviceOs) && this.DeviceOs.Equals("ios", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Applies NonSerialized to the compiler-generated delegate field, so subscribers are not
        /// carried along by runtime serialization.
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
