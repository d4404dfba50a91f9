/*
 * Drives a multi-step screen for composing and sending an alert or alarm, with a message step, a
 * recipients step, a type step and a summary. The private SelectedWizardStep setter switches
 * between these steps: it validates the step being left and toggles the Shows* flags the view
 * binds to. Init loads the customer's sound policy and, for any non-null init data, the team list,
 * and may preselect a team or prefill an edited alert. Teams is the list the view shows and
 * AllTeams the full loaded set; both hold the same SelectableTeam objects, so a selection made in
 * a filtered list still counts when GenerateTarget and the counters read AllTeams. The SendAlert
 * command checks the input again, asks for confirmation, posts the request and then navigates to a
 * confirmation page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Flex.Controls;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Every bindable setter below returns early when the value is unchanged, so PropertyChanged
    /// and any side effect tied to it (progress values, sound description, summary visuals) run
    /// only on a real change.
    /// </summary>
    public class SendAlertViewModel : BaseViewModel
    {
        /// <summary>
        /// One serializer instance is reused by every response parser in this class: settings,
        /// teams, send result and member counts.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        /// <summary>
        /// Supplies the user's role, which picks the team endpoint, and the flag that decides
        /// whether local authentication runs at the end of Init.
        /// </summary>
        private readonly IUserSession _userSession;
        private bool _sendToEntireCompany;
        /// <summary>
        /// Starts true, so the summary defaults below already match the alert look, and setting
        /// IsTypeAlert to true again does nothing.
        /// </summary>
        private bool _isTypeAlert = true;
        /// <summary>
        /// Both limits only scale the progress values; nothing in this class blocks or trims text
        /// longer than them.
        /// </summary>
        private const int MaxNewMessageCharacters = 2000;
        private const int MaxNewTitleCharacters = 50;
        /// <summary>
        /// Empty rather than null at start; both the SendAlert and Cancel checks treat null and
        /// empty alike.
        /// </summary>
        private string _newTitle = "";
        private string _newMessage = "";
        /// <summary>
        /// Stored as fractions of the limits rounded to two decimals, not multiplied by 100, e.g.
        /// 0.5 for a 25-character title.
        /// </summary>
        private double _titleProgressPercent;
        private double _messageProgressPercent;

        /// <summary>
        /// _teams may become a filtered copy made by SearchTeams, while _allTeams stays the full
        /// loaded set; after GetTeams both fields reference the same collection instance.
        /// </summary>
        ObservableCollection<SelectableTeam> _teams = new ObservableCollection<SelectableTeam>();
        ObservableCollection<SelectableTeam> _allTeams = new ObservableCollection<SelectableTeam>();
        /// <summary>
        /// Holds the int value of a Wizard member and is changed only through the
        /// SelectedWizardStep setter.
        /// </summary>
        int _selectedWizardStep;
        bool _showsMessageComposer;
        bool _showsRecipientsSelector;
        bool _showsAlertTypeSelector;
        bool _showsSummary;
        /// <summary>
        /// Member total from the latest count request, reset to 0 at the start of each summary
        /// visit.
        /// </summary>
        int _recipientsCount;
        string _companyCount;
        string _teamCount;
        
        /// <summary>
        /// Error flags the view binds to; only the two step validators set them, and only when they
        /// find their toggle button.
        /// </summary>
        bool _showMessageComposerError;
        bool _showRecipientsError;
        bool _sendSilent;
        /// <summary>
        /// Visible by default; GetCustomerSettings hides it only when the server fixes the sound
        /// mode to something other than user.
        /// </summary>
        bool _showSilentToggle = true;
        /// <summary>
        /// The initial text matches SendSilent being false; from then on the SendSilent setter
        /// keeps the two in step.
        /// </summary>
        string _soundSettingDescription = TranslationManager.Translate("AlertSoundModeOn");
        /// <summary>
        /// These four defaults equal what the IsTypeAlert setter writes for an alert, which matters
        /// because that setter skips the unchanged initial true.
        /// </summary>
        string _summaryAlertTypeIconUrl = "resource://TelraNia.Svg.alert_grey.svg";
        string _summaryAlertTypeHeading = TranslationManager.Translate("UrgentAlert");
        Color _summaryIconBackgroundGradientEnd = (Color)Application.Current.Resources["YellowGradientEndColor"];
        Color _summaryIconBackgroundGradientStart = (Color)Application.Current.Resources["YellowGradientStartColor"];

        public SendAlertViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
        }

        /// <summary>
        /// Runs as async void, so its awaited steps finish after the caller has returned. The order
        /// matters: the customer settings are applied before an edited alert's Silent value, so
        /// that value wins when both set SendSilent. With null initData, no teams are requested,
        /// AllTeams stays empty and SendToEntireCompany stays false.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            IsTypeAlert = true;
            // Set directly as well as through SelectedWizardStep, because that setter returns
            // early if the step already equals the field's default, and then it would not show the
            // composer.
            ShowsMessageComposer = true;
            SelectedWizardStep = (int) Wizard.MessageComposer;
            await GetCustomerSettings();
            if (initData != null)
            {
                // A team action preselects its team and picks the type from the action name,
                // compared in lower case: "Alert" or "ALERT" gives an alert, and any other name
                // gives an alarm.
                var actionItem = initData as TeamAction;
                if (actionItem != null)
                {
                    await GetTeams();
                    // If GetTeams failed, Teams is still the empty initial collection, so no team
                    // is found and nothing is preselected.
                    var team = Teams.FirstOrDefault(x => x.Data.TeamId == actionItem.TeamId);
                    if (team != null)
                        team.Selected = true;
                    IsTypeAlert = actionItem.ActionName.ToLower().Equals("alert");
                }
                else if(initData is AlertDto) //if we are coming from an edit alert notification.
                {
                    // Prefills the composer; the NewTitle and NewMessage setters also update the
                    // progress values.
                    var item = (AlertDto) initData;
                    NewTitle = item.Title;
                    NewMessage = item.Message;
                    SendSilent = item.Silent;
                    await GetTeams();
                }
                else
                {
                    //send action item is null and initdata isn't an alert - using shortcut to alert
                    IsTypeAlert = true;
                    await GetTeams();
                }

                // When no team was loaded, because the user has none or the request failed,
                // company-wide sending is switched on so that the recipients step is still valid.
                if (AllTeams.Count == 0)
                    SendToEntireCompany = true;
            }

            // Local authentication runs last, after the settings and teams have loaded.
            if (_userSession.User.RequiresLocalAuthentication) 
                await DoLocalAuthentication();
        }

        /// <summary>
        /// Recolors the navigation bar only when the current page's direct parent is a
        /// NavigationPage; otherwise the bar is left untouched.
        /// </summary>
        protected override void ViewIsAppearing(object sender, System.EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (!(CurrentPage.Parent is NavigationPage navPage))
                return;
            
            navPage.BarBackgroundColor = (Color) Application.Current.Resources["PageBackground"];
            navPage.BarTextColor = (Color) Application.Current.Resources["BodyColor"];
        }

        /// <summary>
        /// Marks the message step's tab invalid when the title or the message is empty, and clears
        /// the mark otherwise, by recoloring the MessageToggle button and setting
        /// ShowMessageComposerError. If that button is not found, the method returns before
        /// touching the flag, so the flag keeps its previous value. Exceptions are reported to App
        /// Center and not rethrown.
        /// </summary>
        void ValidateMessageStep()
        {
            try
            {
                if (string.IsNullOrEmpty(NewTitle) || string.IsNullOrEmpty(NewMessage))
                {
                    var messagePageButton = CurrentPage.FindByName<FlexButton>("MessageToggle");
                    if (messagePageButton == null)
                        return;

                    messagePageButton.BackgroundColor = (Color) Application.Current.Resources["InvalidStepBackgroundColor"];
                    messagePageButton.ForegroundColor = Color.White;
                    ShowMessageComposerError = true;
                }
                else
                {
                    var messagePageButton =  CurrentPage.FindByName<FlexButton>("MessageToggle");
                    if (messagePageButton == null)
                        return;

                    // These colors restore the neutral tab look that replaces the invalid-step
                    // resource colors set in the other branch.
                    messagePageButton.BackgroundColor = Color.FromHex("#bdbdbd");
                    messagePageButton.ForegroundColor = Color.FromHex("#49516F");
                    ShowMessageComposerError = false;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Recipients are valid when at least one team in AllTeams is selected or the whole company is
        /// targeted. A missing button and exceptions are handled the same way as in
        /// ValidateMessageStep.
        /// </summary>
        void ValidateRecipientsStep()
        {
            try
            {
                var validRecipients = false;

                // Reads AllTeams rather than Teams, so teams hidden by a search filter still count
                // as selected.
                if (AllTeams.Where(t => t.Selected).Select(x => x.Data.TeamId).ToList().Count > 0)
                    validRecipients = true;
                else if (SendToEntireCompany)
                    validRecipients = true;

                // The same button and flag handling as ValidateMessageStep, applied to the
                // RecipientsToggle button and ShowRecipientsError.
                if (!validRecipients)
                {
                    var messagePageButton= CurrentPage.FindByName<FlexButton>("RecipientsToggle");
                    if (messagePageButton == null)
                        return;
                    
                    messagePageButton.BackgroundColor = (Color)Application.Current.Resources["InvalidStepBackgroundColor"];
                    messagePageButton.ForegroundColor = Color.White;
                    ShowRecipientsError = true;
                }
                else
                {
                    var messagePageButton =  CurrentPage.FindByName<FlexButton>("RecipientsToggle");
                    if (messagePageButton == null)
                        return;

                    messagePageButton.BackgroundColor = Color.FromHex("#bdbdbd");
                    messagePageButton.ForegroundColor = Color.FromHex("#49516F");
                    ShowRecipientsError = false;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Applies the company's alertSound policy. "user" shows the silent toggle and leaves
        /// SendSilent alone. "on" hides the toggle and forces sound. Any other value hides it and
        /// forces silent. A missing key makes the toggle visible, an empty settings body leaves it
        /// as it was, and a null or failed response also makes it visible.
        /// </summary>
        async Task GetCustomerSettings()
        {
            var response = await ApiManager.GetCustomerSettings();
            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var json = new JsonTextReader(reader))
                    {
                        var settings = _serializer.Deserialize<Dictionary<string, string>>(json);
                        if (settings?.Count > 0)
                        {
                            // Copied into a case-insensitive dictionary so that keys such as
                            // AlertSound or ALERTSOUND also match.
                            settings = new Dictionary<string, string>(settings, StringComparer.InvariantCultureIgnoreCase);
                            if (settings.TryGetValue("alertSound", out var soundSetting))
                            {
                                if (soundSetting.Equals("user", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    ShowSilentToggle = true;
                                    return;
                                }

                                ShowSilentToggle = false;
                                if (soundSetting.Equals("on", StringComparison.CurrentCultureIgnoreCase))
                                    SendSilent = false;
                                else
                                    SendSilent = true;
                            }
                            else
                            {
                                ShowSilentToggle = true;
                            }
                        }
                    }

                    // Successful responses return here, so the fallback below runs only for a null
                    // or failed response.
                    return;
                }
            }
            
            ShowSilentToggle = true;
        }

        /// <summary>
        /// Loads the teams the user may target: every company team when the IsAdmin check accepts
        /// the user's role, otherwise only the user's own teams, with ProfilePhotosCount 0 in both
        /// requests. A null or failed response leaves both collections as they were.
        /// </summary>
        async Task GetTeams()
        {
            HttpResponseMessage response;
            if (IsAdmin(_userSession.User.Role))
            {
                response = await ApiManager.GetAllCompanyTeams(new TeamsRequest() {ProfilePhotosCount = 0});
            }
            else
            {
                response = await ApiManager.GetMyTeams(new TeamsRequest() {ProfilePhotosCount = 0});
            }
            
            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var json = new JsonTextReader(reader))
                    {
                        var r = _serializer.Deserialize<TeamsResult>(json);
                        // Each new team's IsEnabled copies SendToEntireCompany as it is at load
                        // time.
                        AllTeams =  new ObservableCollection<SelectableTeam>();
                        Teams = new ObservableCollection<SelectableTeam>();
                        foreach (var team in r.Teams)
                        {
                            Teams.Add(new SelectableTeam
                            {
                                Data = team,
                                IsEnabled = !SendToEntireCompany
                            });
                        }

                        // Teams and AllTeams now share one instance, so preselecting through Teams
                        // in Init also marks the team in AllTeams.
                        AllTeams = Teams;
                    }
                }
            }
        }

        /// <summary>
        /// Switching the type also swaps the summary heading, icon and gradient between the yellow
        /// alert look and the red alarm look; SendAlert reads this flag to pick the endpoint and
        /// the wording of its messages.
        /// </summary>
        public bool IsTypeAlert
        {
            get => _isTypeAlert;
            set
            {
                if(_isTypeAlert == value)
                    return;
                _isTypeAlert = value;
                RaisePropertyChanged("IsTypeAlert");
                if (_isTypeAlert)
                {
                    SummaryAlertTypeHeading = TranslationManager.Translate("UrgentAlert");
                    SummaryAlertTypeIconUrl = "resource://TelraNia.Svg.alert_grey.svg";
                    SummaryIconBackgroundGradientStart = (Color) Application.Current.Resources["YellowGradientStartColor"];
                    SummaryIconBackgroundGradientEnd = (Color) Application.Current.Resources["YellowGradientEndColor"];
                }
                else
                {
                    SummaryAlertTypeHeading = TranslationManager.Translate("Alarm");
                    SummaryAlertTypeIconUrl = "resource://TelraNia.Svg.alarm_white.svg";
                    SummaryIconBackgroundGradientStart = (Color) Application.Current.Resources["RedGradientStartColor"];
                    SummaryIconBackgroundGradientEnd = (Color) Application.Current.Resources["RedGradientEndColor"];
                }
            }
        }
        

        public string NewTitle
        {
            get => _newTitle;
            set
            {
                if (string.Equals(_newTitle, value, StringComparison.Ordinal))
                    return;

                _newTitle = value;
                RaisePropertyChanged("NewTitle"); 
                // Recalculated after the field is stored, because CalculateTitlePercent tests
                // NewTitle rather than its argument.
                CalculateTitlePercent(value);
            }
        }

        public string NewMessage
        {
            get => _newMessage;
            set
            {
                if (string.Equals(_newMessage, value, StringComparison.Ordinal))
                    return;

                _newMessage = value;
                RaisePropertyChanged("NewMessage");
                // Same order as NewTitle: the message is stored first, then its progress is
                // recalculated.
                CalculateMessagePercent(value);
            }
        }

        public double TitleProgressPercent
        {
            get => _titleProgressPercent;
            set
            {
                if (_titleProgressPercent == value)
                    return;

                _titleProgressPercent = value;
                RaisePropertyChanged("TitleProgressPercent");
            }
        }

        public double MessageProgressPercent
        {
            get => _messageProgressPercent;
            set
            {
                if (_messageProgressPercent == value)
                    return;

                _messageProgressPercent = value;
                RaisePropertyChanged("MessageProgressPercent");
            }
        }

        /// <summary>
        /// Checks the input and sends an alert. If the input is not valid, a message
        /// is shown to the user. If the user cancels at the confirmation dialog, nothing happens.
        /// </summary>
        public ICommand SendAlert =>
            new Command(async () =>
            {
                // Checks run in order (title, then message, then recipients), and each shows its
                // own dialog and stops. The recipients check is skipped in company mode and
                // otherwise reads AllTeams.
                try
                {
                    //Check if title is empty
                    if (string.IsNullOrEmpty(NewTitle))
                    {
                        var config = new AlertConfig
                        {
                            Message = TranslationManager.Translate("MissingTitleMessage"),
                            Title = TranslationManager.Translate("MissingTitle"),
                            OkText = TranslationManager.Translate("OKButton")
                        };
                        UserDialogs.Alert(config);
                        return;
                    }

//Check if message is empty
                    if (string.IsNullOrEmpty(NewMessage))
                    {
                        var config = new AlertConfig
                        {
                            Message = TranslationManager.Translate("MissingMessageMessage"),
                            Title = TranslationManager.Translate("NoMessage"),
                            OkText = TranslationManager.Translate("OKButton")
                        };
                        UserDialogs.Alert(config);
                        return;
                    }

                    if (!SendToEntireCompany)
                    {
                        //Check if any recipients have been selected
                        if (AllTeams.Where(t => t.Selected).Select(x => x.Data.TeamId).ToList().Count == 0)
                        {
                            ShowNoRecipientsAlert();
                            return;
                        }
                    }

                    // Nothing is sent unless the user confirms; cancelling just closes the dialog.
                    var result = await UserDialogs.ConfirmAsync(new ConfirmConfig
                    {
                        Title = TranslationManager.Translate("Send"),
                        Message = TranslationManager.Translate("ConfirmSend"),
                        OkText = TranslationManager.Translate("Confirm"),
                        CancelText = TranslationManager.Translate("Abort")
                    });

                    if (result)
                    {
                        var loadingMessage = TranslationManager.Translate("SendingAlert");
                        if (!IsTypeAlert)
                            loadingMessage = TranslationManager.Translate("SendingAlarm");

                        try
                        {
                            // The loading dialog stays up through the request, parsing and
                            // navigation, and the using block closes it, also when an exception
                            // leaves the block.
                            using (UserDialogs.Loading(loadingMessage))
                            {
                                // GenerateTarget decides between company and team targeting;
                                // SendSilent may already have been forced by the customer setting.
                                var request = new SendAlertRequest
                                {
                                    Title = NewTitle,
                                    Message = NewMessage,
                                    Target = GenerateTarget(),
                                    Silent = SendSilent
                                };

                                HttpResponseMessage response;
                                if (!IsTypeAlert)
                                    response = await ApiManager.SendAlarm(request);
                                else
                                    response = await ApiManager.SendAlert(request);
                                string alertType = "alert";
                                if (!IsTypeAlert)
                                    alertType = "alarm";

                                // Stays 0 unless a successful response is parsed.
                                long newId = 0;
                                if (response.IsSuccessStatusCode)
                                {
                                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                                    using (var reader = new StreamReader(stream))
                                    using (var json = new JsonTextReader(reader))
                                    {
                                        var deserializedAlertResponse = _serializer.Deserialize<SendAlertResponse>(json);
                                        newId = deserializedAlertResponse.AlertId;
                                    }

                                    // Announces the new item in-app through MessagingCenter under
                                    // the key PushReceivedInApp, with an empty-string sender, a
                                    // start event, the server's id and "alert" or "alarm" as its
                                    // type.
                                    MessagingCenter.Send("", "PushReceivedInApp", new AlertDto()
                                    {
                                        AlertId = newId,
                                        AlertType = alertType,
                                        EventType = "start",
                                    });
                                    //Pop create alert from the navigation service first.
                                    if(Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                                        await CoreMethods.PopPageModel(true, false);
                                    
                                    // The confirmation page is pushed only after a successful send
                                    // and after any modal page has been popped.
                                    await CoreMethods.PushPageModel<SentOkViewModel>(TranslationManager.Translate("SentOk"), false, true);
                                }
                                else
                                {
                                    string message = TranslationManager.Translate("ErrorSendingAlert");
                                    if (!IsTypeAlert)
                                        message = TranslationManager.Translate("ErrorSendingAlarm");
                                    // The error text follows the current type: the alarm wording
                                    // for an alarm, the alert wording otherwise.
                                    UserDialogs.Alert(message,
                                        TranslationManager.Translate("GenericErrorTitle"),
                                        TranslationManager.Translate("OKButton"));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions during sending are reported to App Center; apart from the
                            // loading dialog closing, the user sees no error dialog.
                            Crashes.TrackError(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });

        /// <summary>
        /// Builds the send target. Company mode sets Company to true with empty Locations and Teams
        /// lists. Otherwise Company and Locations are left unassigned, and Teams gets the ids of
        /// the selected AllTeams entries, e.g. teams 3 and 7 selected gives Teams [3, 7]. With no
        /// selection Teams is also left unassigned, which SendAlert rules out by checking first.
        /// </summary>
        AlertTarget GenerateTarget()
        {
            var target = new AlertTarget();

            if (SendToEntireCompany)
            {
                target.Company = true;
                target.Locations = new List<long>();
                target.Teams = new List<long>();
                return target;
            }

            var selectedTeams = AllTeams.Where(t => t.Selected).Select(x => x.Data.TeamId).ToList();
            if (selectedTeams.Count > 0)
                target.Teams = new List<long>(selectedTeams);
            return target;
        }

        /// <summary>
        /// The parameter is parsed as an int through its string form, so "2" and 2 both give step
        /// 2, while a non-numeric parameter throws a FormatException.
        /// </summary>
        public ICommand SetWizardStep =>
            new Command(step =>
            {
                SelectedWizardStep = int.Parse(step.ToString());
            });

        /// <summary>
        /// Private and write-only. Each change validates the step being left and shows only the new
        /// step's panel. Going to MessageComposer validates only when coming from Recipients. Going
        /// to Summary validates both earlier steps from MessageComposer, only Recipients from
        /// Recipients, and nothing from AlertSelector. A value outside the four Wizard cases
        /// updates the field but changes no panel.
        /// </summary>
        int SelectedWizardStep
        {
            set
            {
                if (_selectedWizardStep == value)
                    return;

                var oldValue = _selectedWizardStep;

                _selectedWizardStep = value;
                RaisePropertyChanged("SelectedWizardStep");
                switch (value)
                {
                    case (int) Wizard.MessageComposer:
                        if (oldValue == (int) Wizard.Recipients)
                            ValidateRecipientsStep();
                        ShowsMessageComposer = true;
                        ShowsRecipientsSelector = false;
                        ShowsAlertTypeSelector = false;
                        ShowsSummary = false;
                        break;
                    case (int) Wizard.Recipients:
                        if (oldValue == (int) Wizard.MessageComposer)
                            ValidateMessageStep();
                        ShowsMessageComposer = false;
                        ShowsRecipientsSelector = true;
                        ShowsAlertTypeSelector = false;
                        ShowsSummary = false;
                        break;
                    case (int) Wizard.AlertSelector:
                        switch (oldValue)
                        {
                            case (int) Wizard.MessageComposer:
                                ValidateMessageStep();
                                break;
                            case (int) Wizard.Recipients:
                                ValidateRecipientsStep();
                                break;
                        }

                        ShowsMessageComposer = false;
                        ShowsRecipientsSelector = false;
                        ShowsAlertTypeSelector = true;
                        ShowsSummary = false;
                        break;
                    case (int) Wizard.Summary:
                        switch (oldValue)
                        {
                            case (int) Wizard.MessageComposer:
                                ValidateMessageStep();
                                ValidateRecipientsStep();
                                break;
                            case (int) Wizard.Recipients:
                                ValidateRecipientsStep();
                                break;
                        }

                        ShowsMessageComposer = false;
                        ShowsRecipientsSelector = false;
                        ShowsAlertTypeSelector = false;
                        ShowsSummary = true;

                        // The returned task is not awaited, so the setter returns at once and the
                        // count texts change when the request completes.
                        GetMessageRecipientsCount();
                        break;
                }
            }
        }

        public bool ShowsMessageComposer
        {
            get => _showsMessageComposer;
            set
            {
                if (_showsMessageComposer == value)
                    return;

                _showsMessageComposer = value;
                RaisePropertyChanged("ShowsMessageComposer");
            }
        }

        public bool ShowsRecipientsSelector
        {
            get => _showsRecipientsSelector;
            set
            {
                if (_showsRecipientsSelector == value)
                    return;

                _showsRecipientsSelector = value;
                RaisePropertyChanged("ShowsRecipientsSelector");
            }
        }

        public bool ShowsAlertTypeSelector
        {
            get => _showsAlertTypeSelector;
            set
            {
                if (_showsAlertTypeSelector == value)
                    return;

                _showsAlertTypeSelector = value;
                RaisePropertyChanged("ShowsAlertTypeSelector");
            }
        }

        public bool ShowsSummary
        {
            get => _showsSummary;
            set
            {
                if (_showsSummary == value)
                    return;

                _showsSummary = value;
                RaisePropertyChanged("ShowsSummary");
            }
        }

        int RecipientsCount
        {
            get => _recipientsCount;
            set
            {
                if (_recipientsCount == value)
                    return;

                _recipientsCount = value;
                RaisePropertyChanged("RecipientsCount");
            }
        }
        
        /// <summary>
        /// Written only by GetMessageRecipientsCount; it keeps its last text when a later request
        /// fails or returns zero.
        /// </summary>
        public string CompanyCountMessage
        {
            get => _companyCount;
            private set
            {
                if (string.Equals(_companyCount, value, StringComparison.Ordinal))
                    return;

                _companyCount = value;
                RaisePropertyChanged("CompanyCountMessage");
            }
        }

        public string TeamCountMessage
        {
            get => _teamCount;
            private set
            {
                if (string.Equals(_teamCount, value, StringComparison.Ordinal))
                    return;

                _teamCount = value;
                RaisePropertyChanged("TeamCountMessage");
            }
        }

        public bool ShowMessageComposerError
        {
            get => _showMessageComposerError;
            set
            {
                if (_showMessageComposerError == value)
                    return;

                _showMessageComposerError = value;
                RaisePropertyChanged("ShowMessageComposerError");
            }
        }

        public bool ShowRecipientsError
        {
            get => _showRecipientsError;
            set
            {
                if (_showRecipientsError == value)
                    return;

                _showRecipientsError = value;
                RaisePropertyChanged("ShowRecipientsError");
            }
        }

        /// <summary>
        /// True means silent, so the description switches to the AlertSoundModeOff text, and false
        /// switches it back to AlertSoundModeOn.
        /// </summary>
        public bool SendSilent
        {
            get => _sendSilent;
            set
            {
                if (_sendSilent == value)
                    return;

                _sendSilent = value;
                RaisePropertyChanged("SendSilent");
                SoundSettingDescription = TranslationManager.Translate(value ? "AlertSoundModeOff" : "AlertSoundModeOn");
            }
        }

        public bool ShowSilentToggle
        {
            get => _showSilentToggle;
            set
            {
                if (_showSilentToggle == value)
                    return;

                _showSilentToggle = value;
                RaisePropertyChanged("ShowSilentToggle");
            }
        }

        public string SoundSettingDescription
        {
            get => _soundSettingDescription;
            set
            {
                if (string.Equals(_soundSettingDescription, value, StringComparison.Ordinal))
                    return;

                _soundSettingDescription = value;
                RaisePropertyChanged("SoundSettingDescription");
            }
        }

        public string SummaryAlertTypeIconUrl
        {
            get => _summaryAlertTypeIconUrl;
            set
            {
                if (string.Equals(_summaryAlertTypeIconUrl, value, StringComparison.Ordinal))
                    return;

                _summaryAlertTypeIconUrl = value;
                RaisePropertyChanged("SummaryAlertTypeIconUrl");
            }
        }

        public string SummaryAlertTypeHeading
        {
            get => _summaryAlertTypeHeading;
            set
            {
                if (string.Equals(_summaryAlertTypeHeading, value, StringComparison.Ordinal))
                    return;

                _summaryAlertTypeHeading = value;
                RaisePropertyChanged("SummaryAlertTypeHeading");
            }
        }

        public Color SummaryIconBackgroundGradientEnd
        {
            get => _summaryIconBackgroundGradientEnd;
            set
            {
                if (_summaryIconBackgroundGradientEnd == value)
                    return;

                _summaryIconBackgroundGradientEnd = value;
                RaisePropertyChanged("SummaryIconBackgroundGradientEnd");
            }
        }

        public Color SummaryIconBackgroundGradientStart
        {
            get => _summaryIconBackgroundGradientStart;
            set
            {
                if (_summaryIconBackgroundGradientStart == value)
                    return;

                _summaryIconBackgroundGradientStart = value;
                RaisePropertyChanged("SummaryIconBackgroundGradientStart");
            }
        }

        /// <summary>
        /// Gets called by the alert wizard summary when passing. This method
        /// calculates a rough (estimate) of recipients.
        /// </summary>
        async Task GetMessageRecipientsCount()
        {
            try
            {
                // Reset first so that a failed request shows 0 instead of the previous total.
                RecipientsCount = 0;
                HttpResponseMessage response;
                if (SendToEntireCompany)
                {
                    response = await ApiManager.GetCustomerMemberCount();
                    try
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            using (Stream stream = await response.Content.ReadAsStreamAsync())
                            using (var reader = new StreamReader(stream))
                            using (var json = new JsonTextReader(reader))
                            {
                                var r = _serializer.Deserialize<CountResult>(json);
                                RecipientsCount = r.MemberCount;
                            }

                            if (RecipientsCount == 0)
                            {
                                ShowNoRecipientsAlert();
                                return;
                            }

                            CompanyCountMessage = string.Format(TranslationManager.Translate("CompanyRecipientsCount"), RecipientsCount);
                        }
                    }
                    finally
                    {
                        response?.Dispose();
                    }
                }
                else
                {
                    //Make a call to the uniqueCount api
                    var selectedTeams = AllTeams.Where(t => t.Selected).Select(x => x.Data.TeamId).ToList();

                    // An empty selection returns early and leaves TeamCountMessage as it was.
                    if (selectedTeams.Count == 0)
                        return;

                    response = await ApiManager.GetUniqueMemberCount(new TeamListRequest {Ids = selectedTeams});
                    try
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            using (Stream stream = await response.Content.ReadAsStreamAsync())
                            using (var reader = new StreamReader(stream))
                            using (var json = new JsonTextReader(reader))
                            {
                                var r = _serializer.Deserialize<CountResult>(json);
                                RecipientsCount = r.MemberCount;
                            }

                            if (RecipientsCount == 0)
                            {
                                ShowNoRecipientsAlert();
                                return;
                            }
                        }
                    }
                    finally
                    {
                        response?.Dispose();
                    }

                    // Formatted outside the success check, with the member count first and then
                    // the number of teams, e.g. 15 members across 2 teams gives the arguments 15
                    // and 2. When the response is not successful, the member count here is still
                    // 0.
                    TeamCountMessage = string.Format(TranslationManager.Translate("TeamsRecipientsCount"), RecipientsCount, selectedTeams.Count);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Shared by the SendAlert recipients check and both zero-count branches of
        /// GetMessageRecipientsCount.
        /// </summary>
        void ShowNoRecipientsAlert()
        {
            var config = new AlertConfig
            {
                Message = TranslationManager.Translate("NoSelectedRecipientsMessage"),
                Title = TranslationManager.Translate("NoRecipients"),
                OkText = TranslationManager.Translate("OKButton")
            };
            UserDialogs.Alert(config);
        }

        /// <summary>
        /// Returns a new command each time it is read. Empty text restores the full list. Otherwise
        /// Teams becomes a new collection of the AllTeams items whose name or description contains
        /// the text, compared in lower case, e.g. "ops" matches "DevOps". The new collection holds
        /// the same item references, so selections made in it stay on AllTeams' teams. When no
        /// teams are loaded, a non-empty search leaves Teams unchanged.
        /// </summary>
        public ICommand SearchTeams 
        {
            get
            {
                return new Command<string>(searchText => 
                {
                    if (string.IsNullOrEmpty(searchText))
                    {
                        Teams = AllTeams;
                        return;
                    }
                   
                    searchText = searchText.ToLower();
                    if (AllTeams?.Count > 0)
                    {
                        Teams = new ObservableCollection<SelectableTeam>(AllTeams.Where(x =>  (x.Data.Name != null && x.Data.Name.ToLower().Contains(searchText)) || (x.Data.Description != null && x.Data.Description.ToLower().Contains(searchText))));
                    }

                    return;
                });
            }
        }
        
        /// <summary>
        /// Turning company mode on clears Selected on every team currently in Teams before the flag
        /// is stored; turning it off brings back no earlier selection.
        /// </summary>
        public bool SendToEntireCompany
        {
            get => _sendToEntireCompany;
            set
            {
                if (_sendToEntireCompany == value)
                    return;

                if (value)
                {
                    if (Teams != null)
                    {
                        foreach (var t in Teams)
                        {
                            t.Selected = false;
                        }
                    }
                }
                _sendToEntireCompany = value;
                RaisePropertyChanged("SendToEntireCompany");
            }
        }

        public ObservableCollection<SelectableTeam> Teams
        {
            get => _teams;
            set
            {
                // ObservableCollection keeps reference equality, so only assigning a different
                // instance raises the change.
                if (Equals(_teams, value))
                    return;

                _teams = value;
                RaisePropertyChanged("Teams");
            }
        }

        public ObservableCollection<SelectableTeam> AllTeams
        {
            get => _allTeams;

            set
            {
                if (Equals(_allTeams, value))
                    return;

                _allTeams = value;
                // Also raises SearchTeams so that bindings read that property again and get a
                // fresh command.
                RaisePropertyChanged("SearchTeams");
                RaisePropertyChanged("AllTeams");
            }
        }

        /// <summary>
        /// Fraction of the 50-character limit, rounded to two places with banker's rounding: 25
        /// characters give 0.5, 1 gives 0.02, and 60 gives 1.2, since nothing caps the result.
        /// </summary>
        void CalculateTitlePercent(string title)
        {
            if (string.IsNullOrEmpty(NewTitle))
            {
                TitleProgressPercent = 0.0;
                return;
            }

            var progress = (double.Parse(title.Length.ToString()) / MaxNewTitleCharacters);
            TitleProgressPercent = Math.Round(progress, 2, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Same scheme against the 2000-character limit: 1000 characters give 0.5, and 333 give
        /// 0.1665, which rounds to 0.17.
        /// </summary>
        void CalculateMessagePercent(string msg)
        {
            if (string.IsNullOrEmpty(NewMessage))
            {
                MessageProgressPercent = 0.0;
                return;
            }

            var progress = (double.Parse(msg.Length.ToString()) / MaxNewMessageCharacters);
            MessageProgressPercent = Math.Round(progress, 2, MidpointRounding.ToEven);
        }
        

        /// <summary>
        /// Leaves at once when both the title and the message are empty. Otherwise it asks first
        /// and leaves only if the user confirms. In both cases the page is popped only when a modal
        /// page is on the stack.
        /// </summary>
        public ICommand Cancel
        {
            get
            {
                return new Command<string>(async searchText => 
                {
                    if (string.IsNullOrEmpty(NewTitle) && string.IsNullOrEmpty(NewMessage))
                    {
                        if(Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                            await CoreMethods.PopPageModel(true, true);
                        return;
                    }

                    var ans = await UserDialogs.ConfirmAsync(new ConfirmConfig()
                    {
                        Title = TranslationManager.Translate("LeavingPageQuestion"),
                        Message = TranslationManager.Translate("LeavingCreateAlertMessageQuestion"),
                        OkText = TranslationManager.Translate("Leave"),
                        CancelText = TranslationManager.Translate("Stay"),
                    });

                    if (ans)
                    {
                        if(Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                            await CoreMethods.PopPageModel(true, true);
                    }
                });
            }
        }
    }
}
