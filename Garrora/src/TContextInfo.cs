/*
 * Keeps cached copies of user privileges, group privileges, a user's effective privileges and
 * staff contacts with their addresses in the current context's object caches. Each check compares
 * the source table's last-modified date with the date stored on the cache entry. When the entry is
 * missing or older, the check rebuilds it under a lock on the cache collection and returns true.
 * The effective-privilege entry lives in the user-specific cache and depends on the two privilege
 * entries, whose checks it runs first. With caching turned off, every check returns false and no
 * cache is touched.
 */
namespace Garrora {
  using Garrora.Data;
  using Garrora.Data.X;
  using System;
  using System.Collections;
  using System.DirectoryServices;
  
  public class TContextInfo {
    public class Caching {
      /// <summary>
      /// Static switch read by every check; when it is false, nothing is rebuilt and each check
      /// returns false.
      /// </summary>
      public static bool EnableCaching = true;

      /// <summary>
      /// Rebuilds only when the key is missing or the table date is strictly later than the stored
      /// date, so an equal date keeps the entry. Because the test and the rebuild happen under one
      /// lock, a second caller waiting on it finds the entry already stamped with that date and
      /// skips the rebuild.
      /// </summary>
      static public bool CheckTUserPrivCache() {
        bool needsRefresh = false;
        string cacheKey = "TUserPriv";
        if (EnableCaching) {
          DateTime lastUpdatedDate = TBase.getLastModifiedDate(TUserPriv.DatabaseTableName);
          lock(TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific) {
            if (!TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.ContainsKey(cacheKey) ||
              lastUpdatedDate > TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[cacheKey].LastGetDate) {
              needsRefresh = true;
              // Removed before the Add below, so that Add never meets an existing key.
              TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Remove(cacheKey);
              Hashtable cacheTable = new Hashtable();
              foreach (TUserPriv e in TUserPriv.GetList()) {
                // Keeps the first object for each ID if the list repeats one.
                if (!cacheTable.ContainsKey(e.ID)) {
                  cacheTable.Add(e.ID, e);
                }
              }
              TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Add(cacheKey, new PermanentCache(lastUpdatedDate, cacheTable));
            }
          }
        }
        return needsRefresh;
      }

      /// <summary>
      /// Same refresh rule as the user-privilege check, applied to the group-privilege table under
      /// its own key.
      /// </summary>
      static public bool CheckTGroupPrivCache() {
        bool needsRefresh = false;
        string cacheKey = "TGroupPriv";
        if (EnableCaching) {
          DateTime lastUpdatedDate = TBase.getLastModifiedDate(TGroupPriv.DatabaseTableName);
          lock(TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific) {
            if (!TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.ContainsKey(cacheKey) ||
              lastUpdatedDate > TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[cacheKey].LastGetDate) {
              needsRefresh = true;
              TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Remove(cacheKey);
              Hashtable cacheTable = new Hashtable();
              foreach (TGroupPriv e in TGroupPriv.GetList()) {
                if (!cacheTable.ContainsKey(e.ID)) {
                  cacheTable.Add(e.ID, e);
                }
              }
              TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Add(cacheKey, new PermanentCache(lastUpdatedDate, cacheTable));
            }
          }
        }
        return needsRefresh;
      }

      /// <summary>
      /// Both source checks run first, even with caching off, so their flags and stored dates are
      /// current before the user entry is judged.
      /// </summary>
      static public bool CheckEffectivePrivsCache() {
        string cacheKey = "TPrivilege_EffectivePrivsThisUser";
        //check TGroupPriv / TUserPriv
        bool updatedTUserPriv = CheckTUserPrivCache();
        bool updatedTGroupPriv = CheckTGroupPrivCache();
        bool needsRefresh = false;
        // Starts at the minimum date, so with neither source entry present this comparison can
        // never trigger a refresh.
        DateTime privsDate = DateTime.MinValue;

        //check to see if any privs have been updated
        if (EnableCaching) {
          lock(TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific) {
            if (TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.ContainsKey("TUserPriv")) {
              privsDate = TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific["TUserPriv"].LastGetDate;
            }
            // Keeps the later of the two stored dates: source entries stamped at times 5 and 7
            // give 7, and a user entry stamped at 6 is then rebuilt.
            if (TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.ContainsKey("TGroupPriv") &&
              TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific["TGroupPriv"].LastGetDate > privsDate) {
              privsDate = TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific["TGroupPriv"].LastGetDate;
            }
          }
          lock(TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific) {
            // No refresh happens when UserInfo.User is null, which also keeps EffectivePrivs from
            // being read on a null user. Otherwise a rebuilt source, a missing entry or an older
            // stamp triggers a refresh.
            needsRefresh = TContext.Current.UserInfo.User != null && ((updatedTUserPriv || updatedTGroupPriv) || !TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific.ContainsKey(cacheKey) ||
              privsDate > TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific[cacheKey].LastGetDate);
            if (needsRefresh) {
              TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific.Remove(cacheKey);
              Hashtable cacheTable = new Hashtable();
              foreach (TPrivilege p in TContext.Current.UserInfo.User.EffectivePrivs) {
                // Keyed by the enum's name, keeping the first privilege for each name.
                if (cacheTable.ContainsKey(p.Enum.ToString()) == false) {
                  cacheTable.Add(p.Enum.ToString(), p);
                }
              }
              // Stamped with the newer of the two source cache dates, so a later rebuild of either
              // source cache marks this entry stale.
              TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific.Add(cacheKey, new PermanentCache(privsDate, cacheTable));
            }
          }
        }
        return needsRefresh;
      }

      public static bool CheckTContactSTAFFCache() {
        bool needsRefresh = false;
        string cacheKey = "TContact_STAFF";
        string addressCacheKey = "TContact_STAFF_Addresses";
        // Read before the caching switch is checked, so the date is fetched even when caching is
        // off.
        DateTime lastUpdatedDate = XBase.GetLastModifiedDate(TConst.ObjectMetadata[typeof(Garrora.Data.TContact)].DatabaseTable);
        if (EnableCaching) {
          lock(TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific) {
            if(!TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.ContainsKey(cacheKey) || 
              lastUpdatedDate > TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[cacheKey].LastGetDate) {
              needsRefresh = true;
              TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Remove(cacheKey);
              // Both keys are dropped and re-added together with the contact table's date, so the
              // address entry is refreshed only along with the contact entry.
              TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Remove(addressCacheKey);
              Hashtable cacheTable = new Hashtable();
              Hashtable cacheAddressTable = new Hashtable();
              TOwnerCompany xoc = new TOwnerCompany();
              foreach (TContact e in xoc.Contacts) {
                if (!cacheTable.ContainsKey(e.ID)) {
                  cacheTable.Add(e.ID, e);
                }
                // Addresses are keyed by Grouping rather than by ID, and only those with an ID
                // above zero are kept; when contacts share a grouping, the first contact's address
                // stays.
                if (e.Address != null && e.Address.ID > 0 && !cacheAddressTable.ContainsKey(e.Address.Grouping)) {
                  cacheAddressTable.Add(e.Address.Grouping, e.Address);
                }
              }
              TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Add(cacheKey, new PermanentCache(lastUpdatedDate, cacheTable));
              TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Add(addressCacheKey, new PermanentCache(lastUpdatedDate, cacheAddressTable));
            }
          }
        }
        return needsRefresh;
      }
    }

  }
}
