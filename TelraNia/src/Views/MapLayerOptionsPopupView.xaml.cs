/*
 * Builds a popup page, creates its view model from the injected dialog service and the page's own
 * navigation, and makes that view model the binding context for the page's XAML bindings.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Acr.UserDialogs;
using TelraNia.ViewModels;
using Rg.Plugins.Popup.Extensions;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapLayerOptionsPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        private MapLayerOptionsPopupViewModel _viewModel;
        public MapLayerOptionsPopupViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // Assigning the same view model again returns early, so no property-change
                // notification is raised.
                if (object.Equals(_viewModel, value))
                    return;
                _viewModel = value;
                OnPropertyChanged();
            }
        }
        public MapLayerOptionsPopupView(IUserDialogs userDialogs)
        {
            InitializeComponent();
            ViewModel = new MapLayerOptionsPopupViewModel(userDialogs, Navigation);
            // This is set after the view model exists, so bindings resolve against it.
            BindingContext = ViewModel;
        }
    }
}
