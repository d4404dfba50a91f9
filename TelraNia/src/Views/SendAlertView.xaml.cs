/*
 * Wires a send-alert wizard page to its view model in code, taking the view model from the page's
 * BindingContext and binding each named control to it as an explicit source. Every step toggle
 * fires the same SetWizardStep command, and each panel's visibility follows one of the view
 * model's Shows flags, so the view model decides which step is on screen. Title and message text
 * flow both ways, and the editors show progress proportions that the view model supplies. Team
 * rows get a template built in code, and each row's switch writes its selection onto that row's
 * team.
 */
using Flex.Controls;
using TelraNia.Controls;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendAlertView : ContentPage
    {
        public SendAlertView()
        {
            // This must run first, because the named controls are assigned here and a
            // BindingContext set in the XAML only exists afterwards.
            InitializeComponent();

            // The as cast gives null, rather than throwing, when the context is not a
            // SendAlertViewModel.
            var viewModel = BindingContext as SendAlertViewModel;

            // Each toggle's step number (its ClickedCommandParameter in the XAML) tells the single
            // SetWizardStep command which step was tapped.
            MessageToggle.SetBinding(FlexButton.ClickedCommandProperty, new Binding(nameof(viewModel.SetWizardStep), source: viewModel));
            MessageComposer.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.ShowsMessageComposer), source: viewModel));

            RecipientsToggle.SetBinding(FlexButton.ClickedCommandProperty, new Binding(nameof(viewModel.SetWizardStep), source: viewModel));
            RecipientsSelector.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.ShowsRecipientsSelector), source: viewModel));

            AlertTypeToggle.SetBinding(FlexButton.ClickedCommandProperty, new Binding(nameof(viewModel.SetWizardStep), source: viewModel));
            AlertTypeSelection.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.ShowsAlertTypeSelector), source: viewModel));

            AlertSummary.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.ShowsSummary), source: viewModel));
            MessageComposer.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.ShowsMessageComposer), source: viewModel));
            message.SetBinding(ExtendedEditorControl.ProgressBarProportionProperty, new Binding(nameof(viewModel.MessageProgressPercent), source: viewModel));

            // TwoWay lets typing update NewTitle, and changes to NewTitle in the view model
            // refresh the editor.
            title.SetBinding(ExtendedEditorControl.TextProperty, new Binding(nameof(viewModel.NewTitle), source: viewModel, mode: BindingMode.TwoWay));
            title.SetBinding(ExtendedEditorControl.ProgressBarProportionProperty, new Binding(nameof(viewModel.TitleProgressPercent), source: viewModel));

            message.SetBinding(ExtendedEditorControl.TextProperty, new Binding(nameof(viewModel.NewMessage), source: viewModel, mode: BindingMode.TwoWay));

            RecipientsToggle.SetBinding(FlexButton.ClickedCommandProperty, new Binding(nameof(viewModel.SetWizardStep), source: viewModel));
            RecipientsSelector.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.ShowsRecipientsSelector), source: viewModel));

            // The path string is "AllTeams.Count", so the search bar's enabled state tracks the
            // team collection's count.
            TeamsSearchBar.SetBinding(SearchBar.IsEnabledProperty, new Binding(nameof(viewModel.AllTeams) + "." + nameof(viewModel.AllTeams.Count), source: viewModel));
            // Submitting a search runs the view model's SearchTeams command.
            TeamsSearchBar.SetBinding(SearchBar.SearchCommandProperty, new Binding(nameof(viewModel.SearchTeams), source: viewModel));

            AlertTypeToggle.SetBinding(FlexButton.ClickedCommandProperty, new Binding(nameof(viewModel.SetWizardStep), source: viewModel));
            AlertTypeSelection.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.ShowsAlertTypeSelector), source: viewModel));

            // Both panels bind the same IsTypeAlert flag but pass the two colors in swapped order,
            // so each value of the flag gives them opposite colors.
            AlertTypePanel.SetBinding(BackgroundColorProperty, new Binding(nameof(viewModel.IsTypeAlert), source: viewModel, converter: new BoolToColorConverter(TAXConstants.BackgroundColor, TAXConstants.Transparent)));

            AlarmTypePanel.SetBinding(BackgroundColorProperty, new Binding(nameof(viewModel.IsTypeAlert), source: viewModel, converter: new BoolToColorConverter(TAXConstants.Transparent, TAXConstants.BackgroundColor)));

            AlertSummary.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.ShowsSummary), source: viewModel));

            TeamsList.ItemTemplate = CreateTeamTemplate();
        }

        /// <summary>
        /// A team row's switch: selects or unselects that row's team.
        /// </summary>
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // If the switch's context is not a SelectableTeam, including null, the toggle changes
            // nothing; otherwise e.Value is the switch's new on or off state.
            if (((Switch)sender).BindingContext is SelectableTeam team)
                team.Selected = e.Value;
        }
    }
}
