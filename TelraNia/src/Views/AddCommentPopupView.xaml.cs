/*
 * Shows a popup for writing a comment with attachments: an editor, a wrapping flex layout of
 * attachment tiles and four buttons, all bound to an AddCommentPopupViewModel. The parameterless
 * constructor builds the controls in code, sizes the popup to the display and sets up the flex
 * layout; the three-argument constructor chains to it and then sets the view model as binding
 * context. Each item in Attachments becomes a tile built by FillInAttachment, whose remove icon
 * passes that item to the RemoveAttachment command.
 */
using Microcharts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TelraNia.Controls;
using TelraNia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using TelraNia.Interfaces;
using TelraNia.Models;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCommentPopupView : PopupPage
    {        
        public AddCommentPopupView()
        {
            // Must run first, because it assigns ExtFlexLayout and the lines below would otherwise
            // touch a null field.
            InitializeComponent();

            // Converts the display width from pixels to device-independent units, for example 1080
            // pixels at density 2.75 gives about 392.7.
            WidthRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            ExtFlexLayout.Direction = FlexDirection.Row;
            ExtFlexLayout.HorizontalOptions = LayoutOptions.Start;
            ExtFlexLayout.VerticalOptions = LayoutOptions.Start;
            ExtFlexLayout.Wrap = FlexWrap.Wrap;
            ExtFlexLayout.JustifyContent = FlexJustify.Start;
            ExtFlexLayout.AlignItems = FlexAlignItems.Start;
            ExtFlexLayout.AlignContent = FlexAlignContent.Start;
            // The layout calls FillInAttachment once for each item in its ItemsSource to build
            // that item's tile.
            ExtFlexLayout.ItemTemplate = new DataTemplate(FillInAttachment);
        }

        // Set by InitializeComponent: the popup itself, its panel and the attachments' flex layout.
        AddCommentPopupView CommentPopup;
        PancakeView FrameContainer;
        ExtendedFlexLayout ExtFlexLayout;

        /// <summary>
        /// Builds the whole tree in code. The bindings only take effect once a BindingContext is
        /// set, which the three-argument constructor does.
        /// </summary>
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

        public AddCommentPopupView(AlertInfo alertInfo, IUserDialogs userDialogs, IUserSession userSession) : this()
        {
            // Set after the chained constructor so the controls already exist when the bindings
            // resolve. The page's Navigation is handed to the view model.
            BindingContext = new AddCommentPopupViewModel(userDialogs, userSession, Navigation, alertInfo);
        }

        private object FillInAttachment()
        {
            var removeTap = new TapGestureRecognizer();
            // Gives the gesture the popup's view model as its context, so the command lookup below
            // can reach RemoveAttachment.
            removeTap.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: CommentPopup));
            removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding(nameof(AddCommentPopupViewModel.RemoveAttachment),
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AddCommentPopupViewModel))));

            var removeLabel = new Label { FontFamily = (string)Application.Current.Resources["FontAwesomeLight"], FontSize = 22,
                                            HorizontalOptions = LayoutOptions.Center,
                                            Text = "\uF057",
                                            VerticalTextAlignment = TextAlignment.Center, GestureRecognizers = { removeTap } };
            // Dynamic resources let the colours follow resource changes at runtime instead of
            // being fixed when the tile is built.
            removeLabel.SetDynamicResource(Label.TextColorProperty, "BodyColor");

            var previewImage = new FFImageLoading.Svg.Forms.SvgCachedImage { Margin = new Thickness(0,8), Aspect = Aspect.AspectFill, HeightRequest = 80 };
            // The preview image and the file icon below are bound to HasImagePreview and its
            // negation, so a tile shows one or the other.
            previewImage.SetBinding(VisualElement.IsVisibleProperty, nameof(Attachment.HasImagePreview));
            previewImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, nameof(Attachment.ImagePreview));

            var fileIconLabel = new Label { Margin = new Thickness(0,8), FontFamily = (string)Application.Current.Resources["FontAwesomeLight"], FontSize = 60 , HeightRequest = 80,
                                            VerticalTextAlignment = TextAlignment.Center };
            fileIconLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(Attachment.HasImagePreview), converter: (IValueConverter)Application.Current.Resources["BoolNegationConverter"]));
            fileIconLabel.SetDynamicResource(Label.TextColorProperty, "LinkColor");
            fileIconLabel.SetBinding(Label.TextProperty, nameof(Attachment.FontAwesomeFileIcon));

            var fileSizeLabel = new Label { Margin = new Thickness(0), Style = (Style)Application.Current.Resources["Micro"] };
            // Overrides the column's center alignment for this one label.
            FlexLayout.SetAlignSelf(fileSizeLabel, FlexAlignSelf.Center);
            fileSizeLabel.SetBinding(Label.TextProperty, nameof(Attachment.FileSize));

            var attachmentFrame = new Frame
            {
                Margin = new Thickness(8, 8),
                Padding = 8,
                StyleId = "AttachmentFrame",
                HasShadow = false,
                HeightRequest = 140,
                WidthRequest = 100,
                Content =
                    new FlexLayout
                    {
                        AlignItems = FlexAlignItems.Center,
                        Direction = FlexDirection.Column,
                        Children = {
                            removeLabel,
                            previewImage,
                            fileIconLabel,
                            fileSizeLabel
                        }
                    }
            };
            attachmentFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelGradientEndColor");
            attachmentFrame.SetDynamicResource(Frame.BorderColorProperty, "InfoPanelGradientStartColor");

            // The frame's BindingContext is the attachment item this tile was created for, so the
            // command receives the attachment to remove. This binding needs the frame, so it comes
            // after the frame is created.
            removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: attachmentFrame));

            return attachmentFrame;
        }
    }
}
