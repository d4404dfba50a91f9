/*
 * Builds the home page's dynamic parts in code: a status panel of tappable cards bound to the
 * page's view model, and item templates for the menu and scenario layouts declared in XAML. Every
 * binding uses a relative path, so the cards resolve against the page's BindingContext, while
 * template views resolve against the item each one is created for. Taps on cards run view model
 * commands through CreateCard, and taps on scenario items go to Scenario_OnTapped, which opens a
 * popup for the tapped scenario. Resources are looked up in the page dictionary first and then in
 * the application dictionary, through two helpers that differ in how they handle a missing key.
 */
using TelraNia.Models;
using TelraNia.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TelraNia.ViewModels;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.StateSquid;

namespace TelraNia.Views
{
    /// <summary>
    /// Defines the <see cref="HomeView" />.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        public HomeView()
        {
            // Must run first: it creates StatusPanelHost, MenuLayout and ScenariosLayout and loads
            // the page Resources, which CreateStatusPanel and the templates read through
            // FindResource and GetStaticResource.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            StatusPanelHost.Content = CreateStatusPanel();
            // The template builds one fresh view tree for each item in the menu layout's items
            // source, so bindings inside it resolve against that item rather than the page.
            BindableLayout.SetItemTemplate(MenuLayout, CreateStartActionTemplate());
            BindableLayout.SetItemTemplate(ScenariosLayout, CreateScenarioTemplate());
        }

