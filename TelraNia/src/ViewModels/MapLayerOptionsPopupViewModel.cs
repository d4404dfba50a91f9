/*
 * Backs a popup for choosing the map layer. A chosen type is saved as the DefaultMapType
 * preference, and a MapStyleChangedEvent message tells subscribers to restyle. IsDarkMode is set
 * once, in the constructor, when the current theme is "Dark".
 */
using Acr.UserDialogs;
using System.Windows.Input;
using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.Themes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class MapLayerOptionsPopupViewModel : BaseViewModel
    {
        bool _isDarkMode = false;
        public bool IsDarkMode
        {
            get { return _isDarkMode; }
            set
            {
                if (_isDarkMode == value)
                    return;
                _isDarkMode = value;
                RaisePropertyChanged("IsDarkMode");
            }
        }

        public MapLayerOptionsPopupViewModel(IUserDialogs userDialogs, INavigation navigation) : base(userDialogs)
        {
            if (ThemeHelper.CurrentTheme == "Dark")
                IsDarkMode = true;
        }

        public ICommand SetMapType => new Command((maptype) =>
        {
            // The command parameter is stored in its ToString form, so it must not be null.
            Preferences.Set("DefaultMapType", maptype.ToString());
            MessagingCenter.Send("", "MapStyleChangedEvent");
        });

        
    }
}
