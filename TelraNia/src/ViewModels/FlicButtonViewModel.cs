/*
 * Shows one Flic button's details and lets the user rename it, pick a sticker, assign click,
 * double-click and hold actions, and disconnect it. Init takes either a TAFlicButton or an address
 * string, loads the button and creates most commands. On each appearance the view model subscribes
 * to click and battery messages and rebuilds the three action descriptions from locally stored
 * actions and scenarios fetched through ApiManager. A click on this button refreshes its info and
 * tells the view, through the Animate delegates, whether that gesture has an action. Disappearing
 * unsubscribes, so messages are handled only while the page is shown.
 */
using Acr.UserDialogs;
using FreshMvvm;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Enums;
using TelraNia.Models.Flic;
using TelraNia.Models.LocalDbModels;
using TelraNia.Services;
using TelraNia.Views;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class FlicButtonViewModel : BaseViewModel
    {
        private readonly IFlicService _flicService;
        private readonly IUserSession _userSession;
        private TAFlicButton _flicButton;
        private string _newName;
        private bool _batteryNeedsReplacement;
        private bool _changeNameBtnEnabled;
        private string _buttonAddress;
        private readonly JsonSerializer _serializer = new JsonSerializer();
        private bool _isNameEditMode;
        private ObservableRangeCollection<FlicButtonAction> _buttonActions = new ObservableRangeCollection<FlicButtonAction>();
        private string _stickerImagePath;
        private ButtonActionDescription _clickButtonDescription;
        private ButtonActionDescription _doubleClickButtonDescription;
        private ButtonActionDescription _holdButtonDescription;
        /// <summary>
        /// Set by the view and called from the FlicClick handler with true when the clicked gesture
        /// has an assigned action. They are invoked directly, so they must be assigned before a
        /// matching click arrives.
        /// </summary>
        public Action<bool> AnimateClickPanel;
        public Action<bool> AnimateDoubleClickPanel;
        public Action<bool> AnimateHoldPanel;
        private ICommand _saveName;
        private ICommand _openStickerSelector;
        private ICommand _disconnectButton;
        private ICommand _updateButtonInfo;
        private ICommand _setClickAction;
        private ICommand _setDoubleClickAction;
        private ICommand _setHoldAction;

        public TAFlicButton FlicButton
        {
            get => _flicButton;
            set
            {
                if (Equals(_flicButton, value))
                    return;
                _flicButton = value;
                RaisePropertyChanged(nameof(FlicButton));
            }
        }
        public string NewName
        {
            get
            {
                // Reading the name has side effects. An empty name turns on edit mode and any
                // other name disables the save button, so each binding read resets one of these
                // flags.
                if (string.IsNullOrEmpty(_newName))
                {
                    IsNameEditMode = true;
                }
                else
                {
                    ChangeNameBtnEnabled = false;
                }

                return _newName;
            }
            set
            {
                if (string.Equals(_newName, value, StringComparison.Ordinal))
                    return;
                _newName = value;
                RaisePropertyChanged(nameof(NewName));
                if (FlicButton != null)
                {
                    // Save is enabled only while the typed name differs from the button's current
                    // name.
                    ChangeNameBtnEnabled = _newName != FlicButton.Name;
                }
            }
        }

        public bool BatteryNeedsReplacement
        {
            get => _batteryNeedsReplacement;
            set
            {
                if (_batteryNeedsReplacement == value)
                    return;
                _batteryNeedsReplacement = value;
                RaisePropertyChanged(nameof(BatteryNeedsReplacement));
            }
        }

        public bool ChangeNameBtnEnabled
        {
            get => _changeNameBtnEnabled;
            set
            {
                if (_changeNameBtnEnabled == value)
                    return;
                _changeNameBtnEnabled = value;
                RaisePropertyChanged(nameof(ChangeNameBtnEnabled));
            }
        }

        public string ButtonAddress
        {
            get => _buttonAddress;
            set
            {
                if (string.Equals(_buttonAddress, value, StringComparison.Ordinal))
                    return;
                _buttonAddress = value;
                RaisePropertyChanged(nameof(ButtonAddress));
            }
        }

        public bool IsNameEditMode
        {
            get => _isNameEditMode;
            set
            {
                
                if (_isNameEditMode == value)
                    return;
                _isNameEditMode = value;
                // Also raises a change for SetIsNameEditMode, whose getter returns a new Command
                // on each read.
                RaisePropertyChanged(nameof(SetIsNameEditMode));
                RaisePropertyChanged(nameof(IsNameEditMode));
            }
        }

        public ObservableRangeCollection<FlicButtonAction> ButtonActions
        {
            get => _buttonActions;
            set
            {
                if (Equals(_buttonActions, value))
                    return;
                _buttonActions = value;
                RaisePropertyChanged(nameof(ButtonActions));
            }
        }

        public string StickerImagePath
        {
            get => _stickerImagePath;
            set
            {
                if (string.Equals(_stickerImagePath, value, StringComparison.Ordinal))
                    return;
                _stickerImagePath = value;
                RaisePropertyChanged(nameof(StickerImagePath));
            }
        }

        public ButtonActionDescription ClickButtonDescription
        {
            get => _clickButtonDescription;
            set
            {
                if (Equals(_clickButtonDescription, value))
                    return;
                _clickButtonDescription = value;
                RaisePropertyChanged(nameof(ClickButtonDescription));
            }
        }

        public ButtonActionDescription DoubleClickButtonDescription
        {
            get => _doubleClickButtonDescription;
            set
            {
                if (Equals(_doubleClickButtonDescription, value))
                    return;
                _doubleClickButtonDescription = value;
                RaisePropertyChanged(nameof(DoubleClickButtonDescription));
            }
        }

        public ButtonActionDescription HoldButtonDescription
        {
            get => _holdButtonDescription;
            set
            {
                if (Equals(_holdButtonDescription, value))
                    return;
                _holdButtonDescription = value;
                RaisePropertyChanged(nameof(HoldButtonDescription));
            }
        }

        public ICommand SaveName
        {
            get => _saveName;
            set
            {
                if (Equals(_saveName, value))
                    return;
                _saveName = value;
                RaisePropertyChanged(nameof(SaveName));
            }
        }

        public ICommand OpenStickerSelector
        {
            get => _openStickerSelector;
            set
            {
                if (Equals(_openStickerSelector, value))
                    return;
                _openStickerSelector = value;
                RaisePropertyChanged(nameof(OpenStickerSelector));
            }
        }

        public ICommand DisconnectButton
        {
            get => _disconnectButton;
            set
            {
                if (Equals(_disconnectButton, value))
                    return;
                _disconnectButton = value;
                RaisePropertyChanged(nameof(DisconnectButton));
            }
        }

        public ICommand UpdateButtonInfo
        {
            get => _updateButtonInfo;
            set
            {
                if (Equals(_updateButtonInfo, value))
                    return;
                _updateButtonInfo = value;
                RaisePropertyChanged(nameof(UpdateButtonInfo));
            }
        }

        public ICommand SetClickAction
        {
            get => _setClickAction;
            set
            {
                if (Equals(_setClickAction, value))
                    return;
                _setClickAction = value;
                RaisePropertyChanged(nameof(SetClickAction));
            }
        }

        public ICommand SetDoubleClickAction
        {
            get => _setDoubleClickAction;
            set
            {
                if (Equals(_setDoubleClickAction, value))
                    return;
                _setDoubleClickAction = value;
                RaisePropertyChanged(nameof(SetDoubleClickAction));
            }
        }

        public ICommand SetHoldAction
        {
            get => _setHoldAction;
            set
            {
                if (Equals(_setHoldAction, value))
                    return;
                _setHoldAction = value;
                RaisePropertyChanged(nameof(SetHoldAction));
            }
        }

        public FlicButtonViewModel(IUserSession userSession, IUserDialogs userDialogs, IFlicService flicService) : base(userDialogs)
        {
            _userSession = userSession;
            _flicService = flicService;

            // Only the sticker command is created here; the other commands are assigned at the end
            // of Init.
            OpenStickerSelector = new AsyncCommand(PerformOpenStickerSelector);
        }

        /// <summary>
        /// Opens the sticker picker as a popup over the page, passing the current FlicButton.
        /// </summary>
        private async Task PerformOpenStickerSelector()
        {
            await PopupNavigation.Instance.PushAsync(new FlicStickerSelectorPopupView(FlicButton));
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            // Two inputs are accepted: a TAFlicButton used directly, or a string treated as the
            // button address and resolved through IFlicService. Any other initData leaves
            // FlicButton null.
            if (initData is TAFlicButton button)
            {
                FlicButton = button;
                ButtonAddress = button.Address;
                NewName = button.Name;

                // The refresh looks the button up by ButtonAddress, so ButtonAddress must be set
                // first.
                await GetUpdatedButtonInfo();
            }
            else if (initData is string)
            {
                FlicButton = _flicService.GetButton(initData.ToString());
                ButtonAddress = FlicButton.Address;
                NewName = FlicButton.Name;

                await GetUpdatedButtonInfo();
            }

            // These commands are assigned only after the awaited refresh; their setters raise
            // change notifications so bindings pick them up when they arrive.
            SaveName = new AsyncCommand(PerformSaveName);
            DisconnectButton = new AsyncCommand(PerformDisconnectButton);

            UpdateButtonInfo = new AsyncCommand(GetUpdatedButtonInfo);

            SetClickAction = new AsyncCommand(PerformSetClickAction);
            SetDoubleClickAction = new AsyncCommand(PerformSetDoubleClickAction);
            SetHoldAction = new AsyncCommand(PerformSetHoldAction);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Replaces the white bar colors applied by the base class with the theme resources.
            if ((CurrentPage.Parent is NavigationPage page))
            {
                page.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
            }

            if ((CurrentPage.Parent is NavigationPage page2))
            {
                page2.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }

            // Subscribing on every appearance is paired with the unsubscribe in
            // ViewIsDisappearing.
            SubscribeToMessagingCenter();

            // Actions are stored per user id and button Uuid, so FlicButton must already be set by
            // Init when the page appears.
            var actions = await LocalDbService.GetActionsForButton(_userSession.User.UserId, FlicButton.Uuid);

            // Cleared before the rebuild so a gesture whose action has been removed shows no stale
            // description.
            ClickButtonDescription = null;
            DoubleClickButtonDescription = null;
            HoldButtonDescription = null;

            // Handled one at a time in order; if two actions target the same gesture, the later
            // one wins.
            foreach (var action in actions)
            {
                await SetActionDescription(action);
            }
        }
        private async Task SetActionDescription(FlicButtonAction action)
        {
            // Only scenario actions, matched case-insensitively, are described. Other event types
            // leave their gesture's description null.
            if (action.EventType.Equals("scenario", StringComparison.OrdinalIgnoreCase))
            {
                // Fetches the scenario by event id and customer id; a failed status leaves the
                // description unset.
                using (HttpResponseMessage responseMessage = await ApiManager.GetScenario(action.EventId, action.CustomerId))
                {
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        try
                        {
                            // Deserialize response to object
                            using (var inputStream = await responseMessage.Content.ReadAsStreamAsync())
                            using (var streamReader = new StreamReader(inputStream))
                            using (var jsonTextReader = new JsonTextReader(streamReader))
                            {
                                // Deserialize response to object
                                Scenario scenario = _serializer.Deserialize<Scenario>(jsonTextReader);
                                if (scenario != null)
                                {
                                    // ClickType is compared exactly and case-sensitively with
                                    // Click, DoubleClick and Hold. Any other value sets no
                                    // description.
                                    if (action.ClickType.Equals("Click"))
                                    {
                                        ClickButtonDescription = new ButtonActionDescription
                                        {
                                            Type = "Scenario",
                                            Title = scenario.Name,
                                            Description = scenario.Description,
                                            AlertType = scenario.AlertType,
                                            ButtonActionId = action.Id,
                                            EventId = action.EventId,
                                            CustomerId = action.CustomerId,
                                            IncludePosition = scenario.IncludePosition
                                        };

                                    }
                                    else if (action.ClickType.Equals("DoubleClick"))
                                    {
                                        DoubleClickButtonDescription = new ButtonActionDescription
                                        {
                                            Type = "Scenario",
                                            Title = scenario.Name,
                                            Description = scenario.Description,
                                            AlertType = scenario.AlertType,
                                            ButtonActionId = action.Id,
                                            EventId = action.EventId,
                                            CustomerId = action.CustomerId,
                                            IncludePosition = scenario.IncludePosition
                                        };

                                    }
                                    else if (action.ClickType.Equals("Hold"))
                                    {
                                        HoldButtonDescription = new ButtonActionDescription
                                        {
                                            Type = "Scenario",
                                            Title = scenario.Name,
                                            Description = scenario.Description,
                                            AlertType = scenario.AlertType,
                                            ButtonActionId = action.Id,
                                            EventId = action.EventId,
                                            CustomerId = action.CustomerId,
                                            IncludePosition = scenario.IncludePosition
                                        };
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Failures while reading or deserializing are logged to App Center and
                            // leave the description unset.
                            Crashes.TrackError(e);
                        }
                    }
                }
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            UnsubscribeToMessagingCenter();
        }

        private void UnsubscribeToMessagingCenter()
        {
            MessagingCenter.Unsubscribe<TAFlicClickMessage>(this, "FlicClick");
            MessagingCenter.Unsubscribe<TAFlicBatteryLevelUpdatedCallbackMessage>(this, "FlicBatteryUpdated");
        }

        private void SubscribeToMessagingCenter()
        {
            // Unsubscribing first keeps one handler per message even if the page appears several
            // times without disappearing in between.
            UnsubscribeToMessagingCenter();

            MessagingCenter.Subscribe<TAFlicBatteryLevelUpdatedCallbackMessage>(this, "FlicBatteryUpdated", (message) =>
            {
                // Battery updates are matched on Uuid and ignored for other buttons or while
                // FlicButton is null.
                if (FlicButton != null && FlicButton.Uuid == message.Button.Uuid)
                {
                    FlicButton.LastKnownBatteryLevel = message.BatteryLevel;
                    // The flag is true at or below 2.65 volts, the same threshold
                    // GetUpdatedButtonInfo uses.
                    BatteryNeedsReplacement = message.BatteryLevel.Voltage <= 2.65;
                }
            });

            MessagingCenter.Subscribe<TAFlicClickMessage>(this, "FlicClick", async (message) =>
            {
                // Clicks are matched on address. A click from any other button only shows an alert
                // titled with that button's name.
                if (Equals(message.Button.Address, FlicButton.Address))
                {
                    // Not awaited, so the panel animation runs without waiting for the refresh.
                    GetUpdatedButtonInfo();

                    // True only when the gesture that fired already has an action description; the
                    // view uses it to choose how to animate that panel.
                    var panelActive = false;

                    if (message.IsSingleClick)
                    {
                        if (ClickButtonDescription != null)
                            panelActive = true;
                        AnimateClickPanel(panelActive);

                    }
                    else if (message.IsDoubleClick)
                    {
                        if (DoubleClickButtonDescription != null)
                            panelActive = true;
                        AnimateDoubleClickPanel(panelActive);
                    }
                    else if (message.IsHold)
                    {
                        if (HoldButtonDescription != null)
                            panelActive = true;
                        AnimateHoldPanel(panelActive);
                    }
                }
                else
                {
                    await _userDialogs.AlertAsync(Helpers.TranslationManager.Translate("ReceivedClickOtherButton"), message.Button.Name);
                }
            });
        }


        private async Task GetUpdatedButtonInfo()
        {
            // Fetches the latest state by address. A null result leaves every property unchanged.
            var updated = _flicService.GetButton(ButtonAddress);
            
            if (updated != null)
            {
                FlicButton = updated;

                // The sticker is kept in the local database by Uuid. A stored name replaces the
                // one on the service's button; null keeps it.
                string sticker = await LocalDbService.GetStickerName(FlicButton.Uuid);
                if (sticker != null)
                {
                    FlicButton.StickerName = sticker;
                }

                // An unnamed button opens name editing; a named one does not close it here.
                if (string.IsNullOrEmpty(updated.Name))
                {
                    IsNameEditMode = true;
                }

                // The battery flag changes only when a reading is known.
                if (updated.LastKnownBatteryLevel != null)
                {
                    BatteryNeedsReplacement = updated.LastKnownBatteryLevel.Voltage <= 2.65;
                }
            }
        }
        
        private async Task PerformSaveName()
        {
            // The sticker is written to the local database and held in a local, because FlicButton
            // is replaced by SetName's result below.
            string sticker = FlicButton.StickerName;

            await LocalDbService.AddSticker(FlicButton.Uuid, sticker);

            // SetName's return value becomes FlicButton, and the saved sticker and typed name are
            // then put back on it.
            FlicButton = _flicService.SetName(FlicButton.Address, NewName);
            FlicButton.StickerName = sticker;
            FlicButton.Name = NewName;

            IsNameEditMode = false;
        }

        private async Task PerformDisconnectButton()
        {
            try
            {
                // Disconnects through IFlicService, then deletes the sticker and all stored
                // actions for the Uuid before leaving the page. An exception at any step skips the
                // remaining steps, including navigation.
                _flicService.DisconnectButton(FlicButton.Address);

                await LocalDbService.DeleteSticker(FlicButton.Uuid);

                await LocalDbService.DeleteAllActions(FlicButton.Uuid);

                await CoreMethods.PopPageModel(false, true);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds a new toggle command on each read; it flips IsNameEditMode each time it runs.
        /// </summary>
        public ICommand SetIsNameEditMode
        {
            get
            {
                return new Command(() =>
                {
                    IsNameEditMode = !IsNameEditMode;
                });
            }
        }

        /// <summary>
        /// Opens the action editor for single click with the existing description, or null when
        /// none is assigned.
        /// </summary>
        private async Task PerformSetClickAction()
        {
            await CoreMethods.PushPageModel<EditFlicActionViewModel>(new EditFlickActionModel()
            {
                Button = FlicButton,
                ActionType = FlicActionType.Click,
                ActionDescription = ClickButtonDescription
            });
        }

        /// <summary>
        /// Same as PerformSetClickAction, for the double-click gesture.
        /// </summary>
        private async Task PerformSetDoubleClickAction()
        {
            await CoreMethods.PushPageModel<EditFlicActionViewModel>(new EditFlickActionModel()
            {
                Button = FlicButton,
                ActionType = FlicActionType.DoubleClick,
                ActionDescription = DoubleClickButtonDescription
            });
        }

        /// <summary>
        /// Same as PerformSetClickAction, for the hold gesture.
        /// </summary>
        private async Task PerformSetHoldAction()
        {
            await CoreMethods.PushPageModel<EditFlicActionViewModel>(new EditFlickActionModel()
            {
                Button = FlicButton,
                ActionType = FlicActionType.Hold,
                ActionDescription = HoldButtonDescription
            });
        }
    }
}
