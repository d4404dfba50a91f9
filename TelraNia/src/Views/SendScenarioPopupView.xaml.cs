/*
 * Builds a popup page for sending one scenario. The constructor resolves the user dialog and user
 * session services from the FreshMvvm container and sets a SendScenarioPopupViewModel, holding
 * those services, the page's Navigation and the scenario, as the binding context. Two private
 * loaders build views in code: a tile for one attachment, bound to an item that exposes
 * OpenAttachment and Attachment, and a fixed-height list of recipient names bound to the view
 * model's Recipients. Fonts, styles, colours and a converter are looked up by resource key while
 * these views are built, not in XAML.
 */
namespace TelraNia.Views
{
    using Acr.UserDialogs;
    using FreshMvvm;
    using TelraNia.Interfaces;
    using TelraNia.Models;
    using TelraNia.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Rg.Plugins.Popup.Pages;
    using FFImageLoading.Svg.Forms;
    using TelraNia.Helpers.CacheFactories;

    /// <summary>
    /// Class SendScenarioPopupView.
    /// Implements the <see cref="Rg.Plugins.Popup.Pages.PopupPage" />
    /// </summary>
    /// <seealso cref="Rg.Plugins.Popup.Pages.PopupPage" />
    public partial class SendScenarioPopupView : PopupPage
    {
        public SendScenarioPopupView(Scenario scenario)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Services are resolved from the container each time a popup is created, so both
            // interfaces must be registered before this constructor runs.
            var userdialog = FreshIOC.Container.Resolve<IUserDialogs>();
            var userSession = FreshIOC.Container.Resolve<IUserSession>();

            // Bindings declared in the XAML and the recipient list's Recipients path resolve
            // against this object once it is assigned.
            BindingContext = new SendScenarioPopupViewModel(userSession, userdialog, Navigation, scenario);
        }

        // InitializeComponent's templates: an attachment tile, and the recipient list that the
        // expander shows.
        private object LoadDocumentTemplate() => new DocumentTemplate().LoadDataTemplate();

        /// <summary>
        /// Each call builds a new CollectionView, so no view instance is shared between uses.
        /// </summary>
        private object LoadRecipientsTemplate() => CreateRecipientsView();

        private sealed partial class DocumentTemplate
        {
            /// <summary>
            /// Every binding path here is relative to the item's binding context, so that item
            /// needs an OpenAttachment command and an Attachment with HasImagePreview,
            /// ImagePreview, IsVideo, FontAwesomeFileIcon, ShortFileName and FileSize. The column
            /// stacks, in order: the preview grid, the fallback file icon, the name and the size.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new ContentView
                {
                    Padding = new Thickness(0d, 0d, 0d, 0d)
                };

                var layout = new FlexLayout
                {
                    Direction = FlexDirection.Column,
                    AlignItems = FlexAlignItems.Center
                };

                // The gesture sits on the whole column, so a tap anywhere on the tile runs the
                // item's OpenAttachment command.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "OpenAttachment");
                layout.GestureRecognizers.Add(tapGesture);

                // All children share the grid's single cell, so the two labels added after the
                // image are drawn over it.
                var previewGrid = new Grid();
                previewGrid.SetBinding(VisualElement.IsVisibleProperty, "Attachment.HasImagePreview");
                previewGrid.Margin = new Thickness(0d, 4d);

                var previewImage = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 80d,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    DownsampleHeight = 80d
                };
                previewImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Attachment.ImagePreview");
                previewImage.DownsampleToViewSize = true;
                previewImage.LoadingPlaceholder = "ic_cloud_download_white.png";
                // Cache keys for preview images come from AttachmentImageCacheFactory instead of
                // the loader's default key.
                previewImage.CacheKeyFactory = new AttachmentImageCacheFactory();
                previewGrid.Children.Add(previewImage);

                // The shadow is 44 units against the icon's 40, so the half-transparent black
                // glyph sticks out about 2 units around the white one. Both labels are hidden
                // unless IsVideo is true, and the whole grid is hidden without a preview.
                var videoShadow = new Label();
                videoShadow.SetBinding(VisualElement.IsVisibleProperty, "Attachment.IsVideo");
                videoShadow.FontFamily = (string)GetStaticResource("FontAwesomeLight");
                videoShadow.FontSize = 44d;
                videoShadow.Opacity = 0.5;
                videoShadow.TextColor = Color.Black;
                videoShadow.Text = "\uF144";
                videoShadow.HorizontalOptions = LayoutOptions.CenterAndExpand;
                videoShadow.VerticalOptions = LayoutOptions.CenterAndExpand;
                videoShadow.HorizontalTextAlignment = TextAlignment.Center;
                videoShadow.VerticalTextAlignment = TextAlignment.Center;
                previewGrid.Children.Add(videoShadow);

