/*
 * Builds one team-member card in code: a rounded card holding a three-column grid with a round
 * profile photo, name and mobile labels, and a call icon. All bindings are relative to the card's
 * binding context. Styles and the converter come from FindResource, which looks first in
 * parentValues and then in the application resources.
 */
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using TelraNia.Helpers.CacheFactories;
using Xamarin.Forms;

namespace TelraNia.Views
{
	public partial class MissionDetailsView
	{
		private sealed partial class TeamMemberTemplate
		{
			/// <summary>
			/// Each call builds a new, unshared view tree, so the method can serve as a
			/// DataTemplate factory.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var card = new Xamarin.Forms.PancakeView.PancakeView
				{
					CornerRadius = new CornerRadius(6),
					Margin = new Thickness(0, 8),
					Padding = new Thickness(8),
					Elevation = 1
				};
				// A dynamic resource keeps the background in step if the color resource changes
				// later; FindResource lookups are resolved only once, when the card is built.
				card.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelGradientStartColor");
				// A relative basis of 1 (100%) with no grow gives each card a full line of its
				// FlexLayout.
				FlexLayout.SetBasis(card, new FlexBasis(1f, true));
				FlexLayout.SetGrow(card, 0f);

				// The columns are 40 units for the photo, the remaining width for the text, and 80
				// units for the call icon; the two auto-height rows hold name and mobile.
				var grid = new Grid
				{
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(40) },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = new GridLength(80) }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
				};

				var profileImage = new SvgCachedImage
				{
					WidthRequest = 35d,
					HeightRequest = 35d,
					Aspect = Aspect.AspectFit,
					DownsampleToViewSize = true,
					ErrorPlaceholder = SvgSource("resource://TelraNia.Svg.unknownProfile.svg"),
					RetryCount = 0,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					CacheKeyFactory = new ProfileImageCacheFactory()
				};
				profileImage.SetBinding(CachedImage.SourceProperty, "ProfilePhoto");
				// Clips the photo to a circle with a 20-unit white border.
				profileImage.Transformations.Add(new CircleTransformation(20d, "#ffffff"));
				Grid.SetRow(profileImage, 0);
				// Spanning both rows centers the photo beside the two text lines.
				Grid.SetRowSpan(profileImage, 2);
				Grid.SetColumn(profileImage, 0);
				grid.Children.Add(profileImage);

				var nameLabel = new Label
				{
					LineBreakMode = LineBreakMode.TailTruncation,
					MaxLines = 2,
					Style = (Style)FindResource("Small"),
					HorizontalOptions = LayoutOptions.Start
				};
				// A missing "Small" style or converter key throws here, so the whole template
				// fails to build.
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindResource("DecodedTextConverter")));
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 1);
				grid.Children.Add(nameLabel);

				var mobileLabel = new Label
				{
					Style = (Style)FindResource("Small"),
					HorizontalOptions = LayoutOptions.Start
				};
				mobileLabel.SetBinding(Label.TextProperty, "Mobile");
				Grid.SetRow(mobileLabel, 1);
				Grid.SetColumn(mobileLabel, 1);
				grid.Children.Add(mobileLabel);

				var callImage = new SvgCachedImage
				{
					WidthRequest = 35d,
					HeightRequest = 35d,
					Aspect = Aspect.AspectFit,
					DownsampleToViewSize = true,
					ErrorPlaceholder = SvgSource("resource://TelraNia.Svg.unknownProfile_green.svg"),
					RetryCount = 0,
					Source = SvgSource("resource://TelraNia.Svg.teamCall_selected.svg"),
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center
				};
				var callTap = new TapGestureRecognizer();
				callTap.SetBinding(TapGestureRecognizer.CommandProperty, "PlacePhoneCall");
				// "." passes the bound item itself as the command parameter, and the command is
				// read from that same item.
				callTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				callImage.GestureRecognizers.Add(callTap);
				Grid.SetRow(callImage, 0);
				Grid.SetRowSpan(callImage, 2);
				Grid.SetColumn(callImage, 2);
				grid.Children.Add(callImage);

				card.Content = grid;
				return card;
			}

			private static ImageSource SvgSource(string path)
			{
				return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(path);
			}

			private object FindResource(string key)
			{
				// The first parent whose resources hold the key wins, and entries that are not
				// VisualElements are skipped.
				if (parentValues != null)
				{
					foreach (var parent in parentValues.OfType<VisualElement>())
					{
						if (parent.Resources != null && parent.Resources.TryGetValue(key, out var value))
							return value;
					}
				}

				// If there is no current application, the lookup falls through to the exception.
				var appResources = Application.Current?.Resources;
				if (appResources != null && appResources.TryGetValue(key, out var appValue))
					return appValue;

				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
