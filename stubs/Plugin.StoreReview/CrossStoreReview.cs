// Stand-in for Plugin.StoreReview's CrossStoreReview: the phone has a store, so reviews are
// supported; there is no store to show a review to, so a request does nothing.
using Plugin.StoreReview.Abstractions;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static bool IsSupported => true;

        public static IStoreReview Current { get; } = new Store();

        sealed class Store : IStoreReview
        {
            public void RequestReview()
            {
            }
        }
    }
}

namespace Plugin.StoreReview.Abstractions
{
    public interface IStoreReview
    {
        void RequestReview();
    }
}
