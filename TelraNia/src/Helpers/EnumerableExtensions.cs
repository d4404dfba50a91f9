using System.Collections.Generic;
using System.Linq;

namespace TelraNia.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// False for a null sequence as well as an empty one.
        /// </summary>
        public static bool HasAny<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }
    }
}
