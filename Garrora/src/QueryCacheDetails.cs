/*
 * Counters for cache hits, misses, cached queries and refreshed queries, all starting at zero.
 */
namespace Garrora
{
    public class QueryCacheDetails
    {
        public int cacheHit = 0;
        public int cacheMissed = 0;
        public int queriesCached = 0;
        public int queriesRefreshed = 0;
    }
}
