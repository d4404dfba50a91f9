/*
 * Code-behind for a compiled-XAML Xamarin.Forms page that builds its layout and hides the
 * navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyPinView : ContentPage
    {
        public VerifyPinView()
        {
            InitializeComponent();

            // Takes effect only when a NavigationPage hosts this page.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
