/*
 * Xamarin.Forms page code-behind whose constructor only builds the content declared in its XAML.
 */
using TelraNia.Helpers;
using TelraNia.ViewModels;
using Xamarin.Forms;
using static TelraNia.Helpers.AppConstants;

namespace TelraNia.Views
{
    public partial class PushPrimerView : ContentPage
    {
        public PushPrimerView()
        {
            // XAML-declared controls exist only after this call.
            InitializeComponent();
        }
    }
}
