/*
 * Builds the send-scenario popup's whole interface in code as a scrolling vertical stack of
 * controls. Each control takes its data from a binding path that resolves against the page's
 * BindingContext, which the controls inherit once they are placed in Content. Edits to the title,
 * the body and the company-target switch flow back through two-way bindings. Sending, cancelling
 * and the location-permission request run bound commands.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TelraNia.ViewModels;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendScenarioPopupView : PopupPage
    {
        /// <summary>
        /// Assigning Content at the end replaces whatever content the page held before, so calling
        /// this again rebuilds the tree and its bindings from scratch.
        /// </summary>
        private void LoadScenarioLayout()
        {
            var alertTypeLabel = new Label();
            // This label and the next two show the same AlertType value in three separate places.
            alertTypeLabel.SetBinding(Label.TextProperty, "Scenario.AlertType", BindingMode.TwoWay);

            var alertTypeIconLabel = new Label();
            alertTypeIconLabel.SetBinding(Label.TextProperty, "Scenario.AlertType", BindingMode.TwoWay);

            var alertTypeHeaderLabel = new Label();
            alertTypeHeaderLabel.SetBinding(Label.TextProperty, "Scenario.AlertType", BindingMode.TwoWay);

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, "Scenario.Name", BindingMode.TwoWay);

            var titleEntry = new Entry();
            titleEntry.SetBinding(Entry.TextProperty, "Scenario.AlertData.Title", BindingMode.TwoWay);

            // TextChanges makes the editor grow as text is typed, and the surrounding ScrollView
            // takes up the extra height.
            var bodyEditor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
            bodyEditor.SetBinding(Editor.TextProperty, "Scenario.AlertData.Body", BindingMode.TwoWay);

            var attachmentsCountLabel = new Label();
            // The count shown here refreshes only when the object at Attachments reports a change
            // to its Count property.
            attachmentsCountLabel.SetBinding(Label.TextProperty, "Attachments.Count");

            var attachmentsHeaderLabel = new Label();
            attachmentsHeaderLabel.SetBinding(Label.TextProperty, "Attachments.Count");

            var attachmentsView = new CollectionView();
            // No ItemTemplate is set, so each attachment is shown as its ToString text.
            attachmentsView.SetBinding(ItemsView.ItemsSourceProperty, "Attachments");

            var companyTargetSwitch = new Switch();
            companyTargetSwitch.SetBinding(Switch.IsToggledProperty, "IsCompanyTarget", BindingMode.TwoWay);

            var teamsCountLabel = new Label();
            teamsCountLabel.SetBinding(Label.TextProperty, "Scenario.AlertData.Target.Teams.Count");

            var totalRecipientsLabel = new Label();
            totalRecipientsLabel.SetBinding(Label.TextProperty, "TotalRecipients", BindingMode.TwoWay);

            var sendingLocationLabel = new Label { Text = "Sending location" };
            // IsVisibleProperty is the inherited VisualElement property, applied here to the label
            // rather than to the page.
            sendingLocationLabel.SetBinding(IsVisibleProperty, "ShowSendingLocationLabel");

            var locationErrorDescriptionLabel = new Label();
            locationErrorDescriptionLabel.SetBinding(Label.TextProperty, "LocationDisabledErrorDescription");

            var locationErrorActionLabel = new Label();
            locationErrorActionLabel.SetBinding(Label.TextProperty, "LocationDisabledErrorActionText");

            // Tapping the action text runs the AskLocationPermission command, because the
            // recognizer is attached to that label.
            var askLocationPermissionTap = new TapGestureRecognizer();
            askLocationPermissionTap.SetBinding(TapGestureRecognizer.CommandProperty, "AskLocationPermission", BindingMode.TwoWay);
            locationErrorActionLabel.GestureRecognizers.Add(askLocationPermissionTap);

            var locationErrorLayout = new StackLayout
            {
                Children = { locationErrorDescriptionLabel, locationErrorActionLabel }
            };
            // The description and the action label are shown or hidden together through their
            // parent layout.
            locationErrorLayout.SetBinding(IsVisibleProperty, "ShowLocationDisabledError");

            var sendButton = new Button();
            // Because Command is bound, the button's enabled state follows the command's
            // CanExecute.
            sendButton.SetBinding(Button.CommandProperty, "SendScenarioAlert");
            sendButton.SetBinding(Button.TextProperty, "SendButtonText");

            var cancelButton = new Button { Text = "Cancel" };
            cancelButton.SetBinding(Button.CommandProperty, "Cancel");

            // The order of Children sets the top-to-bottom order on screen.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        alertTypeIconLabel,
                        alertTypeHeaderLabel,
                        alertTypeLabel,
                        nameLabel,
                        titleEntry,
                        bodyEditor,
                        attachmentsHeaderLabel,
                        attachmentsCountLabel,
                        attachmentsView,
                        companyTargetSwitch,
                        teamsCountLabel,
                        totalRecipientsLabel,
                        sendingLocationLabel,
                        locationErrorLayout,
                        sendButton,
                        cancelButton
                    }
                }
            };
        }
	}
}
