/*
 * Bindable start tile with title, image, command, enabled flag, gradient and border colors, and an
 * optional badge. Each setter writes and raises PropertyChanged only when the new value differs
 * from the stored one, so views bound to a tile redraw only on real changes. The equality test
 * differs by property type: ordinal for strings, == for bools and colors, and object.Equals for
 * the command.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelraNia.Models
{
    public class StartAction : INotifyPropertyChanged
    {
        private string title;

        private string image;

        private ICommand action;

        private bool isEnabled;

        private Color startGradientColor;

        private Color endGradientColor;

        private Color borderColor;

        private bool hasBadge;

        private string badgeText;

        public string Title
        {
            get => this.title;
            set
            {
                // Ordinal, case-sensitive comparison, so "Start" and "start" differ; two nulls are
                // equal and raise nothing.
                if (string.Equals(this.title, value))
                {
                    return;
                }

                this.title = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Title)));
            }
        }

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

        public ICommand Action
        {
            get => this.action;
            set
            {
                // object.Equals falls back to reference equality unless the command type overrides
                // Equals. A new Command instance without such an override raises the event even
                // when it wraps the same delegate.
                if (object.Equals(this.action, value))
                {
                    return;
                }

                this.action = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Action)));
            }
        }

        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                if (this.isEnabled == value)
                {
                    return;
                }

                this.isEnabled = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsEnabled)));
            }
        }

        public Color StartGradientColor
        {
            get => this.startGradientColor;
            set
            {
                // Color is a Xamarin.Forms struct whose == compares its components. Setting an
                // identical color, such as the same red built twice, therefore raises nothing.
                if (this.startGradientColor == value)
                {
                    return;
                }

                this.startGradientColor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.StartGradientColor)));
            }
        }

        public Color EndGradientColor
        {
            get => this.endGradientColor;
            set
            {
                if (this.endGradientColor == value)
                {
                    return;
                }

                this.endGradientColor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.EndGradientColor)));
            }
        }

        public Color BorderColor
        {
            get => this.borderColor;
            set
            {
                if (this.borderColor == value)
                {
                    return;
                }

                this.borderColor = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.BorderColor)));
            }
        }

        /// <summary>
        /// Toggled separately from BadgeText, so clearing the flag leaves the stored text in place.
        /// </summary>
        public bool HasBadge
        {
            get => this.hasBadge;
            set
            {
                if (this.hasBadge == value)
                {
                    return;
                }

                this.hasBadge = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.HasBadge)));
            }
        }

        public string BadgeText
        {
            get => this.badgeText;
            set
            {
                if (string.Equals(this.badgeText, value))
                {
                    return;
                }

                this.badgeText = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.BadgeText)));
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
