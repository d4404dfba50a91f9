/*
 * Hands both bindable properties over to BindableLayout's attached properties on this same layout,
 * which then builds the children. The layout keeps no child list of its own, so setting
 * ItemsSource or ItemTemplate is all a page has to do.
 */
using System.Collections;
using Xamarin.Forms;

namespace TelraNia.Controls
{
    /// <summary>
    /// FlexLayout that makes one child per item of ItemsSource from ItemTemplate (a DataTemplate or
    /// a DataTemplateSelector), and follows the changes of an observable source, as BindableLayout does.
    /// </summary>
    public class ExtendedFlexLayout : FlexLayout
    {
        /// <summary>
        /// Each new value, null included, is passed on as it stands.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ExtendedFlexLayout), null,
                propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource(bindable, (IEnumerable)newValue));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ExtendedFlexLayout), null,
                propertyChanged: OnItemTemplateChanged);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// A selector and a plain template are kept apart. With a selector the attached
        /// ItemTemplate is cleared and the selector is set; with a plain template the selector is
        /// set to null, so one set earlier stops taking effect.
        /// </summary>
        static void OnItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var selector = newValue as DataTemplateSelector;
            BindableLayout.SetItemTemplate(bindable, selector == null ? (DataTemplate)newValue : null);
            BindableLayout.SetItemTemplateSelector(bindable, selector);
        }
    }
}
