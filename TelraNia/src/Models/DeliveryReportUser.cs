using System;
using System.Collections.Generic;
using System.ComponentModel;
using TelraNia.Models.Enums;

namespace TelraNia.Models
{
    /// <summary>
    /// One recipient in a delivery report with the devices the alert went to. DeliveryState can
    /// still rise while the row is shown, so it notifies.
    /// </summary>
    public class DeliveryReportUser : INotifyPropertyChanged
    {
        private DeliveryState deliveryState;

        public long Id { get; set; }

        public string UserName { get; set; }

        public string ProfilePhoto { get; set; }

        public string DeviceName { get; set; }

        public List<DeliveryReportDevice> Devices { get; set; }

        public DeliveryState DeliveryState
        {
            get => this.deliveryState;
            set
            {
                if (this.deliveryState == value)
                {
                    return;
                }

                this.deliveryState = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DeliveryState)));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
