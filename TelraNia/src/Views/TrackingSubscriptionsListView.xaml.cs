/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackingSubscriptionsListView : ContentPage
    {
        public TrackingSubscriptionsListView()
        {
            // Builds the controls declared in XAML; they are unavailable until this runs.
            InitializeComponent();
        }
    }
}
