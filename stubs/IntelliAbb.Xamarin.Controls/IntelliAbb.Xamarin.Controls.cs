// Stand-in for the IntelliAbb.Xamarin.Controls namespace: the app only imports it
// (using IntelliAbb.Xamarin.Controls;), so it holds no public type.
namespace IntelliAbb.Xamarin.Controls
{
    internal static class NamespaceMarker
    {
    }
}
