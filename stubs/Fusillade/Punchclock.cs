// Stand-in for the Punchclock namespace: the app only imports it (using Punchclock;), so it holds
// no public type.
namespace Punchclock
{
    internal static class NamespaceMarker
    {
    }
}
