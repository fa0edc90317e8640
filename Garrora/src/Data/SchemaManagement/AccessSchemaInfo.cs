/*
 * Reads table, view and index lists from a database through OLE DB schema collections. Each
 * property opens its own connection from the spec name given to the constructor, reads one
 * GetSchema collection and caches the result in the base class field. Later reads return the same
 * list without touching the database. Columns is never filled here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Garrora.Data.SchemaManagement
{
    /// <summary>
    /// Holds only a connection spec name; nothing connects until a property is first read.
    /// </summary>
    public class AccessSchemaInfo : SchemaInfoBase
    {
        /// <summary>
        /// Returns a dictionary that this class never fills, so callers always get an empty result.
        /// </summary>
        public override Dictionary<string, List<Sql.DataColumnInfo>> Columns
        {
            get
            {
                if (_Columns == null)
                    _Columns = new Dictionary<string, List<Sql.DataColumnInfo>>();

                return _Columns;
            }
        }

        /// <summary>
        /// Stores the spec name rather than a connection string; it is resolved through TContext
        /// only when a property is first built.
        /// </summary>
        public AccessSchemaInfo(string connection)
        {
            _connection = connection;
        }

        public override List<Tuple<string, eTableOrView>> TablesAndViews
        {
            get
            {
                // Built on first access only.
                if (_TablesAndViews == null)
                {
                    _TablesAndViews = new List<Tuple<string, eTableOrView>>();

                    // The using block disposes the connection even if Open throws; once it is
                    // open, the finally below closes it.
                    using (var con = new OleDbConnection(TContext.FindByConnectionSpecName(_connection).DbConfig.ConnectionString))
                    {
                        con.Open();
                        try
                        {
                            // The OLE DB "tables" schema rows also carry other TABLE_TYPE values,
                            // such as system tables; only TABLE and VIEW are kept.
                            DataTable schema = con.GetSchema("tables");
                            using (DataTableReader r = schema.CreateDataReader())
                            {
                                while (r.Read())
                                {
                                    var table = r["TABLE_NAME"] as String;
                                    var schemaType = r["TABLE_TYPE"] as String;
                                    // An exact, case-sensitive match, so any other TABLE_TYPE
                                    // value falls through both branches and is skipped.
                                    if (schemaType == "TABLE")
                                    {
                                        _TablesAndViews.Add(new Tuple<string, eTableOrView>(table, eTableOrView.Table));
                                    }
                                    else if (schemaType == "VIEW")
                                    {
                                        _TablesAndViews.Add(new Tuple<string, eTableOrView>(table, eTableOrView.View));
                                    }
                                }
                            }
                        }
                        finally
                        {
                            con.Close();
                        }
                    }
                }

                // Later calls return this cached list, so changes made to the database afterwards
                // are not seen.
                return _TablesAndViews;
            }
        }

        public override List<Sql.IndexInfo> Indexes
        {
            get
            {
                // Built on first access only.
                if (_Indexes == null)
                {
                    _Indexes = new List<Sql.IndexInfo>();

                    // Opens the database named by the spec held in _connection.
                    using (var con = new OleDbConnection(TContext.FindByConnectionSpecName(_connection).DbConfig.ConnectionString))
                    {
                        con.Open();
                        try
                        {
                            // No restrictions are passed, so index rows for every table come back.
                            DataTable schema = con.GetSchema("Indexes");
                            using (DataTableReader r = schema.CreateDataReader())
                            {
                                // The schema gives one row per index column. Rows are grouped
                                // under "Table.Index" so that indexes with the same name on
                                // different tables stay apart.
                                var dict = new Dictionary<string, Sql.IndexInfo>();

                                while (r.Read())
                                {
                                    var idxName = r["INDEX_NAME"] as String;
                                    var tableName = r["TABLE_NAME"] as String;
                                    // For example, index PrimaryKey on table Orders gives the key
                                    // "Orders.PrimaryKey".
                                    var key = tableName + "." + idxName;
                                    if (!dict.ContainsKey(key))
                                    {
                                        // Only the index and table names are set here. Columns
                                        // starts empty, so the first column row for this key takes
                                        // the plain assignment below.
                                        dict.Add(key, new Sql.IndexInfo(idxName, "", "", tableName, null));
                                    }

                                    var columnName = r["COLUMN_NAME"] as String;
                                    // Columns are joined with ", ", so PK on A then B gives "A,
                                    // B".
                                    if (dict[key].Columns == "")
                                    {
                                        dict[key].Columns = columnName;
                                    }
                                    else
                                    {
                                        dict[key].Columns += ", " + columnName;
                                    }
                                }

                                // Each index is added once, however many columns it has. Two
                                // schema rows for a two-column index give one IndexInfo.
                                _Indexes.AddRange(dict.Values.ToList());
                            }
                        }
                        finally
                        {
                            con.Close();
                        }
                    }
                }
                // Returns the same cached instance on every call after the first.
                return _Indexes;
            }
        }
    }
}
