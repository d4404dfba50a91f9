using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelraNia.Helpers
{
    /// <summary>
    /// An item of a pick list: the data, whether the user selected it, and whether it can be
    /// picked now. Selected and IsEnabled change while bound, so both notify.
    /// </summary>
    public class SelectableData<T> : INotifyPropertyChanged
    {
        public T Data { get; set; }

        bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                    return;
                _selected = value;
                OnPropertyChanged();
            }
        }

        bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
