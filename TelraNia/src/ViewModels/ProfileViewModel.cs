/*
 * The view model behind the profile page. Init sets the pause switches from the stored stop times
 * and subscribes to the page-closed and company-change messages. It then checks biometric
 * availability and fetches the profile through GetMe, which fills the profile, contacts, devices
 * and customer and then reloads the button list. Each appearance resubscribes to click,
 * scan-completed and theme messages and reloads the buttons, and disappearing unsubscribes and
 * stops a running scan. The pause switches and their interval pickers call each other's setters
 * and write stop times into the cached session user, so switch and picker stay in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Media;
using Plugin.Media.Abstractions;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Flic;
using TelraNia.Models.Responses;
using TelraNia.Resources;
using TelraNia.Services;
using TelraNia.Themes;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// The Profile tab: who I am and for which company, my SOS contacts and devices, language,
    /// theme, local authentication, the hidden-location and silent pauses, and my Flic buttons.
    /// </summary>
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the user whose settings are read and written here (local authentication, the two
        /// stop timestamps, the selected customer); each write is followed by InsertUserIntoCache
        /// so the stored user holds the change.
        /// </summary>
        private readonly IUserSession _userSession;
        /// <summary>
        /// Supplies the button list and starts and stops the scan; LoadFlicButtons treats a null
        /// service as no access.
        /// </summary>
        private readonly IFlicService _flicService;
        /// <summary>
        /// One serializer is reused for every stream read in GetMe and UploadProfilePhoto.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        /// <summary>
        /// Set by ProfileView on every appearance. Flashes the Flic tile whose AutomationId is the
        /// given button Uuid.
        /// </summary>
        public Func<string, Task> AnimateButtonPanel { get; set; }

        /// <summary>
        /// Set by ProfileView on every appearance. Gives the Flic tiles the current theme's colour
        /// again, since the flash leaves a fixed colour behind.
        /// </summary>
        public Action SetFlicButtonPanelTheme { get; set; }

        /// <summary>
        /// Starts as an empty profile so bindings have an object to read before GetMe returns.
        /// </summary>
        private UserProfile _myProfile = new UserProfile();
        public UserProfile MyProfile
        {
            get => _myProfile;
            set
            {
                if (Equals(_myProfile, value)) return;
                _myProfile = value;
                RaisePropertyChanged(nameof(MyProfile));
            }
        }

        private Customer _customer;
        public Customer Customer
        {
            get => _customer;
            set
            {
                if (Equals(_customer, value)) return;
                _customer = value;
                RaisePropertyChanged(nameof(Customer));
                // HasFlicAccess is computed from Customer, so its change is raised here too;
                // without it the button section would keep the old customer's access state.
                RaisePropertyChanged(nameof(HasFlicAccess));
            }
        }

        /// <summary>
        /// GetMe replaces the whole collection rather than editing it, so this setter's
        /// notification is what updates the list.
        /// </summary>
        private ObservableCollection<SosContact> _sosContacts = new ObservableCollection<SosContact>();
        public ObservableCollection<SosContact> SosContacts
        {
            get => _sosContacts;
            set
            {
                if (Equals(_sosContacts, value)) return;
                _sosContacts = value;
                RaisePropertyChanged(nameof(SosContacts));
            }
        }

        /// <summary>
        /// OpenMyDevices passes a copy of this list to the devices page.
        /// </summary>
        private List<Models.Device> _devices = new List<Models.Device>();
        public List<Models.Device> Devices
        {
            get => _devices;
            set
            {
                if (Equals(_devices, value)) return;
                _devices = value;
                RaisePropertyChanged(nameof(Devices));
            }
        }

        /// <summary>
        /// Holds a culture's NativeName, the same text ChooseLanguage shows for each option.
        /// </summary>
        private string _selectedLanguage;
        public string SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (string.Equals(_selectedLanguage, value, StringComparison.Ordinal)) return;
                _selectedLanguage = value;
                RaisePropertyChanged(nameof(SelectedLanguage));
            }
        }

        /// <summary>
        /// The three theme flags read the stored "Theme" preference. Checking one applies that
        /// theme; the radio group unchecks the others, and unchecking changes nothing.
        /// </summary>
        public bool IsAutoTheme
        {
            // The preference defaults to "Auto" when nothing is stored, so IsAutoTheme then reads
            // true and the other two false.
            get => IsStoredTheme("Auto");
            set => SetTheme("Auto", value);
        }

        public bool IsLightTheme
        {
            get => IsStoredTheme("Light");
            set => SetTheme("Light", value);
        }

        public bool IsDarkTheme
        {
            get => IsStoredTheme("Dark");
            set => SetTheme("Dark", value);
        }

        public bool RequiresLocalAuthentication
        {
            // No backing field: reads and writes go straight to the session user.
            get => _userSession.User.RequiresLocalAuthentication;
            set
            {
                if (_userSession.User.RequiresLocalAuthentication == value) return;
                _userSession.User.RequiresLocalAuthentication = value;
                // Cached before the notification so the stored user already holds the new choice
                // when the UI reacts.
                _userSession.InsertUserIntoCache();
                RaisePropertyChanged(nameof(RequiresLocalAuthentication));
            }
        }

        /// <summary>
        /// Set once in Init; stays false if the biometric check throws.
        /// </summary>
        private bool _hasAuthenticationAvailable;
        public bool HasAuthenticationAvailable
        {
            get => _hasAuthenticationAvailable;
            set
            {
                if (_hasAuthenticationAvailable == value) return;
                _hasAuthenticationAvailable = value;
                RaisePropertyChanged(nameof(HasAuthenticationAvailable));
            }
        }

        /// <summary>
        /// Flic buttons trigger scenarios, so they follow the same plan rule as the scenario menu
        /// on the home page: not on the free plan.
        /// </summary>
        public bool HasFlicAccess => Customer != null && !string.Equals(Customer.Plan, "free", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Replaced as a whole by LoadFlicButtons, or by an empty collection when there is no
        /// access.
        /// </summary>
        private ObservableCollection<TAFlicButton> _flicButtons = new ObservableCollection<TAFlicButton>();
        public ObservableCollection<TAFlicButton> FlicButtons
        {
            get => _flicButtons;
            set
            {
                if (Equals(_flicButtons, value)) return;
                _flicButtons = value;
                RaisePropertyChanged(nameof(FlicButtons));
            }
        }

        /// <summary>
        /// True from ScanForButtons until it is toggled off, the page disappears, or a
        /// "FlicScanCompleted" message arrives.
        /// </summary>
        private bool _flicIsScanning;
        public bool FlicIsScanning
        {
            get => _flicIsScanning;
            set
            {
                if (_flicIsScanning == value) return;
                _flicIsScanning = value;
                RaisePropertyChanged(nameof(FlicIsScanning));
            }
        }

        /// <summary>
        /// Filled in Init; each picker gets its own list from its own CreateIntervals call.
        /// </summary>
        private List<TimeInterval> _noPosModeIntervals;
        public List<TimeInterval> NoPosModeIntervals
        {
            get => _noPosModeIntervals;
            set
            {
                if (Equals(_noPosModeIntervals, value)) return;
                _noPosModeIntervals = value;
                RaisePropertyChanged(nameof(NoPosModeIntervals));
            }
        }

        private List<TimeInterval> _silentModeIntervals;
        public List<TimeInterval> SilentModeIntervals
        {
            get => _silentModeIntervals;
            set
            {
                if (Equals(_silentModeIntervals, value)) return;
                _silentModeIntervals = value;
                RaisePropertyChanged(nameof(SilentModeIntervals));
            }
        }

        /// <summary>
        /// Init writes this field directly, which skips the setter's side effects of focusing the
        /// picker and clearing the stop time.
        /// </summary>
        private bool _noPosModeEnabled;
        /// <summary>
        /// Turning the switch on opens the interval picker; the pause starts once an interval is
        /// chosen. Turning it off ends a running pause.
        /// </summary>
        public bool NoPosModeEnabled
        {
            get => _noPosModeEnabled;
            set
            {
                if (_noPosModeEnabled == value) return;
                _noPosModeEnabled = value;
                RaisePropertyChanged(nameof(NoPosModeEnabled));

                if (value)
                {
                    // When the interval setter turns the switch on, an interval is already set, so
                    // the picker only opens when the switch is turned on without one.
                    if (SelectedNoPostModeInterval == null)
                    {
                        // Focusing the Picker opens its choices; with no current page or no
                        // element of that name, nothing happens.
                        CurrentPage?.FindByName<Picker>("NoPosModePicker")?.Focus();
                    }
                }
                else
                {
                    // A stop time is only cleared and cached when one is stored; DateTime.MinValue
                    // stands for no pause.
                    if (_userSession.User.NoPosStopTimeStamp > DateTime.MinValue)
                    {
                        _userSession.User.NoPosStopTimeStamp = DateTime.MinValue;
                        _userSession.InsertUserIntoCache();
                    }
                    // Clearing the interval goes through its setter, which does nothing more for
                    // null, so this does not loop back into the switch.
                    SelectedNoPostModeInterval = null;
                }
            }
        }

        private TimeInterval _selectedNoPosModeInterval;
        public TimeInterval SelectedNoPostModeInterval
        {
            get => _selectedNoPosModeInterval;
            set
            {
                if (Equals(_selectedNoPosModeInterval, value)) return;
                _selectedNoPosModeInterval = value;
                RaisePropertyChanged(nameof(SelectedNoPostModeInterval));

                if (_selectedNoPosModeInterval != null)
                {
                    // The new stop time comes from GetStopTime, given the chosen interval's value
                    // and the stop time stored so far, and is cached at once.
                    _userSession.User.NoPosStopTimeStamp = PositioningModeViewModel.GetStopTime(_selectedNoPosModeInterval.Value, _userSession.User.NoPosStopTimeStamp);
                    _userSession.InsertUserIntoCache();
                    // If the switch is already on, this returns early. Otherwise it re-enters the
                    // switch setter with an interval set, so the picker is not focused again.
                    NoPosModeEnabled = true;
                }
            }
        }

        private bool _silentModeEnabled;
        /// <summary>
        /// Works like NoPosModeEnabled, on the silent stop time.
        /// </summary>
        public bool SilentModeEnabled
        {
            get => _silentModeEnabled;
            set
            {
                if (_silentModeEnabled == value) return;
                _silentModeEnabled = value;
                RaisePropertyChanged(nameof(SilentModeEnabled));

                if (value)
                {
                    if (SelectedSilentModeInterval == null)
                    {
                        // Same picker-opening rule as the hidden-location switch, for the silent
                        // picker.
                        CurrentPage?.FindByName<Picker>("SilentModePicker")?.Focus();
                    }
                }
                else
                {
                    // Clears a stored silent stop time only; MinValue means no silent pause.
                    if (_userSession.User.SilentStopTimeStamp > DateTime.MinValue)
                    {
                        _userSession.User.SilentStopTimeStamp = DateTime.MinValue;
                        _userSession.InsertUserIntoCache();
                    }
                    // The null interval stops in its own setter, so there is no loop.
                    SelectedSilentModeInterval = null;
                }
            }
        }

        private TimeInterval _selectedSilentModeInterval;
        public TimeInterval SelectedSilentModeInterval
        {
            get => _selectedSilentModeInterval;
            set
            {
                if (Equals(_selectedSilentModeInterval, value)) return;
                _selectedSilentModeInterval = value;
                RaisePropertyChanged(nameof(SelectedSilentModeInterval));

                if (_selectedSilentModeInterval != null)
                {
                    // The silent stop time is computed and cached the same way as the
                    // hidden-location one.
                    _userSession.User.SilentStopTimeStamp = PositioningModeViewModel.GetStopTime(_selectedSilentModeInterval.Value, _userSession.User.SilentStopTimeStamp);
                    _userSession.InsertUserIntoCache();
                    // Shows the pause as on; without this, picking an interval would leave the
                    // switch off.
                    SilentModeEnabled = true;
                }
            }
        }

        public ProfileViewModel(IUserSession userSession, IUserDialogs userDialogs, IFlicService flicService) : base(userDialogs)
        {
            _userSession = userSession;
            _flicService = flicService;
        }

        /// <summary>
        /// This is async void, so the caller does not wait. The code before the first await runs at
        /// once, so the switches, language and cached customer are set before the biometric check
        /// and GetMe finish.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            // Called once for each picker, so the two pickers do not share a list.
            NoPosModeIntervals = PositioningModeViewModel.CreateIntervals();
            SilentModeIntervals = PositioningModeViewModel.CreateIntervals();
            // A pause that is still running shows as switched on; its interval is not known any
            // more, so the picker stays empty.
            _noPosModeEnabled = _userSession.User.NoPosStopTimeStamp > DateTime.Now;
            _silentModeEnabled = _userSession.User.SilentStopTimeStamp > DateTime.Now;
            // The fields were set without their setters, so the changes are raised by hand. For
            // example, a stop time ten minutes ahead shows the switch on. A past stop time or
            // MinValue shows it off, and a past value stays stored.
            RaisePropertyChanged(nameof(NoPosModeEnabled));
            RaisePropertyChanged(nameof(SilentModeEnabled));

            // Uses the app resource culture when one is set, else the UI culture, in its
            // NativeName form as ChooseLanguage shows it.
            SelectedLanguage = AppResources.Culture?.NativeName ?? CultureInfo.CurrentUICulture.NativeName;
            // Shown until GetMe below brings the customer from the server.
            Customer = _userSession.User.SelectedCustomer;

            // Sent by the SOS contacts and devices pages when they close.
            MessagingCenter.Unsubscribe<string, bool>(this, "ProfileNeedsUpdate");
            // Each subscription is removed first so a repeated Init does not add a second handler.
            // Only a true flag triggers a refetch.
            MessagingCenter.Subscribe<string, bool>(this, "ProfileNeedsUpdate", async (sender, needsUpdate) =>
            {
                if (needsUpdate)
                {
                    await GetMe();
                }
            });
            MessagingCenter.Unsubscribe<string, string>(this, "ChangedCompanyEvent");
            // Any company change refetches the profile; the page name sent with it is not used.
            MessagingCenter.Subscribe<string, string>(this, "ChangedCompanyEvent", async (sender, pageName) =>
            {
                await GetMe();
            });

            try
            {
                // A failed check is logged and leaves HasAuthenticationAvailable false.
                HasAuthenticationAvailable = await CrossFingerprint.Current.IsAvailableAsync(true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            // GetMe catches its own errors, so this final await does not throw out of Init.
            await GetMe();
        }

        /// <summary>
        /// Runs on every appearance. Subscriptions and the theme refresh happen before the awaited
        /// button reload.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            SubscribeToMessagingCenter();
            // A theme chosen elsewhere while this page was hidden is shown on the radios.
            RaiseThemeChanged();
            // Reloaded on every appearance so the list shows the service's current buttons with
            // their stored stickers.
            await LoadFlicButtons();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            UnsubscribeFromMessagingCenter();

            // The scan is stopped here because the completion message that would clear the flag
            // was unsubscribed just above.
            if (FlicIsScanning)
            {
                _flicService.StopScan();
                FlicIsScanning = false;
            }
        }

        private void UnsubscribeFromMessagingCenter()
        {
            // Only the three appearance-time subscriptions are removed. "ProfileNeedsUpdate" and
            // "ChangedCompanyEvent" from Init stay active while the page is hidden.
            MessagingCenter.Unsubscribe<TAFlicClickMessage>(this, "FlicClick");
            MessagingCenter.Unsubscribe<TAFlicScanCallbackCompleteMessage>(this, "FlicScanCompleted");
            MessagingCenter.Unsubscribe<ThemeMessage>(this, ThemeMessage.ThemeChanged);
        }

        private void SubscribeToMessagingCenter()
        {
            // Removed first, because this runs on every appearance.
            UnsubscribeFromMessagingCenter();

            // While this page is in front the app runs no stored action for a click, so the
            // pressed button's tile flashes instead.
            MessagingCenter.Subscribe<TAFlicClickMessage>(this, "FlicClick", async message =>
            {
                // Skipped when the message has no button or the view has not yet set the animation
                // callback.
                if (message?.Button != null && AnimateButtonPanel != null)
                {
                    await AnimateButtonPanel(message.Button.Uuid);
                }
            });

            MessagingCenter.Subscribe<TAFlicScanCallbackCompleteMessage>(this, "FlicScanCompleted", async message =>
            {
                // The flag is cleared whether or not the scan found anything; the reload picks up
                // newly added buttons.
                FlicIsScanning = false;
                await LoadFlicButtons();
            });

            MessagingCenter.Subscribe<ThemeMessage>(this, ThemeMessage.ThemeChanged, tm =>
            {
                // Refreshes the radios, then gives the tiles the new theme colour through the
                // view's callback.
                RaiseThemeChanged();
                SetFlicButtonPanelTheme?.Invoke();
            });
        }

        /// <summary>
        /// On an error status or a parse failure the shown profile stays as it is.
        /// </summary>
        private async Task GetMe()
        {
            try
            {
                // The response is disposed on every path, including the early return on an error
                // status.
                using (var response = await ApiManager.GetMe())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return;
                    }

                    using (var inputStream = await response.Content.ReadAsStreamAsync())
                    using (var streamReader = new StreamReader(inputStream))
                    using (var jsonTextReader = new JsonTextReader(streamReader))
                    {
                        // Reads the body as a stream through the JSON reader instead of loading it
                        // into a string first.
                        var profileResult = _serializer.Deserialize<UserProfileResult>(jsonTextReader);
                        if (profileResult?.Profile == null)
                        {
                            return;
                        }

                        MyProfile = profileResult.Profile;
                        // A profile with no SOS section or no contacts gives an empty collection,
                        // never null.
                        SosContacts = new ObservableCollection<SosContact>(MyProfile.Sos?.Contacts ?? new List<SosContact>());
                        Devices = profileResult.Devices ?? new List<Models.Device>();

                        var customers = profileResult.Customers ?? new List<Customer>();
                        // Prefers the customer matching the stored SelectedCustomerId, else the
                        // first. For example, ids 3 and 7 with 7 selected gives 7, and with 9
                        // selected gives 3. An empty list gives null, which makes HasFlicAccess
                        // false.
                        Customer = customers.FirstOrDefault(x => x.Id == _userSession.User.SelectedCustomerId) ?? customers.FirstOrDefault();
                    }
                }

                // Flic access follows the customer's plan, so the list is loaded again with it.
                await LoadFlicButtons();
            }
            catch (Exception e)
            {
                // Errors are logged only; whatever was assigned before the failure stays shown.
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// The sticker of each button is kept in the local database by its Uuid, so it is copied
        /// onto every fresh button from the service.
        /// </summary>
        private async Task LoadFlicButtons()
        {
            // Without access the list is emptied, so a previous customer's buttons do not stay
            // visible.
            if (!HasFlicAccess || _flicService == null)
            {
                FlicButtons = new ObservableCollection<TAFlicButton>();
                return;
            }

            try
            {
                // A null result becomes an empty list. ToList fixes one set of objects that both
                // the sticker loop and the new collection use.
                var buttons = (_flicService.GetButtons() ?? Enumerable.Empty<TAFlicButton>()).ToList();
                foreach (var button in buttons)
                {
                    // One awaited database lookup per button, run one after another.
                    var sticker = await LocalDbService.GetStickerName(button.Uuid);
                    // An empty or missing sticker keeps whatever name the service gave the button.
                    if (!string.IsNullOrEmpty(sticker))
                    {
                        button.StickerName = sticker;
                    }
                }

                // The collection is replaced only after every sticker is read, so on an exception
                // the previous list stays.
                FlicButtons = new ObservableCollection<TAFlicButton>(buttons);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private static bool IsStoredTheme(string theme)
        {
            // The comparison ignores case, and an unset preference counts as "Auto".
            return string.Equals(Preferences.Get("Theme", "Auto"), theme, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// All three flags are raised because one change flips at least two of them.
        /// </summary>
        private void RaiseThemeChanged()
        {
            RaisePropertyChanged(nameof(IsAutoTheme));
            RaisePropertyChanged(nameof(IsLightTheme));
            RaisePropertyChanged(nameof(IsDarkTheme));
        }

        private void SetTheme(string theme, bool isChecked)
        {
            // Also returns when the theme is already stored, so a binding that pushes true back
            // after RaiseThemeChanged does not apply the theme again.
            if (!isChecked || IsStoredTheme(theme))
            {
                return;
            }

            // ChangeTheme stores the name in the "Theme" preference before it applies it.
            ThemeHelper.ChangeTheme(theme);
            RaiseThemeChanged();
        }

        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public ICommand EditPhoto => new Command(() =>
        {
            var actionConfig = new ActionSheetConfig()
                .SetTitle(AppResources.AttachPhoto);

            // Each option is offered only when the device supports it; with neither, the sheet
            // holds only Cancel.
            if (CrossMedia.Current.IsCameraAvailable)
            {
                actionConfig.Add(AppResources.TakePhoto, async () => { await TakeProfilePhoto(); });
            }

            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                actionConfig.Add(AppResources.SelectPhoto, async () => { await SelectProfilePhoto(); });
            }

            actionConfig.Add(AppResources.Cancel, () => { });

            UserDialogs.ActionSheet(actionConfig);
        });

        private async Task TakeProfilePhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                // Checked again after Initialize, and this check also requires photo-taking
                // support, which the menu did not test.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await UserDialogs.AlertAsync(TranslationManager.Translate("NoCameraAvailable"), TranslationManager.Translate("NoCamera"), TranslationManager.Translate("OKButton"));
                    return;
                }

                // Front camera, not saved to the album, no metadata, medium size, JPEG quality 92.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    DefaultCamera = CameraDevice.Front,
                    SaveToAlbum = false,
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 92,
                    SaveMetaData = false
                });

                // A null file (for example, a cancelled capture) ends the flow without an upload
                // or a message.
                if (file == null) return;

                await UploadProfilePhoto(file);
            }
            catch (MediaPermissionException mediaException)
            {
                // A permission failure shows the exception's message; other failures below are
                // only logged.
                await UserDialogs.AlertAsync(mediaException.Message, TranslationManager.Translate("NoCamera"), TranslationManager.Translate("OKButton"));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async Task SelectProfilePhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await UserDialogs.AlertAsync(TranslationManager.Translate("PermissionNotGrantedToPhotos"), TranslationManager.Translate("PhotosNotSupported"), TranslationManager.Translate("OKButton"));
                    return;
                }

                // The picker may return several photos; a null result or an empty pick ends the
                // flow at the check below.
                var mediaFiles = await CrossMedia.Current.PickPhotosAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 92
                });
                // Only the first picked photo becomes the profile photo.
                var file = mediaFiles?.FirstOrDefault();
                if (file == null) return;

                await UploadProfilePhoto(file);
            }
            catch (MediaPermissionException mediaException)
            {
                // Same permission handling as the camera path, under the photos title.
                await UserDialogs.AlertAsync(mediaException.Message, TranslationManager.Translate("PhotosNotSupported"), TranslationManager.Translate("OKButton"));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Gets an upload link, puts the photo there, and reloads the profile so the new photo
        /// shows. A failed step leaves the old photo and shows the generic error.
        /// </summary>
        private async Task UploadProfilePhoto(MediaFile file)
        {
            // The loading dialog is disposed when this block exits, so it closes on every early
            // return and before GetMe runs.
            using (UserDialogs.Loading(TranslationManager.Translate("GatheringPhoto")))
            {
                byte[] data;
                // Reads the whole image, rotated by the media library, into a byte array used as
                // the upload body.
                using (var stream = file.GetStreamWithImageRotatedForExternalStorage())
                using (var memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream);
                    data = memoryStream.ToArray();
                }

                AlertAttachmentUploadLinkResponse uploadLink;
                using (var res = await ApiManager.GetProfilePhotoUploadLink())
                {
                    if (!res.IsSuccessStatusCode)
                    {
                        await ShowPhotoError();
                        return;
                    }

                    using (var stream = await res.Content.ReadAsStreamAsync())
                    using (var sr = new StreamReader(stream))
                    using (JsonReader reader = new JsonTextReader(sr))
                        uploadLink = _serializer.Deserialize<AlertAttachmentUploadLinkResponse>(reader);
                }

                // A body that fails to parse, or has no link, counts as a failed step.
                if (uploadLink == null || string.IsNullOrEmpty(uploadLink.PresignedUrl))
                {
                    await ShowPhotoError();
                    return;
                }

                // The upload goes through the shared attachment helper with the link and the
                // returned Key; a false result shows the error.
                if (!await AddCommentPopupViewModel.UploadAttachmentAsync(uploadLink.PresignedUrl, data, uploadLink.Key))
                {
                    await ShowPhotoError();
                    return;
                }
            }

            // Reached only after a successful upload, outside the loading dialog, so the refetch
            // shows the new photo.
            await GetMe();
        }

        private async Task ShowPhotoError()
        {
            await UserDialogs.AlertAsync(AppResources.GenericErrorMessage, AppResources.GenericErrorTitle, AppResources.OKButton);
        }

        /// <summary>
        /// The hidden way into the self-diagnosis page, from a tap on the company name.
        /// </summary>
        public ICommand TopSecretCommand => new Command(async () =>
        {
            // Opens the diagnosis page with no check on the user or the plan.
            await CoreMethods.PushPageModel<DiagnosisViewModel>();
        });

        public ICommand OpenSosContacts => new Command(async () =>
        {
            HapticFeedback.Perform(HapticFeedbackType.Click);
            // The click feedback comes before the awaited navigation so it is felt at once.
            await CoreMethods.PushPageModel<EmergencyContactsViewModel>();
        });

        public ICommand OpenMyDevices => new Command(async () =>
        {
            HapticFeedback.Perform(HapticFeedbackType.Click);
            // MyDevicesViewModel fills its list only from a List<Device>.
            await CoreMethods.PushPageModel<MyDevicesViewModel>(Devices.ToList());
        });

        /// <summary>
        /// The chosen culture is stored and applied, and the tabs are built again so every page
        /// shows the new language.
        /// </summary>
        public ICommand ChooseLanguage => new Command(() =>
        {
            var config = new ActionSheetConfig()
                .SetTitle(TranslationManager.Translate("ProfileMenuOption"))
                .SetCancel(AppResources.CancelButton, null);

            // One option per supported language, each labelled in its own language by NativeName.
            foreach (var language in AppConfig.SupportedLanguages)
            {
                var culture = new CultureInfo(language);
                // Each pass of a C# foreach has its own culture variable, so each option applies
                // its own culture.
                config.Add(culture.NativeName, async () =>
                {
                    LoadingScreenView.SetCulture(culture);
                    SelectedLanguage = culture.NativeName;
                    // The logged-in tabs are rebuilt for the session user so the new culture shows
                    // on every page.
                    await LoadingScreenView.ShowLoggedInView(_userSession.User);
                });
            }

            UserDialogs.ActionSheet(config);
        });

        public ICommand OrderButtons => new Command(async () =>
        {
            // Opens the ordering page in the system browser.
            await Browser.OpenAsync("https://flic.io");
        });

        /// <summary>
        /// Starts a scan, or stops the one that is running. The scan ends on its own with
        /// "FlicScanCompleted", which reloads the list.
        /// </summary>
        public ICommand ScanForButtons => new Command(() =>
        {
            // A second tap while scanning stops the scan and clears the flag at once.
            if (FlicIsScanning)
            {
                _flicService.StopScan();
                FlicIsScanning = false;
                return;
            }

            // The flag is set before the scan starts, so a completion message sent during
            // ScanForButtons clears it rather than being overwritten.
            FlicIsScanning = true;
            _flicService.ScanForButtons();
        });

        public ICommand ViewButtonDetails => new Command(async (item) =>
        {
            // A parameter that is not a button is ignored.
            if (item is TAFlicButton button)
            {
                await CoreMethods.PushPageModel<FlicButtonViewModel>(button);
            }
        });
    }
}
