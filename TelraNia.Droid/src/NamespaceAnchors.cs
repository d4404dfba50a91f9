namespace TelraNia.Extensions
{
    /// <summary>
    /// FlicServiceDroid imports TelraNia.Extensions but uses nothing of it; this keeps the
    /// namespace known to the compiler.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
