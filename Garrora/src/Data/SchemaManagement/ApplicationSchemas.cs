/*
 * Finds schema definitions by reflection over the assembly that holds this class and groups them
 * by application type. GetCoreTypes loads that assembly's types, can keep only one namespace, and
 * caches each result under its filter string. GetAppSchema calls it twice, once for table
 * definitions and once for X views. On its first call it builds the per-application map and keeps
 * it for the process. On every call it returns the schemas of one application that also list the
 * requested database type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using Core.Exceptions;
using Garrora.Data.X.Interfaces;
using Garrora.Data.SchemaManagement.Schemas;
using Core;

namespace Garrora.Data.SchemaManagement
{
    public static class ApplicationSchemas
    {
        /// <summary>
        /// Guards the one-time build of schemasPerApp in GetAppSchema.
        /// </summary>
        private static Object lockobject = new object();
        /// <summary>
        /// Null until the first GetAppSchema call; each schema appears under every application type
        /// it lists.
        /// </summary>
        private static Dictionary<eDatabaseTypeRequired, List<SchemaBase>> schemasPerApp = null;
        /// <summary>
        /// Keyed by the exact filter string; the cached list is handed out as is, so every caller
        /// with the same filter shares one list instance.
        /// </summary>
        private static Dictionary<string, List<Type>> NAMESPACE_TYPE_CACHE = new Dictionary<string, List<Type>>();

        public static List<Type> GetCoreTypes()
        {
            return GetCoreTypes("");
        }

        /// <summary>
        /// Results are cached per filter string for the process lifetime; an empty or whitespace
        /// filter caches all types of this assembly.
        /// </summary>
        public static List<Type> GetCoreTypes(string namespaceFilter)
        {
            lock (NAMESPACE_TYPE_CACHE)
            {
                // A null filter can't be used, because Dictionary lookups reject null keys.
                if (NAMESPACE_TYPE_CACHE.ContainsKey(namespaceFilter)) return NAMESPACE_TYPE_CACHE[namespaceFilter];

                // The schema definitions and X views are types of the assembly that holds this
                // class.
                var coreDLL = typeof(ApplicationSchemas).Assembly;
                var listofAssemblies = new List<Type>();
                try
                {
                    listofAssemblies.AddRange(coreDLL.GetTypes());
                }
                catch (ReflectionTypeLoadException exception)
                {
                    // When some types fail to load, the exception still carries the loadable ones;
                    // the entries that failed are null, which the filter loop skips.
                    listofAssemblies.AddRange(exception.Types);
                }

                if (!string.IsNullOrWhiteSpace(namespaceFilter))
                {
                    var result = new List<Type>();
                    foreach (var type in listofAssemblies)
                    {
                        try
                        {
                            // Exact match only: types in child namespaces such as Filter.Sub are
                            // left out.
                            if (type != null && type.Namespace == namespaceFilter)
                            {
                                result.Add(type);
                            }
                        }
                        catch (FileNotFoundException)
                        { //this should be safe to ignore
                        }
                        catch (TypeLoadException)
                        { //this should be safe to ignore
                        }
                    }
                    NAMESPACE_TYPE_CACHE.Add(namespaceFilter, result);
                    return result;
                }

                NAMESPACE_TYPE_CACHE.Add(namespaceFilter, listofAssemblies);
                return listofAssemblies;
            }
        }

        /// <summary>
        /// determines which tables we need for a particular DB and application
        /// </summary>
        /// <returns></returns>
        public static List<SchemaBase> GetAppSchema(eDatabaseType dbType, eDatabaseTypeRequired appType)
        {
            lock (lockobject)
            {
                if (schemasPerApp == null)
                {
                    List<SchemaBase> allSchemas = new List<SchemaBase>();

                    var types = GetCoreTypes("Garrora.Data.SchemaManagement.Schemas.Definitions");
                    foreach (Type type in types)
                    {
                        // Every type in the namespace is instantiated; those that aren't
                        // TableSchemaBase come back null from the cast and are skipped.
                        TableSchemaBase tmpObject = Activator.CreateInstance(type) as TableSchemaBase;
                        if (tmpObject != null)
                        {
                            allSchemas.Add(tmpObject);
                        }
                    }

                    var xviews = GetCoreTypes("Garrora.Data.X");
                    foreach (Type type in xviews)
                    {
                        // Only types implementing IXView are created, and what gets added is the
                        // schema from GetSchema, not the view object itself.
                        if (type.GetInterfaces().Contains(typeof(IXView)))
                        {
                            IXView tmpObject = Activator.CreateInstance(type) as IXView;
                            if (tmpObject != null)
                            {
                                SchemaBase schemaBase = tmpObject.GetSchema();
                                if (schemaBase != null)
                                {
                                    allSchemas.Add(schemaBase);
                                }
                            }
                        }
                    }

                    schemasPerApp = new Dictionary<eDatabaseTypeRequired, List<SchemaBase>>();
                    foreach (SchemaBase table in allSchemas)
                    {
                        // A schema listing two application types, say A and B, is added to both
                        // lists, so the same object can be returned for either.
                        foreach (eDatabaseTypeRequired app in table.ApplicationTypes)
                        {
                            if (!schemasPerApp.ContainsKey(app))
                            {
                                schemasPerApp.Add(app, new List<SchemaBase>());
                            }
                            schemasPerApp[app].Add(table);
                        }
                    }
                }
            }

            if (schemasPerApp.ContainsKey(appType))
            {
                // FindAll returns a new list, so callers can change it without touching the cached
                // map; an application with schemas but none for dbType gives an empty list.
                return schemasPerApp[appType].FindAll(o => o.DatabaseTypes.Contains(dbType));
            }

            // Reached only when no schema at all lists appType, unlike the empty-list case above.
            throw new GarroraDeveloperException("App type " + appType.ToString() + " not handled in GetAppTables()");
        }
    }
}
