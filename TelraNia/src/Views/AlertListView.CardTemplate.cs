/*
 * Builds in code the card template for each alert row in the page's list. An outer padded
 * ContentView wraps a rounded PancakeView card. The card holds a two-column grid with a circular
 * gradient icon on the left and title, sent-time and message labels stacked on the right. Each
 * visual binds to the row's AlertType, Title, SentTs or Message, using converters and styles
 * looked up by key through FindTemplateResource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TelraNia.ViewModels;
using TelraNia.Models;

namespace TelraNia.Views
{
	public partial class AlertListView : ContentPage
	{

		#region [ DataTemplate ]

		/// <summary>
		/// Returns the template without building any views. The lambda runs each time the template
		/// creates content, so every row gets its own view tree and repeats the resource lookups.
		/// </summary>
		DataTemplate LoadDataTemplate()
		{

			return new DataTemplate(() =>
			{
				// The outer view's horizontal padding of 4 adds to the card's own margin of 8, so
				// each card sits 12 units in from the list edges.
				var paintContentViewPadding = new ContentView();
				var listItem = new Xamarin.Forms.PancakeView.PancakeView();
				var grid = new Grid();
				var iconPanel = new Xamarin.Forms.PancakeView.PancakeView();
				var cachedImage = new FFImageLoading.Svg.Forms.SvgCachedImage();
				var label = new Label();
				var label1 = new Label();
				var label2 = new Label();

				paintContentViewPadding.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(4d, 0d));
				listItem.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(8d, 4d));
				listItem.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(8d));
				// A dynamic resource keeps following later changes to the InfoPanelSolidColor
				// entry, which a one-off SetValue would not.
				listItem.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");
				listItem.SetValue(Xamarin.Forms.PancakeView.PancakeView.CornerRadiusProperty, new CornerRadius(6d));
				listItem.SetValue(Xamarin.Forms.PancakeView.PancakeView.ElevationProperty, 1);

				grid.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0d));
				grid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0d));
				// The fixed first column of 60 matches the icon panel's 60 by 60 size, and the
				// star column gives the labels the rest of the width.
				grid.SetValue(Xamarin.Forms.Grid.ColumnDefinitionsProperty, (ColumnDefinitionCollection)new Xamarin.Forms.ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("60,*"));
				grid.SetValue(Xamarin.Forms.Grid.ColumnSpacingProperty, 16d);
				// Lets the layout engine drop this grid's native view, since the grid draws
				// nothing itself.
				grid.SetValue(Xamarin.Forms.CompressedLayout.IsHeadlessProperty, true);
				// One auto-sized row each for the title, time and message.
				grid.SetValue(Xamarin.Forms.Grid.RowDefinitionsProperty, (RowDefinitionCollection)new Xamarin.Forms.RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto, Auto"));
				grid.SetValue(Xamarin.Forms.Grid.RowSpacingProperty, 0d);

				iconPanel.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
				iconPanel.SetValue(Xamarin.Forms.Grid.RowSpanProperty, 3);
				iconPanel.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
				iconPanel.SetValue(Xamarin.Forms.PancakeView.PancakeView.BackgroundGradientAngleProperty, 315);
				// The same converter runs twice on AlertType, and its parameter selects the
				// gradient end or start colour, so a single alert type yields a two-colour
				// gradient.
				iconPanel.SetBinding(Xamarin.Forms.PancakeView.PancakeView.BackgroundGradientEndColorProperty,
					new Binding("AlertType", converter: FindTemplateResource("AlertTypeToPrimaryColorConverter") as IValueConverter, converterParameter: "backgroundGradientEnd"));
				iconPanel.SetBinding(Xamarin.Forms.PancakeView.PancakeView.BackgroundGradientStartColorProperty,
					new Binding("AlertType", converter: FindTemplateResource("AlertTypeToPrimaryColorConverter") as IValueConverter, converterParameter: "backgroundGradientStart"));
				// A radius of 30 on a 60 by 60 panel turns it into a circle.
				iconPanel.SetValue(Xamarin.Forms.PancakeView.PancakeView.CornerRadiusProperty, new CornerRadius(30d));
				iconPanel.SetValue(Xamarin.Forms.PancakeView.PancakeView.ElevationProperty, 1);
				iconPanel.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, 60d);
				// Taps on the icon pass through to the list item underneath.
				iconPanel.SetValue(Xamarin.Forms.VisualElement.InputTransparentProperty, true);
				iconPanel.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.Center);
				iconPanel.SetValue(Xamarin.Forms.VisualElement.WidthRequestProperty, 60d);

				cachedImage.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0d));
				cachedImage.SetValue(FFImageLoading.Forms.CachedImage.AspectProperty, Aspect.AspectFit);
				cachedImage.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.Center);
				// Unlike the gradient bindings, the icon source converter gets no parameter.
				cachedImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,
					new Binding("AlertType", converter: FindTemplateResource("AlertTypeToAlertDetailsIconConverter") as IValueConverter));
				cachedImage.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.CenterAndExpand);
				cachedImage.SetValue(Xamarin.Forms.VisualElement.WidthRequestProperty, 40d);
				iconPanel.SetValue(Xamarin.Forms.ContentView.ContentProperty, cachedImage);
				grid.Children.Add(iconPanel);

				label.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
				label.SetValue(Xamarin.Forms.Grid.ColumnProperty, 1);
				// Keeps the title on one line and ends it with an ellipsis.
				label.SetValue(Xamarin.Forms.Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
				label.Style = FindTemplateResource("H3") as Style;
				label.SetBinding(Xamarin.Forms.Label.TextProperty,
					new Binding("Title", converter: FindTemplateResource("DecodedTextConverter") as IValueConverter));
				label.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.Start);
				label.SetValue(Xamarin.Forms.Label.VerticalTextAlignmentProperty, TextAlignment.Start);
				grid.Children.Add(label);

				label1.SetValue(Xamarin.Forms.Grid.RowProperty, 1);
				label1.SetValue(Xamarin.Forms.Grid.ColumnProperty, 1);
				label1.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.StartAndExpand);
				label1.Style = FindTemplateResource("Micro") as Style;
				label1.SetBinding(Xamarin.Forms.Label.TextProperty,
					new Binding("SentTs", converter: FindTemplateResource("TimeStampToHumanTimeConverter") as IValueConverter));
				label1.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.Center);
				grid.Children.Add(label1);

				label2.SetValue(Xamarin.Forms.Grid.RowProperty, 2);
				label2.SetValue(Xamarin.Forms.Grid.ColumnProperty, 1);
				label2.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0d));
				// This locally set size outranks any FontSize setter in the Body style applied
				// below, because local values beat style setters.
				label2.SetValue(Xamarin.Forms.Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Default, typeof(Label)));
				// The fixed height of 50 reserves room for the two-line limit, so every card keeps
				// the same height whatever the message length.
				label2.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, 50d);
				label2.SetValue(Xamarin.Forms.Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
				label2.SetValue(Xamarin.Forms.Label.MaxLinesProperty, 2);
				label2.Style = FindTemplateResource("Body") as Style;
				label2.SetBinding(Xamarin.Forms.Label.TextProperty,
					new Binding("Message", converter: FindTemplateResource("ConvertAndHtmlToText") as IValueConverter));
				label2.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.Center);
				grid.Children.Add(label2);

				// Nests the finished views: grid inside card, card inside padded outer view.
				listItem.SetValue(Xamarin.Forms.ContentView.ContentProperty, grid);
				paintContentViewPadding.SetValue(Xamarin.Forms.ContentView.ContentProperty, listItem);

				return paintContentViewPadding;
			});
		}

		/// <summary>
		/// Checks this page's Resources first and then the application's, and returns null when
		/// neither has the key. A null converter leaves a binding passing its raw value through
		/// unconverted.
		/// </summary>
		object FindTemplateResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}

		#endregion

	}
}
