using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraNia.ViewModels;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertListView : ContentPage
    {
        public AlertListView()
        {
            // Must run first so XAML-defined elements exist before page setup continues.
            InitializeComponent();
            // Hides the bar only while this page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        // A tapped row opens the alert's details; the view model clears the selection when the list shows again.
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((AlertListViewModel)BindingContext).ViewAlertDetails.Execute(e.Item);
        }
    }
}
