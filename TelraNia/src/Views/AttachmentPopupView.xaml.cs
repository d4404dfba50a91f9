/*
 * Shows one attachment in a popup page and tracks whether its content is still loading. The
 * constructor builds the view model from the container-resolved dialog service and the attachment,
 * then binds it. Loading starts on for any known category. The web view, PDF viewer, cached image
 * and media element completion handlers each clear it through FinishLoading. Tapping close pops
 * the popup with animation.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using TelraNia.Models;
using TelraNia.ViewModels;
using FreshMvvm;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentPopupView : PopupPage
    {
        public AttachmentPopupView(Attachment attachment)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            HasSystemPadding = false;
            var viewModel = new AttachmentPopupViewModel(FreshIOC.Container.Resolve<IUserDialogs>(), attachment);
            // Known categories keep the loading state on until one of the completion handlers
            // below clears it.
            if (attachment.Category != Models.Enums.AttachmentCategory.Unknown) viewModel.IsLoading = true;
            // Abort loading in case of unknown category file
            if (attachment.Category == Models.Enums.AttachmentCategory.Unknown) viewModel.IsLoading = false;
            BindingContext = viewModel;
        }

        private async void OnCloseButtonTapped(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync(true);
        }

        void WebView_OnNavigated(System.Object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            this.FinishLoading();
        }
        void PdfViewer_OnPdfLoaded(object sender, EventArgs e)
        {
            this.FinishLoading();
        }
        void CachedImage_OnFinish(System.Object sender, FFImageLoading.Forms.CachedImageEvents.FinishEventArgs e)
        {
            this.FinishLoading();
        }
        void MediaElement_OnMediaOpened(System.Object sender, System.EventArgs e)
        {
            this.FinishLoading();
        }
        /// <summary>
        /// Relies on BindingContext still being the view model set in the constructor.
        /// </summary>
        private void FinishLoading()
        {
            (BindingContext as AttachmentPopupViewModel).IsLoading = false;
        }
    }
}
