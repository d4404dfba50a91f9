/*
 * Lets the user set or remove what a Flic button does for one press type (click, double click or
 * press and hold). Init takes an EditFlickActionModel. If it carries an existing "Scenario"
 * action, Init loads that scenario and then a page of its recipients; with no action it loads
 * every scenario of the customer to pick from. AddAction writes a FlicButtonAction row to the
 * local database and DeleteAction removes the matching row, and both pop the page afterwards.
 * While the page is visible, "FlicClick" messages for this same button call AnimateInfoPanel.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraNia.Interfaces;
using TelraNia.Models;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using TelraNia.Models.Enums;
using TelraNia.Models.Flic;
using TelraNia.Models.LocalDbModels;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using TelraNia.Services;
using TelraNia.Helpers;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Each bindable property below raises PropertyChanged only when the new value differs from the
    /// stored one, so assigning the same value again causes no UI refresh.
    /// </summary>
    public class EditFlicActionViewModel : BaseViewModel
    {
        private readonly IFlicService _flicService;
        private readonly IUserSession _userSession;
        /// <summary>
        /// One serializer is reused to stream-parse the JSON bodies of all three API responses, so
        /// no response is read into a string first.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        /// <summary>
        /// The commands are built here, so the AddAction and DeleteAction bindings already exist
        /// before Init runs.
        /// </summary>
        public EditFlicActionViewModel(IUserSession userSession, IUserDialogs userDialogs, IFlicService flicService) : base(userDialogs)
        {
            _userSession = userSession;
            _flicService = flicService;
            AddAction = new AsyncCommand<Scenario>(PerformAddAction);
            DeleteAction = new AsyncCommand(PerformDeleteAction);
        }

        private TAFlicButton _flicButton;
        public TAFlicButton FlicButton
        {
            get => _flicButton;
            set
            {
                if (Equals(_flicButton, value))
                {
                    return;
                }
                _flicButton = value;
                RaisePropertyChanged("FlicButton");
            }
        }

        private FlicActionType _actionType;
        public FlicActionType ActionType
        {
            get => _actionType;
            set
            {
                if (_actionType == value)
                {
                    return;
                }
                _actionType = value;
                RaisePropertyChanged("ActionType");
            }
        }

        private string _actionTypeText;
        public string ActionTypeText
        {
            get => _actionTypeText;
            set
            {
                if (string.Equals(_actionTypeText, value))
                {
                    return;
                }
                _actionTypeText = value;
                RaisePropertyChanged("ActionTypeText");
            }
        }

        private ICommand _addActionCommand;
        public ICommand AddAction
        {
            get => _addActionCommand;
            set
            {
                if (Equals(_addActionCommand, value))
                {
                    return;
                }
                _addActionCommand = value;
                RaisePropertyChanged("AddAction");
            }
        }

        private ICommand _deleteActionCommand;
        public ICommand DeleteAction
        {
            get => _deleteActionCommand;
            set
            {
                if (Equals(_deleteActionCommand, value))
                {
                    return;
                }
                _deleteActionCommand = value;
                RaisePropertyChanged("DeleteAction");
            }
        }

        private ButtonActionDescription _buttonActionDescription;
        public ButtonActionDescription ButtonActionDescription
        {
            get => _buttonActionDescription;
            set
            {
                if (Equals(_buttonActionDescription, value))
                {
                    return;
                }
                _buttonActionDescription = value;
                RaisePropertyChanged("ButtonActionDescription");
            }
        }

        private Scenario _scenario;
        public Scenario Scenario
        {
            get => _scenario;
            set
            {
                if (Equals(_scenario, value))
                {
                    return;
                }
                _scenario = value;
                RaisePropertyChanged("Scenario");
            }
        }

        private bool _isCompanyTarget;
        public bool IsCompanyTarget
        {
            get => _isCompanyTarget;
            set
            {
                if (_isCompanyTarget == value)
                {
                    return;
                }
                _isCompanyTarget = value;
                RaisePropertyChanged("IsCompanyTarget");
            }
        }

        private int _recipientsCount;
        public int RecipientsCount
        {
            get => _recipientsCount;
            set
            {
                if (_recipientsCount == value)
                {
                    return;
                }
                _recipientsCount = value;
                RaisePropertyChanged("RecipientsCount");
            }
        }

        private int _totalRecipients;
        public int TotalRecipients
        {
            get => _totalRecipients;
            set
            {
                if (_totalRecipients == value)
                {
                    return;
                }
                _totalRecipients = value;
                RaisePropertyChanged("TotalRecipients");
            }
        }

        private ObservableCollection<Team> _teams;
        public ObservableCollection<Team> Teams
        {
            get => _teams;
            set
            {
                if (Equals(_teams, value))
                {
                    return;
                }
                _teams = value;
                RaisePropertyChanged("Teams");
            }
        }

        private ObservableRangeCollection<SimpleUser> _recipients = new ObservableRangeCollection<SimpleUser>();
        public ObservableRangeCollection<SimpleUser> Recipients
        {
            get => _recipients;
            set
            {
                if (Equals(_recipients, value))
                {
                    return;
                }
                _recipients = value;
                RaisePropertyChanged("Recipients");
            }
        }

        private ObservableRangeCollection<Scenario> _scenarios = new ObservableRangeCollection<Scenario>();
        public ObservableRangeCollection<Scenario> Scenarios
        {
            get => _scenarios;
            set
            {
                if (Equals(_scenarios, value))
                {
                    return;
                }
                _scenarios = value;
                RaisePropertyChanged("Scenarios");
            }
        }

        /// <summary>
        /// Scenario is loaded before the recipient lookup because GetMessageRecipientsCount reads
        /// Scenario and returns early while it is null. A description whose Type is anything other
        /// than "Scenario" loads neither the scenario nor the scenario list.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            if (initData is EditFlickActionModel model)
            {
                FlicButton = model.Button;
                ActionType = model.ActionType;
                ActionTypeText = GetActionTypeText(ActionType);
                if(model.ActionDescription != null)
                {
                    ButtonActionDescription = model.ActionDescription;
                    if (ButtonActionDescription.Type == "Scenario")
                    {
                        await GetScenario(model.ActionDescription.EventId, model.ActionDescription.CustomerId);
                        await GetMessageRecipientsCount();
                    }
                }
                else
                {
                    await GetAllScenarios();
                }
            }
        }

        protected override void ViewIsAppearing(object sender, System.EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The navigation bar colours come from the application's resource dictionary and are
            // applied only when the page sits directly inside a NavigationPage.
            if (CurrentPage.Parent is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                navigationPage.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }

            // The subscription lives only while the page is shown and is removed again in
            // ViewIsDisappearing.
            SubscribeToMessagingCenter();
        }
        protected override void ViewIsDisappearing(object sender, System.EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            UnsubscribeToMessagingCenter();
        }

        /// <summary>
        /// Maps a press type to its translated label through the keys "SingleClick", "DoubleClick"
        /// and "PressAndHold". Any other enum value falls back to its plain name, so
        /// FlicActionType.Hold shows as the "PressAndHold" translation, while an unlisted member
        /// shows as its identifier.
        /// </summary>
        private static string GetActionTypeText(FlicActionType actionType)
        {
            switch (actionType)
            {
                case FlicActionType.Click:
                    return TranslationManager.Translate("SingleClick");
                case FlicActionType.DoubleClick:
                    return TranslationManager.Translate("DoubleClick");
                case FlicActionType.Hold:
                    return TranslationManager.Translate("PressAndHold");
                default:
                    return actionType.ToString();
            }
        }

        /// <summary>
        /// Fills Scenarios for a button that has no action yet. A failed HTTP status returns
        /// without a change. A body that parses to null, or has no Scenarios list, also leaves the
        /// previous contents in place.
        /// </summary>
        private async Task GetAllScenarios()
        {
            using var response = await ApiManager.GetScenariosForCustomer();

            if (!response.IsSuccessStatusCode)
            {
                return;
            }
            try
            {
                using var stream = await response.Content.ReadAsStreamAsync();
                using var streamReader = new StreamReader(stream);
                using var jsonTextReader = new JsonTextReader(streamReader);
                var result = _serializer.Deserialize<GetScenariosResponse>(jsonTextReader);
                if (result?.Scenarios != null)
                {
                    // ReplaceRange drops the old items instead of appending, so loading a second
                    // time does not duplicate the list.
                    Scenarios.ReplaceRange(result.Scenarios);
                }
            }
            catch (System.Exception e)
            {
                // Parse or stream errors are reported to App Center and swallowed, so the page
                // simply shows whatever list it already had.
                Crashes.TrackError(e);
            }
        }



        /// <summary>
        /// Loads the single scenario that the stored action points to.
        /// </summary>
        private async Task GetScenario(long eventId, long customerId)
        {
            using var response = await ApiManager.GetScenario(eventId, customerId);
            if (!response.IsSuccessStatusCode)
                return;
            try
            {
                using var stream = await response.Content.ReadAsStreamAsync();
                using var streamReader = new StreamReader(stream);
                using var jsonTextReader = new JsonTextReader(streamReader);

                // Scenario is assigned before the null check, so a body that parses to null clears
                // any earlier scenario.
                Scenario = _serializer.Deserialize<Scenario>(jsonTextReader);
                if (Scenario == null) return;
                // IsCompanyTarget is only ever switched on here, never back off. An exception from
                // this chain is caught below like a parse error.
                if (Scenario.AlertData.Target.Company) IsCompanyTarget = true;
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
            }

        }

        private void SubscribeToMessagingCenter()
        {
            // Unsubscribing first keeps repeated appearances from registering the handler twice,
            // which would run AnimateInfoPanel once per registration for a single press.
            UnsubscribeToMessagingCenter();
            MessagingCenter.Subscribe<TAFlicClickMessage>(this, "FlicClick", async (TAFlicClickMessage message) =>
            {
                // Presses of other buttons are ignored; only a message whose button Address equals
                // this page's FlicButton triggers the panel animation.
                if (message.Button.Address == FlicButton.Address)
                {
                    AnimateInfoPanel();
                }
            });
        }
        private void UnsubscribeToMessagingCenter()
        {
            MessagingCenter.Unsubscribe<TAFlicClickMessage>(this, "FlicClick");
        }

        /// <summary>
        /// A public delegate that the message handler invokes. Whoever assigns it supplies the
        /// actual animation.
        /// </summary>
        public System.Action AnimateInfoPanel;

        /// <summary>
        /// Loads the first page of people the scenario's alert target would reach. RecipientsCount
        /// is reset to zero before anything else, even when no scenario is loaded.
        /// </summary>
        private async Task GetMessageRecipientsCount()
        {
            try
            {
                RecipientsCount = 0;
                if (Scenario == null) return;

                // Only page 1 with 100 rows is requested. If the server reports Total = 250,
                // TotalRecipients becomes 250, while Recipients holds only the users returned in
                // that single page.
                var getSubscribersByTargetRequest = new GetSubscribersByTargetRequest
                {
                    AlertTarget = Scenario.AlertData.Target,
                    Paging = new Paging
                    {
                        PageIdx = 1,
                        RowCount = 100
                    }
                };
                using var response = await ApiManager.GetSubscribersByTarget(getSubscribersByTargetRequest);
                if (response.IsSuccessStatusCode)
                {
                    using var stream = await response.Content.ReadAsStreamAsync();
                    using var streamReader = new StreamReader(stream);
                    using var jsonTextReader = new JsonTextReader(streamReader);

                    var result = _serializer.Deserialize<GetSubscribersByTargetResponse>(jsonTextReader);
                    TotalRecipients = result.Total;
                    // AddRange appends to the existing collection rather than replacing it, so
                    // calling this again adds the same users a second time.
                    Recipients.AddRange(result.Users);
                }
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Runs when the user picks a scenario; a null pick does nothing.
        /// </summary>
        private async Task PerformAddAction(Scenario scenario)
        {
            if (scenario == null)
            {
                return;
            }

            // The row is keyed by user, button Uuid and click type. ClickType stores the enum
            // name, such as "DoubleClick", and is the same string PerformDeleteAction searches by.
            // EventType "Scenario" matches the type Init checks for, and the scenario Id is
            // narrowed to int for EventId.
            var result = await LocalDbService.AddFlicAction(new FlicButtonAction
            {
                ButtonId = FlicButton.Uuid,
                ClickType = ActionType.ToString(),
                CustomerId = _userSession.User.SelectedCustomerId,
                UserId = _userSession.User.UserId,
                EventId = (int)scenario.Id,
                EventType = "Scenario"
            });
            // The page closes only when the insert reports a positive result. Otherwise the user
            // stays on the page without any message.
            if (result > 0)
            {
                await CurrentPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Delete does anything only when the page was opened for an existing action, that is, when
        /// ButtonActionDescription was supplied to Init.
        /// </summary>
        private async Task PerformDeleteAction()
        {
            if (ButtonActionDescription == null)
            {
                return;
            }
            // Finds the stored row by the same user id, button Uuid and click-type name that
            // PerformAddAction writes, and then deletes it by its Id.
            var flickAction = await LocalDbService.GetFlickAction(_userSession.User.UserId, FlicButton.Uuid, ActionType.ToString());
            await LocalDbService.DeleteAction(flickAction.Id);
            await CurrentPage.Navigation.PopAsync();
        }
    }
}
