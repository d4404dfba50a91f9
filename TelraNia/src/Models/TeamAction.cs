using System;
using System.ComponentModel;
using System.Windows.Input;

namespace TelraNia.Models
{
    /// <summary>
    /// An action tile on the team page, also handed on as navigation data. Image changes while the
    /// tile is shown, so it notifies; the other members are set once.
    /// </summary>
    public class TeamAction : INotifyPropertyChanged
    {
        private string image;

        public string Title { get; set; }

        public string Description { get; set; }

        public string Image
        {
            get => this.image;
            set
            {
                if (string.Equals(this.image, value))
                {
                    return;
                }

                this.image = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Image)));
            }
        }

        public ICommand Action { get; set; }

        public string ActionName { get; set; }

        public long TeamId { get; set; }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
