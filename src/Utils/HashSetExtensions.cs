/*
 * Lets a HashSet take a whole sequence through UnionWith, so items already present are skipped and
 * a null sequence throws ArgumentNullException.
 */
using System.Collections.Generic;

namespace PELDEBEX.Utils.Common
{
    public static class HashSetExtensions
    {
        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            set.UnionWith(items);
        }
    }
}
