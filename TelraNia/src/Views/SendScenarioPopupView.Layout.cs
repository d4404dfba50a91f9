/*
 * Builds the popup's whole visual tree in code: a scaling popup whose scrollable rounded panel
 * holds the alert icon, scenario name, title and message editors, count labels, location notices,
 * and send and cancel buttons. Most controls bind to paths on the page's binding context, so their
 * text, visibility and commands come from there.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using System;
using System.Windows.Input;
using TelraNia.Controls;
using TelraNia.Helpers;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Models;
using TelraNia.Models.Enums;
using TelraNia.Services;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Expander = Xamarin.CommunityToolkit.UI.Views.Expander;
using PancakeView = Xamarin.Forms.PancakeView.PancakeView;
using Task = System.Threading.Tasks.Task;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendScenarioPopupView : PopupPage
    {
        private void InitializeComponent()
        {
            CloseWhenBackgroundIsClicked = true;
            Animation = new ScaleAnimation
            {
                DurationIn = 200,
                DurationOut = 300,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true,
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 0.6,
                ScaleOut = 0.8
            };

            var contentLayout = new StackLayout { Padding = new Thickness(0) };

            var alertIconImage = new SvgCachedImage
            {
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 40
            };
            alertIconImage.SetBinding(CachedImage.SourceProperty, new Binding("Scenario.AlertType", converter: AppResource<IValueConverter>("AlertTypeToAlertDetailsIconConverter")));

            var alertIconBadge = new PancakeView
            {
                HeightRequest = 60,
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
                Content = alertIconImage
            };
            alertIconBadge.SetValue(PancakeView.BackgroundGradientAngleProperty, 315);
            alertIconBadge.SetBinding(PancakeView.BackgroundGradientEndColorProperty, new Binding("Scenario.AlertType", converter: AppResource<IValueConverter>("AlertTypeToPrimaryColorConverter"), converterParameter: "backgroundGradientEnd"));
            alertIconBadge.SetBinding(PancakeView.BackgroundGradientStartColorProperty, new Binding("Scenario.AlertType", converter: AppResource<IValueConverter>("AlertTypeToPrimaryColorConverter"), converterParameter: "backgroundGradientStart"));
            alertIconBadge.SetValue(PancakeView.CornerRadiusProperty, new CornerRadius(30));
            alertIconBadge.SetValue(PancakeView.ElevationProperty, 1);
            contentLayout.Children.Add(alertIconBadge);

            var scenarioNameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = AppResource<Style>("HeaderPrimary")
            };
            scenarioNameLabel.SetBinding(Label.TextProperty, "Scenario.Name");
            contentLayout.Children.Add(scenarioNameLabel);

            contentLayout.Children.Add(new BoxView
            {
                Margin = new Thickness(-24, 8),
                BackgroundColor = AppResource<Color>("DisabledText"),
                HeightRequest = 1
            });

            contentLayout.Children.Add(new Label
            {
                Style = AppResource<Style>("Body"),
                Text = Translate("Title")
            });

            var titleEditor = new ExtendedEditorControl
            {
                AutoSize = EditorAutoSizeOption.TextChanges,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Chat,
                MaxLength = 50,
                Style = AppResource<Style>("TextInputStyle")
            };
            titleEditor.SetValue(ExtendedEditorControl.BorderWidthProperty, 1);
            titleEditor.SetValue(ExtendedEditorControl.HasRoundedCornerProperty, true);
            titleEditor.SetBinding(Editor.TextProperty, "Scenario.AlertData.Title");
            contentLayout.Children.Add(titleEditor);

            contentLayout.Children.Add(new Label
            {
                Margin = new Thickness(0, 8, 0, 4),
                Style = AppResource<Style>("Body"),
                Text = Translate("Message")
            });

            var messageEditor = new ExtendedEditorControl
            {
                Margin = new Thickness(0, 0, 0, 24),
                AutoSize = EditorAutoSizeOption.TextChanges,
                MaxLength = 2000,
                Style = AppResource<Style>("TextInputStyle")
            };
            messageEditor.SetValue(ExtendedEditorControl.BorderWidthProperty, 1);
            messageEditor.SetValue(ExtendedEditorControl.HasRoundedCornerProperty, true);
            messageEditor.SetBinding(Editor.TextProperty, "Scenario.AlertData.Body");
            contentLayout.Children.Add(messageEditor);

            var attachmentsLabel = new Label
            {
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                Style = AppResource<Style>("SubHeader"),
                FormattedText = CreateCountText("Attachments", "Attachments.Count")
            };

            var documentTemplate = new DataTemplate(LoadDocumentTemplate);

            var attachmentsLayout = new ExtendedFlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.NoWrap,
                AlignItems = FlexAlignItems.End,
                JustifyContent = FlexJustify.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemTemplate = documentTemplate
            };
            attachmentsLayout.SetBinding(ExtendedFlexLayout.ItemsSourceProperty, "Attachments");

            var attachmentsScrollView = new ScrollView
            {
                Resources = new ResourceDictionary { { "DocumentTemplate", documentTemplate } },
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Content = attachmentsLayout
            };

            var attachmentsLayoutContainer = new StackLayout { Padding = new Thickness(0, 8) };
            attachmentsLayoutContainer.Children.Add(attachmentsLabel);
            attachmentsLayoutContainer.Children.Add(attachmentsScrollView);

            var attachmentsPanel = new PancakeView
            {
                Margin = new Thickness(0, 0, 0, -2),
                Content = attachmentsLayoutContainer
            };
            attachmentsPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Attachments.Count", converter: AppResource<IValueConverter>("InvertedEmptyStateConverter")));
            attachmentsPanel.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");
            attachmentsPanel.SetValue(PancakeView.CornerRadiusProperty, new CornerRadius(0));
            contentLayout.Children.Add(attachmentsPanel);

            var teamsLabel = new Label
            {
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                Style = AppResource<Style>("SubHeader"),
                FormattedText = CreateCountText("Teams", "Scenario.AlertData.Target.Teams.Count")
            };
            teamsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCompanyTarget", converter: AppResource<IValueConverter>("BoolNegationConverter")));
            contentLayout.Children.Add(teamsLabel);

            contentLayout.Children.Add(new Label
            {
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                Style = AppResource<Style>("SubHeader"),
                FormattedText = CreateCountText("Recipients", "TotalRecipients")
            });

            var sendingLocationLabel = new Label
            {
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                Style = AppResource<Style>("SubHeader"),
                Text = Translate("YourCurrentLocationWillBeSent")
            };
            sendingLocationLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowSendingLocationLabel");
            contentLayout.Children.Add(sendingLocationLabel);

            var locationErrorDescriptionLabel = new Label
            {
                Style = AppResource<Style>("SubHeader"),
                TextColor = Color.White
            };
            locationErrorDescriptionLabel.SetBinding(Label.TextProperty, "LocationDisabledErrorDescription");

            var locationErrorActionLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = AppResource<Style>("Body"),
                TextColor = Color.White
            };
            locationErrorActionLabel.SetBinding(Label.TextProperty, "LocationDisabledErrorActionText");

            var locationErrorLayout = new StackLayout();
            locationErrorLayout.Children.Add(locationErrorDescriptionLabel);
            locationErrorLayout.Children.Add(locationErrorActionLabel);

            var locationErrorPanel = new PancakeView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(16),
                Content = locationErrorLayout
            };
            locationErrorPanel.SetValue(PancakeView.BackgroundGradientAngleProperty, 315);
            locationErrorPanel.SetDynamicResource(PancakeView.BackgroundGradientEndColorProperty, "RedGradientEndColor");
            locationErrorPanel.SetDynamicResource(PancakeView.BackgroundGradientStartColorProperty, "RedGradientStartColor");
            locationErrorPanel.SetValue(PancakeView.CornerRadiusProperty, new CornerRadius(6));
            locationErrorPanel.SetValue(PancakeView.ElevationProperty, 2);
            locationErrorPanel.SetBinding(VisualElement.IsVisibleProperty, "ShowLocationDisabledError");

            var askLocationPermissionTap = new TapGestureRecognizer();
            askLocationPermissionTap.SetBinding(TapGestureRecognizer.CommandProperty, "AskLocationPermission");
            locationErrorPanel.GestureRecognizers.Add(askLocationPermissionTap);
            contentLayout.Children.Add(locationErrorPanel);

            var sendButton = new Button
            {
                Margin = new Thickness(0, 24, 0, 20),
                Style = AppResource<Style>("LoginButtonStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            sendButton.SetBinding(Button.CommandProperty, "SendScenarioAlert");
            sendButton.SetBinding(Button.TextProperty, "SendButtonText");
            contentLayout.Children.Add(sendButton);

            contentLayout.Children.Add(new BoxView
            {
                Margin = new Thickness(-24, 8),
                BackgroundColor = AppResource<Color>("DisabledText"),
                HeightRequest = 1
            });

            contentLayout.Children.Add(new Expander
            {
                Header = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = AppResource<Style>("Body"),
                    Text = Translate("ViewRecipients")
                },
                ContentTemplate = new DataTemplate(LoadRecipientsTemplate)
            });

            var cancelButton = new Button
            {
                Margin = new Thickness(0, 8),
                CommandParameter = "1",
                Style = AppResource<Style>("BorderlessButton"),
                Text = Translate("Cancel"),
                VerticalOptions = LayoutOptions.End
            };
            cancelButton.SetBinding(Button.CommandProperty, "Cancel");
            contentLayout.Children.Add(cancelButton);

            var panel = new PancakeView
            {
                Margin = new Thickness(16),
                Padding = new Thickness(24),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = contentLayout
            };
            panel.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");
            panel.SetValue(PancakeView.CornerRadiusProperty, new CornerRadius(12));
            panel.SetValue(PancakeView.ElevationProperty, 10);

            Content = new ScrollView
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = panel
            };
        }

        /// <summary>
        /// Produces "Title: count": the title is translated once, while the count span stays bound
        /// to the given path on the label's binding context.
        /// </summary>
        private static FormattedString CreateCountText(string titleKey, string countPath)
        {
            var text = new FormattedString();
            text.Spans.Add(new Span { Text = Translate(titleKey) });
            text.Spans.Add(new Span { Text = ": " });
            var countSpan = new Span();
            countSpan.SetBinding(Span.TextProperty, countPath);
            text.Spans.Add(countSpan);
            return text;
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static T AppResource<T>(string key)
        {
            // The cast throws if the resource under this key is not of type T.
            return (T)Application.Current.Resources[key];
        }
    }
}
