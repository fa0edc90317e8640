/*
 * Holds a hashtable together with the date it was last fetched; both are set in the constructor,
 * and afterwards only the date can be reassigned.
 */
using System;

namespace Garrora.Data.X
{
    public class PermanentCache
    {
        public System.Collections.Hashtable Cache{ get; private set; }
        public DateTime LastGetDate { get; set; }

        public PermanentCache(DateTime lastGetDate, System.Collections.Hashtable cache) 
        {
            this.LastGetDate = lastGetDate;
            this.Cache = cache;
        }
    }
}
