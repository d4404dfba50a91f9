using Rg.Plugins.Popup.Pages;
using TelraNia.ViewModels;
using TelraNia.Models;
using Xamarin.Forms;
using TelraNia.Controls;
using Xamarin.Forms.PancakeView;

namespace TelraNia.Views
{
    public partial class AddCommentPopupView : PopupPage
    {
        private void InitializeComponent()
        {
            CommentPopup = this;

            var commentEditor = new Editor();
            commentEditor.SetBinding(Editor.TextProperty, nameof(AddCommentPopupViewModel.NewComment), BindingMode.TwoWay);

            ExtFlexLayout = new ExtendedFlexLayout();
            ExtFlexLayout.SetBinding(ExtendedFlexLayout.ItemsSourceProperty, nameof(AddCommentPopupViewModel.Attachments), BindingMode.TwoWay);

            var cancelButton = new Button();
            cancelButton.SetBinding(Button.CommandProperty, nameof(AddCommentPopupViewModel.CancelComment));

            var selectFilesButton = new Button();
            selectFilesButton.SetBinding(Button.CommandProperty, nameof(AddCommentPopupViewModel.SelectFilesToAdd));

            var selectImageOrVideoButton = new Button();
            selectImageOrVideoButton.SetBinding(Button.CommandProperty, nameof(AddCommentPopupViewModel.SelectImageOrVideoToAdd));

            var sendButton = new Button();
            sendButton.SetBinding(Button.CommandProperty, nameof(AddCommentPopupViewModel.SendComment));

            var buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    cancelButton,
                    selectFilesButton,
                    selectImageOrVideoButton,
                    sendButton
                }
            };

            FrameContainer = new PancakeView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        commentEditor,
                        ExtFlexLayout,
                        buttons
                    }
                }
            };

            Content = FrameContainer;
        }
    }
}
