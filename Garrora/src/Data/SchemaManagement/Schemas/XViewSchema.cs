using System.Collections.Generic;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.SchemaManagement.Schemas {

    /// <summary>
    /// Views are built in two stages, CreateView1 and CreateView2, so that a view can be created
    /// after the views it depends on.
    /// </summary>
    public abstract class XViewSchemaBase : SchemaBase {

        #region Abstracts

        public abstract void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour);
        public abstract void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour);

        #endregion

        public XViewSchemaBase(System.Type t)
            : base(t) {
        }
    }

    /// <summary>
    /// A new T is created for every call, so the IXView implementation must not rely on state kept
    /// between Create, CreateView1, CreateView2 and Drop.
    /// </summary>
    public class XViewSchema<T> : XViewSchemaBase
        where T : IXView,new() {

        // database and application types differ in that
        // a given database can be used by multiple application types
        // an application typically supports multiple versions of a database (!) otherwise how else could we update a db from 5.4 to 5.5?

        private List<eDatabaseTypeRequired> _appTypes;
        private List<Core.eDatabaseType> _dbTypes;

        public override List<eDatabaseTypeRequired> ApplicationTypes => this._appTypes;
        public override List<Core.eDatabaseType> DatabaseTypes => this._dbTypes;

        /// <summary>
        /// By default the view is built for the standard application only, on both Access and SQL
        /// Server.
        /// </summary>
        public XViewSchema()
            : this(new List<eDatabaseTypeRequired>() { eDatabaseTypeRequired.StandardApplication }, new List<Core.eDatabaseType>() { Core.eDatabaseType.Access, Core.eDatabaseType.SQLServer }) {
        }

        public XViewSchema(List<eDatabaseTypeRequired> appTypes, List<Core.eDatabaseType> dbTypes)
            : base(typeof(T)) {
            this._appTypes = appTypes;
            this._dbTypes = dbTypes;
        }

        public override string StrippedTableName {
            get {
                return this.DatabaseTable.Replace("[", "").Replace("]", "");
            }
        }

        public override void Create(string connectionSpec, Core.eMajorFlavour majorFlavour, bool exceptionOnError = true) {
            IXView view = new T();

            view.CreateView(connectionSpec, majorFlavour);
        }

        public override void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour) {
            IXView view = new T();

            view.CreateView1(connectionSpec, majorFlavour);
        }

        public override void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour) {
            IXView view = new T();

            view.CreateView2(connectionSpec, majorFlavour);
        }

        public override void Drop(string connectionSpec) {
            IXView view = new T();

            view.DropView(connectionSpec);
        }

    }

    /// <summary>
    /// Contains frequently used data at runtime from the Schema classes (TableSchema/XViewSchema)
    /// e.g. columns, indexGuids, etc
    /// This class removes the perf cost which these classes couldreally use, when perf matters
    /// e.g. Passing a T class around could now be changed to pass around eg. T.TYPE, instead
    /// </summary>
    public static class SchemaCache {

        private static object lockobject = new object();
        /// <summary>
        /// This stays null until the first GetColumns call. The whole cache is then built once,
        /// inside the lock.
        /// </summary>
        private static Dictionary<string, string[,]> columnsCache = null;

        /// <summary>
        /// Returns null when t.Name is not the T type of any table schema in the Definitions
        /// namespace.
        /// </summary>
        public static string[,] GetColumns(System.Type t) {

            lock (lockobject) {
                try {
                    // I don't know a better way to do this
                    // There is a huge list of classes which need to be reflected over. We could use a shared helper like
                    // ApplicationSchemas.GetCoreTypes(path) but its hard to make that thread safe

                    if (columnsCache == null) {
                        columnsCache = new Dictionary<string, string[,]>();

                        //update the cache:
                        foreach (System.Type type in ApplicationSchemas.GetCoreTypes("Garrora.Data.SchemaManagement.Schemas.Definitions")) {
                            // Each type is instantiated with its parameterless constructor. Types
                            // that are not table schemas are skipped.
                            TableSchemaBase schema = System.Activator.CreateInstance(type) as TableSchemaBase;

                            if (schema != null) {
                                // Keys are the T class names. If two schemas share a T name, Add
                                // throws and the cache is left partly built but not null, so it
                                // will not be rebuilt.
                                columnsCache.Add(schema.Type.Name, schema.Columns);
                            }
                        }
                    }

                    if (columnsCache.ContainsKey(t.Name)) {
                        return columnsCache[t.Name];
                    }

                    return null;
                } catch (System.Exception exc) {
                    // Rethrowing the caught exception this way resets its stack trace.
                    throw exc;
                }
            }

        }

    }
}
