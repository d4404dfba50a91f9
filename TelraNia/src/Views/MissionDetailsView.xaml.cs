/*
 * Code-behind for a mission details page. It shows and hides a postpone panel and an info text
 * with fade animations, and on cancel it resets the viewmodel's selected reminder offset to the
 * saved one. It builds the item templates for two bindable layouts in code. The participant card's
 * style and converter come from FindResource, which checks the page's resources first and then the
 * application's.
 */
using System;
using System.Threading.Tasks;
using TelraNia.ViewModels;
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using TelraNia.Helpers;
using TelraNia.Helpers.CacheFactories;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MissionDetailsView : ContentPage
    {
        /// <summary>
        /// Fades the postpone panel out, then hides it and brings the postpone and finish buttons
        /// back. The viewmodel is left alone, so the chosen offset stays selected.
        /// </summary>
        public async void UpdateMission_Clicked(object sender, EventArgs e)
        {
            await Task.WhenAll(
                PostponeFrame.FadeTo(0, 300,Easing.CubicOut));
            PostponeFrame.IsVisible = false;
            PostponeSettingsBtn.IsVisible = true;
            btnFinishMission.IsVisible = true;
        }

        public async void CancelPostpone_Clicked(object sender, EventArgs e)
        {
            var viewmodel = BindingContext as MissionDetailsViewModel;
            if (viewmodel != null)
            {
                // Throws away the offset picked in the panel. If BindingContext is not a
                // MissionDetailsViewModel, this reset is skipped but the panel still closes.
                viewmodel.SelectedReminderOffset = viewmodel.SavedReminderOffset;
            }

            await Task.WhenAll(
                PostponeFrame.FadeTo(0, 300, Easing.CubicOut));
            PostponeFrame.IsVisible = false;
            PostponeSettingsBtn.IsVisible = true;
            btnFinishMission.IsVisible = true;
        }

        public async void OpenPostponeSettings_Clicked(object sender, EventArgs e)
        {
            // The panel is made visible before it fades in to opacity 1, or the fade could not be
            // seen. The finish button is hidden only after the fade completes.
            PostponeSettingsBtn.IsVisible = false;
            PostponeFrame.IsVisible = true;
            await Task.WhenAll(
                PostponeFrame.FadeTo(1, 300, Easing.CubicIn));
            btnFinishMission.IsVisible = false;
        }
        public MissionDetailsView()
        {
            InitializeComponent();
            // Hidden at start; only the open handler shows it again.
            this.PostponeFrame.IsVisible = false;
            BindableLayout.SetItemTemplate(SubscribersLayout, CreateParticipantTemplate());
            // The recipient card gets the recipients layout and this page as parentValues.
            BindableLayout.SetItemTemplate(RecipientsLayout, new DataTemplate(new TeamMemberTemplate { parentValues = new object[] { RecipientsLayout, this } }.LoadDataTemplate));
        }

        /// <summary>
        /// The alarm recipient card; its resources are looked up in these elements first.
        /// </summary>
        private sealed partial class TeamMemberTemplate
        {
            /// <summary>
            /// Holds the elements handed to the card from the constructor: the recipients layout
            /// and the page.
            /// </summary>
            internal object[] parentValues;
        }

        private async void Info_Tapped(object sender, EventArgs e)
        {
            // Visibility decides which way the text toggles. When showing, it becomes visible
            // first and then fades in. When hiding, it fades out first and only then becomes
            // invisible.
            if (InfoText.IsVisible == false)
            {
                InfoText.IsVisible = true;
                await Task.WhenAll(
                   InfoText.FadeTo(1, 300, Easing.CubicIn));
            }
            else
            {
                await Task.WhenAll(
                    InfoText.FadeTo(0, 300, Easing.CubicOut));
                InfoText.IsVisible = false;
            }
        }


        private DataTemplate CreateParticipantTemplate ()
        {
            // The factory runs once for each bound item, so every participant gets its own card
            // and views.
            return new DataTemplate (() =>
            {
                var card = new PancakeView
                {
                    CornerRadius = new CornerRadius (6),
                    Margin = new Thickness (0, 8),
                    Padding = new Thickness (8, 8),
                    Elevation = 1
                };
                card.SetDynamicResource (VisualElement.BackgroundColorProperty, "InfoPanelGradientStartColor");
                // A relative basis of 1 makes each card fill the full width of the flex line, and
                // a grow of 0 keeps it from stretching beyond that.
                FlexLayout.SetBasis (card, new FlexBasis (1f, true));
                FlexLayout.SetGrow (card, 0f);

                var grid = new Grid
                {
                    ColumnSpacing = 16
                };
                // The 40-unit column holds the 35-unit photo, and the name takes the rest of the
                // width.
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (40) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

                var photo = new SvgCachedImage
                {
                    WidthRequest = 35,
                    HeightRequest = 35,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true,
                    ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString ("resource://TelraNia.Svg.unknownProfile.svg"),
                    RetryCount = 0,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CacheKeyFactory = new ProfileImageCacheFactory ()
                };
                Grid.SetRow (photo, 0);
                Grid.SetColumn (photo, 0);
                photo.SetBinding (CachedImage.SourceProperty, "ProfilePhoto");
                photo.Transformations.Add (new CircleTransformation (20, "#ffffff"));
                grid.Children.Add (photo);

                var name = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    Style = (Style)FindResource ("Small"),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn (name, 1);
                // The bound Name goes through DecodedTextConverter when it is found; if not, the
                // binding has no converter.
                name.SetBinding (Label.TextProperty, new Binding ("Name", converter: (IValueConverter)FindResource ("DecodedTextConverter")));
                grid.Children.Add (name);

                card.Content = grid;
                return card;
            });
        }

        private object FindResource (string key)
        {
            object value;
            // A key in the page's resources overrides the same key at application level. Null
            // comes back when neither has it or either dictionary is missing.
            if (Resources != null && Resources.TryGetValue (key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
                return value;
            return null;
        }
    }
}
