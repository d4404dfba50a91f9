/*
 * Rebuilds Content from scratch whenever ItemSource or ItemTemplate changes, so a new item or
 * template replaces the whole view instead of rebinding it.
 */
using Xamarin.Forms;

namespace TelraNia.Controls
{
    /// <summary>
    /// Shows ItemSource through ItemTemplate; a DataTemplateSelector picks the template for the
    /// item.
    /// </summary>
    public class TemplatedContentView : ContentView
    {
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(nameof(ItemSource), typeof(object), typeof(TemplatedContentView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TemplatedContentView)bindable).Build());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TemplatedContentView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TemplatedContentView)bindable).Build());

        public object ItemSource
        {
            get => GetValue(ItemSourceProperty);
            set => SetValue(ItemSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        void Build()
        {
            // Until both are set, in whichever order XAML or the bindings set them, the view stays
            // empty.
            if (ItemSource == null || ItemTemplate == null)
            {
                Content = null;
                return;
            }

            // The selector is asked with this view as the container. A selector that returns null
            // leaves the view empty.
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(ItemSource, this) : ItemTemplate;
            var content = template?.CreateContent();
            // A template written for a list gives a ViewCell, and its View is taken. Content that
            // is neither a ViewCell nor a View leaves the view empty.
            var view = content is ViewCell cell ? cell.View : content as View;
            if (view != null)
                view.BindingContext = ItemSource;
            Content = view;
        }
    }
}
