// Stand-in for the namespaces of Xamarin.CommunityToolkit that the app imports without using a member of them,
// for XCT.Init (Xamarin.CommunityToolkit.Helpers) that the Android part calls, and the XAML namespace
// http://xamarin.com/schemas/2020/toolkit.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.ObjectModel")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Core")]

namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Xamarin.CommunityToolkit.State
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>Called so the toolkit's assembly is loaded; there is nothing to set up here.</summary>
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
