using Microcharts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TelraNia.Common.Interfaces;
using TelraNia.Controls;
using TelraNia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCommentPopupView : PopupPage
    {        
        public AddCommentPopupView()
        {
            // This creates ExtFlexLayout, so it must run before the lines below set its
            // properties.
            InitializeComponent();

            // Display width is in pixels; dividing by density gives layout units, e.g. 1080 /
            // 2.625 ≈ 411, so the popup spans the screen.
            WidthRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            ExtFlexLayout.Direction = FlexDirection.Row;
            ExtFlexLayout.HorizontalOptions = LayoutOptions.Start;
            ExtFlexLayout.VerticalOptions = LayoutOptions.Start;
            // Wrapping lets attachments flow onto further rows.
            ExtFlexLayout.Wrap = FlexWrap.Wrap;
            ExtFlexLayout.JustifyContent = FlexJustify.Start;
            ExtFlexLayout.AlignItems = FlexAlignItems.Start;
            ExtFlexLayout.AlignContent = FlexAlignContent.Start;
        }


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
