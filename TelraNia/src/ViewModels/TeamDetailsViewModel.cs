/*
 * Drives a team detail screen that loads the signed-in customer, builds the team action menu and
 * loads the team's members sorted by name. Init runs these steps in that order, so the menu exists
 * before an incoming action is marked selected. Each menu entry holds one of the command
 * properties. A command first marks its entry selected by swapping the icon file name, then starts
 * a conference call, sends a positioning request or opens the alert page. If no members load, an
 * error alert is shown and the page is popped.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using TelraNia.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    public class TeamDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts as an empty collection, so the Count checks in Init and StartConference work
        /// before any team loads; GetTeamMembers replaces the whole collection instead of adding to
        /// it.
        /// </summary>
        private ObservableCollection<TeamMemberViewModel> _teamMembers = new ObservableCollection<TeamMemberViewModel>();
        private readonly IUserSession _userSession;
        /// <summary>
        /// One serializer is shared by every response read; each read streams the body through a
        /// JsonTextReader instead of first buffering it into a string.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        /// <summary>
        /// Null until GetCustomerAppFeatures builds it; SetSelectedAction iterates it, so marking
        /// an action selected depends on the menu having been built first.
        /// </summary>
        private ObservableCollection<TeamAction> _actionMenuItems;
        private long _teamId;
        private Customer _customer;
        private SingleTeam _team;

        public ObservableCollection<TeamAction> ActionMenuItems
        {
            get => _actionMenuItems;
            set
            {
                if (Equals(_actionMenuItems, value))
                {
                    return;
                }

                _actionMenuItems = value;
                this.RaisePropertyChanged();
            }
        }

        public long TeamId
        {
            get => _teamId;
            set
            {
                if (_teamId == value)
                {
                    return;
                }

                _teamId = value;
                this.RaisePropertyChanged();
            }
        }

        public Customer Customer
        {
            get => _customer;
            set
            {
                if (Equals(_customer, value))
                {
                    return;
                }

                _customer = value;
                this.RaisePropertyChanged();
            }
        }

        public SingleTeam Team
        {
            get => _team;
            set
            {
                if (Equals(_team, value))
                {
                    return;
                }

                _team = value;
                this.RaisePropertyChanged();
            }
        }

        public ObservableCollection<TeamMemberViewModel> TeamMembers
        {
            get => _teamMembers;
            set
            {
                if (Equals(_teamMembers, value))
                {
                    return;
                }

                _teamMembers = value;
                RaisePropertyChanged();
            }
        }

        public TeamDetailsViewModel(IUserDialogs userDialogs, IUserSession userSession) : base(userDialogs)
        {
            _userSession = userSession;
        }

        /// <summary>
        /// The customer and the feature menu load before the init data is read, because
        /// SetSelectedAction needs ActionMenuItems. Any init data that is not a TeamAction is
        /// unboxed as a long, so it must be a boxed long or the cast throws.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            await GetCustomer();
            await GetCustomerAppFeatures();
            if (initData != null)
            {
                if (initData is TeamAction t)
                {
                    TeamId = t.TeamId;
                    SetSelectedAction(t.ActionName);
                }
                else
                {
                    TeamId = (long) initData;
                    // A zero or negative id returns before any member load, so the empty-team
                    // alert and pop are skipped.
                    if (TeamId <= 0)
                    {
                        return;
                    }
                }

                await GetTeamMembers(TeamId);

                // An empty collection here covers a failed request, a null team, a deserialization
                // error and a team with no members, because each of these leaves TeamMembers as
                // the initial empty collection.
                if (TeamMembers.Count <= 0)
                {
                    UserDialogs.Alert(TranslationManager.Translate("ErrorGettingTeamDetails"), TranslationManager.Translate("GenericErrorTitle"));
                    await CoreMethods.PopPageModel();
                }
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Bar colours change only when the page is hosted directly in a NavigationPage; both
            // resource keys must hold Color values or the cast throws.
            if (CurrentPage.Parent is NavigationPage navPage)
            {
                navPage.BarBackgroundColor = (Color) Application.Current.Resources["PageBackground"];
                navPage.BarTextColor = (Color) Application.Current.Resources["BodyColor"];
            }
        }

        private async Task GetCustomer()
        {
            // A non-success status leaves Customer null, which StartConference treats the same as
            // a customer with no plan.
            using var response = await ApiManager.GetMe();
            if (response.IsSuccessStatusCode)
            {
                using var stream = await response.Content.ReadAsStreamAsync();
                using var streamReader = new System.IO.StreamReader(stream);
                using var reader = new JsonTextReader(streamReader);
                // Any deserialization failure, including a null result whose Customer is then
                // read, is sent to Crashes and leaves Customer unchanged.
                try
                {
                    var customer = _serializer.Deserialize<CustomerResult>(reader);

                    Customer = customer.Customer;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        /// <summary>
        /// Wraps each raw member in a TeamMemberViewModel, sorts them and publishes them as a new
        /// collection. Any exception, such as a null Members list, is sent to Crashes and leaves
        /// Team and TeamMembers unchanged.
        /// </summary>
        public async Task GetTeamMembers(long teamId)
        {
            using var response = await ApiManager.GetTeam(teamId);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    using var stream = await response.Content.ReadAsStreamAsync();
                    using var streamReader = new System.IO.StreamReader(stream);
                    using var reader = new JsonTextReader(streamReader);
                    var team = _serializer.Deserialize<TeamResult>(reader);

                    if (team?.Team != null)
                    {
                        // Team is set before the members are built, so an exception while building
                        // them still leaves the new Team in place.
                        Team = team.Team;

                        var members = new ObservableCollection<TeamMemberViewModel>();

                        foreach (var rawUserViewModel in team.Team.Members)
                        {
                            members.Add(new TeamMemberViewModel(rawUserViewModel));
                        }

                        // OrderBy is a stable sort, so members with equal names keep their server
                        // order; for example Eve, Bob, Ann become Ann, Bob, Eve.
                        var orderedMembers = members.OrderBy(x => x.Name);

                        var viewModels = new ObservableCollection<TeamMemberViewModel>(orderedMembers);
                        TeamMembers = viewModels;
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// A null list leaves the current menu untouched.
        /// </summary>
        private void PopulateTeamMenu(List<AppFeature> teamMenu)
        {
            if (teamMenu == null)
            {
                return;
            }

            // A fresh collection replaces any earlier menu. Entries follow the order of the
            // incoming list, and feature names other than the three handled cases add nothing.
            ActionMenuItems = new ObservableCollection<TeamAction>();

            foreach (var teamMenuItem in teamMenu)
            {
                switch (teamMenuItem.FeatureName)
                {
                    case "alert":
                        ActionMenuItems.Add(new TeamAction
                        {
                            Title = TranslationManager.Translate("Alert"),
                            Image = "resource://TelraNia.Svg.jalreNix.svg",
                            Action = StartAlert,
                            ActionName = "Alert",
                            Description = TranslationManager.Translate("AlertActionDescription")
                        });
                        break;
                    case "position":
                        ActionMenuItems.Add(new TeamAction
                        {
                            Title = TranslationManager.Translate("Find"),
                            Image = "resource://TelraNia.Svg.teamPosition.svg",
                            Action = StartPositioning,
                            ActionName = "Position",
                            Description = TranslationManager.Translate("PositionActionDescription")
                        });
                        break;
                    case "callConf":
                        ActionMenuItems.Add(new TeamAction
                        {
                            Title = TranslationManager.Translate("Conference"),
                            Image = "resource://TelraNia.Svg.teamCall.svg",
                            Action = StartConference,
                            ActionName = "Conference",
                            Description = TranslationManager.Translate("ConferenceActionDescription")
                        });
                        break;
                }
            }
        }

        private void GenerateDefaultTeamMenu()
        {
            // With this list order, the menu reads Conference, Find, Alert.
            var teamMenu = new List<AppFeature>
            {
                new AppFeature {FeatureName = "callConf", SortIndex = 1},
                new AppFeature {FeatureName = "position", SortIndex = 2},
                new AppFeature {FeatureName = "alert", SortIndex = 3},
            };
            PopulateTeamMenu(teamMenu);
        }

        /// <summary>
        /// There are three fallbacks to the default menu: a successful response whose team menu is
        /// null or empty, a non-success status, and any exception from the request, parsing or menu
        /// building.
        /// </summary>
        private async Task GetCustomerAppFeatures()
        {
            try
            {
                using (var response = await ApiManager.GetCustomerAppFeatures())
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using var stream = await response.Content.ReadAsStreamAsync();
                        using var streamReader = new System.IO.StreamReader(stream);
                        using var reader = new JsonTextReader(streamReader);
                        var featuresResult = _serializer.Deserialize<CustomerFeaturesResult>(reader);

                        if (featuresResult?.AppTeamMenu?.Count > 0)
                        {
                            PopulateTeamMenu(featuresResult.AppTeamMenu);
                        }
                        else
                        {
                            GenerateDefaultTeamMenu();
                        }
                    }
                    else
                    {
                        GenerateDefaultTeamMenu();
                    }
                }
            }
            catch
            {
                GenerateDefaultTeamMenu();
            }
        }
        /// <summary>
        /// Each read of the property builds a new Command. The checks run in order: a missing
        /// customer or plan, a plan equal to Free ignoring case, a team of 25 or more, and finally
        /// the user's confirmation.
        /// </summary>
        public ICommand StartConference => new Command(async () =>
        {
            SetSelectedAction("Conference");
            if (Customer?.Plan == null)
            {
                UserDialogs.Alert(TranslationManager.Translate("CallConferenceErrorMessage"), TranslationManager.Translate("CallConferenceErrorTitle"), TranslationManager.Translate("OKButton"));
                return;
            }
            if (Customer.Plan.Equals("Free", StringComparison.OrdinalIgnoreCase))
            {
                UserDialogs.Alert("This feature is not available in the free version.", "Locked feature", "OK");
                return;
            }
            // A team of 24 members passes this check; a team of 25 is refused.
            if (TeamMembers.Count >= 25)
            {
                UserDialogs.Alert("You can not start a conferece with more than 25 participants.", "Crowded conference", "OK");
                return;
            }
            var result = await UserDialogs.ConfirmAsync(new ConfirmConfig {Title = TranslationManager.Translate("StartConferenceConfirmationTitle"), Message = TranslationManager.Translate("StartConferenceConfirmationMessage"),OkText=TranslationManager.Translate("Start"), CancelText=TranslationManager.Translate("Cancel")});
            // Only a confirmed dialog sends the call request; cancelling returns without any
            // further alert.
            if (result)
            {
                var callRequest = new CallConferenceRequest
                {
                    TeamId = TeamId
                };
                // The response is disposed after the success or error alert is shown.
                using (var response = await ApiManager.MakeTeamCall(callRequest))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        UserDialogs.Alert(TranslationManager.Translate("CallConferenceStartedMessage"), TranslationManager.Translate("CallConferenceStartedTitle"), TranslationManager.Translate("OK"));
                    }
                    else
                    {
                        UserDialogs.Alert(TranslationManager.Translate("CallConferenceErrorMessage"), TranslationManager.Translate("CallConferenceErrorTitle"), TranslationManager.Translate("OK"));
                    }
                }
            }
        });

        public ICommand StartPositioning => new Command(async () =>
        {
            try
            {
                // When the user requires local authentication, a failed check returns before the
                // selection changes or the prompt opens.
                if (_userSession.User.RequiresLocalAuthentication && !await DoLocalAuthentication())
                    return;
                SetSelectedAction("Position");
                var positionConfig = new PromptConfig
                {
                    InputType = InputType.Default,
                    Placeholder = TranslationManager.Translate("EnterPositioningReason"),
                    OkText = TranslationManager.Translate("Start"),
                    CancelText = TranslationManager.Translate("Cancel"),
                    Message = TranslationManager.Translate("StartPositioningConfirmationMessage"),
                    Title = TranslationManager.Translate("StartPositioningTitle")
                };
                var result = await UserDialogs.PromptAsync(positionConfig);
                // A cancelled prompt or an empty reason sends nothing.
                if (result.Ok && !string.IsNullOrEmpty(result.Text))
                {
                    try
                    {
                        // The loading dialog stays up through the request and the navigation, and
                        // goes away when the using block ends, including when an exception is
                        // thrown.
                        using (UserDialogs.Loading(TranslationManager.Translate("SendingPositioningRequest")))
                        {
                         
                            var positionRequest = new SendPositioningRequest {Reason = result.Text, 
                                Target = new AlertTarget {Teams = new List<long> {TeamId}}};
                            var response = await ApiManager.SendPositioning(positionRequest);
                            if (response.IsSuccessStatusCode)
                            {
                                long alertId = 0;
                                using (var stream = await response.Content.ReadAsStreamAsync())
                                {
                                    using var streamReader = new System.IO.StreamReader(stream);
                                    using var reader = new JsonTextReader(streamReader);
                                    // The alert id from the response body is passed as init data
                                    // to the position result page.
                                    var data = _serializer.Deserialize<SendAlertResponse>(reader);
                                    alertId = data.AlertId;
                                }
                                await CoreMethods.PushPageModel<PositionResultViewModel>(alertId);
                            }
                            else
                            {
                                var failureMessage = TranslationManager.Translate("ErrorSendingPositioningRequest");
                                UserDialogs.Alert(failureMessage, TranslationManager.Translate("GenericErrorTitle"), TranslationManager.Translate("OKButton"));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        });

        /// <summary>
        /// Passes a TeamAction with the lowercase name alert and this TeamId as init data, the same
        /// shape Init reads back when a TeamAction arrives.
        /// </summary>
        public ICommand StartAlert => new Command(async () =>
        {
            SetSelectedAction("Alert");
            var teamAction = new TeamAction
            {
                ActionName = "alert",
                TeamId = TeamId
            };
            await CoreMethods.PushPageModel<SendAlertViewModel>(teamAction);
        });

        /// <summary>
        /// Works like StartAlert but with the name alarm. No menu entry has the ActionName Alarm,
        /// so the call to SetSelectedAction only clears every icon.
        /// </summary>
        public ICommand StartAlarm => new Command(async () =>
        {
            SetSelectedAction("Alarm");
            var teamAction = new TeamAction
            {
                ActionName = "alarm",
                TeamId = TeamId
            };
            await CoreMethods.PushPageModel<SendAlertViewModel>(teamAction);
        });

        /// <summary>
        /// Clears every selection by removing the _selected suffix, then adds it to the first entry
        /// whose ActionName matches exactly, with case counting. An unknown name leaves every entry
        /// unselected.
        /// </summary>
        private void SetSelectedAction(string actionName)
        {
            foreach (var menuItem in ActionMenuItems)
            {
                menuItem.Image = menuItem.Image.Replace("_selected.svg", ".svg");
            }
            var currentAction = ActionMenuItems.FirstOrDefault(x => x.ActionName == actionName);
            if (currentAction != null)
            {
                currentAction.Image = currentAction.Image.Replace(".svg", "_selected.svg");
            }
        }
    }
}
