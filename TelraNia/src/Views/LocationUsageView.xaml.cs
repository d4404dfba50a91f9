/*
 * Content page whose constructor only loads its compiled XAML layout, with no other code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationUsageView : ContentPage
    {
        public LocationUsageView()
        {
            InitializeComponent();
        }
    }
}
