/*
 * Shows a popup that picks a sticker for one Flic button. The constructor keeps the navigation and
 * the button, then starts loading every sticker from LocalDbService into AvailableStickers.
 * StickerSelected writes the picked sticker's name onto the button, stores the pairing under the
 * button's Uuid and closes the popups, while ClosePopup closes them without saving. Each property
 * setter compares the new value with Equals and raises PropertyChanged only when it differs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using TelraNia.Models.Flic;
using TelraNia.Models.LocalDbModels;
using TelraNia.Services;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Sticker picker for one Flic button, opened from FlicButtonViewModel. The choice is set on
    /// the shown button and saved in the local database by the button's Uuid.
    /// </summary>
    public class FlicStickerSelectorPopupViewModel : BaseViewModel
    {
        private readonly INavigation _navigation;

        private TAFlicButton _flicButton;
        public TAFlicButton FlicButton
        {
            get => _flicButton;
            set
            {
                if (Equals(_flicButton, value)) return;
                _flicButton = value;
                RaisePropertyChanged(nameof(FlicButton));
            }
        }

        private List<FlicButtonSticker> _availableStickers = new List<FlicButtonSticker>();
        public List<FlicButtonSticker> AvailableStickers
        {
            get => _availableStickers;
            set
            {
                if (Equals(_availableStickers, value)) return;
                _availableStickers = value;
                RaisePropertyChanged(nameof(AvailableStickers));
            }
        }

        private FlicButtonSticker _selectedSticker;
        public FlicButtonSticker SelectedSticker
        {
            get => _selectedSticker;
            set
            {
                if (Equals(_selectedSticker, value)) return;
                _selectedSticker = value;
                RaisePropertyChanged(nameof(SelectedSticker));
            }
        }

        public FlicStickerSelectorPopupViewModel(IUserDialogs userDialogs, INavigation navigation, TAFlicButton button) : base(userDialogs)
        {
            _navigation = navigation;
            FlicButton = button;
            // Not awaited; the list fills in when the database answers.
            LoadStickers();
        }

        /// <summary>
        /// A new list is assigned instead of filling the existing one, so the setter's Equals check
        /// sees a different object and the bound list refreshes.
        /// </summary>
        private async Task LoadStickers()
        {
            AvailableStickers = new List<FlicButtonSticker>(await LocalDbService.GetAllStickers());
        }

        public ICommand StickerSelected => new Command(async (selected) =>
        {
            // A cleared selection passes null, which changes nothing.
            if (!(selected is FlicButtonSticker sticker) || FlicButton == null)
            {
                return;
            }

            // The in-memory button changes first and the database write follows; the popups close
            // only after that write has finished.
            FlicButton.StickerName = sticker.StickerName;
            await LocalDbService.AddSticker(FlicButton.Uuid, sticker.StickerName);
            // PopAllPopupAsync closes every popup on the stack, not only this picker.
            await _navigation.PopAllPopupAsync();
        });

        public ICommand ClosePopup => new Command(async () =>
        {
            await _navigation.PopAllPopupAsync();
        });
    }
}
