using System;

using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TelraNia.Models;
using TelraNia.Shared.Constants;
using TelraNia.Services.Implementations;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms.PancakeView;

namespace TelraNia.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  [XamlFilePath("Views/HomeView.xaml")]
  public partial class HomeView : ContentPage
    {
        public HomeView()
        {
            InitializeComponent();

            // Messages from the shared PopupMessaging instance drive the SMS panel, navigation and
            // the new-scenario popup.
            IoCContainer.Resolve<PopupMessaging>().Eventhandler += HomeView_Eventhandler;
            (this.BindingContext as HomeViewModel).PageLaunchedCommand.Execute(null);
            (this.BindingContext as HomeViewModel).ListAllScenariosCommand.Execute(null);

            var eventInfo = (this.BindingContext as HomeViewModel).EventDetailsOnLoad;

            // The SMS panel starts visible only when the view model has event details at load
            // time; those details are then shown through the view model's command.
            if (eventInfo != null)
            {
                SMSPopup.IsVisible = true;
                (this.BindingContext as HomeViewModel).ViewEventDetailsFromEventDtoCommand.Execute(null);
            }
            else
            {
                SMSPopup.IsVisible = false;
            }
        }

        /// <summary>
        /// Messages with a null payload, or an action type not listed here, are ignored.
        /// </summary>
        private async void HomeView_Eventhandler(object sender, PopupMessage e)
        {
            if(e != null)
            {
                if(e.ActionType == ActionType.SMS_REGISTERATION_SUCCESS)
                {
                    IoCContainer.Resolve<IPageService>().DisplayAlert("TelraNia", e.MessageText, "Close");
                }
                else if(e.ActionType == ActionType.NEW_SCENARIO)
                {
                    // A new-scenario popup opens only when no popup is on the stack, so repeated
                    // NEW_SCENARIO messages never stack several popups.
                    if (PopupNavigation.Instance.PopupStack.Count == 0)
                    {
                        await Navigation.PushPopupAsync(new Popups.NewScenarioPopup());
                    }
                }
                else if(e.ActionType == ActionType.NAVIGATE_TO_HOME)
                {
                    // Returning home pushes a fresh HomeView immediately rather than popping back
                    // to an existing one.
                    await IoCContainer.Resolve<IPageService>().PushPageImmediateAsync<ViewModels.BasePageModel, Views.HomeView>();
                }
                else if(e.ActionType == ActionType.HIDE_SMS_POPUP)
                {
                    SMSPopup.IsVisible = false;
                }
                else if(e.ActionType == ActionType.TOGGLE_SMS_POPUP)
                {
                    // The toggle flips the current state, so two TOGGLE_SMS_POPUP messages in a
                    // row leave the panel as it was.
                    SMSPopup.IsVisible = !SMSPopup.IsVisible;
                }
            }
        }

        /// <summary>
        /// Builds one item per scenario: a round badge coloured and iconed from AlertType, with the
        /// scenario Name beneath it.
        /// </summary>
        private DataTemplate CreateScenarioTemplate()
        {
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var tapGesture = new TapGestureRecognizer();
                // Every templated item gets its own recognizer, and all of them share one handler.
                tapGesture.Tapped += Scenario_OnTapped;
                container.GestureRecognizers.Add(tapGesture);

                var iconGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center
                };
                // The 50-unit column matches the 50x50 badge.
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                // A corner radius of 25 is half the 50-unit size, which makes the badge a circle.
                // InputTransparent lets taps pass through to the container's recognizer.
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
                // If the resource is missing this is null, and the bindings then pass AlertType
                // through unconverted.
                var primaryColorConverter = GetStaticResource("AlertTypeToPrimaryColorConverter") as IValueConverter;
                // The converter parameter chooses which colour the converter returns for the same
                // alert type.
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
                icon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,
                    new Binding("AlertType", converter: GetStaticResource("AlertTypeToAlertDetailsIconConverter") as IValueConverter));

                badge.Content = icon;
                iconGrid.Children.Add(badge);
                container.Children.Add(iconGrid);

                // At 120 units the label is wider than the badge, and a long name is cut to one
                // line with an ellipsis.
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
        /// Page resources are checked before application resources, so a page-level key overrides
        /// an application-level one. Returns null when neither has the key.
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

    }
}
