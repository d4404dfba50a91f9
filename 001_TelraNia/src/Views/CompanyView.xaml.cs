using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyView : ContentPage
    {        
        public CompanyView()
        {
            InitializeComponent();
            // Takes effect only when this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);

        }

       
    }
}
