/*
 * Caches XBase search results in its own static dictionary keyed by a guid that the caller
 * supplies. It follows the same steps as XABaseResultCache: expire, look up, merge and build.
 * Unlike that class, the lookup and the build-and-insert share one lock on Cache. A miss therefore
 * runs the search while other callers wait, and concurrent callers for one guid build it only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data.X.ResultCaching
{
    public class XBaseResultCache : ResultCacheBase
    {
        #region - Private Members -

        static Dictionary<string, XCachedResultBase> Cache = new Dictionary<string, XCachedResultBase>();

        #endregion

        #region PUBLIC STATIC INTERFACE
        
        /// <summary>
        /// Only the guid identifies a result. requiredProperties, searchGroup and altSQL reach
        /// T.GetList only on a miss, with null as the fourth argument, so later calls with the same
        /// guid reuse the first list whatever criteria they pass.
        /// </summary>
        public static List<T> GetList<T>(string guid, List<string> requiredProperties, Garrora.Search.TSearchCriteriaGroup searchGroup, string altSQL = "") where T : XBase, new()
        {
            // NOTE: No need to lock the Cache during this method because DoMaintenance()
            // locks the Cache itself while it aggregates and removes those entries.
            if (MaintenanceNeeded)
            {
                DoMaintenance();
            }
            else
            {
                lock (Cache)
                {
                    if (Cache.ContainsKey(guid))
                    {
                        // Entries past their Expiry in local time are dropped here, so the lookup
                        // below rebuilds them.
                        if (Cache[guid].Expiry < DateTime.Now)
                        {
                            Cache.Remove(guid);
                        }
                    }
                }
            }

            XCachedResult<T> resultEntry = null;

            lock (Cache)
            {
                if (Cache.ContainsKey(guid))
                {
                    resultEntry = Cache[guid] as XCachedResult<T>;
                    // The cast yields null when the stored entry was built for another T. The code
                    // below then runs a fresh search, and because the guid key is already taken,
                    // Add throws and the new list is returned without being cached.
                    if (resultEntry != null)
                    {
                        // Update expirytime for this cache result
                        resultEntry.Touch();

                        // Cache.Connection INNER
                        lock (TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific)
                        {
                            // Existing keys in the current connection's cache are kept, and only
                            // entries it lacks are copied in. The locks are taken in this order:
                            // Cache, then connection-specific, then user-specific.
                            foreach (KeyValuePair<string, PermanentCache> kvp in resultEntry.XObjectCache_ConnectionSpecific)
                            {
                                if (!TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.ContainsKey(kvp.Key))
                                {
                                    TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Add(kvp.Key, kvp.Value);
                                }
                            }
                        }

                        // Cache.User INNER
                        lock (TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific)
                        {
                            foreach (KeyValuePair<string, PermanentCache> kvp in resultEntry.XObjectCache_UserSpecific)
                            {
                                if (!TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific.ContainsKey(kvp.Key))
                                {
                                    TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific.Add(kvp.Key, kvp.Value);
                                }
                            }
                        }
                    }
                }

                if (resultEntry == null)
                {
                    T source = new T();
                    resultEntry = new XCachedResult<T>(source.GetList<T>(requiredProperties, searchGroup, altSQL, null), guid, TContext.Current);
                    HitGetters(requiredProperties, resultEntry.Results);

                    // Update expirytime for this cache result
                    resultEntry.Touch();

                    try
                    {
                        Cache.Add(guid, resultEntry);
                    }
                    catch (System.ArgumentException) // Thrown when already exists - no harm in ignoring because somebody might be updating right now and HitGetters() is called anyway
                    { }
                }
            }

            if (resultEntry != null) return resultEntry.Results;
            return new List<T>();
        }

        private static void DoMaintenance()
        {
            // Expired keys are collected and removed under one lock.
            lock (Cache)
            {
                // ToList takes a snapshot of the values, so removing entries does not disturb the
                // enumeration. Each entry's Guid equals its key because GetList passes the same
                // string to both.
                List<string> expiredGuids = Cache.Values.ToList().FindAll(delegate (XCachedResultBase o) { return o.Expiry < DateTime.Now; }).ConvertAll(delegate (XCachedResultBase o) { return o.Guid; });
                foreach (string expiredGuid in expiredGuids)
                {
                    Cache.Remove(expiredGuid);
                }
            }
        }

        #endregion
    }
}
