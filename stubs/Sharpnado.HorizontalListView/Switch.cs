// Stand-in for the Switch that the app's XAML takes from the http://sharpnado.com namespace: a switch whose
// SwitchColor is the colour it shows when on.
using Xamarin.Forms;

namespace Sharpnado.HorizontalListView.RenderedViews
{
    public class Switch : Xamarin.Forms.Switch
    {
        public static readonly BindableProperty SwitchColorProperty = BindableProperty.Create(nameof(SwitchColor), typeof(Color), typeof(Switch), Color.Default,
            propertyChanged: (b, o, n) => ((Switch)b).OnColor = (Color)n);

        public Color SwitchColor
        {
            get => (Color)GetValue(SwitchColorProperty);
            set => SetValue(SwitchColorProperty, value);
        }
    }
}
