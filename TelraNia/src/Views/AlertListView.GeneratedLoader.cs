/*
 * Loads the alert list page's XAML markup into this partial page class at runtime.
 */
using IntelliAbb.Xamarin.Controls;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    public partial class AlertListView : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // Applies the XAML tied to the AlertListView type onto this instance.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AlertListView));
        }
    }
}
