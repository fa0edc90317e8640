/*
 * Splits a sequence lazily into consecutive chunks of at most chunkSize items.
 */
namespace Garrora.Utilities
{
    using System.Collections.Generic;
    using System.Linq;

    public static class DataHelper
    {
        public static IEnumerable<IEnumerable<T>> Chunker<T>(
            this IEnumerable<T> source, int chunkSize)
        {
            var i = 0;
            while (i < source.Count())
            {
                // Seven items in chunks of three give chunks of 3, 3 and 1.
                yield return source.Skip(i).Take(chunkSize);
                i += chunkSize;
            }
        }
    }
}
