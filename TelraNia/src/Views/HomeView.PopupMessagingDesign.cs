/*
 * Builds the home page and reacts to popup messages from the shared PopupMessaging instance. The
 * constructor subscribes the handler and runs the view model's launch and scenario-listing
 * commands. It then shows the SMS popup and loads event details only when EventDetailsOnLoad is
 * set. The handler dispatches on each message's ActionType to show an alert, open the new-scenario
 * popup, push a new home page, or hide or toggle the SMS popup.
 */
using System;

using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TelraNia.Models;
using TelraNia.Shared.Constants;
using TelraNia.Services.Implementations;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms.PancakeView;

namespace TelraNia.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  [XamlFilePath("Views/HomeView.xaml")]
  public partial class HomeView : ContentPage
    {
        public HomeView()
        {
            InitializeComponent();

            IoCContainer.Resolve<PopupMessaging>().Eventhandler += HomeView_Eventhandler;
            (this.BindingContext as HomeViewModel).PageLaunchedCommand.Execute(null);
            (this.BindingContext as HomeViewModel).ListAllScenariosCommand.Execute(null);

            // This is read after both commands run, so it reflects the state they leave in the
            // view model.
            var eventInfo = (this.BindingContext as HomeViewModel).EventDetailsOnLoad;

            if (eventInfo != null)
            {
                SMSPopup.IsVisible = true;
                (this.BindingContext as HomeViewModel).ViewEventDetailsFromEventDtoCommand.Execute(null);
            }
            else
            {
                SMSPopup.IsVisible = false;
            }
        }

        /// <summary>
        /// A null message, or an action type not listed below, is ignored.
        /// </summary>
        private async void HomeView_Eventhandler(object sender, PopupMessage e)
        {
            if(e != null)
            {
                if(e.ActionType == ActionType.SMS_REGISTERATION_SUCCESS)
                {
                    IoCContainer.Resolve<IPageService>().DisplayAlert("TelraNia", e.MessageText, "Close");
                }
                else if(e.ActionType == ActionType.NEW_SCENARIO)
                {
                    // The popup opens only when the popup stack is empty, so repeated NEW_SCENARIO
                    // messages don't stack duplicates over any open popup.
                    if (PopupNavigation.Instance.PopupStack.Count == 0)
                    {
                        await Navigation.PushPopupAsync(new Popups.NewScenarioPopup());
                    }
                }
                else if(e.ActionType == ActionType.NAVIGATE_TO_HOME)
                {
                    await IoCContainer.Resolve<IPageService>().PushPageImmediateAsync<ViewModels.BasePageModel, Views.HomeView>();
                }
                else if(e.ActionType == ActionType.HIDE_SMS_POPUP)
                {
                    SMSPopup.IsVisible = false;
                }
                else if(e.ActionType == ActionType.TOGGLE_SMS_POPUP)
                {
                    // This flips the current visibility, so two toggles in a row restore the
                    // original state.
                    SMSPopup.IsVisible = !SMSPopup.IsVisible;
                }
            }
        }


    }
}
