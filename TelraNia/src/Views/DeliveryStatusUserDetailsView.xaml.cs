/*
 * Shows a list of per-device message delivery results, with one card per item in MessagesList. The
 * page's constructor sets the list to use a row template that DeliveryStatusCellTemplate builds in
 * code. Each card binds to the item's IsPush, IsSms, IsIos, Success, DeviceName,
 * ChannelFriendlyName and UpdateTs properties. Colours, fonts, styles and converters come by key
 * from the application resources through FindResource. Application.Current must therefore be set,
 * and these keys must be loaded, before any row is created.
 */
using TelraNia.Helpers;
using TelraNia.Models.Responses;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PancakeView = Xamarin.Forms.PancakeView.PancakeView;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStatusUserDetailsView : ContentPage
    {
        public DeliveryStatusUserDetailsView()
        {
            InitializeComponent();
            // The method group is passed as the template factory, so a separate cell is built for
            // each row. No controls are shared between items.
            MessagesList.ItemTemplate = new DataTemplate(new DeliveryStatusCellTemplate().LoadDataTemplate);
        }

        private sealed partial class DeliveryStatusCellTemplate
        {
            /// <summary>
            /// Builds a card with several overlapping layers in the first cell of the outer grid:
            /// channel icons, status dots, the device name and the status block. Visibility
            /// bindings choose which layer is shown, so children added later are drawn above
            /// earlier ones.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var panel = new PancakeView
                {
                    Margin = new Thickness(4, 4),
                    Padding = new Thickness(8),
                    CornerRadius = new CornerRadius(6),
                    Elevation = 1
                };
                // A dynamic resource is used here instead of FindResource, so the card follows
                // later changes to this resource.
                panel.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");

                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var pushIcons = new StackLayout();
                // The push and SMS groups are bound to separate flags, so each group shows only
                // when its own flag is true.
                pushIcons.SetBinding(VisualElement.IsVisibleProperty, "IsPush");
                // In each pair, one icon shows when IsIos is true and the other when it is false.
                // Only one icon from the pair appears at a time.
                pushIcons.Children.Add(CreateIcon("FontAwesomeBrands", "\uF179", false));
                pushIcons.Children.Add(CreateIcon("FontAwesomeBrands", "\uF17B", true));
                grid.Children.Add(pushIcons);

                var smsIcons = new StackLayout();
                smsIcons.SetBinding(VisualElement.IsVisibleProperty, "IsSms");
                smsIcons.Children.Add(CreateIcon("FontAwesomeRegular", "\uF7CD", true));
                grid.Children.Add(smsIcons);

                var pushDots = new StackLayout();
                pushDots.SetBinding(VisualElement.IsVisibleProperty, "IsPush");
                // The first dot shows when Success is true and the second when it is false. This
                // gives one dot per channel, coloured by the outcome.
                pushDots.Children.Add(CreateStatusDot("BlueDark", false));
                pushDots.Children.Add(CreateStatusDot("RedDark", true));
                grid.Children.Add(pushDots);

                var smsDots = new StackLayout();
                smsDots.SetBinding(VisualElement.IsVisibleProperty, "IsSms");
                smsDots.Children.Add(CreateStatusDot("BlueDark", false));
                smsDots.Children.Add(CreateStatusDot("Orange", true));
                grid.Children.Add(smsDots);

                var deviceName = new Label
                {
                    Margin = new Thickness(8, 0, 24, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)FindResource("H3"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(deviceName, 0);
                // The device name goes through DecodedTextConverter before it is displayed,
                // instead of being shown raw.
                deviceName.SetBinding(Label.TextProperty, new Binding("DeviceName", converter: (IValueConverter)FindResource("DecodedTextConverter")));
                grid.Children.Add(deviceName);

                var statusGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // The delivered label and failedStack share cell (0,1). Their bindings are Success
                // and its negation, so exactly one of them shows.
                var deliveredLabel = CreateStatusLabel("Body", "DeliveryStatusOK", "Success");
                Grid.SetRow(deliveredLabel, 0);
                Grid.SetColumn(deliveredLabel, 1);
                statusGrid.Children.Add(deliveredLabel);

                var failedStack = new StackLayout();
                Grid.SetRow(failedStack, 0);
                Grid.SetColumn(failedStack, 1);
                failedStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("Success", converter: (IValueConverter)FindResource("BoolNegationConverter")));
                // Inside the failure stack, the channel flags pick the message. A push failure
                // shows the error-styled text, and an SMS failure shows the not-confirmed text.
                failedStack.Children.Add(CreateStatusLabel("Error", "DeliveryStatusFailed", "IsPush"));
                failedStack.Children.Add(CreateStatusLabel("Body", "SmsNotConfirmedDelivered", "IsSms"));
                statusGrid.Children.Add(failedStack);

                var channelStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(channelStack, 0);
                Grid.SetColumn(channelStack, 0);
                // A headless layout is flattened out of the native view tree. This saves a
                // renderer for each row, since the stack only wraps one label.
                CompressedLayout.SetIsHeadless(channelStack, true);
                var channelName = new Label { Style = (Style)FindResource("Body") };
                channelName.SetBinding(Label.TextProperty, "ChannelFriendlyName");
                channelStack.Children.Add(channelName);
                statusGrid.Children.Add(channelStack);

                var timestamp = new Label
                {
                    Margin = StatusLabelMargin(),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Style = (Style)FindResource("Micro")
                };
                Grid.SetRow(timestamp, 1);
                // The timestamp goes on the second row and spans both columns, so it lines up
                // under the whole status line. It appears only for successful deliveries.
                Grid.SetColumnSpan(timestamp, 2);
                Grid.SetColumn(timestamp, 0);
                timestamp.SetBinding(VisualElement.IsVisibleProperty, "Success");
                timestamp.SetBinding(Label.TextProperty, new Binding("UpdateTs", converter: (IValueConverter)FindResource("TimestampCultureConverter")));
                statusGrid.Children.Add(timestamp);

                var statusStack = new StackLayout
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                statusStack.Children.Add(statusGrid);
                grid.Children.Add(statusStack);

                panel.Content = grid;
                cell.View = panel;
                return cell;
            }

            /// <summary>
            /// Creates a large, fixed background glyph. When hideOnIos is true, the icon is visible
            /// only when the item's IsIos is false. When it is false, the icon follows IsIos
            /// directly.
            /// </summary>
            private static Label CreateIcon(string fontFamilyKey, string glyph, bool hideOnIos)
            {
                var icon = new Label
                {
                    Margin = new Thickness(8, 0, 0, 0),
                    FontFamily = (string)FindResource(fontFamilyKey),
                    FontSize = 100,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = glyph,
                    VerticalTextAlignment = TextAlignment.Center
                };
                icon.SetBinding(VisualElement.IsVisibleProperty, hideOnIos
                    ? new Binding("IsIos", converter: (IValueConverter)FindResource("BoolNegationConverter"))
                    : new Binding("IsIos"));
                icon.SetDynamicResource(Label.TextColorProperty, "BackgroundIconColor");
                return icon;
            }

            private static BoxView CreateStatusDot(string colorKey, bool showOnFailure)
            {
                // Off Android, the dot uses a negative horizontal margin (-6) and a smaller corner
                // radius. On Android it gets a 6-unit margin on every side.
                var isAndroid = Device.RuntimePlatform == Device.Android;
                var dot = new BoxView
                {
                    Margin = isAndroid ? new Thickness(6, 6) : new Thickness(-6, 0),
                    BackgroundColor = (Color)FindResource(colorKey),
                    CornerRadius = isAndroid ? 25 : 8,
                    HeightRequest = 16,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 16
                };
                // showOnFailure flips the binding through BoolNegationConverter. For example,
                // Success=false makes a dot built with showOnFailure=true visible.
                dot.SetBinding(VisualElement.IsVisibleProperty, showOnFailure
                    ? new Binding("Success", converter: (IValueConverter)FindResource("BoolNegationConverter"))
                    : new Binding("Success"));
                return dot;
            }

            /// <summary>
            /// The caption is translated once, when the cell is built, and is not bound. Only the
            /// label's visibility follows the item, through the property path given in
            /// visibilityPath.
            /// </summary>
            private static Label CreateStatusLabel(string styleKey, string textKey, string visibilityPath)
            {
                var label = new Label
                {
                    Margin = StatusLabelMargin(),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)FindResource(styleKey),
                    Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null)
                };
                label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
                return label;
            }

            private static Thickness StatusLabelMargin()
            {
                // The margin is shared by the status labels and the timestamp. Off Android, the -6
                // right margin pulls the text past the padding edge, in step with the status dots'
                // negative margin.
                return Device.RuntimePlatform == Device.Android ? new Thickness(0) : new Thickness(0, 0, -6, 0);
            }

            private static object FindResource(string key)
            {
                // Returns null instead of throwing for a missing key. Reference-type casts then
                // pass null on, while value-type casts such as Color fail.
                return Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
            }
        }
    }
}
