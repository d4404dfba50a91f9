/*
 * Maps one device from JSON and lets a bound view follow the single field that changes later. Only
 * IsCurrentDevice has a backing field and a change event; the JSON-mapped properties raise nothing
 * when set.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace TelraNia.Models
{
    /// <summary>
    /// A device registered to the user. IsCurrentDevice is set by the app after the list is shown,
    /// so it notifies; IsIOS and HasPushToken are derived on each read.
    /// </summary>
    public class Device : INotifyPropertyChanged
    {
        private bool isCurrentDevice;

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("os")]
        public string Os { get; set; }

        [JsonProperty("pushToken")]
        public string PushToken { get; set; }

        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        [JsonProperty("updated")]
        public DateTime Updated { get; set; }

        public bool IsCurrentDevice
        {
            get => this.isCurrentDevice;
            set
            {
                // Returning early on an equal value means setting true twice fires PropertyChanged
                // only once.
                if (this.isCurrentDevice == value)
                {
                    return;
                }

                this.isCurrentDevice = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsCurrentDevice)));
            }
        }

        /// <summary>
        /// A null or empty Os gives false; "iOS" and "IOS" match, while "iPadOS" does not, since
        /// the whole string must equal ios.
        /// </summary>
        public bool IsIOS => !string.IsNullOrEmpty(this.Os) && this.Os.Equals("ios", StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// An empty token counts the same as a missing one.
        /// </summary>
        public bool HasPushToken => !string.IsNullOrEmpty(this.PushToken);

        /// <summary>
        /// NonSerialized on the event's backing field keeps subscribers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
