// Stand-in for Plugin.StoreReview's CrossStoreReview: the phone has a store, so reviews are
// supported; a review request is counted (RequestCount) where a test or the host can read it.
using System.Threading;
using Plugin.StoreReview.Abstractions;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        static int _requestCount;

        public static bool IsSupported => true;

        public static IStoreReview Current { get; } = new Store();

        /// <summary>How many times the app has asked for a review.</summary>
        public static int RequestCount => Volatile.Read(ref _requestCount);

        sealed class Store : IStoreReview
        {
            public void RequestReview() => Interlocked.Increment(ref _requestCount);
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
