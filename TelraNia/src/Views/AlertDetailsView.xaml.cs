/*
 * Builds the alert details page's attachment and timeline list cells in code and attaches them to
 * controls declared in XAML. The constructor first loads the XAML and then assigns the attachment
 * template and the timeline group header and item templates. Each attachment cell shows either an
 * image preview, with a video glyph overlay when the item is a video, or a file type glyph, plus
 * its name and size. The glyph, name and size take their colour from the alert type on the page's
 * AlertDetailsViewModel, not from the attachment. Resources are looked up on the page first, then
 * on the application.
 */
#define UIKIT
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using TelraNia.Resources;
using TelraNia.Models;
using TelraNia.ViewModels;
using FFImageLoading.Transformations;
using Xamarin.Forms.GoogleMaps;
using FFImageLoading.Svg.Forms;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Views.Templates;

namespace TelraNia.Views
{
    /// <summary>
    /// Alert Details view with xaml and a pageModel.
    /// </summary>
    public partial class AlertDetailsView : ContentPage
    {
        public AlertDetailsView()
        {
            // This must come first, because AttachmentsLayout and TimelineList are only set once
            // the XAML has loaded.
            InitializeComponent();
            // Reading AttachmentTemplate creates a new DataTemplate, and CreateAttachmentView runs
            // once per realised item.
            AttachmentsLayout.ItemTemplate = AttachmentTemplate;
            TimelineList.GroupHeaderTemplate = CreateTimelineGroupHeaderTemplate();
            TimelineList.ItemTemplate = CreateTimelineItemTemplate();
        }

        /// <summary>
        /// This glyph is only meaningful in the FontAwesomeLight font family, which both video
        /// labels set.
        /// </summary>
        private const string VideoIcon = "\uF144";

        /// <summary>
        /// Template for a single attachment of the alert.
        /// </summary>
        private DataTemplate AttachmentTemplate => new DataTemplate(CreateAttachmentView);

