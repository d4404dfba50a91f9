/*
 * Shows a map next to a list of result cards, and keeps the map's style in step with the app's
 * settings. The constructor builds the XAML tree, hides the map's zoom buttons, styles the map and
 * subscribes to two MessagingCenter messages that restyle it. The page subscribes whenever it
 * appears and unsubscribes when it disappears, so the map is styled again on every appearing to
 * catch changes made while it was hidden. List cells are built in code by
 * CreatePositionResultTemplate, which looks up fonts, styles and converters through FindResource:
 * the page's resources first, then the application's.
 */
using System;
using TelraNia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PositionResultView : ContentPage
    {
        public PositionResultView()
        {
            InitializeComponent();
            map.UiSettings.ZoomControlsEnabled = false;
            MapHelper.SetMapStyle(map);
            // Subscribing here lets style messages reach the map before the first OnAppearing.
            SubscribeToMessagingcenter();
        }

        // Set by InitializeComponent: the page itself, its map and the list of found devices.
        PositionResultView PosResults;
        Map map;
        ListView DeviceList;

        /// <summary>
        /// The list's item loader that InitializeComponent sets up; each cell is the result card
        /// of CreatePositionResultTemplate.
        /// </summary>
        private sealed class DeviceTemplate
        {
            internal object[] parentValues;
            internal PositionResultView root;

            /// <summary>
            /// Each call builds a new DataTemplate and runs its factory once, so every cell gets
            /// its own view tree.
            /// </summary>
            internal object LoadDataTemplate() => root.CreatePositionResultTemplate().CreateContent();
        }

        private void SubscribeToMessagingcenter()
        {
            // The constructor and OnAppearing both subscribe, so any earlier handlers are removed
            // first. This leaves one handler per message instead of restyling twice for each
            // message.
            UnsubscribeFromMessagingCenter();
            // The string payload is ignored. Any message with this name and a string sender
            // restyles the map.
            MessagingCenter.Subscribe<string>(
                this, "MapStyleChangedEvent", (sender) =>
                {
                    MapHelper.SetMapStyle(map);
                });
            MessagingCenter.Subscribe<Themes.ThemeMessage>(
                this, "ThemeChanged", (tm) =>
                {
                    MapHelper.SetMapStyle(map);
                });
        }

        private void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<string>(this, "MapStyleChangedEvent");
            MessagingCenter.Unsubscribe<Themes.ThemeMessage>(this, "ThemeChanged");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Messages sent while the page was hidden were not received, so the current style is
            // applied here before listening again.
            MapHelper.SetMapStyle(map);
            SubscribeToMessagingcenter();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Subscriptions are made again when the page appears.
            UnsubscribeFromMessagingCenter();
        }

        private DataTemplate CreatePositionResultTemplate()
        {
            // The factory runs each time the list needs a new cell, and resources are looked up at
            // that moment.
            return new DataTemplate(() =>
            {
                var card = new Xamarin.Forms.PancakeView.PancakeView
                {
                    Margin = new Thickness(16, 4),
                    Padding = new Thickness(8),
                    CornerRadius = new CornerRadius(6),
                    Elevation = 1
                };
                // A dynamic resource lets the card colour follow a theme switch without rebuilding
                // the cell.
                card.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelGradientStartColor");

                var grid = new Grid
                {
                    Padding = new Thickness(8, 0),
                    ColumnSpacing = 8
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Column 0 sizes to the platform icon, and column 1 takes the remaining width for
                // the text and the marker.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Apple icon, shown for iOS devices
                var iosIcon = new Label
                {
                    FontFamily = (string)FindResource("FontAwesomeBrands"),
                    FontSize = 40,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "\uF179",
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRowSpan(iosIcon, 2);
                Grid.SetColumn(iosIcon, 0);
                // Only this icon reads IsIos directly. The Android icon reads the same value
                // through the converter stored under BoolNegationConverter, and both share the
                // same cell.
                iosIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsIos"));
                iosIcon.SetDynamicResource(Label.TextColorProperty, "BackgroundIconColor");
                grid.Children.Add(iosIcon);

                // Android icon, shown for all other devices
                var androidIcon = new Label
                {
                    FontFamily = (string)FindResource("FontAwesomeBrands"),
                    FontSize = 40,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "\uF17B",
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRowSpan(androidIcon, 2);
                Grid.SetColumn(androidIcon, 0);
                androidIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsIos", converter: (IValueConverter)FindResource("BoolNegationConverter")));
                androidIcon.SetDynamicResource(Label.TextColorProperty, "BackgroundIconColor");
                grid.Children.Add(androidIcon);

                var userNameSpan = new Span { FontAttributes = FontAttributes.Bold };
                userNameSpan.SetBinding(Span.TextProperty, new Binding("UserName"));

                var deviceNameSpan = new Span();
                // DeviceName passes through the converter before formatting. If the converter
                // returns "Tablet", the span reads " - Tablet", so a user "admin" shows as a bold
                // "admin" followed by " - Tablet".
                deviceNameSpan.SetBinding(Span.TextProperty,
                    new Binding("DeviceName",
                        converter: (IValueConverter)FindResource("DecodedTextConverter"),
                        stringFormat: " - {0}"));

                var formattedText = new FormattedString();
                formattedText.Spans.Add(userNameSpan);
                formattedText.Spans.Add(deviceNameSpan);

                var titleLabel = new Label
                {
                    Style = (Style)FindResource("Body"),
                    FormattedText = formattedText
                };
                Grid.SetRow(titleLabel, 0);
                Grid.SetColumn(titleLabel, 1);
                grid.Children.Add(titleLabel);

                var placeLabel = new Label
                {
                    Style = (Style)FindResource("Body")
                };
                Grid.SetRow(placeLabel, 1);
                Grid.SetColumn(placeLabel, 1);
                placeLabel.SetBinding(Label.TextProperty, new Binding("PlaceName"));
                grid.Children.Add(placeLabel);

                var markerIcon = new Label
                {
                    FontFamily = (string)FindResource("FontAwesomeLight"),
                    FontSize = 24,
                    HorizontalOptions = LayoutOptions.End,
                    Text = "\uF689",
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(markerIcon, 0);
                Grid.SetRowSpan(markerIcon, 2);
                // The marker shares column 1 with the two text labels and spans both rows. End
                // alignment places it at the right edge, on top of the text area.
                Grid.SetColumn(markerIcon, 1);
                markerIcon.SetDynamicResource(Label.TextColorProperty, "BodyColor");
                grid.Children.Add(markerIcon);

                card.Content = grid;

                // ListView rows must be Cells, so the card is wrapped in a ViewCell.
                return new ViewCell { View = card };
            });
        }

        private object FindResource(string key)
        {
            // A key missing from the page falls through to the application dictionary, whose
            // indexer throws if the key is absent there too. Callers also cast the result
            // directly, so a wrong resource type fails at cell creation.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
