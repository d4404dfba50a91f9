/*
 * Builds a XAML-compiled Xamarin.Forms page and hides the bar a hosting NavigationPage would show.
 */
using TelraNia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArchivedAlertListView : ContentPage
    {
        public ArchivedAlertListView()
        {
            InitializeComponent();
            // This attached property takes effect only when a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
