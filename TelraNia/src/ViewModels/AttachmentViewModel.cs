using System.ComponentModel;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using TelraNia.Views;
using Xamarin.Forms;

namespace TelraNia.Models
{
    /// <summary>
    /// One attachment tile in a timeline or alert. The XAML maps it under TelraNia.Models. The
    /// owners swap in a new Attachment once its image preview is made, so the tile rebinds.
    /// </summary>
    public class AttachmentViewModel : INotifyPropertyChanged
    {
        private Attachment _attachment;
        public Attachment Attachment
        {
            get => _attachment;
            set
            {
                if (Equals(_attachment, value))
                {
                    return;
                }

                _attachment = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Attachment)));
            }
        }

        public AttachmentViewModel(Attachment attachment)
        {
            _attachment = attachment;
        }

        /// <summary>
        /// Opens the current attachment in the attachment popup.
        /// </summary>
        public ICommand OpenAttachment => new Command(async () =>
        {
            await PopupNavigation.Instance.PushAsync(new AttachmentPopupView(Attachment));
        });

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
