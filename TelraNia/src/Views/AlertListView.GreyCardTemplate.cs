/*
 * Builds the visual tree for one alert summary in a list: a rounded panel holding a round gradient
 * icon on the left and three stacked text rows on the right. LoadAlertSummaryTemplate is the
 * factory that AlertSummaryTemplate wraps, so it runs once for each item view the template
 * creates. Colours, styles and converters come from FindResource, which resolves them when the
 * item view is built. The bindings set no source, so they read from each item's BindingContext.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using TelraNia.ViewModels;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertListView : ContentPage
    {
        public AlertListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new DataTemplate is created on every read of this property.
        /// </summary>
        private DataTemplate AlertSummaryTemplate => new DataTemplate(LoadAlertSummaryTemplate);

        /// <summary>
        /// Looks in the page's own Resources first and falls back to the application-level
        /// dictionary, so a page resource can override an app-wide one with the same key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private object LoadAlertSummaryTemplate()
        {
            var container = new ContentView
            {
                Padding = new Thickness(4, 0)
            };

            var panel = new PancakeView
            {
                Margin = new Thickness(4, 4),
                Padding = new Thickness(8),
                CornerRadius = new CornerRadius(6),
                Elevation = 1
            };
            // A dynamic resource lets the panel background follow later changes to the key, unlike
            // the FindResource values, which are read once per item view.
            panel.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");

            // Column 0 is fixed at 60 to match the 60x60 icon frame, and the star column gives the
            // remaining width to the text rows.
            var grid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                ColumnSpacing = 16,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0
            };
            // A headless grid lays out its children without adding its own native view.
            CompressedLayout.SetIsHeadless(grid, true);

            // A corner radius of 30 on a 60x60 frame makes the icon background a circle. The
            // direct casts throw if either gradient resource holds something other than a Color.
            var iconFrame = new PancakeView
            {
                BackgroundGradientAngle = 315,
                BackgroundGradientEndColor = (Color)FindResource("GreyGradientEndColor"),
                BackgroundGradientStartColor = (Color)FindResource("GreyGradientStartColor"),
                CornerRadius = new CornerRadius(30),
                Elevation = 1,
                HeightRequest = 60,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 60
            };
            Grid.SetRow(iconFrame, 0);
            // Spanning all three rows keeps the icon vertically centred against the title, time
            // and message together.
            Grid.SetRowSpan(iconFrame, 3);
            Grid.SetColumn(iconFrame, 0);

            var icon = new SvgCachedImage
            {
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 40
            };
            icon.SetBinding(SvgCachedImage.SourceProperty,
                new Binding("AlertType", converter: (IValueConverter)FindResource("AlertTypeToAlertDetailsIconConverter")));
            // The tint is a solid white fill over the SVG, so the icon shows white on the gradient
            // whatever colours the source image has.
            icon.Transformations.Add(new TintTransformation
            {
                EnableSolidColor = true,
                HexColor = "#ffffff"
            });
            iconFrame.Content = icon;
            grid.Children.Add(iconFrame);

            var titleLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)FindResource("H3"),
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty,
                new Binding("Title", converter: (IValueConverter)FindResource("DecodedTextConverter")));
            grid.Children.Add(titleLabel);

            var sentLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("Micro"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(sentLabel, 1);
            Grid.SetColumn(sentLabel, 1);
            sentLabel.SetBinding(Label.TextProperty,
                new Binding("SentTs", converter: (IValueConverter)FindResource("TimeStampToHumanTimeConverter")));
            grid.Children.Add(sentLabel);

            // The FontSize set here is a local value, so it wins over any font size the Body style
            // sets. HeightRequest 50 with MaxLines 2 keeps the message row at a fixed height, and
            // longer text is truncated at the end.
            var messageLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                HeightRequest = 50,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                Style = (Style)FindResource("Body"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(messageLabel, 2);
            Grid.SetColumn(messageLabel, 1);
            messageLabel.SetBinding(Label.TextProperty,
                new Binding("Message", converter: (IValueConverter)FindResource("ConvertAndHtmlToText")));
            grid.Children.Add(messageLabel);

            panel.Content = grid;
            container.Content = panel;
            return container;
        }
    }
}
