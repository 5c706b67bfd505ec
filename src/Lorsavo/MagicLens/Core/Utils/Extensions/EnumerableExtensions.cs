using System.Collections.Generic;

namespace Lorsavo.MagicLens.Core.Utils.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The first item, or the default of T when there is none.
        /// </summary>
        public static T FirstItem<T>(this IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                return item;
            }
            return default(T);
        }
    }
}
