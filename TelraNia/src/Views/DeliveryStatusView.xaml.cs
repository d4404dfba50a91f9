/*
 * Builds the page that shows a delivery status report: a chart frame and a status area whose sizes
 * and colours are set from the display and theme, a user search bar, and list rows for report
 * users. The constructor hands three code-built row templates (success, failed and indeterminate)
 * to the template selector declared in the page resources. Searching runs the view model's
 * SearchUsers command when the search button is pressed or the search bar loses focus, provided at
 * least two characters were typed. The success and failed rows bind to a DeliveryReportUser's
 * photo, name and device count.
 */
using System;
using TelraNia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraNia.Controls;
using TelraNia.Models;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Helpers.TemplateSelectors;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using TelraNia.Themes;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStatusView : ContentPage
    {
        public DeliveryStatusView()
        {
            // Must run first, since the named elements and the page Resources used below are
            // created here.
            InitializeComponent();

            // Pixel width divided by density gives layout units; for example 1080 px at density 3
            // gives 360, so the width request is 320.
            ChartFrame.WidthRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 40;
            // The chart gets a share of the display height in layout units, divided by 2.7.
            ChartFrame.HeightRequest = (DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density) / 2.7;
            // When the current theme's background matches ValueGreyTheme's background, the chart
            // frame takes ViewBackgroundColor, and otherwise it takes BackgroundColor.
            ChartFrame.BackgroundColor = App.Theme != null && App.Theme.BackgroundColor == ValueGreyTheme.Color().BackgroundColor ? ValueGreyTheme.Color().ViewBackgroundColor : ValueGreyTheme.Color().BackgroundColor;
            // This is the mirror choice of the line above, so the status view always gets
            // whichever of the two colours the chart frame did not.
            StatusView.BackgroundColor = Color.FromHex(App.Theme != null && App.Theme.BackgroundColor == ValueGreyTheme.Color().BackgroundColor ? ValueGreyTheme.Color().BackgroundColor.ToHex() : ValueGreyTheme.Color().ViewBackgroundColor.ToHex());
            // The resource indexer is used directly here, so a missing "TextDark" key throws
            // instead of yielding null.
            UsersSearchBar.CancelButtonColor = (Color)(App.Current.Resources["TextDark"]);
            // The selector picks a template per item, and these three slots are filled only here,
            // after the resources exist.
            var statusTemplates = (DeliveryReportStatusTemplateSelector)Resources["DeliveryReportStatusTemplateSelector"];
            statusTemplates.SuccessItemTemplate = ReportUserTemplate;
            statusTemplates.FailedItemTemplate = LoadDataTemplate();
            statusTemplates.IndeterminateItemTemplate = CreateDeliveryUserTemplate();
        }
        /// <summary>
        /// Text that is null or a single character is ignored, so a search needs at least two
        /// characters.
        /// </summary>
        void UsersSearchBar_SearchButtonPressed(object sender, System.EventArgs e)
        {
            // This requires BindingContext to be a DeliveryStatusViewModel; a null or other
            // context throws at this cast or member access.
            if(UsersSearchBar.Text!=null&&UsersSearchBar.Text.Length>1)
                ((DeliveryStatusViewModel)BindingContext).SearchUsers.Execute(null);
        }

        /// <summary>
        /// This applies the same two-character rule as the search button, so leaving the bar also
        /// starts a search.
        /// </summary>
        void UsersSearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            if (UsersSearchBar.Text != null && UsersSearchBar.Text.Length > 1)
                ((DeliveryStatusViewModel)BindingContext).SearchUsers.Execute(null);
        }

        #region Report User Template

        /// <summary>
        /// Each read of this property builds a new DataTemplate, and CreateReportUserView runs once
        /// per realised row.
        /// </summary>
        internal static DataTemplate ReportUserTemplate => new DataTemplate(CreateReportUserView);

        /// <summary>
        /// The row is laid out left to right as a circular photo, a truncated name that takes the
        /// spare width, the device count, a phone glyph and a chevron. SetDynamicResource keeps
        /// colours in step when those resources are replaced at runtime.
        /// </summary>
        private static View CreateReportUserView()
        {
            var layout = new StackLayout
            {
                Padding = new Thickness(16, 10, 16, 10),
                Orientation = StackOrientation.Horizontal
            };
            layout.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelGradientStartColor");

            var profileImage = new SvgCachedImage
            {
                Margin = new Thickness(0, 0, 8, 0),
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                LoadingPlaceholder = GetResourceImage("resource://TelraNia.Svg.imgDownloading.svg"),
                ErrorPlaceholder = GetResourceImage("resource://TelraNia.Svg.unknownProfile.svg"),
                Aspect = Aspect.AspectFit,
                DownsampleToViewSize = true,
                RetryCount = 0,
                CacheKeyFactory = new ProfileImageCacheFactory()
            };
            // nameof ties the binding path to the model property, so renaming the property keeps
            // the binding valid.
            profileImage.SetBinding(CachedImage.SourceProperty, nameof(DeliveryReportUser.ProfilePhoto));
            profileImage.Transformations.Add(new CircleTransformation(20, "#63898a"));
            layout.Children.Add(profileImage);

            var userNameLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = GetResource<Style>("Body"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            userNameLabel.SetBinding(Label.TextProperty, nameof(DeliveryReportUser.UserName));
            layout.Children.Add(userNameLabel);

            var deviceCountLabel = new Label
            {
                Style = GetResource<Style>("SubHeader"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // This string path is not checked at compile time; it binds to the Count of the item's
            // Devices collection.
            deviceCountLabel.SetBinding(Label.TextProperty, "Devices.Count");
            layout.Children.Add(deviceCountLabel);

            var deviceIconLabel = new Label
            {
                Margin = new Thickness(8, 0, 0, 0),
                FontFamily = GetResource<string>("FontAwesomeSolid"),
                FontSize = 18,
                Text = "\uF3CD",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End
            };
            deviceIconLabel.SetDynamicResource(Label.TextColorProperty, "BodyColor");
            layout.Children.Add(deviceIconLabel);

            var arrowIconLabel = new Label
            {
                Margin = new Thickness(4, 0, 0, 0),
                FontFamily = GetResource<string>("FontAwesomeRegular"),
                FontSize = 18,
                Text = "\uF054",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End
            };
            arrowIconLabel.SetDynamicResource(Label.TextColorProperty, "BodyColor");
            layout.Children.Add(arrowIconLabel);

            return layout;
        }

        private static ImageSource GetResourceImage(string source)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source);
        }

        /// <summary>
        /// This returns null when there is no current Application, when the key is absent, or when
        /// the value is not of type T, so a missing style or font leaves the property unset instead
        /// of throwing.
        /// </summary>
        private static T GetResource<T>(string key) where T : class
        {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object value))
                return value as T;
            return null;
        }

        #endregion

        /// <summary>
        /// This template has no styling, placeholders, caching or circular crop; it shows only a
        /// plain Image and two Labels with the same three bindings.
        /// </summary>
        private DataTemplate CreateDeliveryUserTemplate()
        {
            return new DataTemplate(() =>
            {
                var photo = new Image();
                photo.SetBinding(Image.SourceProperty, nameof(DeliveryReportUser.ProfilePhoto));

                var userName = new Label();
                userName.SetBinding(Label.TextProperty, nameof(DeliveryReportUser.UserName));

                var deviceCount = new Label();
                deviceCount.SetBinding(Label.TextProperty, "Devices.Count");

                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { photo, userName, deviceCount }
                };
            });
        }

        #region DataTemplates

        DataTemplate LoadDataTemplate()
        {
            // item is never assigned and appears only inside nameof, which needs no value at
            // runtime.
            DeliveryReportUser item;
            return new DataTemplate(() => {
                StackLayout gr = new StackLayout
                {
                    Padding = new Thickness(16, 10),
                    Orientation = StackOrientation.Horizontal
                };
                // The failed row mirrors CreateReportUserView, but its text and icon colours come
                // from error resources.
                gr.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelGradientStartColor");

                // The negative margin cancels the row's padding of 16 horizontally and 10
                // vertically, so the 5-unit bar runs flush to the left edge and the full row
                // height.
                BoxView bar = new BoxView { Margin = new Thickness(-16, -10, 5, -10), WidthRequest = 5 };
                bar.SetDynamicResource(VisualElement.BackgroundColorProperty, "ErrorTextColor");
                gr.Children.Add(bar);

                FFImageLoading.Svg.Forms.SvgCachedImage photo = new FFImageLoading.Svg.Forms.SvgCachedImage() { Margin = new Thickness(0, 0, 8, 0), WidthRequest = 30, HeightRequest = 30, VerticalOptions = LayoutOptions.CenterAndExpand, LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TelraNia.Svg.imgDownloading.svg"), ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://TelraNia.Svg.unknownProfile.svg"), Aspect = Aspect.AspectFit, DownsampleToViewSize = true, RetryCount = 0, HorizontalOptions = LayoutOptions.Start, CacheKeyFactory = new ProfileImageCacheFactory(), Transformations = { new FFImageLoading.Transformations.CircleTransformation(20, "#63898a")} };
                photo.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, nameof(item.ProfilePhoto));
                gr.Children.Add(photo);

                // Unlike GetResource, these indexer lookups throw if "Error" or a font key is
                // missing from the application resources.
                Label userName = new Label { LineBreakMode = LineBreakMode.TailTruncation, Style = (Style)Application.Current.Resources["Error"], VerticalOptions = LayoutOptions.Center };
                userName.SetBinding(Label.TextProperty, nameof(item.UserName));
                gr.Children.Add(userName);

                // Here the count, not the name, expands, which pushes the count and icons to the
                // right end.
                Label deviceCount = new Label { Style = (Style)Application.Current.Resources["Error"], HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
                deviceCount.SetBinding(Label.TextProperty, "Devices.Count");
                gr.Children.Add(deviceCount);

                Label phoneIcon = new Label { Margin = new Thickness(8, 0, 0, 0), FontFamily = (string)Application.Current.Resources["FontAwesomeSolid"], FontSize = 18, Text = "\uF3CD", VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.End };
                phoneIcon.SetDynamicResource(Label.TextColorProperty, "ErrorTextColor");
                gr.Children.Add(phoneIcon);

                Label chevron = new Label { Margin = new Thickness(4, 0, 0, 0), FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"], FontSize = 18, Text = "\uF054", VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.End };
                chevron.SetDynamicResource(Label.TextColorProperty, "ErrorTextColor");
                gr.Children.Add(chevron);

                // Each call of the factory returns a new row tree, so no views are shared between
                // list items.
                return gr;
            });
        }
        #endregion
    }
}
