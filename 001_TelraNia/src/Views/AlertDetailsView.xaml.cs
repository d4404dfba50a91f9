#define UIKIT
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using TelraNia.Common;
using TelraNia.Resources;
using TelraNia.Models;
using TelraNia.ViewModels;
using FFImageLoading.Transformations;
using Xamarin.Forms.GoogleMaps;

namespace TelraNia.Views
{
    public partial class AlertDetailsView : ContentPage
    {
        public AlertDetailsView()
        {
            // Builds the page from its XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
