using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        public LoginView()
        {
            InitializeComponent();

            // No navigation bar; the back button's command provides the way back.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
