using System;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TelraNia.Views
{
    [XamlFilePath("Views/ProfileView.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : ContentPage
    {
        private sealed partial class FlicButtonTemplate
        {
            /// <summary>
            /// Builds one card per paired button; every binding path below resolves against that
            /// button's item, except the tap command, which looks up the page's view model.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new ContentView();

                var card = new Xamarin.Forms.PancakeView.PancakeView
                {
                    Margin = new Thickness(8),
                    Padding = new Thickness(8, 0),
                    CornerRadius = new CornerRadius(6),
                    Elevation = 1
                };
                card.SetBinding(Element.AutomationIdProperty, "Uuid");
                card.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");
                // A relative basis of 1 with grow 1 lets each card take an equal share of a
                // FlexLayout line.
                FlexLayout.SetBasis(card, new FlexBasis(1f, true));
                FlexLayout.SetGrow(card, 1f);

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var tap = new TapGestureRecognizer();
                // The item's own context has no command, so the binding walks up to the nearest
                // ancestor whose BindingContext is a ProfileViewModel; the item itself goes along
                // as the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewButtonDetails",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProfileViewModel))));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                row.GestureRecognizers.Add(tap);

                var stickerGrid = new Grid();
                // The sticker grid and the default image bind the same converter to StickerName,
                // one plain and one with "invert", so exactly one of them shows for any given
                // value.
                stickerGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("StickerName",
                    converter: (IValueConverter)FindResource("StringNullOrEmptyBoolConverter")));

                var stickerBackground = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Source = new EmbeddedResourceImageSource(new Uri("resource://TelraNia.Svg.flicButtonBgr.png"))
                };
                // Background and sticker share cell 0,0, and the sticker is added second so it
                // draws on top of the background.
                Grid.SetRow(stickerBackground, 0);
                Grid.SetColumn(stickerBackground, 0);
                stickerGrid.Children.Add(stickerBackground);

                var sticker = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 100
                };
                Grid.SetRow(sticker, 0);
                Grid.SetColumn(sticker, 0);
                sticker.SetBinding(CachedImage.SourceProperty, "StickerName");
                stickerGrid.Children.Add(sticker);
                row.Children.Add(stickerGrid);

                var defaultButtonImage = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 100,
                    Source = new EmbeddedResourceImageSource(new Uri("resource://TelraNia.Svg.flicButton.png"))
                };
                defaultButtonImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("StickerName",
                    converter: (IValueConverter)FindResource("StringNullOrEmptyBoolConverter"),
                    converterParameter: "invert"));
                row.Children.Add(defaultButtonImage);

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("Body"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                row.Children.Add(nameLabel);

                var accent = new SvgCachedImage
                {
                    Margin = new Thickness(0),
                    DownsampleToViewSize = true,
                    HeightRequest = 15,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Source = new EmbeddedResourceImageSource(new Uri("resource://TelraNia.Svg.accent.svg"))
                };
                row.Children.Add(accent);

                card.Content = row;
                root.Content = card;
                return root;
            }

            /// <summary>
            /// Returns null when there is no current application, no resources, or no such key; the
            /// casts at the call sites then yield a null converter or style instead of throwing.
            /// </summary>
            private static object FindResource(string key)
            {
                object value = null;
                // Resources are read once, at the moment the template is built, so later changes
                // to these keys do not reach cards that already exist.
                Application.Current?.Resources?.TryGetValue(key, out value);
                return value;
            }
        }
    }
}
