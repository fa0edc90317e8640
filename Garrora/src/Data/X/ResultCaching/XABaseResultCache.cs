/*
 * Caches XABase search results in a process-wide static dictionary keyed by a guid that the caller
 * supplies. GetList first drops expired entries: all of them through DoMaintenance when the base
 * class's MaintenanceNeeded says so, otherwise only the requested key. On a hit it refreshes the
 * entry's expiry with Touch and merges the entry's object caches into the current connection's
 * caches. On a miss it runs a new engine T, passes the results to HitGetters and stores the entry.
 * Every access to Cache happens under a lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data.X.ResultCaching
{
    public class XABaseResultCache : ResultCacheBase
    {
        #region - Private Members -

        static Dictionary<string, XCachedResultBase> Cache = new Dictionary<string, XCachedResultBase>();

        #endregion

        #region PUBLIC STATIC INTERFACE

        /// <summary>
        /// T is the search engine and U the result type. Only the guid identifies a result:
        /// objectTypes, requiredProperties and searchGroup are used only on a miss. A later call
        /// with the same guid but different criteria therefore gets the first call's list until
        /// that entry expires.
        /// </summary>
        public static List<U> GetList<T, U>(string guid, List<Garrora.Data.X.Amalgamation.Search.XASearchEngineBase.eObjectTypes> objectTypes, List<string> requiredProperties, Garrora.Search.TSearchCriteriaGroup searchGroup) where T : Garrora.Data.X.Amalgamation.Search.XASearchEngine<U>, new() where U : Garrora.Data.X.Amalgamation.XABase, new()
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
                        // Expiry is compared with local time. An entry whose Expiry is 10:00 is
                        // dropped by a call at 10:00:01, and the code below then rebuilds it.
                        if (Cache[guid].Expiry < DateTime.Now)
                        {
                            Cache.Remove(guid);
                        }
                    }
                }
            }

            XACachedResult<U> resultEntry = null;

            lock (Cache)
            {
                if (Cache.ContainsKey(guid))
                {
                    resultEntry = Cache[guid] as XACachedResult<U>;

                    // Update expirytime for this cache result
                    resultEntry.Touch();

                    // Cache.Connection INNER
                    lock (TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific)
                    {
                        // Keys the current connection's cache already holds are skipped, so its
                        // own entries win over those captured in the cached result. These locks
                        // nest inside the Cache lock, and that order should be kept wherever both
                        // are taken.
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

            // Lookup and insertion take separate locks, so two threads that miss the same guid can
            // both run the search. The later Add throws, the exception is swallowed, and that
            // caller returns its own list rather than the stored one.
            if (resultEntry == null)
            {
                T source = new T();
                source.SetObjectTypes(objectTypes);
                source.Init(requiredProperties, searchGroup);
                resultEntry = new XACachedResult<U>(source.GetList<U>(), guid, TContext.Current);
                HitGetters(requiredProperties, resultEntry.Results);

                // Update expirytime for this cache result
                resultEntry.Touch();

                lock (Cache)
                {
                    try
                    {
                        Cache.Add(guid, resultEntry);
                    }
                    catch (System.ArgumentException) // Thrown when already exists - no harm in ignoring because somebody might be updating right now and HitGetters() is called anyway
                    { }
                }
            }

            if (resultEntry != null) return resultEntry.Results;
            return new List<U>();
        }

        private static void DoMaintenance()
        {
            // Expired keys are collected and removed under one lock.
            lock (Cache)
            {
                // Values are copied with ToList before filtering. Entries are removed by their
                // Guid, which GetList sets to the same string it uses as the key.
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
