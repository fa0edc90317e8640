using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Garrora.Data
{
        /// <summary>
        /// Holds one descriptor list per cache key. A primary table is keyed "[table=X]" and a
        /// prefixed secondary table is keyed "[table=X][propertynameprefix=P]", so the same table
        /// can be cached under several prefixes at once.
        /// </summary>
        public class ClassificationPropertyDescriptorCache
        {
            /// <summary>
            /// Returns Cache for a specific table
            /// </summary>
            private Dictionary<string, List<PropertyDescriptor>> _Cache { get; set; }

            public ClassificationPropertyDescriptorCache()
            {
                // Every read and write of this dictionary locks on the dictionary itself, and
                // AddCache assumes the caller already holds that lock.
                _Cache = new Dictionary<string, List<PropertyDescriptor>>();
            }

            #region Methods

            /// <summary>
            /// Returns a Specific Property Descriptor
            /// </summary>
            /// <param name="tableName">The table name which contains the Property</param>
            public PropertyDescriptor GetPropertyDescriptor(eClassificationTableName tableName, string propertyname)
            {
                lock (_Cache)
                {
                    // The key must match the format built by the collection methods, so this
                    // lookup shares the same unprefixed entry.
                    string key = "[table=" + tableName + "]";

                    if (!_Cache.ContainsKey(key))
                    {
                        AddCache(tableName, key);
                    }

                    // AddCache either adds the key or throws, so this check only fails if another
                    // thread cleared the cache in between.
                    if (_Cache.ContainsKey(key))
                    {
                        // Find returns null when no classification in use encodes to this name.
                        return _Cache[key].Find(o => o.Name == propertyname);
                    }
                }

                // This point is reached only if the key was missing after AddCache ran.
                return null;
            }

            /// <summary>
            /// Returns PropertyDescriptorCollection for a single table
            /// </summary>
            public PropertyDescriptorCollection GetPropertyDescriptorCollection(eClassificationTableName primaryTableName)
            {
                List<PropertyDescriptor> result = new List<PropertyDescriptor>();
                // For a table of none nothing is cached, and the method returns an empty
                // collection.
                if (primaryTableName != eClassificationTableName.none)
                {
                    var key = "[table=" + primaryTableName + "]";
                    lock (_Cache)
                    {
                        if (!_Cache.ContainsKey(key))
                        {
                            AddCache(primaryTableName, key);
                        }

                        // The read stays inside the lock, so a ClearCache call on another thread
                        // cannot remove the entry before it is copied.
                        result.AddRange(_Cache[key]);
                    }
                }

                return new PropertyDescriptorCollection(result.ToArray());
            }

           

            /// <summary>
            /// Returns a PropertyDescriptorCollection which will include propertydescriptors of the main table which are appedned with a suffix from secondary tables.
            /// The suffix is needed to ensure no clashes between tables
            /// </summary>

            /// <param name="baseProps">additional properties which are not in databse containing properties.</param>
            /// <param name="primaryTableName">table which we want to get properties</param>
            /// <param name="secondaryTables">tables which the property names are appended with a suffix</param>
            public PropertyDescriptorCollection GetPropertyDescriptorCollection(eClassificationTableName primaryTableName, List<TablePrefixPair> secondaryTables, PropertyDescriptorCollection baseProps)
            {
                List<PropertyDescriptor> result = new List<PropertyDescriptor>();
                // The base properties come first, so on a duplicate name the collection resolves
                // to them ahead of any classification descriptor.
                if (baseProps != null)
                {
                    // Each entry is added through an "as" cast, so anything that is not a
                    // PropertyDescriptor is added as null.
                    foreach (var cdp in baseProps)
                    {
                        result.Add(cdp as PropertyDescriptor);
                    }
                }
             
                if (primaryTableName != eClassificationTableName.none)
                {
                    var key = "[table=" + primaryTableName + "]";
                    lock (_Cache)
                    {
                        if (!_Cache.ContainsKey(key))
                        {
                            AddCache(primaryTableName, key);
                        }
                        result.AddRange(_Cache[key]);
                    }
                }

                if (secondaryTables != null)
                {
                    foreach (var pair in secondaryTables)
                    {
                        // Each distinct prefix gets its own entry because the descriptor names
                        // carry the prefix. For example, prefix "Site_" on a field encoded as
                        // "C12" gives the name "Site_C12".
                        string key = "[table=" + pair.Table + "][propertynameprefix=" + pair.Prefix + "]";
                        lock (_Cache)
                        {
                            if (!_Cache.ContainsKey(key))
                            {
                                AddCache(pair.Table, key,pair.Prefix);

                            }

                            // This read also stays inside the lock, clear of ClearCache.
                            result.AddRange(_Cache[key]);
                        }
                    }
                }


                return new PropertyDescriptorCollection(result.ToArray());
            }

            /// <summary>
            /// Clear Caches for all tables
            /// </summary>
            public void ClearCache()
            {
                lock (_Cache)
                {
                    _Cache.Clear();
                }
            }

            /// <summary>
            /// Clear a specific table
            /// </summary>
            public void ClearCache(eClassificationTableName table)
            {
                lock (_Cache)
                {
                    List<string> keys = new List<string>();

                    foreach (var kvp in _Cache)
                    {
                        // A prefix match removes the plain entry and every prefixed entry for the
                        // table. Because the bracket closes the table name, a table named "Job"
                        // does not also match "JobX".
                        if (kvp.Key.StartsWith("[table=" + table + "]"))
                        {
                            keys.Add(kvp.Key);
                        }
                    }

                    foreach (string key in keys)
                    {
                        _Cache.Remove(key);
                    }
                }
            }


            /// <summary>
            /// Create the Cache for the selected table
            /// </summary>
            private void AddCache(eClassificationTableName tableName, string key, string prefix = "")
            {
                // The caller must hold the lock on _Cache. Dictionary.Add throws if the key
                // already exists, so callers check ContainsKey first.
                List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
                var attributes = new Attribute[0];

                foreach (var tclass in TClassification.GetAllInUse(tableName))
                {
                    // The classification ID is encoded into a valid property name, and the prefix
                    // is added in front of it for secondary tables.
                    string safePropertyName = ClassificationUtils.EncodeClassification(tclass.ID);
                    properties.Add(new TClassificationContainer.MyPropertyDescriptor(tclass.ID, prefix + safePropertyName, attributes));
                }

                _Cache.Add(key, properties);
            }
            #endregion

            /// <summary>
            /// Pairs a secondary table with the prefix that keeps its descriptor names apart from
            /// those of the primary table.
            /// </summary>
            public class TablePrefixPair
            {
                public eClassificationTableName Table { get; private set; }
                public string Prefix { get; private set; }
                public TablePrefixPair(eClassificationTableName table, string prefix)
                {
                    Table = table;
                    Prefix = prefix;
                }
            }
    }

}
