// Stand-in for Xamarin.Forms.DebugRainbows.DebugRainbow: the attached IsDebug flag; when it is on, every view
// inside the element gets a random background colour so the layout can be seen.
using System;

namespace Xamarin.Forms.DebugRainbows
{
    /// <summary>
    /// The element itself is never painted, and turning IsDebug off only stops later painting:
    /// colours already given stay.
    /// </summary>
    public static class DebugRainbow
    {
        public static readonly BindableProperty IsDebugProperty = BindableProperty.CreateAttached("IsDebug", typeof(bool), typeof(DebugRainbow), false,
            propertyChanged: OnIsDebugChanged);

        static readonly Random Colors = new Random();

        public static bool GetIsDebug(BindableObject view) => (bool)view.GetValue(IsDebugProperty);

        public static void SetIsDebug(BindableObject view, bool value) => view.SetValue(IsDebugProperty, value);

        static void OnIsDebugChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Element element))
                return;

            element.DescendantAdded -= OnDescendantAdded;
            if (!(bool)newValue)
                return;

            element.DescendantAdded += OnDescendantAdded;
            foreach (var descendant in element.Descendants())
                Paint(descendant);
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e) => Paint(e.Element);

        static void Paint(Element element)
        {
            if (element is View view)
                view.BackgroundColor = Color.FromRgb(Colors.Next(256), Colors.Next(256), Colors.Next(256));
        }
    }
}
