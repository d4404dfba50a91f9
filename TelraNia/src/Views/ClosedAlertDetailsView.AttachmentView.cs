/*
 * Builds in code the view for one attachment in the closed alert details page. It is a vertical
 * flex layout holding an image preview or a file icon glyph, followed by name and size labels.
 * Every binding path is resolved against the item's binding context, which must expose an
 * Attachment property and an OpenAttachment command. Styles, fonts and converters come from
 * FindResource.
 */
namespace TelraNia.Views
{
    using FFImageLoading.Svg.Forms;
    using TelraNia.Helpers.CacheFactories;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClosedAlertDetailsView : ContentPage
    {
        /// <summary>
        /// Checks the page's own dictionary first, then falls back to the application dictionary
        /// through its indexer, so a key found in neither fails there instead of returning null.
        /// </summary>
        private object FindResource(string key)
        {
            // Resources may be null if the page never defined a local dictionary, so that case
            // goes straight to the application lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }

        private View CreateAttachmentTemplate()
        {
            var attachmentLayout = new FlexLayout
            {
                Direction = FlexDirection.Column,
                AlignItems = FlexAlignItems.Center
            };

            // Tapping anywhere in the layout runs the bound command, and no CommandParameter is
            // set.
            var openTap = new TapGestureRecognizer();
            openTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenAttachment");
            attachmentLayout.GestureRecognizers.Add(openTap);

            var previewGrid = new Grid
            {
                Margin = new Thickness(0, 4)
            };
            // The grid shows only when a preview exists, and the file icon uses the negated
            // binding of the same path, so exactly one of the two is visible.
            previewGrid.SetBinding(VisualElement.IsVisibleProperty, "Attachment.HasImagePreview");

            // Downsampling to 80 matches HeightRequest, so the decoded bitmap stays no larger than
            // its display height.
            var previewImage = new SvgCachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleHeight = 80,
                DownsampleToViewSize = true,
                LoadingPlaceholder = "ic_cloud_download_white.png",
                CacheKeyFactory = new AttachmentImageCacheFactory()
            };
            previewImage.SetBinding(SvgCachedImage.SourceProperty, "Attachment.ImagePreview");
            previewGrid.Children.Add(previewImage);

            // Both play glyphs sit in the grid's default cell, where later children draw on top.
            // This half-opaque black copy at size 44 sits behind the size 40 one and shows as a
            // shadow around it.
            var videoShadowLabel = new Label
            {
                FontFamily = (string)FindResource("FontAwesomeLight"),
                FontSize = 44,
                Opacity = 0.5,
                TextColor = Color.Black,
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
            // The dynamic resource keeps the colour in step with later changes to the "White"
            // entry, whereas values from FindResource are read once at creation.
            videoLabel.SetDynamicResource(Label.TextColorProperty, "White");
            previewGrid.Children.Add(videoLabel);

            attachmentLayout.Children.Add(previewGrid);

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
            // The converter comes from resources, so BoolNegationConverter must be registered
            // before this template is created.
            fileIconLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Attachment.HasImagePreview", converter: (IValueConverter)FindResource("BoolNegationConverter")));
            fileIconLabel.SetBinding(Label.TextProperty, "Attachment.FontAwesomeFileIcon");
            attachmentLayout.Children.Add(fileIconLabel);

            var fileNameLabel = new Label
            {
                Style = (Style)FindResource("Small"),
                WidthRequest = 100,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            fileNameLabel.SetBinding(Label.TextProperty, "Attachment.ShortFileName");
            attachmentLayout.Children.Add(fileNameLabel);

            var fileSizeLabel = new Label
            {
                Style = (Style)FindResource("Small"),
                WidthRequest = 100,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            fileSizeLabel.SetBinding(Label.TextProperty, "Attachment.FileSize");
            attachmentLayout.Children.Add(fileSizeLabel);

            // The zero-padding ContentView wrapper is the single root view returned for each
            // attachment.
            return new ContentView
            {
                Padding = new Thickness(0),
                Content = attachmentLayout
            };
        }
    }
}
