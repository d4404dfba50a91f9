/*
 * Defines a compiled-XAML popup page with no navigation bar, whose OK handler dismisses the open
 * popups.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EulaPopupView : PopupPage
    {
        public EulaPopupView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void Ok_Clicked(object sender, EventArgs e)
        {
            // Clears the whole popup stack, so any popups opened beneath this one close too.
            Navigation.PopAllPopupAsync();
        }
    }
}
