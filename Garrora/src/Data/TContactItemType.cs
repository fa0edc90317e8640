/*
 * Resolves contact methods to IDs of settings in the CONTACTITEMTYPE section and reads values from
 * that section. Resolved IDs go into a static cache shared by every instance.
 */
using Garrora.Interfaces;
namespace Garrora.Data
{
    public class TContactItemType : TGlobalSetting, IChksum
    {
        private const string FILTER = "CONTACTITEMTYPE";
        static readonly private System.Collections.Concurrent.ConcurrentDictionary<eContactMethod,int> cache = new System.Collections.Concurrent.ConcurrentDictionary<eContactMethod, int>();

        public TContactItemType()
        {
            Section = FILTER;
        }

        public static int GetID(eContactMethod contactMethod, bool useCache)
        {
            int id = 0;
            // A cached ID is returned only when caching is requested. Otherwise the ID is fetched
            // again.
            if (cache.ContainsKey(contactMethod) & useCache)
                id = cache[contactMethod];
            else
            {
                id = GetID(FILTER, contactMethod.ToString());
                // AddOrUpdate overwrites any older entry, so a call with useCache false refreshes
                // the cache.
                cache.AddOrUpdate(contactMethod, id, (key, oldValue) => id);
            }
                
            return id;
        }

        public static string ReadValue(string value)
        {
            return Read(FILTER, value, "");
        }
    }
}
