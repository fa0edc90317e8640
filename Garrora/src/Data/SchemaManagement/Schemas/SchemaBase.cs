/*
 * Base for a schema definition bound to a CLR type, whose table name is looked up in
 * TConst.ObjectMetadata for that type. The parameterless Create and Drop call the abstract
 * overloads with the current context's connection spec. Create also passes eMajorFlavour.None.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas
{
    public abstract class SchemaBase
    {
        public abstract string StrippedTableName { get; }

        public abstract void Create(string connectionSpec, Core.eMajorFlavour majorFlavour, bool exceptionOnError = true);

        public abstract void Drop(string connectionSpec);

        public SchemaBase(Type t)
        {
            Type = t;
        }

        public Type Type { get; private set; }

        public string DatabaseTable
        {
            get { return TConst.ObjectMetadata[Type].DatabaseTable; }
        }

        public void Create()
        {
            Create(TContext.Current.DbConfig.CurrentConnectionSpec, Core.eMajorFlavour.None);
        }

        public void Drop()
        {
            Drop(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// Each getter builds a new list on every call. By default the schema belongs to the
        /// standard application and to both Access and SQL Server.
        /// </summary>
        public virtual List<eDatabaseTypeRequired> ApplicationTypes
        {
            get
            {
                return new List<eDatabaseTypeRequired> { eDatabaseTypeRequired.StandardApplication };
            }
        }

        public virtual List<Core.eDatabaseType> DatabaseTypes
        {
            get
            {
                return new List<Core.eDatabaseType> { Core.eDatabaseType.Access, Core.eDatabaseType.SQLServer };
            }
        }
       
       
    }
}
