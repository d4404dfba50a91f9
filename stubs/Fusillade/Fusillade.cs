// Stand-in for Fusillade's Priority and RateLimitedHttpMessageHandler: the handler passes each
// request on to its inner handler; the priority it was made with is kept.
using System.Net.Http;

namespace Fusillade
{
    public enum Priority
    {
        Speculative,
        UserInitiated,
        Background
    }

    public class RateLimitedHttpMessageHandler : DelegatingHandler
    {
        public RateLimitedHttpMessageHandler(HttpMessageHandler innerHandler, Priority basePriority)
            : base(innerHandler)
        {
            BasePriority = basePriority;
        }

        public Priority BasePriority { get; }
    }
}
