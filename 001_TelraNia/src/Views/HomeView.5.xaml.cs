using Xamarin.Essentials;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        private DataTemplate CreateStartActionTemplate()
        {
            // Each item gets a fresh view from this factory, since views cannot be shared between
            // items.
            return new DataTemplate(CreateStartActionView);
        }

        private View CreateStartActionView()
        {
            var frame = new Frame
            {
                Padding = new Thickness(8),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                HeightRequest = 110,
                WidthRequest = 110
            };
            // Basis of half the line (relative) with grow 1 puts two tiles per row, each
            // stretching to share any leftover width equally.
            FlexLayout.SetBasis(frame, new FlexBasis(0.5f, true));
            FlexLayout.SetGrow(frame, 1f);

            var layout = new FlexLayout
            {
                AlignItems = FlexAlignItems.Center,
                Direction = FlexDirection.Column
            };

            var tap = new TapGestureRecognizer();
            // Binds to the tile item's "Action" property, so the tapped action's command runs with
            // the item as binding context.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "Action");
            layout.GestureRecognizers.Add(tap);

            var circle = new PancakeView
            {
                BackgroundGradientAngle = 315,
                BorderDrawingStyle = BorderDrawingStyle.Outside,
                BorderThickness = 2f,
                CornerRadius = (CornerRadius)FindResource("MenuCircleSizeRadius"),
                Elevation = 4,
                HeightRequest = (double)FindResource("MenuCircleSize"),
                HorizontalOptions = LayoutOptions.Center,
                InputTransparent = true,
                WidthRequest = (double)FindResource("MenuCircleSize")
            };
            circle.SetBinding(PancakeView.BackgroundGradientEndColorProperty, "EndGradientColor");
            circle.SetBinding(PancakeView.BackgroundGradientStartColorProperty, "StartGradientColor");
            circle.SetBinding(PancakeView.BorderColorProperty, "BorderColor");

            var image = new SvgCachedImage
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 50
            };
            image.SetBinding(CachedImage.SourceProperty, "Image");

            circle.Content = image;
            layout.Children.Add(circle);

            var title = new Label
            {
                Margin = new Thickness(0, 2, 0, 0),
                Style = (Xamarin.Forms.Style)FindResource("BodyLarge")
            };
            FlexLayout.SetAlignSelf(title, FlexAlignSelf.Center);
            title.SetBinding(Label.TextProperty, "Title");
            layout.Children.Add(title);

            frame.Content = layout;
            return frame;
        }

        private object FindResource(string key)
        {
            // Page resources take precedence over application resources for the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The indexer throws KeyNotFoundException if the key is absent here too, and the casts
            // in the template assume each key holds the matching type.
            return Application.Current.Resources[key];
        }
    }
}
