/*
 * Builds the company page's team cards in code. After the XAML loads, it hides the navigation bar
 * and gives TeamsLayout a template that builds a fresh card for each team item. Each card binds to
 * the item's ProfilePhotos, Name and MemberCount. Tapping a card sends the item to ViewTeamDetails
 * on the nearest CompanyViewModel ancestor. Styles come from page resources, falling back to
 * application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using TelraNia.ViewModels;
using PancakeView = Xamarin.Forms.PancakeView.PancakeView;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Models;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyView : ContentPage
    {        
        public CompanyView()
        {
            // TeamsLayout is created here, so it must run before the template is assigned below.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The factory overload calls LoadTeamDataTemplate once per item, so no views are
            // shared between cards.
            TeamsLayout.ItemTemplate = new DataTemplate(LoadTeamDataTemplate);
        }

        private object LoadTeamDataTemplate()
        {
            var card = new PancakeView
            {
                Margin = new Thickness(8),
                Padding = new Thickness(8, 8, 8, 0),
                CornerRadius = 6,
                Elevation = 1,
                HasShadow = false,
                HeightRequest = 120,
                WidthRequest = 110
            };
            card.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");
            // When the parent is a FlexLayout, a relative basis of 0.5 sizes each card at half the
            // row width, and grow 0 keeps it from stretching to fill leftover space.
            FlexLayout.SetBasis(card, new FlexBasis(0.5f, true));
            FlexLayout.SetGrow(card, 0f);

            var content = new FlexLayout
            {
                AlignItems = FlexAlignItems.Center,
                Direction = FlexDirection.Column
            };

            var tap = new TapGestureRecognizer();
            // The card's own binding context is the team item, so the command is found by walking
            // up to the first ancestor whose binding context is a CompanyViewModel.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("ViewTeamDetails",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CompanyViewModel))));
            // Passes the whole team item, not one of its properties, as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            content.GestureRecognizers.Add(tap);

            // The 13 left margin offsets the -10 left margin on each photo, so the photos overlap
            // while the row stays inside the card.
            var photos = new StackLayout
            {
                Margin = new Thickness(13, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            photos.SetBinding(BindableLayout.ItemsSourceProperty, "ProfilePhotos");
            BindableLayout.SetItemTemplate(photos, CreateProfilePhotoTemplate());
            content.Children.Add(photos);

            var name = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                Style = FindStyle("SubHeader")
            };
            FlexLayout.SetAlignSelf(name, FlexAlignSelf.Center);
            name.SetBinding(Label.TextProperty, "Name");
            content.Children.Add(name);

            var members = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("Small")
            };
            FlexLayout.SetAlignSelf(members, FlexAlignSelf.Center);
            members.SetBinding(Label.TextProperty, "MemberCount");

            // The shown text is built from three spans: the translated Members text, a colon, and
            // the bound count, for example "Members: 5" when MemberCount is 5.
            var formatted = new FormattedString();
            formatted.Spans.Add(new Span { Text = (string)new TranslateExtension { Text = "Members" }.ProvideValue(null) });
            formatted.Spans.Add(new Span { Text = ": " });
            var countSpan = new Span();
            countSpan.SetBinding(Span.TextProperty, "MemberCount");
            formatted.Spans.Add(countSpan);
            members.FormattedText = formatted;
            content.Children.Add(members);

            card.Content = content;
            return card;
        }

        /// <summary>
        /// Looks in the page's own resources first, then in Application.Current.Resources; the cast
        /// assumes the found value is a Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }

        private static DataTemplate CreateProfilePhotoTemplate()
        {
            return new DataTemplate(() =>
            {
                // Each item in ProfilePhotos is bound directly as the image source.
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
                image.SetBinding(CachedImage.SourceProperty, ".");
                // Crops each photo to a circle with a white border.
                image.Transformations.Add(new CircleTransformation(20, "#ffffff"));
                return image;
            });
        }
    }
}
