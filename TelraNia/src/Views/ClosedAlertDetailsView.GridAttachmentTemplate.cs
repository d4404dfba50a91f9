/*
 * Builds the per-item view for attachments on the closed-alert details page: a three-row grid
 * whose top row stacks a preview image, a dimming overlay with a play glyph and a file-type icon,
 * with the name and size in the rows below. Every element binds to paths under the item's
 * Attachment property, and a tap anywhere on the grid runs the item's OpenAttachment command.
 */
using TelraNia.Models;
using TelraNia.PageModels;
using TelraNia.Services;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClosedAlertDetailsView : ContentPage
    {
        private DataTemplate CreateAttachmentTemplate()
        {
            // The factory runs once for each item the template creates, so each item gets its own
            // grid and bindings and nothing is shared between items.
            return new DataTemplate(() =>
            {
                var container = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var tapGesture = new TapGestureRecognizer();
                // The path resolves against the item's binding context, so each item must expose
                // an OpenAttachment command; putting the recognizer on the grid makes the whole
                // cell tappable.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AttachmentViewModel.OpenAttachment));
                container.GestureRecognizers.Add(tapGesture);

                var previewImage = new Image { Aspect = Aspect.AspectFill, HeightRequest = 120 };
                previewImage.SetBinding(VisualElement.IsVisibleProperty, "Attachment.HasImagePreview");
                previewImage.SetBinding(Image.SourceProperty, "Attachment.ImagePreview");
                // Children placed in row 0 draw in the order they are added, so the overlay and
                // play glyph added next sit on top of the preview.
                container.Children.Add(previewImage, 0, 0);

                var videoOverlay = new BoxView { Color = Color.FromRgba(0, 0, 0, 0.4) };
                videoOverlay.SetBinding(VisualElement.IsVisibleProperty, "Attachment.IsVideo");
                container.Children.Add(videoOverlay, 0, 0);

                var playIcon = new Label
                {
                    Text = "\u25B6",
                    TextColor = Color.White,
                    FontSize = 32,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                playIcon.SetBinding(VisualElement.IsVisibleProperty, "Attachment.IsVideo");
                container.Children.Add(playIcon, 0, 0);

                var fileIcon = new Label
                {
                    FontSize = 40,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The inverted binding means exactly one of the preview image and the file icon
                // shows, depending on HasImagePreview.
                fileIcon.SetBinding(VisualElement.IsVisibleProperty, "Attachment.HasImagePreview", converter: new InvertedBoolConverter());
                fileIcon.SetBinding(Label.TextProperty, "Attachment.FontAwesomeFileIcon");
                container.Children.Add(fileIcon, 0, 0);

                // Tail truncation keeps a long name on one line, so this Auto-height row does not
                // grow.
                var fileNameLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
                fileNameLabel.SetBinding(Label.TextProperty, "Attachment.ShortFileName");
                container.Children.Add(fileNameLabel, 0, 1);

                var fileSizeLabel = new Label { FontSize = 12 };
                fileSizeLabel.SetBinding(Label.TextProperty, "Attachment.FileSize");
                container.Children.Add(fileSizeLabel, 0, 2);

                return container;
            });
        }
    }
}
