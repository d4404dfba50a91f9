// Stand-in for Sharpnado.HorizontalListView.Initializer and the namespaces of Sharpnado.Forms.HorizontalListView
// that the app imports; maps the XAML namespace http://sharpnado.com to the views.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://sharpnado.com", "Sharpnado.HorizontalListView.RenderedViews")]

namespace Sharpnado.HorizontalListView
{
    public static class Initializer
    {
        public static void Initialize(bool loggerEnable, bool debugLogEnable)
        {
        }
    }
}

namespace Sharpnado.HorizontalListView.Logger
{
    internal static class NamespaceAnchor
    {
    }
}
