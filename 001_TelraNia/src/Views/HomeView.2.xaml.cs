namespace TelraNia.Views
{
    using TelraNia.ViewModels;

    using Xamarin.Forms;
    using Xamarin.Forms.StateSquid;

    /// <summary>
    /// Defines the <see cref="HomeView" />.
    /// </summary>
    public partial class HomeView : ContentPage
    {
        /// <summary>
        /// Children stack in the order they are added, so the order of the blocks below is the
        /// on-screen order. The paths name HomeViewModel members, so the inherited BindingContext
        /// must expose them for any card to show data or respond to taps.
        /// </summary>
        private View CreateStatusPanel()
        {
            var panel = new StackLayout();
            // The StateSquid attached state follows ProfileInfoState, so the panel switches views
            // whenever that value changes.
            panel.SetBinding(StateLayout.CurrentStateProperty, nameof(HomeViewModel.ProfileInfoState));

            var trackingCard = CreateCard(nameof(HomeViewModel.HasActiveTracking), nameof(HomeViewModel.OpenTrackMe), null);
            panel.Children.Add(trackingCard);

            // The tapped alert's AlertId becomes the ViewActiveAlert command parameter. Dotted
            // paths are plain strings, unlike the nameof paths, so renaming LatestActiveAlert or
            // its members still compiles and the binding just stays empty.
            var alertCard = CreateCard(nameof(HomeViewModel.HasActiveAlert), nameof(HomeViewModel.ViewActiveAlert), "LatestActiveAlert.AlertId");
            var alertContent = new StackLayout();
            var alertIcon = new Image();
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
            // line.
            var subscriberCard = CreateCard(null, nameof(HomeViewModel.OpenTrackingSubscriptions), null);
            subscriberCard.SetBinding(IsVisibleProperty, nameof(HomeViewModel.TrackingSubscriberName));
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

            // This label sits outside the subscriber card but has its own tap, so it opens the
            // same subscription list.
            var moreSubscriptions = new Label();
            moreSubscriptions.SetBinding(Label.TextProperty, "TrackingSubscriptions.Count");
            var moreSubscriptionsTap = new TapGestureRecognizer();
            moreSubscriptionsTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomeViewModel.OpenTrackingSubscriptions));
            moreSubscriptions.GestureRecognizers.Add(moreSubscriptionsTap);
            panel.Children.Add(moreSubscriptions);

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
            missionAlarm.SetBinding(IsVisibleProperty, nameof(HomeViewModel.HasActiveMissionAlarms));
            missionContent.Children.Add(missionAlarm);
            missionCard.Content = missionContent;
            panel.Children.Add(missionCard);

            // The silent and no-position cards both run OpenProfile.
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
            // The push block has its own state, driven by PushEnabledState and independent of the
            // profile state above.
            pushLayout.SetBinding(StateLayout.CurrentStateProperty, nameof(HomeViewModel.PushEnabledState));
            panel.Children.Add(pushLayout);

            return panel;
        }

        /// <summary>
        /// Builds a tappable Frame card. A null visibleProperty adds no visibility binding, so the
        /// card keeps the Frame's default visibility. A null parameterPath leaves CommandParameter
        /// unset, so the command receives null. The command binding is always applied.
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
    }
}