                var videoIcon = new Label();
                videoIcon.SetBinding(VisualElement.IsVisibleProperty, "Attachment.IsVideo");
                videoIcon.FontFamily = (string)GetStaticResource("FontAwesomeLight");
                videoIcon.FontSize = 40d;
                videoIcon.FontAttributes = FontAttributes.None;
                // A dynamic resource lets this colour follow later changes to "White", while the
                // other lookups read their value once.
                videoIcon.SetDynamicResource(Label.TextColorProperty, "White");
                videoIcon.Text = "\uF144";
                videoIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
                videoIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
                videoIcon.HorizontalTextAlignment = TextAlignment.Center;
                videoIcon.VerticalTextAlignment = TextAlignment.Center;
                previewGrid.Children.Add(videoIcon);

                layout.Children.Add(previewGrid);

                // The negated binding shows this icon exactly when the preview grid is hidden. Its
                // matching 80-unit height and 4-unit margins keep tiles with and without a preview
                // the same size.
                var fileIcon = new Label();
                fileIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Attachment.HasImagePreview", converter: (IValueConverter)GetStaticResource("BoolNegationConverter")));
                fileIcon.Margin = new Thickness(0d, 4d);
                fileIcon.HeightRequest = 80d;
                fileIcon.FontFamily = (string)GetStaticResource("FontAwesomeLight");
                fileIcon.FontSize = 60d;
                fileIcon.SetBinding(Label.TextProperty, "Attachment.FontAwesomeFileIcon");
                // Unboxing a null result throws here, so "BodyColor" must be in the application
                // resources, whereas missing string or style keys only leave defaults.
                fileIcon.TextColor = (Color)GetStaticResource("BodyColor");
                fileIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
                fileIcon.VerticalTextAlignment = TextAlignment.Center;
                layout.Children.Add(fileIcon);

                var fileName = new Label();
                fileName.SetBinding(Label.TextProperty, "Attachment.ShortFileName");
                fileName.Style = (Style)GetStaticResource("Small");
                // A fixed 100-unit width gives every tile the same text column whatever the file
                // name length.
                fileName.WidthRequest = 100d;
                fileName.HorizontalTextAlignment = TextAlignment.Center;
                fileName.HorizontalOptions = LayoutOptions.CenterAndExpand;
                layout.Children.Add(fileName);

                var fileSize = new Label();
                fileSize.SetBinding(Label.TextProperty, "Attachment.FileSize");
                fileSize.Style = (Style)GetStaticResource("Small");
                fileSize.WidthRequest = 100d;
                fileSize.HorizontalTextAlignment = TextAlignment.Center;
                fileSize.HorizontalOptions = LayoutOptions.CenterAndExpand;
                layout.Children.Add(fileSize);

                root.Content = layout;
                return root;
            }

            /// <summary>
            /// Only application-level resources are searched. The method returns null when there is
            /// no current Application or the key is absent.
            /// </summary>
            private static object GetStaticResource(string key)
            {
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }

                return null;
            }
        }

        private CollectionView CreateRecipientsView()
        {
            // The fixed 150-unit height makes a long recipient list scroll inside the popup
            // instead of growing it.
            var recipientsView = new CollectionView
            {
                Margin = new Thickness(0, 16, 0, 0),
                HeightRequest = 150
            };
            recipientsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(SendScenarioPopupViewModel.Recipients));
            // The factory runs for each row the list creates, so the "Body" style lookup repeats
            // per row. Each row is a padded label showing a SimpleUser's Name.
            recipientsView.ItemTemplate = new DataTemplate(() =>
            {
                var nameLabel = new Label { Style = FindStyle("Body") };
                nameLabel.SetBinding(Label.TextProperty, nameof(SimpleUser.Name));
                return new ContentView
                {
                    Padding = new Thickness(4, 4),
                    Content = nameLabel
                };
            });
            return recipientsView;
        }

        /// <summary>
        /// The page's own resources win over the application's for the same key. A key that is
        /// absent, or whose value is not a Style, yields null, and the label keeps its default
        /// look.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