        /// <summary>
        /// Unlike FindStaticResource, this has no null result: a key missing from both dictionaries
        /// fails at the application indexer, and the casts at the call sites also expect the right
        /// type.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The color comes from the AlertType of the nearest ancestor whose BindingContext is an
        /// AlertDetailsViewModel, so every attachment in one alert shares it. PrimaryTextColor1 is
        /// passed as the converter parameter. A fresh Binding is built for each label that uses it.
        /// </summary>
        private Binding CreateAlertTypeColorBinding()
        {
            var source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AlertDetailsViewModel));
            return new Binding("AlertInfo.AlertType",
                converter: (IValueConverter)FindResource("AlertTypeToPrimaryColorConverter"),
                converterParameter: FindResource("PrimaryTextColor1"),
                source: source);
        }

        private View CreateAttachmentView()
        {
            var root = new ContentView
            {
                Padding = new Thickness(0, 0, 0, 0)
            };

            var flex = new FlexLayout
            {
                Direction = FlexDirection.Column,
                AlignItems = FlexAlignItems.Center
            };

            // The command path is resolved against the attachment item's own BindingContext, so
            // each item must expose OpenAttachment.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenAttachment"));
            flex.GestureRecognizers.Add(tap);

            // Image preview with video overlay
            var previewGrid = new Grid
            {
                Margin = new Thickness(0, 4)
            };
            // The preview grid and fileIcon bind to the same flag, with fileIcon negated, so one
            // of the two shows.
            previewGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("Attachment.HasImagePreview"));

            var previewImage = new SvgCachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleHeight = 80,
                DownsampleToViewSize = true,
                LoadingPlaceholder = ImageSource.FromFile("ic_cloud_download_white.png"),
                CacheKeyFactory = new AttachmentImageCacheFactory()
            };
            // The image cache keys come from AttachmentImageCacheFactory, and decoding is
            // downsampled to the 80 unit height.
            previewImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Attachment.ImagePreview"));
            previewGrid.Children.Add(previewImage);

            // This is a half-transparent black copy of the glyph at 44 against the white one at
            // 40. The grid draws later children on top, so the white icon sits over a dark rim
            // that keeps it visible on light previews.
            var videoShadow = new Label
            {
                FontFamily = (string)FindResource("FontAwesomeLight"),
                FontSize = 44,
                Opacity = 0.5,
                TextColor = new Color(0, 0, 0, 1),
                Text = VideoIcon,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            videoShadow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Attachment.IsVideo"));
            previewGrid.Children.Add(videoShadow);

            var videoIcon = new Label
            {
                FontFamily = (string)FindResource("FontAwesomeLight"),
                FontSize = 40,
                FontAttributes = FontAttributes.None,
                Text = VideoIcon,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            videoIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Attachment.IsVideo"));
            // A dynamic resource, so the icon picks up later changes to the White entry.
            videoIcon.SetDynamicResource(Label.TextColorProperty, "White");
            previewGrid.Children.Add(videoIcon);

            flex.Children.Add(previewGrid);

            // File type icon when there is no preview
            var fileIcon = new Label
            {
                Margin = new Thickness(0, 4),
                HeightRequest = 80,
                FontFamily = (string)FindResource("FontAwesomeLight"),
                FontSize = 60,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The negation converter turns HasImagePreview false into visible, so the glyph
            // replaces the missing preview.
            fileIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Attachment.HasImagePreview",
                converter: (IValueConverter)FindResource("BoolNegationConverter")));
            fileIcon.SetBinding(Label.TextColorProperty, CreateAlertTypeColorBinding());
            fileIcon.SetBinding(Label.TextProperty, new Binding("Attachment.FontAwesomeFileIcon"));
            flex.Children.Add(fileIcon);

            var fileName = new Label
            {
                Style = (Style)FindResource("Small"),
                WidthRequest = 100,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            fileName.SetBinding(Label.TextProperty, new Binding("Attachment.ShortFileName"));
            fileName.SetBinding(Label.TextColorProperty, CreateAlertTypeColorBinding());
            flex.Children.Add(fileName);

            var fileSize = new Label
            {
                Style = (Style)FindResource("Small"),
                WidthRequest = 100,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            fileSize.SetBinding(Label.TextProperty, new Binding("Attachment.FileSize"));
            fileSize.SetBinding(Label.TextColorProperty, CreateAlertTypeColorBinding());
            flex.Children.Add(fileSize);

            root.Content = flex;
            return root;
        }

        /// <summary>
        /// Each group header shows the group's Key, converted to a culture-formatted date by
        /// SortedDateStringToCultureDateConverter. The background follows the PageBackground
        /// dynamic resource.
        /// </summary>
        private DataTemplate CreateTimelineGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var headerLayout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(20, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                headerLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackground");

                // FindStaticResource returns null for a missing key, and the as cast then gives a
                // null Style without an error.
                var headerLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Style = FindStaticResource("Body") as Style
                };
                // If the converter resource is missing, the as cast leaves the converter null and
                // the raw Key text is shown.
                headerLabel.SetBinding(Label.TextProperty, new Binding("Key",
                    converter: FindStaticResource("SortedDateStringToCultureDateConverter") as IValueConverter));
                headerLabel.VerticalOptions = LayoutOptions.Center;

                headerLayout.Children.Add(headerLabel);

                // Wrapping the layout in a ViewCell lets TimelineList use it as a cell.
                return new ViewCell { View = headerLayout };
            });
        }

        private DataTemplate CreateTimelineItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Binding to "." hands the whole timeline entry to TimelineItemView as its
                // BindingContext, so its own bindings resolve against the entry.
                var itemView = new TimelineItemView();
                itemView.SetBinding(BindingContextProperty, new Binding("."));
                return itemView;
            });
        }

        /// <summary>
        /// This uses the same lookup order as FindResource, but also checks that
        /// Application.Current and its Resources exist, and returns null instead of failing when no
        /// dictionary holds the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }

            var application = Application.Current;
            if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
