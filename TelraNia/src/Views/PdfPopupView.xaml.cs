/*
 * Shows the given URL in this popup's pdfViewer, and closes the popups when the close button is
 * tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraNia.Controls;
using Rg.Plugins.Popup.Extensions;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PdfPopupView(string url)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // This must follow InitializeComponent, which creates pdfViewer.
            pdfViewer.Url = url;
        }

        async void OnCloseButtonTapped(object sender, EventArgs e)
        {
            // Pops every open popup, not only this one.
            await Navigation.PopAllPopupAsync();
        }
    }
}
