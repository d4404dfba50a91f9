/*
 * Popup page that previews the document at the URL given to its constructor, with no navigation
 * bar; the close button pops every open popup, not only this one.
 */
namespace TelraNia.Views {
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DocumentPopupView : global::Rg.Plugins.Popup.Pages.PopupPage {
        public DocumentPopupView(string url) {
            this.InitializeComponent();
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            this.FilePreviewer.Url = url;
        }
        
        private async void OnCloseButtonTapped(object sender, global::System.EventArgs e) {
            await global::Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(this.Navigation);
        }
    }
}
