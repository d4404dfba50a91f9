/*
 * Backs a popup that either posts a text update to an alert or closes it with a final message. The
 * constructor picks the title, description, button and placeholder texts from the action type:
 * "close" in any letter case selects closing mode, and any other value selects update mode. Submit
 * sends the typed message with a Complete flag matching that mode. On success it broadcasts the
 * alert id as AlertClosed or AlertUpdated and pops all popups; on a failed status it shows a toast
 * instead.
 */
using System;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models.Requests;
using TelraNia.Resources;
using Xamarin.Forms;

namespace TelraNia.ViewModels
{
    public class UpdateAlertPopupViewModel : BaseViewModel
    {
        private string pageTitle;
        public string PageTitle
        {
            get => pageTitle;
            set
            {
                if (string.Equals(pageTitle, value, StringComparison.Ordinal))
                    return;

                pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }
        
        private string actionType;
        public string ActionType
        {
            get => actionType;
            set
            {
                if (string.Equals(actionType, value, StringComparison.Ordinal))
                    return;

                actionType = value;
                RaisePropertyChanged(nameof(ActionType));
            }
        }
        
        private bool showUpdate;
        public bool ShowUpdate
        {
            get => showUpdate;
            set
            {
                if (showUpdate == value)
                    return;

                showUpdate = value;
                RaisePropertyChanged(nameof(ShowUpdate));
            }
        }
        
        /// <summary>
        /// Navigation used to dismiss the popups after a successful submit.
        /// </summary>
        INavigation navigation;
        public INavigation _navigation {
            get => navigation;
            set
            {
                if (Equals(navigation, value))
                    return;

                navigation = value;
                RaisePropertyChanged(nameof(_navigation));
            }
        }
        
        IUserSession userSession;
        public IUserSession _userSession {
            get => userSession;
            set
            {
                if (Equals(userSession, value))
                    return;

                userSession = value;
                RaisePropertyChanged(nameof(_userSession));
            }
        }

        private string message = "";
        public string Message {
            get => message;
            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal))
                    return;

                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }
        
        
        /// <summary>
        /// Placeholder from the field initializer; it stays in update mode, and only closing mode
        /// replaces it.
        /// </summary>
        private string messagePlaceholder = TranslationManager.Translate("UpdatePlaceholder");
        public string MessagePlaceholder {
            get => messagePlaceholder;
            set
            {
                if (string.Equals(messagePlaceholder, value, StringComparison.Ordinal))
                    return;

                messagePlaceholder = value;
                RaisePropertyChanged(nameof(MessagePlaceholder));
            }
        }
        
        private string buttonText;
        public string ButtonText {
            get => buttonText;
            set
            {
                if (string.Equals(buttonText, value, StringComparison.Ordinal))
                    return;

                buttonText = value;
                RaisePropertyChanged(nameof(ButtonText));
            }
        }
        
        private string descriptionText;
        public string DescriptionText {
            get => descriptionText;
            set
            {
                if (string.Equals(descriptionText, value, StringComparison.Ordinal))
                    return;

                descriptionText = value;
                RaisePropertyChanged(nameof(DescriptionText));
            }
        }
        
        private long alertId;
        public long AlertId {
            get => alertId;
            set
            {
                if (alertId == value)
                    return;

                alertId = value;
                RaisePropertyChanged(nameof(AlertId));
            }
        }
        
        
        /// <summary>
        /// ActionType must be non-null, because it is lowercased right away to choose the mode.
        /// </summary>
        public UpdateAlertPopupViewModel(IUserDialogs userDialogs, IUserSession userSession, INavigation navigation, string actionType, long alertId) : base(userDialogs)
        {
            _userSession = userSession;
            _navigation = navigation;
            AlertId = alertId;
            ActionType = actionType;

            if (ActionType.ToLower().Equals("close"))
            {
                PageTitle = TranslationManager.Translate("CloseAlert");
                DescriptionText = TranslationManager.Translate("EnterClosingMessage");
                // In closing mode the button text comes straight from the AppResources class
                // rather than from TranslationManager like the other texts.
                ButtonText = AppResources.CloseAlert;
                MessagePlaceholder = TranslationManager.Translate("ClosePlaceholder");
                ShowUpdate = false;
            }
            else
            {
                PageTitle = TranslationManager.Translate("SendUpdate");
                DescriptionText = TranslationManager.Translate("EnterUpdateMessage");
                ButtonText = TranslationManager.Translate("AddUpdate");
                ShowUpdate = true;
            }
        }

        /// <summary>
        /// A new Command is built on every read of this property, and the request uses the value of
        /// Message at the moment it runs.
        /// </summary>
        public Command Submit 
        {
            get => new Command(async () => {
                
                var req = new AlertUpdateRequest
                {
                    Message = Message,
                };
                
                // Complete mirrors the mode chosen in the constructor: closing mode sends true,
                // update mode sends false.
                if (ActionType.ToLower().Equals("close"))
                {
                    req.Complete = true;
                }
                else
                {
                    req.Complete = false;
                }

                
                try
                {
                    using (_userDialogs.Loading(TranslationManager.Translate("Updating")))
                    {
                        var response = await ApiManager.SendAlertUpdate(AlertId, req);
                        if (response.IsSuccessStatusCode)
                        {
                            // Listeners receive the alert id as a string, and the message name
                            // tells a closed alert apart from an updated one.
                            if (req.Complete)
                            {
                                MessagingCenter.Send(AlertId.ToString(), "AlertClosed");
                            }
                            else
                            {
                                MessagingCenter.Send(AlertId.ToString(), "AlertUpdated");
                            }
                            
                            // Pops every popup on the stack, not only this one.
                            await _navigation.PopAllPopupAsync();
                        }
                        else
                        {
                            _userDialogs.Toast(TranslationManager.Translate("ErrorUpdatingAlert"));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the request are only reported to crash tracking, with no
                    // message shown to the user.
                    Crashes.TrackError(e);
                }
                
            });
        }
    }
}
