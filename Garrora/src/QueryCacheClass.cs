/*
 * Holds a cached query result table with its hit count and update time.
 */
namespace Garrora
{
    using System;
    using System.Data;

    public class QueryCacheClass
    {
        public int TimesHit = 0;
        public DataTable Data;
        public DateTime LastUpdated;
    }
}
