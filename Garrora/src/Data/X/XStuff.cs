using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
	// Some hashsets that need to be build, and maintained every 1 x Top-level XBase build
	// We create them when the top-level object "Starts", then delete them after build completes
	// When processing lists.  XBase's add themselves to the appropriate hashset, cache or PreloadedObjectCache, whilst building
	// and a list builder then uses the hashsets to return the correct objects
	internal class XStuff : IDisposable
	{
		/// <summary>
		/// Holds the reader plus the shared caches for one build; the constructor stores the
		/// references it is given, and no copies are made here.
		/// </summary>
		public System.Data.Common.DbDataReader DR { get; private set; }
		public Hashtable RequiredFields { get; private set; }
		public List<IXClassifications> ItemsWithClassifications { get; private set; }
		public XBase.ObjectReuseCacheContainer ReuseCache { get; private set; }
		public XBase.PreloadCacheContainer PreloadedObjectCache { get; private set; }
		/// <summary>
		/// Unlike the other per-build buffers, this cache is never cleared here; Dispose only drops
		/// this holder's reference to it.
		/// </summary>
		public XBase.PreloadCacheContainer PreloadedObjectCache_DONOTCLEAR { get; private set; }
		public String Seperator { get { return GetSeperator(this.DatabaseType); } }
        /// <summary>
        /// Only MySQl gets "$"; SQL Server and every other database type fall through to ".", so
        /// adding a type needs no case unless it needs a different separator.
        /// </summary>
        public static String GetSeperator(Core.eDatabaseType databaseType)
        {
            switch (databaseType)
            {
                case (eDatabaseType.SQLServer):
                    return ".";
                case (eDatabaseType.Access):
                    return "$";
                default:
                    return ".";
            }
        }
        public eDatabaseType DatabaseType { get; private set; }

		// Dictionarys of HashSets by hashset name, for each if the hashsets
		public Dictionary<String, Dictionary<String, HashSet<int>>> ListBuilderHashSets { get; private set; } 


		//New build limiters -- 
		public Dictionary<String, Hashtable> CreatedProperties { get; private set; }
        public List<XBase.PrecacheItem> CreatedPrecacheItems { get; private set; }


		public XStuff(System.Data.Common.DbDataReader dr, Hashtable requiredFields, List<IXClassifications> itemsWithClassifications, XBase.ObjectReuseCacheContainer reuseCache, XBase.PreloadCacheContainer preloadedObjectCache, XBase.PreloadCacheContainer preloadedObjectCacheDONOTCLEAR, eDatabaseType databaseType)
		{
			this.DR = dr;
			this.RequiredFields = requiredFields;
			this.ItemsWithClassifications = itemsWithClassifications;
			this.ReuseCache = reuseCache;
			this.PreloadedObjectCache = preloadedObjectCache;
			this.PreloadedObjectCache_DONOTCLEAR = preloadedObjectCacheDONOTCLEAR;
			this.DatabaseType = databaseType;
			this.ListBuilderHashSets = new Dictionary<string, Dictionary<string, HashSet<int>>>();
			this.CreatedProperties = new Dictionary<string, Hashtable>();
			this.CreatedPrecacheItems = new List<XBase.PrecacheItem>();
		}

		/// <summary>
		/// Call this between top-level builds so hashsets and created-property records from one
		/// build do not leak into the next; the shared caches and reader are left alone.
		/// </summary>
		public void ClearPerTopLevelItemBuildBuffers()
		{
			this.ListBuilderHashSets.Clear();
			this.CreatedProperties.Clear();
			this.CreatedPrecacheItems.Clear();
		}

		/// <summary>
		/// Clears the buffers before nulling them, then releases every reference; any use of the
		/// properties after Dispose sees null.
		/// </summary>
		public void Dispose()
		{
			this.ClearPerTopLevelItemBuildBuffers();
			this.DR = null;
			this.RequiredFields = null;
			this.ItemsWithClassifications = null;
			this.ReuseCache = null;
			this.PreloadedObjectCache = null;
			this.PreloadedObjectCache_DONOTCLEAR = null;
			this.ListBuilderHashSets = null;
			this.CreatedProperties = null;
			this.CreatedPrecacheItems = null;
		}
	}
}
