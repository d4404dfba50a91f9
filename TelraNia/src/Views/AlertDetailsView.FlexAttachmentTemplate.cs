/*
 * Builds the item template for an alert's attachments: a centered vertical stack whose tap runs
 * the item's OpenAttachment command. The stack shows either an image preview (with a play glyph
 * laid over it for videos) or a file-type icon, followed by the short file name and the file size.
 * Data bindings resolve against each attachment item. The icon, name and size label colors are
 * instead taken from the alert type of the enclosing AlertDetailsViewModel and passed through a
 * page resource converter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraNia.ViewModels;
using TelraNia.Models;
using System.Runtime.CompilerServices;

namespace TelraNia.Views
{
	public partial class AlertDetailsView : ContentPage
	{
		private DataTemplate LoadDataTemplate ()
		{
			// The factory runs once per displayed item, so every item gets its own views and
			// bindings. Each resource lookup uses "as", so a missing or wrongly typed resource
			// gives null rather than throwing.
			return new DataTemplate(() =>
			{
				// Create views with bindings for displaying each property.
				FlexLayout flexLayout = new FlexLayout
				{
					Direction = FlexDirection.Column,
					AlignItems = FlexAlignItems.Center
				};
				// The recognizer sits on the whole layout, so a tap anywhere on the preview, icon
				// or text opens the attachment.
				TapGestureRecognizer tgr = new TapGestureRecognizer();
				tgr.SetBinding(TapGestureRecognizer.CommandProperty,new Binding("OpenAttachment"));
				flexLayout.GestureRecognizers.Add (tgr);

				Grid featureGrid = new Grid ();
				// Label.IsVisibleProperty is the inherited VisualElement property, so it controls
				// the Grid's own visibility.
				featureGrid.SetBinding (Label.IsVisibleProperty, new Binding("Attachment.HasImagePreview"));
				featureGrid.Margin = new Thickness (0, 4);

				var preview = new FFImageLoading.Svg.Forms.SvgCachedImage
				{
					Aspect = Aspect.AspectFill,
					HeightRequest = 80,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					DownsampleHeight = 80
				};
				// DownsampleToViewSize together with DownsampleHeight 80 matches the 80-unit
				// HeightRequest.
				preview.SetBinding (FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Attachment.ImagePreview"));
				preview.DownsampleToViewSize = true;
				// The placeholder is shown while the preview source is still loading.
				preview.LoadingPlaceholder = new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString("ic_cloud_download_white.png") as ImageSource;
				preview.CacheKeyFactory = new TelraNia.Helpers.CacheFactories.AttachmentImageCacheFactory ();
				featureGrid.Children.Add (preview);

				// Grid children added to the same cell stack in insertion order. This
				// half-transparent black glyph therefore sits behind the slightly smaller white
				// copy added next, which outlines it against the preview.
				Label downloadLabel = new Label
				{
					FontFamily = this.Resources["FontAwesomeLight"] as string,
					FontSize = 44,
					TextColor = Color.Black,
					Text = "\uf144",
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					Opacity = 0.5
				};
				downloadLabel.SetBinding (Label.IsVisibleProperty, new Binding ("Attachment.IsVideo"));
				featureGrid.Children.Add (downloadLabel);

				Label downloadIcon = new Label
				{
					FontFamily = this.Resources["FontAwesomeLight"] as string,
					FontSize = 40,
					FontAttributes = FontAttributes.None,
					Text = "\uf144",
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				downloadIcon.SetBinding (Label.IsVisibleProperty, new Binding ("Attachment.IsVideo"));
				// A dynamic resource reference picks up later changes to the "White" resource.
				downloadIcon.SetDynamicResource (Label.TextColorProperty, "White");
				featureGrid.Children.Add (downloadIcon);

				flexLayout.Children.Add (featureGrid);

				// The item's own binding context is the attachment, so this source walks up the
				// visual tree to the nearest ancestor whose BindingContext is an
				// AlertDetailsViewModel.
				var alertTypeBindingSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AlertDetailsViewModel));

				var colorBindingBack = new Binding("AlertInfo.AlertType")
				{
					Converter = this.Resources["AlertTypeToPrimaryColorConverter"] as IValueConverter,
					ConverterParameter = this.Resources["PrimaryTextColor1"],
					Source = alertTypeBindingSource
				};

				var fileIconLabel = new Label
				{
					FontFamily = this.Resources["FontAwesomeLight"] as string,
					FontSize = 60,
					HeightRequest = 80,
					Margin = new Thickness (0, 4)
				};
				// Negating HasImagePreview makes this icon visible only when the preview grid is
				// hidden, so exactly one of them shows.
				fileIconLabel.SetBinding (Label.IsVisibleProperty, new Binding("Attachment.HasImagePreview")
				{
					Converter = this.Resources["BoolNegationConverter"] as IValueConverter
				});
				fileIconLabel.SetBinding (Label.TextColorProperty, colorBindingBack);
				fileIconLabel.SetBinding (Label.TextProperty, new Binding("Attachment.FontAwesomeFileIcon"));
				fileIconLabel.VerticalTextAlignment = TextAlignment.Center;
				fileIconLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
				flexLayout.Children.Add (fileIconLabel);

				var fileNameBinding = new Binding ("Attachment.ShortFileName");
				var lblFileName = new Label{ };
				lblFileName.SetBinding (Label.TextProperty, fileNameBinding);
				lblFileName.Style = this.Resources ["Small"] as Style;
				// Each label builds its own relative source and color binding with settings
				// identical to the icon's.
				var alertTypeBindingSource2 = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AlertDetailsViewModel));

				var colorBindingBack2 = new Binding("AlertInfo.AlertType")
				{
					Converter = this.Resources["AlertTypeToPrimaryColorConverter"] as IValueConverter,
					ConverterParameter = this.Resources["PrimaryTextColor1"],
					Source = alertTypeBindingSource2
				};
				lblFileName.SetBinding (Label.TextColorProperty, colorBindingBack2);

				// A fixed width of 100 keeps the centered name and size text in a column of the
				// same width under the icon.
				lblFileName.WidthRequest = 100;
				lblFileName.HorizontalTextAlignment = TextAlignment.Center;
				lblFileName.HorizontalOptions = LayoutOptions.CenterAndExpand;
				flexLayout.Children.Add (lblFileName);

				var fileDetailBinding = new Binding ("Attachment.FileSize");
				var fileDetail = new Label { };
				fileDetail.SetBinding (Label.TextProperty, fileDetailBinding);
				fileDetail.Style = Resources ["Small"] as Style;

				var alertTypeBindingSource3 = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AlertDetailsViewModel));

				var colorBindingBack3 = new Binding("AlertInfo.AlertType")
				{
					Converter = this.Resources["AlertTypeToPrimaryColorConverter"] as IValueConverter,
					ConverterParameter = this.Resources["PrimaryTextColor1"],
					Source = alertTypeBindingSource3
				};
				fileDetail.SetBinding (Label.TextColorProperty, colorBindingBack3);
				fileDetail.WidthRequest = 100;
				fileDetail.HorizontalTextAlignment = TextAlignment.Center;
				fileDetail.HorizontalOptions = LayoutOptions.CenterAndExpand;
				flexLayout.Children.Add (fileDetail);

				// Return an assembled {x:DataTemplate}.
				return new ContentView
				{
					Padding = new Thickness (0, 0, 0, 0),

					Content = flexLayout
				};
			});
		}
	}
}
