using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
namespace TelraNia.Views
{
	public partial class ClosedAlertDetailsView : global::Xamarin.Forms.ContentPage
	{
		internal DataTemplate CreateGroupHeaderTemplate ()
		{
			return new DataTemplate (() => {
				var label = new Label {
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					Style = (Style)FindStaticResource ("Body")
				};
				label.SetBinding (Label.TextProperty, new Binding ("Key", converter: (IValueConverter)FindStaticResource ("SortedDateStringToCultureDateConverter")));

				var stack = new StackLayout {
					Margin = new Thickness (0, 0, 0, 0),
					Padding = new Thickness (20, 0, 0, 0),
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				// A dynamic resource, so the header background follows later changes to
				// "PageBackground".
				stack.SetDynamicResource (VisualElement.BackgroundColorProperty, "PageBackground");
				stack.Children.Add (label);

				return new ViewCell { View = stack };
			});
		}

		internal DataTemplate CreateTimelineItemTemplate ()
		{
			return new DataTemplate (() => {
				var item = new global::TelraNia.Views.Templates.ClosedTimelineItemView ();
				// Binds each row to its own message.
				item.SetBinding (BindableObject.BindingContextProperty, new Binding ("."));
				return item;
			});
		}

		/// <summary>
		/// Page resources are looked up before application resources, so a page-level key hides an
		/// app-wide one with the same name; null comes back when neither has it.
		/// </summary>
		object FindStaticResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
				return value;
			return null;
		}
	}
}
