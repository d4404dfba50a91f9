/*
 * Builds the results page in code: two tabs flip the bound ShowsList flag, which shows either the
 * map with its overlays or the found-device list.
 */
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.GoogleMaps.Bindings;
using PancakeView = Xamarin.Forms.PancakeView.PancakeView;

namespace TelraNia.Views
{
	public partial class PositionResultView : ContentPage
	{
		private void InitializeComponent()
		{
			PosResults = this;
			SetValue(DebugRainbow.IsDebugProperty, false);
			SetDynamicResource(BackgroundColorProperty, "PageBackground");

			var titleView = new StackLayout
			{
				Padding = new Thickness(0, 0, 16, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal,
				Spacing = 8
			};
			var titleLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				Style = (Style)FromResources("HeaderPrimary"),
				Text = Translate("Results"),
				VerticalOptions = LayoutOptions.Center
			};
			titleView.Children.Add(titleLabel);
			NavigationPage.SetTitleView(this, titleView);

			var background = new PancakeView
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				BackgroundGradientAngle = 315
			};
			background.SetDynamicResource(PancakeView.BackgroundGradientEndColorProperty, "InfoPanelGradientEndColor");
			background.SetDynamicResource(PancakeView.BackgroundGradientStartColorProperty, "InfoPanelGradientStartColor");

			var layout = new Grid
			{
				RowSpacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			// Tabs switching between map and list
			var tabs = new Grid
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				RowSpacing = 0
			};
			Grid.SetRow(tabs, 0);
			tabs.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			tabs.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			tabs.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			tabs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

			var mapTab = new StackLayout
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				Spacing = 0
			};
			Grid.SetRow(mapTab, 0);
			Grid.SetColumn(mapTab, 0);
			var mapTabTap = new TapGestureRecognizer { CommandParameter = "False" };
			mapTabTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleShowsList");
			mapTab.GestureRecognizers.Add(mapTabTap);

