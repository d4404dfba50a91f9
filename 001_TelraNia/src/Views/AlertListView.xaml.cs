using TelraNia.Model;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    public partial class AlertListView : ContentPage
    {
        public AlertListView()
        {
            // Must run first so XAML-defined elements exist before page setup continues.
            InitializeComponent();
            // Hides the bar only while this page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
