/*
 * Builds the detail page for a closed alert and defines three of its item templates in code. The
 * constructor loads the XAML, then gives the attachments layout one template and the timeline list
 * a group-header template and an item template. Each template is a factory that runs once per
 * displayed item, so its resource lookups happen when items are created, not at construction. Two
 * lookup helpers check the page's own resources first and then the application's; they differ only
 * in what happens when a key is absent.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TelraNia.Controls;
using TelraNia.Helpers;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClosedAlertDetailsView : ContentPage
    {
        public ClosedAlertDetailsView()
        {
            // Must run first: AttachmentsLayout and TimelineList are only assigned by the XAML
            // load, so setting templates before it would dereference null fields.
            InitializeComponent();
            AttachmentsLayout.ItemTemplate = CreateAttachmentTemplate();
            TimelineList.GroupHeaderTemplate = CreateGroupHeaderTemplate();
            TimelineList.ItemTemplate = CreateTimelineItemTemplate();
        }

        /// <summary>
        /// Throws when a key is in neither dictionary, because the application dictionary's indexer
        /// does not return null for a missing key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each attachment shows either an image preview, with an overlay for videos, or a
        /// file-type glyph, followed by its short name and size; the whole cell is tappable.
        /// </summary>
        private DataTemplate CreateAttachmentTemplate()
        {
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                // The path resolves against each item's binding context, so the bound item must
                // expose a command named OpenAttachment.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "OpenAttachment");

                var layout = new FlexLayout
                {
                    Direction = FlexDirection.Column,
                    AlignItems = FlexAlignItems.Center
                };
                layout.GestureRecognizers.Add(tapGesture);

                var previewGrid = new Grid
                {
                    Margin = new Thickness(0, 4)
                };
                // Hides the whole preview grid, overlay included, when there is no preview.
                previewGrid.SetBinding(VisualElement.IsVisibleProperty, "Attachment.HasImagePreview");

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
                // The cache key factory decides how the preview is keyed in the image cache, so
                // previews sharing a key are served from one cache entry.
                previewImage.SetBinding(CachedImage.SourceProperty, "Attachment.ImagePreview");
                previewGrid.Children.Add(previewImage);

                // This label is added to the grid before the white one, with no row or column set,
                // so both share the same cell and this one is drawn underneath. Its slightly
                // larger black, half-transparent glyph reads as a shadow around the 40-point
                // glyph.
                var videoShadowLabel = new Label
                {
                    FontFamily = (string)FindResource("FontAwesomeLight"),
                    FontSize = 44,
                    Opacity = 0.5,
                    TextColor = new Color(0, 0, 0, 1),
                    Text = "\uF144",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                videoShadowLabel.SetBinding(VisualElement.IsVisibleProperty, "Attachment.IsVideo");
                previewGrid.Children.Add(videoShadowLabel);

                var videoLabel = new Label
                {
                    FontFamily = (string)FindResource("FontAwesomeLight"),
                    FontSize = 40,
                    FontAttributes = FontAttributes.None,
                    Text = "\uF144",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                videoLabel.SetBinding(VisualElement.IsVisibleProperty, "Attachment.IsVideo");
                // Uses a dynamic resource rather than a one-time lookup, so the colour follows any
                // later change to the White resource.
                videoLabel.SetDynamicResource(Label.TextColorProperty, "White");
                previewGrid.Children.Add(videoLabel);

                layout.Children.Add(previewGrid);

                var fileIconLabel = new Label
                {
                    Margin = new Thickness(0, 4),
                    HeightRequest = 80,
                    FontFamily = (string)FindResource("FontAwesomeLight"),
                    FontSize = 60,
                    TextColor = (Color)FindResource("BodyColor"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The negation converter makes this icon the exact complement of the preview grid:
                // when HasImagePreview is false the glyph shows, and when it is true the preview
                // shows instead.
                fileIconLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Attachment.HasImagePreview", converter: (IValueConverter)FindResource("BoolNegationConverter")));
                fileIconLabel.SetBinding(Label.TextProperty, "Attachment.FontAwesomeFileIcon");
                layout.Children.Add(fileIconLabel);

                var fileNameLabel = new Label
                {
                    Style = (Style)FindResource("Small"),
                    WidthRequest = 100,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                fileNameLabel.SetBinding(Label.TextProperty, "Attachment.ShortFileName");
                layout.Children.Add(fileNameLabel);

                var fileSizeLabel = new Label
                {
                    Style = (Style)FindResource("Small"),
                    WidthRequest = 100,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                fileSizeLabel.SetBinding(Label.TextProperty, "Attachment.FileSize");
                layout.Children.Add(fileSizeLabel);

                return new ContentView
                {
                    Padding = new Thickness(0),
                    Content = layout
                };
            });
        }

        /// <summary>
        /// Shows each group's Key, converted by SortedDateStringToCultureDateConverter, as a
        /// left-padded header row.
        /// </summary>
        internal DataTemplate CreateGroupHeaderTemplate ()
        {
            return new DataTemplate (() => {
                var label = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindStaticResource ("Body")
                };
                // Missing resources here yield null rather than throwing, because
                // FindStaticResource returns null when no dictionary has the key.
                label.SetBinding (Label.TextProperty, new Binding ("Key", converter: (IValueConverter)FindStaticResource ("SortedDateStringToCultureDateConverter")));

                var stack = new StackLayout {
                    Margin = new Thickness (0, 0, 0, 0),
                    Padding = new Thickness (20, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Dynamic, so the header background follows changes to the PageBackground
                // resource.
                stack.SetDynamicResource (VisualElement.BackgroundColorProperty, "PageBackground");
                stack.Children.Add (label);

                return new ViewCell { View = stack };
            });
        }

        internal DataTemplate CreateTimelineItemTemplate ()
        {
            return new DataTemplate (() => {
                var item = new global::TelraNia.Views.Templates.ClosedTimelineItemView ();
                // Binding to "." hands the whole timeline entry to the item view as its context.
                item.SetBinding (BindableObject.BindingContextProperty, new Binding ("."));
                return item;
            });
        }

        /// <summary>
        /// Same lookup order as FindResource, but it also tolerates a null Application.Current and
        /// returns null for a missing key instead of throwing.
        /// </summary>
        object FindStaticResource (string key)
        {
            if (Resources != null && Resources.TryGetValue (key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
                return value;
            return null;
        }
    }
}
