// Stand-in for FFImageLoading.Work.ITransformation (FFImageLoading) and for the root namespace FFImageLoading,
// which the app only imports.
namespace FFImageLoading.Work
{
    /// <summary>A change applied to a loaded image; its key becomes part of the image's cache key.</summary>
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading
{
    // The app imports this namespace without using a member of it.
    internal static class NamespaceAnchor
    {
    }
}
