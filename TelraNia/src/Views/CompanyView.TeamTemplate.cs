/*
 * Builds in code the card shown for each team: a rounded panel holding a horizontal row of profile
 * photos, the team name and a "Members: N" line. Each card's binding context is one team item.
 * Tapping the card runs the ViewTeamDetails command of the nearest ancestor whose binding context
 * is a CompanyViewModel, and passes the team item as the parameter. A nested ProfilePhotoTemplate
 * builds each photo.
 */
using TelraNia.ViewModels;
using Xamarin.Forms;

namespace TelraNia.Views
{
	public partial class CompanyView : ContentPage
	{
		private sealed partial class TeamTemplate
		{
			/// <summary>
			/// Builds a new view tree on every call, so a DataTemplate can use it as a factory for
			/// each item.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var pancakeView = new global::Xamarin.Forms.PancakeView.PancakeView();
				pancakeView.Margin = new Thickness(8.0);
				pancakeView.Padding = new Thickness(8.0, 8.0, 8.0, 0.0);
				pancakeView.SetDynamicResource(VisualElement.BackgroundColorProperty, "InfoPanelSolidColor");
				pancakeView.CornerRadius = new CornerRadius(6);
				pancakeView.Elevation = 1;
				// A relative basis of 0.5 asks for half of the parent FlexLayout's main axis, and
				// a grow of 0 keeps the card from taking any leftover space.
				FlexLayout.SetBasis(pancakeView, new FlexBasis(0.5f, true));
				FlexLayout.SetGrow(pancakeView, 0f);
				pancakeView.HasShadow = false;
				pancakeView.HeightRequest = 120.0;
				pancakeView.WidthRequest = 110.0;

				var flexLayout = new FlexLayout();
				flexLayout.AlignItems = FlexAlignItems.Center;
				flexLayout.Direction = FlexDirection.Column;

				var tapGestureRecognizer = new TapGestureRecognizer();
				// A relative source is needed because the card's own context is the team, not the
				// view model.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewTeamDetails", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CompanyViewModel))));
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				flexLayout.GestureRecognizers.Add(tapGestureRecognizer);

				var stackLayout = new StackLayout();
				stackLayout.Margin = new Thickness(13.0, 0.0, 0.0, 0.0);
				stackLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ProfilePhotos");
				stackLayout.Orientation = StackOrientation.Horizontal;
				stackLayout.Spacing = 0.0;
				var profilePhotoTemplate = new ProfilePhotoTemplate();
				// The method group acts as a factory, so each photo gets its own view.
				BindableLayout.SetItemTemplate(stackLayout, new DataTemplate(profilePhotoTemplate.LoadDataTemplate));
				flexLayout.Children.Add(stackLayout);

				var label = new Label();
				FlexLayout.SetAlignSelf(label, FlexAlignSelf.Center);
				label.HorizontalOptions = LayoutOptions.CenterAndExpand;
				label.HorizontalTextAlignment = TextAlignment.Center;
				label.LineBreakMode = LineBreakMode.TailTruncation;
				label.MaxLines = 2;
				// The indexer throws if "SubHeader" is missing, unlike the dynamic resource lookup
				// above.
				label.Style = (Style)Application.Current.Resources["SubHeader"];
				label.SetBinding(Label.TextProperty, "Name");
				flexLayout.Children.Add(label);

				var label2 = new Label();
				label2.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);
				FlexLayout.SetAlignSelf(label2, FlexAlignSelf.Center);
				label2.HorizontalOptions = LayoutOptions.CenterAndExpand;
				label2.HorizontalTextAlignment = TextAlignment.Center;
				label2.Style = (Style)Application.Current.Resources["Small"];
				label2.SetBinding(Label.TextProperty, "MemberCount");

				var formattedString = new FormattedString();
				var span = new Span();
				// The translation runs once, when the card is built, and is stored as plain text.
				span.Text = (string)new TranslateExtension { Text = "Members" }.ProvideValue(null);
				formattedString.Spans.Add(span);
				var span2 = new Span();
				span2.Text = ": ";
				formattedString.Spans.Add(span2);
				var span3 = new Span();
				// With a MemberCount of 5, the spans read "Members: 5" after translation.
				span3.SetBinding(Span.TextProperty, "MemberCount");
				formattedString.Spans.Add(span3);
				label2.FormattedText = formattedString;
				flexLayout.Children.Add(label2);

				pancakeView.Content = flexLayout;
				return pancakeView;
			}
		}
	}
}
