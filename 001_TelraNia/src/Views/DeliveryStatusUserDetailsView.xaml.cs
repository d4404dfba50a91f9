using TelraNia.Helpers;
using TelraNia.Models.Responses;
using TelraNia.ViewModels;
using TelraNia.Wrappers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStatusUserDetailsView : ContentPage
    {
        /// <summary>
        /// No BindingContext is set here; Title and Messages bindings need a
        /// DeliveryStatusUserDetailsViewModel assigned elsewhere.
        /// </summary>
        public DeliveryStatusUserDetailsView()
        {
            InitializeComponent();
        }
    }
}
