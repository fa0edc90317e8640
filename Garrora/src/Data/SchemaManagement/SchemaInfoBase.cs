/*
 * Abstract base whose protected fields let a subclass cache tables and views, indexes and
 * per-table columns behind the three abstract read-only properties; _connection holds the
 * connection spec name.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement
{
    public abstract class SchemaInfoBase
    {
        public enum eTableOrView
        {
            Table,
            View
        }

        protected List<Tuple<string, eTableOrView>> _TablesAndViews;
        protected string _connection;
        protected List<Sql.IndexInfo> _Indexes;
        protected Dictionary<string, List<Sql.DataColumnInfo>> _Columns;

        public abstract List<Tuple<string, eTableOrView>> TablesAndViews { get; }
        public abstract List<Sql.IndexInfo> Indexes { get; }
        public abstract Dictionary<string, List<Sql.DataColumnInfo>> Columns { get; }


    }
}
