/*
 * Code-behind for a profile page that builds each Flic button card in code and drives animations
 * the view model cannot do itself. The constructor sets the item template and, on iOS, pushes two
 * labels off-screen so that the first OnAppearing can slide them in. Each OnAppearing hands the
 * ProfileViewModel two delegates that find cards among FlickButtonsPanel's children: one flashes a
 * single card's background, the other repaints every card. Picker unfocus handlers switch a mode
 * off when no interval was chosen.
 */
using System;
using System.Threading.Tasks;

using TelraNia.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamanimation;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : ContentPage
    {
        /// <summary>
        /// Guards the iOS entrance slide so it runs once; it is set only after both label
        /// animations finish, so later appearances leave the labels where they are.
        /// </summary>
        private bool _initialized;

        public ProfileView()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // Every item becomes a ContentView wrapping a PancakeView card; the delegates set in
            // OnAppearing rely on that shape when they test children for ContentView and use its
            // Content.
            BindableLayout.SetItemTemplate(FlickButtonsPanel, new DataTemplate(new FlicButtonTemplate().LoadDataTemplate));

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Not awaited; this moves the labels 1000 units to the right, which is the offset
                // OnAppearing later translates back to zero.
                ProfileNameLabel.TranslateTo(1000, 0);
                CompanyNameLabel.TranslateTo(1000, 0);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS && _initialized == false)
            {
                // Both slides run in parallel with slightly different lengths and easings, and
                // control continues only when the longer 450 ms one ends.
                await Task.WhenAll(ProfileNameLabel.TranslateTo(0, 0, 400, Easing.CubicOut),
                    CompanyNameLabel.TranslateTo(0, 0, 450, Easing.CubicInOut));

                _initialized = true;
            }

            if (BindingContext is ProfileViewModel viewModel)
            {
                // Reassigned on every appearance so the delegate captures this page's panel. The
                // view model passes a Uuid, because each card's AutomationId is bound to its
                // item's Uuid. The matching card fades to BluePrimary over 200 ms, holds for 200
                // ms, then fades back over 200 ms, about 600 ms in all. The break stops after the
                // first match, and no card changes when nothing matches.
                viewModel.AnimateButtonPanel = async (controlName) =>
                {
                    foreach (var view in FlickButtonsPanel.Children)
                    {
                        if (view is ContentView cv && cv.Content.AutomationId == controlName)
                        {
                            var orgColor = (Color)Application.Current.Resources["InfoPanelSolidColor"];
                            var colorTo = (Color)Application.Current.Resources["BluePrimary"];

                            await cv.Content.ColorTo(orgColor, colorTo, c => cv.Content.BackgroundColor = c, length: 200, easing: Easing.Linear);
                            await Task.Delay(200);
                            await cv.Content.ColorTo(colorTo, orgColor, c => cv.Content.BackgroundColor = c, length: 200, easing: Easing.Linear);
                            break;
                        }
                    }
                };

                // Reads InfoPanelSolidColor when it is called, so every card takes whatever value
                // that resource holds at that moment.
                viewModel.SetFlicButtonPanelTheme = () =>
                {
                    foreach (var view in FlickButtonsPanel.Children)
                    {
                        if (view is ContentView cv)
                        {
                            cv.Content.BackgroundColor = (Color)Application.Current.Resources["InfoPanelSolidColor"];
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Finds the view model through the parent NavigationPage's current page, so nothing
        /// happens when the page has another kind of parent. Closing the picker with no interval
        /// selected turns the mode back off.
        /// </summary>
        private void NoPosModePicker_Unfocused(object sender, FocusEventArgs e)
        {
            if (Parent is NavigationPage current &&
                current.CurrentPage.BindingContext is ProfileViewModel viewModel)
            {
                if (viewModel.SelectedNoPostModeInterval == null)
                {
                    viewModel.NoPosModeEnabled = false;
                }
            }
        }

        private void SilentModePicker_Unfocused(object sender, FocusEventArgs e)
        {
            if (Parent is NavigationPage current &&
                current.CurrentPage.BindingContext is ProfileViewModel viewModel)
            {
                if (viewModel.SelectedSilentModeInterval == null)
                {
                    viewModel.SilentModeEnabled = false;
                }
            }
        }

        private sealed partial class FlicButtonTemplate
        {
            /// <summary>
            /// Bindings resolve against the item, using Uuid, StickerName and Name. The sticker
            /// grid stacks the sticker over a fixed background image, and its visibility comes from
            /// StickerName through the converter. The default button image uses the same converter
            /// with "invert".
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new ContentView();

                var card = new Xamarin.Forms.PancakeView.PancakeView
                {
                    Margin = new Thickness(8),
                    Padding = new Thickness(8, 0),
                    CornerRadius = new CornerRadius(6),
                    Elevation = 1
                };
                card.SetBinding(Element.AutomationIdProperty, "Uuid");
                card.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");
                // A relative basis of 1 asks for the full line width, and grow 1 lets the card
                // take any leftover space in the FlexLayout.
                FlexLayout.SetBasis(card, new FlexBasis(1f, true));
                FlexLayout.SetGrow(card, 1f);

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var tap = new TapGestureRecognizer();
                // The item's own context holds no command, so the binding walks up to the nearest
                // ancestor whose BindingContext is a ProfileViewModel. The "." parameter passes
                // the tapped item itself.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewButtonDetails",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProfileViewModel))));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                row.GestureRecognizers.Add(tap);

                var stickerGrid = new Grid();
                stickerGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("StickerName",
                    converter: (IValueConverter)FindResource("StringNullOrEmptyBoolConverter")));

                var stickerBackground = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Source = new EmbeddedResourceImageSource(new Uri("resource://TelraNia.Svg.flicButtonBgr.png"))
                };
                Grid.SetRow(stickerBackground, 0);
                Grid.SetColumn(stickerBackground, 0);
                stickerGrid.Children.Add(stickerBackground);

                var sticker = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 100
                };
                Grid.SetRow(sticker, 0);
                Grid.SetColumn(sticker, 0);
                sticker.SetBinding(CachedImage.SourceProperty, "StickerName");
                stickerGrid.Children.Add(sticker);
                row.Children.Add(stickerGrid);

                var defaultButtonImage = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 100,
                    Source = new EmbeddedResourceImageSource(new Uri("resource://TelraNia.Svg.flicButton.png"))
                };
                defaultButtonImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("StickerName",
                    converter: (IValueConverter)FindResource("StringNullOrEmptyBoolConverter"),
                    converterParameter: "invert"));
                row.Children.Add(defaultButtonImage);

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("Body"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                row.Children.Add(nameLabel);

                var accent = new SvgCachedImage
                {
                    Margin = new Thickness(0),
                    DownsampleToViewSize = true,
                    HeightRequest = 15,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Source = new EmbeddedResourceImageSource(new Uri("resource://TelraNia.Svg.accent.svg"))
                };
                row.Children.Add(accent);

                card.Content = row;
                root.Content = card;
                return root;
            }

            /// <summary>
            /// Returns null when there is no application, no resources or no such key. The casts at
            /// the call sites then yield a null converter or a null style instead of throwing.
            /// </summary>
            private static object FindResource(string key)
            {
                object value = null;
                Application.Current?.Resources?.TryGetValue(key, out value);
                return value;
            }
        }
    }
}
