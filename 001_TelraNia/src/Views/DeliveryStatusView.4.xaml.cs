using TelraNia.Helpers.CacheFactories;
using TelraNia.Helpers.TemplateSelectors;
using TelraNia.Models;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    public partial class DeliveryStatusView : ContentPage
    {
        #region DataTemplates

        /// <summary>
        /// Builds one row template; the factory runs once per row, so each row gets its own
        /// controls and none are shared between rows.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            // Never assigned; used only inside nameof, so binding paths are checked against
            // DeliveryReportUser when compiling.
            DeliveryReportUser item;
            return new DataTemplate(() => {
                StackLayout gr = new StackLayout
                {
                    Padding = new Thickness(16, 10),
                    Orientation = StackOrientation.Horizontal
                };
                gr.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelGradientStartColor");

                // Negative left, top and bottom margins cancel the row's 16 and 10 padding, so the
                // 5-wide bar runs flush to the row's edge and full height.
                BoxView bar = new BoxView { Margin = new Thickness(-16, -10, 5, -10), WidthRequest = 5 };
                bar.SetDynamicResource(VisualElement.BackgroundColorProperty, "ErrorTextColor");
                gr.Children.Add(bar);

                // RetryCount 0 makes a failed load show the unknown-profile placeholder at once;
                // the custom cache key factory controls how photos are cached.
                FFImageLoading.Svg.Forms.SvgCachedImage photo = new FFImageLoading.Svg.Forms.SvgCachedImage() { Margin = new Thickness(0, 0, 8, 0), WidthRequest = 30, HeightRequest = 30, VerticalOptions = LayoutOptions.CenterAndExpand, LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TelraNia.Svg.imgDownloading.svg"), ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TelraNia.Svg.unknownProfile.svg"), Aspect = Aspect.AspectFit, DownsampleToViewSize = true, RetryCount = 0, HorizontalOptions = LayoutOptions.Start, CacheKeyFactory = new ProfileImageCacheFactory(), Transformations = { new FFImageLoading.Transformations.CircleTransformation(20, "#63898a")} };
                photo.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, nameof(item.ProfilePhoto));
                gr.Children.Add(photo);

                Label userName = new Label { LineBreakMode = LineBreakMode.TailTruncation, Style = (Style)Application.Current.Resources["Error"], VerticalOptions = LayoutOptions.Center };
                userName.SetBinding(Label.TextProperty, nameof(item.UserName));
                gr.Children.Add(userName);

                // EndAndExpand takes the spare width, pushing the count and both icons to the
                // right edge.
                Label deviceCount = new Label { Style = (Style)Application.Current.Resources["Error"], HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
                // A path string, since nameof cannot express the nested Count; renaming Devices
                // will not be caught when compiling.
                deviceCount.SetBinding(Label.TextProperty, "Devices.Count");
                gr.Children.Add(deviceCount);

                // Style resources are read once when the row is built, unlike the dynamic colour
                // resources, which follow later changes.
                Label phoneIcon = new Label { Margin = new Thickness(8, 0, 0, 0), FontFamily = (string)Application.Current.Resources["FontAwesomeSolid"], FontSize = 18, Text = "\uF3CD", VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.End };
                phoneIcon.SetDynamicResource(Label.TextColorProperty, "ErrorTextColor");
                gr.Children.Add(phoneIcon);

                Label chevron = new Label { Margin = new Thickness(4, 0, 0, 0), FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"], FontSize = 18, Text = "\uF054", VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.End };
                chevron.SetDynamicResource(Label.TextColorProperty, "ErrorTextColor");
                gr.Children.Add(chevron);

                return gr;
            });
        }
        #endregion
    }
}
