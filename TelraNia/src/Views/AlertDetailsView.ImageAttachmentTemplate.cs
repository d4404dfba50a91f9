/*
 * Builds the item template for an attachment list, turning each item into a tappable tile with an
 * 80-unit square preview above its file name and size. The preview is a single-cell grid that
 * layers an image, a dimming overlay and play marker for videos, and a file icon that a trigger
 * hides when an image preview exists. Bindings resolve against each item's binding context: the
 * tap command comes from the item itself, and every display value comes through its Attachment
 * property.
 */
using TelraNia.Models;
using Xamarin.Forms;

namespace TelraNia.Views
{
    public partial class AlertDetailsView : ContentPage
    {
        private DataTemplate CreateAttachmentTemplate()
        {
            // The factory lambda runs once per realized item, so every tile gets its own views and
            // its own tap recognizer instead of sharing instances.
            return new DataTemplate(() =>
            {
                var tap = new TapGestureRecognizer();
                // This path has no Attachment prefix, so OpenAttachment is read from the item
                // itself, unlike the display bindings below.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AttachmentViewModel.OpenAttachment));

                var previewImage = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 80,
                    WidthRequest = 80
                };
                previewImage.SetBinding(IsVisibleProperty, "Attachment.HasImagePreview");
                previewImage.SetBinding(Image.SourceProperty, "Attachment.ImagePreview");

                var videoOverlay = new BoxView
                {
                    Color = Color.Black,
                    Opacity = 0.4,
                    HeightRequest = 80,
                    WidthRequest = 80
                };
                videoOverlay.SetBinding(IsVisibleProperty, "Attachment.IsVideo");

                var videoMarker = new Label
                {
                    Text = "\u25B6",
                    TextColor = Color.White,
                    FontSize = 24,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                videoMarker.SetBinding(IsVisibleProperty, "Attachment.IsVideo");

                var fileIcon = new Label
                {
                    FontSize = 32,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The icon stays visible by default, and the trigger sets IsVisible to false only
                // while HasImagePreview is true, so the icon and the preview image are never
                // visible together.
                var previewTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Attachment.HasImagePreview"),
                    Value = true
                };
                previewTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
                fileIcon.Triggers.Add(previewTrigger);
                fileIcon.SetBinding(Label.TextProperty, "Attachment.FontAwesomeFileIcon");

                var preview = new Grid
                {
                    HeightRequest = 80,
                    WidthRequest = 80
                };
                // No row or column is set, so all four children share cell 0,0 and stack in the
                // order they are added: a video's overlay dims its image, and the marker draws
                // above both.
                preview.Children.Add(previewImage);
                preview.Children.Add(videoOverlay);
                preview.Children.Add(videoMarker);
                preview.Children.Add(fileIcon);

                var fileName = new Label
                {
                    FontSize = 12,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                fileName.SetBinding(Label.TextProperty, "Attachment.ShortFileName");

                var fileSize = new Label
                {
                    FontSize = 10,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                fileSize.SetBinding(Label.TextProperty, "Attachment.FileSize");

                var layout = new StackLayout
                {
                    Spacing = 2,
                    Padding = new Thickness(4),
                    Children = { preview, fileName, fileSize }
                };
                // The recognizer sits on the whole stack, so a tap on the preview, the name or the
                // size fires the command.
                layout.GestureRecognizers.Add(tap);

                return layout;
            });
        }
    }
}
