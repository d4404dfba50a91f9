/*
 * Code-behind for a Xamarin.Forms page that adds no logic of its own beyond building its
 * XAML-declared content when constructed.
 */
using FreshMvvm;
using TelraNia.Helpers.CacheFactories;
using UserDialogs = Acr.UserDialogs.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using TelraNia.Controls;

namespace TelraNia.Views
{
    public partial class EditTrackMeSubscribersView : ContentPage
    {

        public EditTrackMeSubscribersView()
		{
            // Builds the XAML-declared content, so any named elements are usable only after this
            // call.
            InitializeComponent();
        }
    }
}
