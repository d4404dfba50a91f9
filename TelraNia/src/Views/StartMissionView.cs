/*
 * Builds a page that lists subscribers as cards built in code and shows or hides an info panel
 * with fades. The constructor gives SubscribersLayout a data template backed by a
 * SubscriberTemplate instance, so LoadDataTemplate builds the cards for the bound items. Each card
 * binds ProfilePhoto and Name from its item's binding context. Styles and converters are fetched
 * by key through FindStaticResource, which falls back to the application resources.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using TelraNia.Helpers.CacheFactories;
using Xamarin.Forms.PancakeView;

namespace TelraNia.Views {
    public partial class StartMissionView : ContentPage {

        public StartMissionView() {
            InitializeComponent();
            // DataTemplate calls LoadDataTemplate for each item, so every subscriber gets its own
            // card instead of sharing one view.
            BindableLayout.SetItemTemplate(SubscribersLayout, new DataTemplate(new SubscriberTemplate { root = this }.LoadDataTemplate));
        }

        private async void Info_Tapped(object sender, EventArgs e) {
            // IsVisible alone picks the direction, so the first tap shows the panel and the next
            // tap hides it.
            if (InfoText.IsVisible != true) {
                // Must be visible before fading in, or the 300 ms animation runs unseen.
                InfoText.IsVisible = true;
                // WhenAll over a single task simply waits for this 300 ms fade to finish.
                await Task.WhenAll(InfoText.FadeTo(1, 300, Easing.CubicOut));
            }
            else {
                await Task.WhenAll(InfoText.FadeTo(0, 300, Easing.CubicIn));
                // Hidden only after fading out, or the panel would vanish abruptly.
                InfoText.IsVisible = false;
            }
        }

        private sealed class SubscriberTemplate
        {
            /// <summary>
            /// Resource holders searched before the application resources; when null, only the
            /// application resources are used.
            /// </summary>
            internal object[] parentValues;
            internal StartMissionView root;

            public SubscriberTemplate()
            {
            }

            /// <summary>
            /// Builds one card: a rounded panel holding a grid with a fixed 40-unit image column
            /// and a star column for the name. It returns object because DataTemplate's loader
            /// delegate returns object.
            /// </summary>
            internal object LoadDataTemplate ()
            {
                var infoPanel = new PancakeView
                {
                    Margin = new Thickness(0, 8),
                    Padding = new Thickness(8, 8),
                    CornerRadius = 6
                };
                // A dynamic resource, so the card background follows later changes to this keyed
                // color, while the style and converter below are read only once.
                infoPanel.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelGradientStartColor");
                infoPanel.SetValue(PancakeView.ElevationProperty, 1);
                // A relative basis of 1 with zero grow makes each card take the full line width of
                // the FlexLayout.
                FlexLayout.SetBasis(infoPanel, new FlexBasis(1f, true));
                FlexLayout.SetGrow(infoPanel, 0f);

                var grid = new Grid { ColumnSpacing = 16 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Without a retry, a failed ProfilePhoto load goes straight to the error
                // placeholder.
                var profileImage = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TelraNia.Svg.unknownProfile.svg"),
                    HeightRequest = 35,
                    HorizontalOptions = LayoutOptions.Center,
                    RetryCount = 0,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 35,
                    CacheKeyFactory = new ProfileImageCacheFactory()
                };
                Grid.SetRow(profileImage, 0);
                Grid.SetColumn(profileImage, 0);
                // The path resolves against the item that BindableLayout sets as the card's
                // binding context.
                profileImage.SetBinding(CachedImage.SourceProperty, "ProfilePhoto");
                // Crops the downsampled image to a circle with a white border.
                profileImage.Transformations.Add(new CircleTransformation(20, "#ffffff"));
                grid.Children.Add(profileImage);

                // The Small style is fetched when the card is built, so a missing key throws here
                // and not at render time.
                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Style = (Style)FindStaticResource("Small"),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(nameLabel, 1);
                // The name goes through DecodedTextConverter before display, then is cut to two
                // lines by the label settings above.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindStaticResource("DecodedTextConverter")));
                grid.Children.Add(nameLabel);

                infoPanel.Content = grid;
                return infoPanel;
            }

            /// <summary>
            /// Resolves the key once per call and does not track later changes to the resource.
            /// </summary>
            private object FindStaticResource (string key)
            {
                if (parentValues != null)
                {
                    // Parents are searched in array order, and the first one holding the key wins.
                    foreach (var parent in parentValues)
                    {
                        // A VisualElement with null Resources is skipped, and a parent that is
                        // neither type is ignored.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementValue))
                            return elementValue;
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
                            return dictionaryValue;
                    }
                }

                // Only reached when no parent holds the key. This indexer throws
                // KeyNotFoundException rather than returning null if the application resources
                // lack it too.
                return Application.Current.Resources[key];
            }
        }
    }
}