			var mapTabLabel = new Label
			{
				Margin = new Thickness(8),
				HorizontalOptions = LayoutOptions.Center,
				Style = (Style)FromResources("ActiveTab"),
				Text = Translate("Map")
			};
			var mapTabTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("ShowsList"),
				Value = "true"
			};
			mapTabTrigger.Setters.Add(new Setter { Property = VisualElement.StyleProperty, Value = FromResources("InactiveTab") });
			mapTabLabel.Triggers.Add(mapTabTrigger);
			mapTab.Children.Add(mapTabLabel);

			var mapTabIndicator = new BoxView
			{
				Margin = new Thickness(0, -6, 0, 0),
				HeightRequest = 3,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 15
			};
			mapTabIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowsList", converter: (IValueConverter)FromResources("BoolNegationConverter")));
			mapTabIndicator.SetDynamicResource(BoxView.ColorProperty, "ActiveTabIndicator");
			mapTab.Children.Add(mapTabIndicator);
			tabs.Children.Add(mapTab);

			var listTab = new StackLayout
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				Spacing = 0
			};
			Grid.SetRow(listTab, 0);
			Grid.SetColumn(listTab, 1);
			var listTabTap = new TapGestureRecognizer { CommandParameter = "True" };
			listTabTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleShowsList");
			listTab.GestureRecognizers.Add(listTabTap);

			var listTabLabel = new Label
			{
				Margin = new Thickness(8),
				HorizontalOptions = LayoutOptions.Center,
				Style = (Style)FromResources("ActiveTab"),
				Text = Translate("List")
			};
			var listTabTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("ShowsList", converter: (IValueConverter)FromResources("BoolNegationConverter")),
				Value = "true"
			};
			listTabTrigger.Setters.Add(new Setter { Property = VisualElement.StyleProperty, Value = FromResources("InactiveTab") });
			listTabLabel.Triggers.Add(listTabTrigger);
			listTab.Children.Add(listTabLabel);

			var listTabIndicator = new BoxView
			{
				Margin = new Thickness(0, -6, 0, 0),
				HeightRequest = 3,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 15
			};
			listTabIndicator.SetBinding(VisualElement.IsVisibleProperty, "ShowsList");
			listTabIndicator.SetDynamicResource(BoxView.ColorProperty, "ActiveTabIndicator");
			listTab.Children.Add(listTabIndicator);
			tabs.Children.Add(listTab);

			var tabDivider = new BoxView
			{
				Margin = new Thickness(0, 0, 0, 0),
				HeightRequest = 1
			};
			Grid.SetRow(tabDivider, 1);
			Grid.SetColumnSpan(tabDivider, 2);
			tabDivider.SetDynamicResource(BoxView.ColorProperty, "TabBottomDivider");
			tabs.Children.Add(tabDivider);
			layout.Children.Add(tabs);

			// Map with pins, circles and region
			map = new Xamarin.Forms.GoogleMaps.Map
			{
				Margin = new Thickness(0, 0, 0, 0)
			};
			Grid.SetRow(map, 1);
			Grid.SetRowSpan(map, 2);
			map.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowsList", converter: (IValueConverter)FromResources("BoolNegationConverter")));
			map.SetBinding(Xamarin.Forms.GoogleMaps.Map.MyLocationEnabledProperty, "LocationEnabled");
			map.VerticalOptions = LayoutOptions.FillAndExpand;

			var pinsBehavior = new BindingPinsBehavior();
			pinsBehavior.SetBinding(BindingPinsBehavior.ValueProperty, "Pins");
			map.Behaviors.Add(pinsBehavior);
			var circlesBehavior = new BindingCirclesBehavior();
			circlesBehavior.SetBinding(BindingCirclesBehavior.ValueProperty, "Circles");
			map.Behaviors.Add(circlesBehavior);
			var regionBehavior = new UpdateRegionBehavior();
			regionBehavior.SetBinding(UpdateRegionBehavior.RegionProperty, "Region");
			map.Behaviors.Add(regionBehavior);
			var pinClickedBehavior = new PinClickedToCommandBehavior();
			pinClickedBehavior.SetBinding(EventToCommandBehaviorBase.CommandProperty, "PinClickedCommand");
			map.Behaviors.Add(pinClickedBehavior);
			layout.Children.Add(map);

			var layerButton = new Button
			{
				Margin = new Thickness(8),
				Padding = new Thickness(4, 0)
			};
			Grid.SetRow(layerButton, 2);
			layerButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelGradientStartColor");
			layerButton.SetDynamicResource(Button.BorderColorProperty, "InfoPanelGradientEndColor");
			layerButton.BorderWidth = 1;
			layerButton.SetBinding(Button.CommandProperty, "OpenMapLayerOptions");
			layerButton.FontFamily = (string)FromResources("FontAwesomeLight");
			layerButton.HeightRequest = 30;
			layerButton.HorizontalOptions = LayoutOptions.End;
			layerButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowsList", converter: (IValueConverter)FromResources("BoolNegationConverter")));
			layerButton.Style = (Style)FromResources("LoginButtonStyle");
			layerButton.Text = "\uF5FD";
			layerButton.SetDynamicResource(Button.TextColorProperty, "BodyColor");
			layerButton.VerticalOptions = LayoutOptions.End;
			layerButton.WidthRequest = 30;
			layout.Children.Add(layerButton);

			// Details of the selected device
			var devicePanel = new PancakeView
			{
				Margin = new Thickness(0),
				Padding = new Thickness(16, 8),
				BackgroundGradientAngle = 315
			};
			Grid.SetRow(devicePanel, 2);
			devicePanel.SetDynamicResource(PancakeView.BackgroundGradientEndColorProperty, "InfoPanelGradientEndColor");
			devicePanel.SetDynamicResource(PancakeView.BackgroundGradientStartColorProperty, "InfoPanelGradientStartColor");
			devicePanel.CornerRadius = new CornerRadius(0, 6, 0, 6);
			devicePanel.Elevation = 2;
			devicePanel.HorizontalOptions = LayoutOptions.Start;
			devicePanel.SetBinding(VisualElement.IsVisibleProperty, "ShowsDeviceDetails");
			devicePanel.VerticalOptions = LayoutOptions.End;

			var deviceGrid = new Grid();
			deviceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			deviceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			deviceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var iosIcon = new Label
			{
				Margin = new Thickness(8, 0, 0, 0),
				FontFamily = (string)FromResources("FontAwesomeBrands"),
				FontSize = 70,
				HorizontalOptions = LayoutOptions.Center,
				Text = "\uF179",
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRowSpan(iosIcon, 3);
			iosIcon.SetBinding(VisualElement.IsVisibleProperty, "SelectedDevice.IsIos");
			iosIcon.SetDynamicResource(Label.TextColorProperty, "BackgroundIconColor");
			deviceGrid.Children.Add(iosIcon);

			var androidIcon = new Label
			{
				Margin = new Thickness(8, 0, 0, 0),
				FontFamily = (string)FromResources("FontAwesomeBrands"),
				FontSize = 70,
				HorizontalOptions = LayoutOptions.Center,
				Text = "\uF17B",
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRowSpan(androidIcon, 3);
			androidIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedDevice.IsIos", converter: (IValueConverter)FromResources("BoolNegationConverter")));
			androidIcon.SetDynamicResource(Label.TextColorProperty, "BackgroundIconColor");
			deviceGrid.Children.Add(androidIcon);

			var userNameLabel = new Label { Style = (Style)FromResources("Body") };
			Grid.SetRow(userNameLabel, 0);
			userNameLabel.SetBinding(Label.TextProperty, "SelectedDevice.UserName");
			deviceGrid.Children.Add(userNameLabel);

			var deviceNameLabel = new Label { Style = (Style)FromResources("Body") };
			Grid.SetRow(deviceNameLabel, 1);
			deviceNameLabel.SetBinding(Label.TextProperty, new Binding("SelectedDevice.DeviceName", converter: (IValueConverter)FromResources("DecodedTextConverter")));
			deviceGrid.Children.Add(deviceNameLabel);

			var placeNameLabel = new Label { Style = (Style)FromResources("Body") };
			Grid.SetRow(placeNameLabel, 2);
			placeNameLabel.SetBinding(Label.TextProperty, "SelectedDevice.PlaceName");
			deviceGrid.Children.Add(placeNameLabel);

			devicePanel.Content = deviceGrid;
			layout.Children.Add(devicePanel);

			// Locating status above the map
			var statusPanel = new PancakeView
			{
				Margin = new Thickness(0, 0),
				Padding = new Thickness(16, 8),
				BackgroundGradientAngle = 315
			};
			Grid.SetRow(statusPanel, 1);
			statusPanel.SetDynamicResource(PancakeView.BackgroundGradientEndColorProperty, "InfoPanelGradientEndColor");
			statusPanel.SetDynamicResource(PancakeView.BackgroundGradientStartColorProperty, "InfoPanelGradientStartColor");
			statusPanel.CornerRadius = new CornerRadius(0, 0, 6, 6);
			statusPanel.Elevation = 2;
			statusPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowsList", converter: (IValueConverter)FromResources("BoolNegationConverter")));

			var statusGrid = new Grid();
			statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var locatingLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				Style = (Style)FromResources("Body")
			};
			Grid.SetRow(locatingLabel, 0);
			locatingLabel.SetBinding(Label.TextProperty, "LocatingText");
			statusGrid.Children.Add(locatingLabel);

			var foundDevicesLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				Style = (Style)FromResources("Body")
			};
			Grid.SetRow(foundDevicesLabel, 1);
			foundDevicesLabel.SetBinding(Label.TextProperty, "FoundDevicesText");
			statusGrid.Children.Add(foundDevicesLabel);

			statusPanel.Content = statusGrid;
			layout.Children.Add(statusPanel);

			// List of found devices
			DeviceList = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				BackgroundColor = Color.Transparent,
				Footer = "",
				HasUnevenRows = true
			};
			Grid.SetRow(DeviceList, 1);
			Grid.SetRowSpan(DeviceList, 2);
			DeviceList.SetBinding(VisualElement.IsVisibleProperty, "ShowsList");
			DeviceList.SetBinding(ListView.ItemsSourceProperty, "FoundDevices");
			DeviceList.SetBinding(ListView.SelectedItemProperty, "SelectedDevice");
			DeviceList.SeparatorVisibility = SeparatorVisibility.None;

			var listHeader = new StackLayout { Padding = new Thickness(8) };
			var listHeaderLabel = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = (Style)FromResources("Body"),
				VerticalTextAlignment = TextAlignment.Center
			};
			listHeaderLabel.SetBinding(Label.TextProperty, "FoundDevicesText");
			listHeader.Children.Add(listHeaderLabel);
			DeviceList.Header = listHeader;

			var deviceTemplate = new DataTemplate();
			var deviceTemplateLoader = new DeviceTemplate
			{
				parentValues = new object[] { deviceTemplate, DeviceList, layout, background, this },
				root = this
			};
			((Xamarin.Forms.Internals.IDataTemplate)deviceTemplate).LoadTemplate = deviceTemplateLoader.LoadDataTemplate;
			DeviceList.ItemTemplate = deviceTemplate;
			layout.Children.Add(DeviceList);

			background.Content = layout;
			Content = background;
		}

		static object FromResources(string key)
		{
			object value = null;
			// A missing key or no current application leaves value null, so callers' casts return
			// null instead of throwing.
			Application.Current?.Resources?.TryGetValue(key, out value);
			return value;
		}

		static string Translate(string text)
		{
			return (string)new TranslateExtension { Text = text }.ProvideValue(null);
		}
	}
}
