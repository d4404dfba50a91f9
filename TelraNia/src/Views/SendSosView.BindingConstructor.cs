/*
 * Builds the SOS page, binding its message editor two-way to the view model's text and its button
 * to the countdown command.
 */
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendSosView : ContentPage
    {
        public SendSosView()
        {
            // Must run first so the XAML-named controls exist before bindings attach.
            InitializeComponent();
            sosMessage.SetBinding(Editor.TextProperty, nameof(SendSosViewModel.SosText), BindingMode.TwoWay);
            SosButton.SetBinding(Button.CommandProperty, nameof(SendSosViewModel.StartCountDown));
        }
    }
}
