/*
 * Code-behind for a settings page that lists selected users as cards and toggles an info text. The
 * constructor loads the XAML, then gives SelectedUsersLayout a template built in code by
 * CreateMemberView, so every item bound to that layout becomes one card. Each card binds to its
 * item's ProfilePhoto and Name. Styles, converters and colours come from page resources first and
 * application resources second, through FindResource.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Pages;
using TelraNia.Models;
using TelraNia.Services;
using TelraNia.ViewModels;
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TelraNia.Helpers.CacheFactories;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackMeSettingsView : ContentPage
    {
        public TrackMeSettingsView()
        {
            InitializeComponent();
            // The DataTemplate calls CreateMemberView once per bound item, and each card's binding
            // context is that item; this must come after InitializeComponent, which creates
            // SelectedUsersLayout.
            BindableLayout.SetItemTemplate(SelectedUsersLayout, new DataTemplate(CreateMemberView));
        }

        async void Info_Tapped(object sender, EventArgs e)
        {
            if (InfoText.IsVisible == false)
            {
                // The text is made visible before fading in, so the fade can be seen.
                InfoText.IsVisible = true;
                await Task.WhenAll(
                    InfoText.FadeTo(1, 300, Easing.CubicOut));
            }
            else
            {
                // When hiding, the fade runs first and IsVisible is cleared only afterwards, so
                // the text does not vanish before the animation plays.
                await Task.WhenAll(
                    InfoText.FadeTo(0, 300, Easing.CubicIn));

                InfoText.IsVisible = false;

            }

        }

        View CreateMemberView()
        {
            var photo = new SvgCachedImage
            {
                Aspect = Aspect.Fill,
                DownsampleToViewSize = true,
                ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TelraNia.Svg.unknownProfile.svg"),
                HeightRequest = 35,
                WidthRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                RetryCount = 0,
                CacheKeyFactory = new ProfileImageCacheFactory()
            };
            Grid.SetRow(photo, 0);
            Grid.SetColumn(photo, 0);
            photo.SetBinding(CachedImage.SourceProperty, "ProfilePhoto");
            // The photo is clipped to a circle with a light grey border.
            photo.Transformations.Add(new CircleTransformation(20, "#cecece"));

            var name = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("Small")
            };
            Grid.SetColumn(name, 1);
            // Names pass through DecodedTextConverter before they are shown.
            name.SetBinding(Label.TextProperty, "Name", converter: (IValueConverter)FindResource("DecodedTextConverter"));

            var grid = new Grid
            {
                ColumnSpacing = 16,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            grid.Children.Add(photo);
            grid.Children.Add(name);

            var panel = new PancakeView
            {
                Margin = new Thickness(0, 8),
                Padding = new Thickness(8, 8),
                CornerRadius = 6,
                Elevation = 1,
                Content = grid
            };
            // A dynamic resource lets the card colour follow runtime changes to that resource key.
            panel.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelGradientStartColor");
            // A relative basis of 1 is 100% of the line and grow is 0, so each card takes a full
            // row of the FlexLayout.
            FlexLayout.SetBasis(panel, new FlexBasis(1f, true));
            FlexLayout.SetGrow(panel, 0f);
            return panel;
        }

        object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // Used when the page has no resources or lacks the key.
            return Application.Current.Resources[key];
        }
    }
}
