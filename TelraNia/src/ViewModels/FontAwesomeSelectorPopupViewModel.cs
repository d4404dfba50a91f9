/*
 * Shows an icon picker popup. It starts with the full built-in list, narrows it each time
 * SearchIcons runs with the typed text, and on IconSelected sends the current SelectedIcon under
 * "SelectedIconChanged" before closing all popups. IconSelected takes no parameter, so the binding
 * must already have set SelectedIcon when it runs. Icons and SelectedIcon raise PropertyChanged
 * only when the new value differs by Equals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using TelraNia.Models;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Icon picker popup, built like the country picker. AllIcons holds the Font Awesome glyphs
    /// that the app's own screens use; Icons is the filtered view that the list binds to.
    /// </summary>
    public class FontAwesomeSelectorPopupViewModel : BaseViewModel
    {
        private INavigation Navigation { get; }

        private List<FontawesomeIcon> _icons;
        public List<FontawesomeIcon> Icons
        {
            get => _icons;
            set
            {
                if (Equals(_icons, value)) return;
                _icons = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The entries are sorted by name, and a filtered result keeps that order; for example the
        /// text "mo" yields mobile, then mobile-alt.
        /// </summary>
        private List<FontawesomeIcon> AllIcons { get; } = new List<FontawesomeIcon>
        {
            new FontawesomeIcon { Name = "chevron-right", Value = "\uf054" },
            new FontawesomeIcon { Name = "clock", Value = "\uf017" },
            new FontawesomeIcon { Name = "envelope", Value = "\uf0e0" },
            new FontawesomeIcon { Name = "info-circle", Value = "\uf05a" },
            new FontawesomeIcon { Name = "layer-group", Value = "\uf5fd" },
            new FontawesomeIcon { Name = "map-marked-alt", Value = "\uf5a0" },
            new FontawesomeIcon { Name = "map-marker-alt", Value = "\uf3c5" },
            new FontawesomeIcon { Name = "minus-circle", Value = "\uf056" },
            new FontawesomeIcon { Name = "mobile", Value = "\uf10b" },
            new FontawesomeIcon { Name = "mobile-alt", Value = "\uf3cd" },
            new FontawesomeIcon { Name = "paperclip", Value = "\uf0c6" },
            new FontawesomeIcon { Name = "phone", Value = "\uf095" },
            new FontawesomeIcon { Name = "phone-square", Value = "\uf098" },
            new FontawesomeIcon { Name = "play-circle", Value = "\uf144" },
            new FontawesomeIcon { Name = "plus-circle", Value = "\uf055" },
            new FontawesomeIcon { Name = "times-circle", Value = "\uf057" },
            new FontawesomeIcon { Name = "trash-alt", Value = "\uf2ed" },
            new FontawesomeIcon { Name = "user-edit", Value = "\uf4ff" }
        };

        FontawesomeIcon _selectedIcon;
        public FontawesomeIcon SelectedIcon
        {
            get => _selectedIcon;
            set
            {
                // Re-selecting the same icon raises no change notification.
                if (Equals(_selectedIcon, value)) return;
                _selectedIcon = value;
                RaisePropertyChanged();
            }
        }

        public FontAwesomeSelectorPopupViewModel(IUserDialogs userDialogs, INavigation navigation) : base(userDialogs)
        {
            Navigation = navigation;
            // Icons starts as this same list object, not a copy, which the empty-search case
            // relies on when it hands AllIcons back.
            Icons = AllIcons;
        }

        /// <summary>
        /// Each non-empty search builds a new list, so the Icons setter always raises a change. For
        /// example "PH" becomes "ph" and keeps phone and phone-square, while "circle" keeps nothing
        /// because info-circle and the others only end with it.
        /// </summary>
        public Command SearchIcons => new Command<string>(searchText =>
        {
            // Prefix match on the icon name, ignoring case; empty text restores the full list.
            Icons = string.IsNullOrEmpty(searchText) ? AllIcons : AllIcons.Where(x => x.Name.ToLower().StartsWith(searchText.ToLower())).ToList();
        });

        /// <summary>
        /// The sender is read from SelectedIcon when the command runs, so whatever the list last
        /// selected is what the listeners receive.
        /// </summary>
        public ICommand IconSelected => new Command(async () =>
        {
            // The choice is broadcast with the icon as sender, then the popups are closed.
            MessagingCenter.Send(SelectedIcon, "SelectedIconChanged");
            await Navigation.PopAllPopupAsync();
        });
    }
}
