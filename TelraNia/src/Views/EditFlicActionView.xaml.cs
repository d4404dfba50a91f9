/*
 * Builds a page whose scenario list uses a card template created in code, and lets its view model
 * flash an info panel. Each card binds to one scenario item, shows its icon, name, description and
 * an optional trailing glyph, and on tap passes the whole item to the page view model's AddAction
 * command. On each appearance the page hands the view model a delegate that runs the panel's
 * colour animation. Resource lookups check the page dictionary before the application one.
 */
using System.Threading.Tasks;
using TelraNia.ViewModels;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TelraNia.Models;
using Device = Xamarin.Forms.Device;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFlicActionView : ContentPage
    {
        public EditFlicActionView()
        {
            InitializeComponent();
            // The template is assigned after InitializeComponent because ScenariosList only exists
            // once the XAML has been loaded.
            ScenariosList.ItemTemplate = CreateScenarioTemplate();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The delegate is set only when the binding context already is this view model. A
            // context assigned after the page appears gets no delegate until the next appearance,
            // and each appearance replaces the previous delegate.
            if (BindingContext is EditFlicActionViewModel vm)
            {
                vm.AnimateInfoPanel = async () =>
                {
                    // If SafeInfoBox is null or not a PancakeView, invoking the delegate does
                    // nothing.
                    if (SafeInfoBox is PancakeView pnl)
                    {
                        await AnimatePanelAsync(pnl);
                    }
                };
            }
        }

        /// <summary>
        /// Runs about 600 ms in total: 200 ms from the light colour to the dark one, a 200 ms hold,
        /// then 200 ms back. ColorTo reports each intermediate colour through the callback, which
        /// writes it to the panel background.
        /// </summary>
        private async Task AnimatePanelAsync(PancakeView pnl)
        {
            // Both colours come from application resources, so the panel returns to BlueLight
            // whatever colour it had before.
            var orgColor = (Color)Application.Current.Resources["BlueLight"];
            var colorTo = (Color)Application.Current.Resources["BlueDark"];

            await pnl.ColorTo(orgColor, colorTo, c => { pnl.BackgroundColor = c; }, 200, Easing.Linear);

            await Task.Delay(200);

            await pnl.ColorTo(colorTo, orgColor, c => { pnl.BackgroundColor = c; }, 200, Easing.Linear);
        }

        new protected EditFlicActionViewModel ViewModel => (EditFlicActionViewModel)BindingContext;

        private object GetResource(string key)
        {
            // A key defined in the page's own resources shadows the application entry of the same
            // name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateScenarioTemplate()
        {
            // The factory runs once per realised cell, so every item gets its own view tree. The
            // binding context of that tree is the scenario item.
            return new DataTemplate(() =>
            {
                var root = new ContentView
                {
                    Padding = new Thickness(4, 8)
                };

                var card = new PancakeView
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(8),
                    CornerRadius = new CornerRadius(6),
                    Elevation = 5,
                    HorizontalOptions = LayoutOptions.Fill
                };
                // A dynamic resource, unlike a one-time lookup, keeps the card colour in step if
                // the resource is replaced at runtime.
                card.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");

                var tap = new TapGestureRecognizer();
                // The cell's own context is a scenario, so the command is located by walking up to
                // the nearest ancestor whose binding context is an EditFlicActionViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("AddAction",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditFlicActionViewModel))));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ScenarioBinding());
                card.GestureRecognizers.Add(tap);

                // Columns are 50 units for the icon, the remaining width for the text and 30 units
                // for the trailing glyph. Row one holds the name and row two the description.
                var grid = new Grid
                {
                    Padding = new Thickness(0, 8),
                    ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50, *, 30"),
                    ColumnSpacing = 16,
                    HorizontalOptions = LayoutOptions.Fill,
                    RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto"),
                    VerticalOptions = LayoutOptions.Center
                };

                // A 50 by 50 view with corner radius 25 renders as a circle. InputTransparent lets
                // taps on it reach the card's recognizer.
                var iconBackground = new PancakeView
                {
                    BackgroundGradientAngle = 315,
                    CornerRadius = new CornerRadius(25),
                    Elevation = 1,
                    HeightRequest = 50,
                    InputTransparent = true,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 50
                };
                Grid.SetRow(iconBackground, 0);
                Grid.SetRowSpan(iconBackground, 2);
                Grid.SetColumn(iconBackground, 0);
                // Both gradient stops use the same converter, and the converter parameter selects
                // which colour it returns for the alert type.
                iconBackground.SetBinding(PancakeView.BackgroundGradientEndColorProperty,
                    new Binding("AlertType",
                        converter: (IValueConverter)GetResource("AlertTypeToPrimaryColorConverter"),
                        converterParameter: "backgroundGradientEnd"));
                iconBackground.SetBinding(PancakeView.BackgroundGradientStartColorProperty,
                    new Binding("AlertType",
                        converter: (IValueConverter)GetResource("AlertTypeToPrimaryColorConverter"),
                        converterParameter: "backgroundGradientStart"));

                var icon = new SvgCachedImage
                {
                    Margin = new Thickness(0),
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 35
                };
                icon.SetBinding(CachedImage.SourceProperty,
                    new Binding("AlertType",
                        converter: (IValueConverter)GetResource("AlertTypeToAlertDetailsIconConverter")));
                iconBackground.Content = icon;
                grid.Children.Add(iconBackground);

                var nameLabel = new Label
                {
                    Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, -4) : new Thickness(0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Style = (Style)GetResource("H3")
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, NameBinding());
                grid.Children.Add(nameLabel);

                var descriptionLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Style = (Style)GetResource("Body")
                };
                Grid.SetRow(descriptionLabel, 1);
                Grid.SetColumn(descriptionLabel, 1);
                descriptionLabel.SetBinding(Label.TextProperty, DescriptionBinding());
                grid.Children.Add(descriptionLabel);

                var positionLabel = new Label
                {
                    FontFamily = (string)GetResource("FontAwesomeLight"),
                    FontSize = 30,
                    HorizontalOptions = LayoutOptions.End,
                    Text = "\uF3C5",
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The glyph is shown only while the item's IncludePosition value is true.
                positionLabel.SetBinding(VisualElement.IsVisibleProperty, IncludePositionBinding());
                Grid.SetRowSpan(positionLabel, 2);
                Grid.SetColumn(positionLabel, 2);
                positionLabel.SetDynamicResource(Label.TextColorProperty, "BodyColor");
                grid.Children.Add(positionLabel);

                card.Content = grid;
                root.Content = card;
                return root;
            });
        }

        private static Binding ScenarioBinding()
        {
            // The path "." binds to the item itself, so the tap command receives the entire
            // Scenario object rather than one property.
            return new Binding(".");
        }

        private static Binding AlertTypeBinding()
        {
            // nameof ties each binding path to the Scenario property name, so renaming a property
            // updates the path at compile time.
            return new Binding(nameof(Scenario.AlertType));
        }

        private static Binding NameBinding()
        {
            return new Binding(nameof(Scenario.Name));
        }

        private static Binding DescriptionBinding()
        {
            return new Binding(nameof(Scenario.Description));
        }

        private static Binding IncludePositionBinding()
        {
            return new Binding(nameof(Scenario.IncludePosition));
        }
    }
}