        /// <summary>
        /// Only children that are Frames animate; CreateStartActionView returns Frames. The three
        /// awaited steps run in sequence, about 600 ms in total.
        /// </summary>
        async void FlexLayout_ChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is Frame frame)
            {
                // A zero-length scale to 0 hides the frame at once, so it grows from nothing
                // instead of flashing at full size first.
                await frame.ScaleTo(0, 0);
                // Overshoots to 110% and then settles back to 100% on the next line, which gives a
                // small bounce.
                await frame.ScaleTo(1.1, 300, Easing.CubicOut);
                await frame.ScaleTo(1, 300, Easing.CubicOut);
            }
        }

        private async void Scenario_OnTapped(object sender, System.EventArgs e)
        {
            // The tap recognizer is attached to the container StackLayout in
            // CreateScenarioTemplate, so the sender is that container. Any other sender is
            // ignored.
            if (!(sender is StackLayout view))
                return;

            Xamarin.Essentials.HapticFeedback.Perform(Xamarin.Essentials.HapticFeedbackType.Click);

            // Pop animation:
            await view.ScaleTo(0.96, 100, Easing.CubicOut);
            // The press animation finishes before the popup opens, because both ScaleTo calls are
            // awaited first.
            await view.ScaleTo(1.0, 100, Easing.CubicOut);

            // The container's BindingContext is the scenario item the template was created for. If
            // that item is not a Scenario, or the page has no BindingContext yet, no popup is
            // pushed.
            var selectedScenario = view.BindingContext as Scenario;

            if (selectedScenario != null && BindingContext != null)
            {
                await PopupNavigation.Instance.PushAsync(new SendScenarioPopupView(selectedScenario));
            }
        }

        private View CreateStatusPanel()
        {
            var panel = new StackLayout();
            // Binds the StateSquid current state to ProfileInfoState on the panel itself, so the
            // value comes from the page's view model through the inherited BindingContext.
            panel.SetBinding(StateLayout.CurrentStateProperty, nameof(HomeViewModel.ProfileInfoState));

            // Passes a null parameter path, so tapping the tracking card runs OpenTrackMe with a
            // null command parameter.
            var trackingCard = CreateCard(nameof(HomeViewModel.HasActiveTracking), nameof(HomeViewModel.OpenTrackMe), null);
            panel.Children.Add(trackingCard);

            // The tap sends the latest active alert's AlertId as the command parameter to
            // ViewActiveAlert. Visibility follows HasActiveAlert.
            var alertCard = CreateCard(nameof(HomeViewModel.HasActiveAlert), nameof(HomeViewModel.ViewActiveAlert), "LatestActiveAlert.AlertId");
            var alertContent = new StackLayout();
            var alertIcon = new Image();
            // All of the nested "LatestActiveAlert.…" paths go through the same object. If
            // LatestActiveAlert is null, these bindings fall back to their default values.
            alertIcon.SetBinding(Image.SourceProperty, "LatestActiveAlert.AlertType");
            alertContent.Children.Add(alertIcon);
            var alertTypeLabel = new Label();
            alertTypeLabel.SetBinding(Label.TextColorProperty, "LatestActiveAlert.AlertType");
            alertContent.Children.Add(alertTypeLabel);
            var alertTypeText = new Label();
            alertTypeText.SetBinding(Label.TextProperty, "LatestActiveAlert.AlertType");
            alertContent.Children.Add(alertTypeText);
            var alertTitle = new Label();
            alertTitle.SetBinding(Label.TextProperty, "LatestActiveAlert.Title");
            alertContent.Children.Add(alertTitle);
            var alertSent = new Label();
            alertSent.SetBinding(Label.TextProperty, "LatestActiveAlert.SentTs");
            alertContent.Children.Add(alertSent);
            alertCard.Content = alertContent;
            panel.Children.Add(alertCard);

            // Passes no visibility property because visibility is bound separately on the next
            // line: the card shows while there are subscriptions.
            var subscriberCard = CreateCard(null, nameof(HomeViewModel.OpenTrackingSubscriptions), null);
            // FindResource reads the page dictionary first and then the application dictionary
            // through its indexer, so a missing converter key fails here while the page is being
            // constructed.
            subscriberCard.SetBinding(IsVisibleProperty, "TrackingSubscriptions.Count", converter: (IValueConverter)FindResource("InvertedEmptyStateConverter"));
            var subscriberContent = new StackLayout();
            var subscriberPhoto = new Image();
            subscriberPhoto.SetBinding(Image.SourceProperty, nameof(HomeViewModel.TrackingSubscriberPhoto));
            subscriberContent.Children.Add(subscriberPhoto);
            var subscriberName = new Label();
            subscriberName.SetBinding(Label.TextProperty, nameof(HomeViewModel.TrackingSubscriberName));
            subscriberContent.Children.Add(subscriberName);
            var subscriptionCount = new Label();
            subscriptionCount.SetBinding(Label.TextProperty, "TrackingSubscriptions.Count");
            subscriberContent.Children.Add(subscriptionCount);
            subscriberCard.Content = subscriberContent;
            panel.Children.Add(subscriberCard);

            // This label sits outside the subscriber card, so it stays in the panel whatever the
            // card's visibility. Tapping it runs the same OpenTrackingSubscriptions command as the
            // card.
            var moreSubscriptions = new Label();
            moreSubscriptions.SetBinding(Label.TextProperty, "TrackingSubscriptions.Count");
            var moreSubscriptionsTap = new TapGestureRecognizer();
            moreSubscriptionsTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomeViewModel.OpenTrackingSubscriptions));
            moreSubscriptions.GestureRecognizers.Add(moreSubscriptionsTap);
            panel.Children.Add(moreSubscriptions);

            // The mission card is shown while ShowActiveMissions is true. Three of its labels bind
            // the same ActiveMissions.Count path, each next to a different text binding.
            var missionCard = CreateCard(nameof(HomeViewModel.ShowActiveMissions), nameof(HomeViewModel.OpenMissionList), null);
            var missionContent = new StackLayout();
            var missionCount = new Label();
            missionCount.SetBinding(Label.TextProperty, "ActiveMissions.Count");
            missionContent.Children.Add(missionCount);
            var missionText = new Label();
            missionText.SetBinding(Label.TextProperty, nameof(HomeViewModel.ActiveMissionText));
            missionContent.Children.Add(missionText);
            var missionTimeCount = new Label();
            missionTimeCount.SetBinding(Label.TextProperty, "ActiveMissions.Count");
            missionContent.Children.Add(missionTimeCount);
            var missionTime = new Label();
            missionTime.SetBinding(Label.TextProperty, nameof(HomeViewModel.RemainingMissionTimeString));
            missionContent.Children.Add(missionTime);
            var missionSummaryCount = new Label();
            missionSummaryCount.SetBinding(Label.TextProperty, "ActiveMissions.Count");
            missionContent.Children.Add(missionSummaryCount);
            var missionSummary = new Label();
            missionSummary.SetBinding(Label.TextProperty, nameof(HomeViewModel.ActiveMissionText));
            missionContent.Children.Add(missionSummary);
            var missionAlarm = new Image();
            // The alarm image toggles on its own, inside a card that may already be hidden by
            // ShowActiveMissions.
            missionAlarm.SetBinding(IsVisibleProperty, nameof(HomeViewModel.HasActiveMissionAlarms));
            missionContent.Children.Add(missionAlarm);
            missionCard.Content = missionContent;
            panel.Children.Add(missionCard);

            // The silent and no-position cards both open the profile. Each is shown by its own
            // flag and displays its own remaining-time string.
            var silentCard = CreateCard(nameof(HomeViewModel.ShowSilentMode), nameof(HomeViewModel.OpenProfile), null);
            var silentTime = new Label();
            silentTime.SetBinding(Label.TextProperty, nameof(HomeViewModel.RemainingSilentTimeString));
            silentCard.Content = silentTime;
            panel.Children.Add(silentCard);

            var noPosCard = CreateCard(nameof(HomeViewModel.ShowNoPosMode), nameof(HomeViewModel.OpenProfile), null);
            var noPosTime = new Label();
            noPosTime.SetBinding(Label.TextProperty, nameof(HomeViewModel.RemainingNoPosTimeString));
            noPosCard.Content = noPosTime;
            panel.Children.Add(noPosCard);

            var pushLayout = new StackLayout();
            // The StateSquid state of this block follows PushEnabledState. The next lines register
            // a view only for the Error state.
            pushLayout.SetBinding(StateLayout.CurrentStateProperty, nameof(HomeViewModel.PushEnabledState));
            // Where push is off, the block shows a bell that opens the push primer again.
            var bellCard = CreateCard(null, nameof(HomeViewModel.ShowNotificationPopup), null);
            bellCard.Content = new SvgCachedImage { HeightRequest = 30, Source = new EmbeddedResourceImageSource(new System.Uri("resource://TelraNia.Svg.push.svg")) };
            StateLayout.GetStateViews(pushLayout).Add(new StateView { StateKey = State.Error, Content = bellCard });
            panel.Children.Add(pushLayout);

            // The card order added above is the order in which the cards appear in the panel.
            return panel;
        }

        /// <summary>
        /// Builds a Frame whose tap runs the command found at commandProperty on the inherited
        /// BindingContext. A null visibleProperty leaves IsVisible at its default, so callers can
        /// bind visibility themselves. A null parameterPath leaves CommandParameter unbound.
        /// </summary>
        private static Frame CreateCard(string visibleProperty, string commandProperty, string parameterPath)
        {
            var card = new Frame();
            if (visibleProperty != null)
            {
                card.SetBinding(IsVisibleProperty, visibleProperty);
            }

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandProperty);
            if (parameterPath != null)
            {
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, parameterPath);
            }

            card.GestureRecognizers.Add(tap);
            return card;
        }

        private DataTemplate CreateScenarioTemplate()
        {
            // The factory runs once for each scenario item, so every item gets its own container,
            // tap recognizer and bindings.
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var tapGesture = new TapGestureRecognizer();
                // Uses the Tapped event rather than a bound command, so the handler can animate
                // the container and read its BindingContext.
                tapGesture.Tapped += Scenario_OnTapped;
                container.GestureRecognizers.Add(tapGesture);

                var iconGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center
                };
                // A single fixed 50-unit column matches the badge's 50 by 50 size and keeps it
                // centered over the name.
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                // A CornerRadius of 25 on a 50-unit square draws a circle. InputTransparent lets
                // taps on the badge reach the container's recognizer.
                var badge = new PancakeView
                {
                    BackgroundGradientAngle = 315,
                    BorderDrawingStyle = BorderDrawingStyle.Outside,
                    BorderThickness = 2f,
                    CornerRadius = new CornerRadius(25),
                    Elevation = 4,
                    HeightRequest = 50,
                    InputTransparent = true,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 50
                };
                // GetStaticResource returns null for a missing key, and "as" yields null for the
                // wrong type, so the bindings below then pass AlertType through with no converter
                // instead of throwing.
                var primaryColorConverter = GetStaticResource("AlertTypeToPrimaryColorConverter") as IValueConverter;
                // All three color bindings share one converter, and the converter parameter
                // selects the gradient end, the gradient start or the border color.
                badge.SetBinding(PancakeView.BackgroundGradientEndColorProperty,
                    new Binding("AlertType", converter: primaryColorConverter, converterParameter: "backgroundGradientEnd"));
                badge.SetBinding(PancakeView.BackgroundGradientStartColorProperty,
                    new Binding("AlertType", converter: primaryColorConverter, converterParameter: "backgroundGradientStart"));
                badge.SetBinding(PancakeView.BorderColorProperty,
                    new Binding("AlertType", converter: primaryColorConverter, converterParameter: "borderColor"));

                var icon = new SvgCachedImage
                {
                    Margin = new Thickness(0),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 35
                };
                // The icon source comes from AlertType through a second converter, looked up in
                // the same tolerant way.
                icon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,
                    new Binding("AlertType", converter: GetStaticResource("AlertTypeToAlertDetailsIconConverter") as IValueConverter));

                badge.Content = icon;
                iconGrid.Children.Add(badge);
                container.Children.Add(iconGrid);

                // A single line truncated at the tail within 120 units keeps long scenario names
                // from widening the item.
                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1,
                    Style = GetStaticResource("Small") as Style,
                    WidthRequest = 120
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                container.Children.Add(nameLabel);

                return container;
            });
        }

        /// <summary>
        /// Tries the page dictionary and then the application dictionary, and returns null when
        /// neither has the key or no application exists. Callers must handle the null.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        private DataTemplate CreateStartActionTemplate()
        {
            // The constructor takes the method as a factory, so CreateStartActionView runs once
            // for each menu item.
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
            // A relative basis of 0.5 starts each frame at half the parent's main-axis size, and a
            // grow of 1 lets it take any leftover space.
            FlexLayout.SetBasis(frame, new FlexBasis(0.5f, true));
            FlexLayout.SetGrow(frame, 1f);

            var layout = new FlexLayout
            {
                AlignItems = FlexAlignItems.Center,
                Direction = FlexDirection.Column
            };

            var tap = new TapGestureRecognizer();
            // The "Action", color, "Image" and "Title" paths are read from the menu item bound to
            // this view, not from the page's view model.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "Action");
            layout.GestureRecognizers.Add(tap);

            // The hard casts on FindResource results throw if a menu size resource is missing or
            // has a different type. The same size is used for both the height and the width, so
            // the circle stays round.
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
            // AlignSelf centers the title across the column's cross axis, in line with the circle
            // above it.
            FlexLayout.SetAlignSelf(title, FlexAlignSelf.Center);
            title.SetBinding(Label.TextProperty, "Title");
            layout.Children.Add(title);

            frame.Content = layout;
            return frame;
        }

        /// <summary>
        /// Unlike GetStaticResource, this falls back to the application dictionary's indexer. A key
        /// found in neither dictionary throws rather than returning null, and a missing
        /// Application.Current also fails.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
