/*
 * Backs a XAML-defined content page; its constructor only loads the compiled markup and adds no
 * behavior.
 */
using Com.OneSignal.Abstractions;
using Rg.Plugins.Popup.Extensions;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MissionListView : ContentPage
    {
        public MissionListView()
        {
            // Builds the XAML layout; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
