// Stand-in for Skywave.Linq (the maker's library): joins a sequence into one string.
using System.Collections.Generic;
using System.Linq;

namespace Skywave.Linq
{
    public static class LinqExtensions
    {
        /// <summary>The items' text joined by <paramref name="separator"/>. Every caller passes false
        /// (or nothing) as the bool; its meaning in the library is unknown, so it is not used.</summary>
        public static string ToSeperated<T>(this IEnumerable<T> source, string separator, bool flag = false)
        {
            return string.Join(separator, source.Select(a => a == null ? string.Empty : a.ToString()));
        }
    }
}
