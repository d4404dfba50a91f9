using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyView : ContentPage
    {
        private static DataTemplate CreateProfilePhotoTemplate()
        {
            return new DataTemplate(() =>
            {
                // The -10 left margin overlaps each photo with the previous one, and a failed load
                // shows the default profile picture at once since RetryCount is 0.
                var image = new SvgCachedImage
                {
                    Margin = new Thickness(-10, 8, 0, 0),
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
                // Binding to "." uses each item itself as the image source.
                image.SetBinding(CachedImage.SourceProperty, ".");
                // Crops the photo to a circle with a white border.
                image.Transformations.Add(new CircleTransformation(20, "#ffffff"));
                return image;
            });
        }
    }
}
