using TelraNia.Views.Templates;
using Xamarin.Forms;

namespace TelraNia.Views
{
    public partial class AlertDetailsView : ContentPage
    {
        private DataTemplate CreateTimelineGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var headerLayout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(20, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // A dynamic resource, unlike the static lookups below, follows later changes to
                // "PageBackground".
                headerLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackground");

                var headerLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Style = FindStaticResource("Body") as Style
                };
                headerLabel.SetBinding(Label.TextProperty, new Binding("Key",
                    converter: FindStaticResource("SortedDateStringToCultureDateConverter") as IValueConverter));
                headerLabel.VerticalOptions = LayoutOptions.Center;

                headerLayout.Children.Add(headerLabel);

                return new ViewCell { View = headerLayout };
            });
        }

        private DataTemplate CreateTimelineItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemView = new TimelineItemView();
                // Binds the whole timeline entry as the view's context.
                itemView.SetBinding(BindingContextProperty, new Binding("."));
                return itemView;
            });
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's, so a page entry overrides
        /// an app-wide one. Returns null when neither has the key; callers cast with "as", so a
        /// missing style or converter leaves the label unstyled or unconverted rather than
        /// throwing.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }

            var application = Application.Current;
            if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
