/*
 * Reads SQL Server schema metadata for the connection spec named at construction and caches it per
 * instance. On first get, TablesAndViews and Columns each open their own SqlConnection from the
 * context's connection string and query a system catalog. Each fills the base class's field and
 * closes the connection in a finally block. Later gets return the cached object without querying,
 * and Indexes fills its cache from Sql.GetIndexData instead.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Garrora.Data.SchemaManagement
{
    public class SqlSchemaInfo : SchemaInfoBase
    {
        public SqlSchemaInfo(string connection)
        {
            _connection = connection;
        }
        public override List<Tuple<string, eTableOrView>> TablesAndViews
        {
            get
            {
                // The empty list is stored before the query runs. If opening or reading throws,
                // later gets return that partly filled list instead of retrying.
                if (_TablesAndViews == null)
                {
                    _TablesAndViews = new List<Tuple<string, eTableOrView>>();

                    DbConnection cnn = new SqlConnection(TContext.FindByConnectionSpecName(_connection).DbConfig.ConnectionString);
                    try
                    {
                        cnn.Open();

                        var sql = "";

                        sql += "select [name], [type] from sysobjects ";
                        sql += "where (sysobjects.type = 'U' OR sysobjects.type = 'V') ";

                        var r = Sql.ExecuteSQLGetDR(ref cnn, sql);
                        while (r.Read())
                        {
                            // The type value is trimmed so that a space-padded code such as "U "
                            // still matches. Rows of other types do not arrive, because the WHERE
                            // clause limits them to U and V.
                            if ((r["type"] as String).Trim() == "U")
                            {
                                _TablesAndViews.Add(new Tuple<string, eTableOrView>(r["name"] as String, eTableOrView.Table));
                            }
                            else if ((r["type"] as String).Trim() == "V")
                            {
                                _TablesAndViews.Add(new Tuple<string, eTableOrView>(r["name"] as String, eTableOrView.View));
                            }
                        }

                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
                return _TablesAndViews;
            }
        }

        public override Dictionary<string, List<Sql.DataColumnInfo>> Columns
        {
            get
            {
                if (_Columns == null)
                {
                    // Uses the same caching as TablesAndViews, including keeping a partly filled
                    // dictionary if the read fails.
                    _Columns = new Dictionary<string, List<Sql.DataColumnInfo>>();

                    DbConnection cnn = new SqlConnection(TContext.FindByConnectionSpecName(_connection).DbConfig.ConnectionString);
                    try
                    {
                        cnn.Open();

                        var sql = "";

                        sql += "SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, CHARACTER_OCTET_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, IS_NULLABLE from INFORMATION_SCHEMA.columns";

                        var r = Sql.ExecuteSQLGetDR(ref cnn, sql);
                        // Ordinals are looked up once so the loop can call the typed getters and
                        // IsDBNull with them.
                        var idxCharMaxLength = r.GetOrdinal("CHARACTER_MAXIMUM_LENGTH");
                        var idxCharOctetLength = r.GetOrdinal("CHARACTER_OCTET_LENGTH");
                        var idxNumPrecision = r.GetOrdinal("NUMERIC_PRECISION");
                        var idxNumScale = r.GetOrdinal("NUMERIC_SCALE");

                        while (r.Read())
                        {
                            var table = r["TABLE_NAME"] as String;
                            var column = r["COLUMN_NAME"] as String;
                            var dataType = r["DATA_TYPE"] as String;
                            // NULL lengths, precisions and scales, as returned for types that have
                            // none, stay 0.
                            int charMaxLength = 0;
                            if (!r.IsDBNull(idxCharMaxLength))
                            {
                                charMaxLength = r.GetInt32(idxCharMaxLength);
                            }

                            if (!r.IsDBNull(idxCharOctetLength))
                            {
                                r.GetInt32(idxCharOctetLength);
                            }

                            short numPrecision = 0;
                            if (!r.IsDBNull(idxNumPrecision))
                            {
                                // NUMERIC_PRECISION is read as a byte and NUMERIC_SCALE as an int,
                                // matching their tinyint and int catalog types, and then both are
                                // converted to short.
                                numPrecision = Convert.ToInt16(r.GetByte(idxNumPrecision));
                            }

                            short numScale = 0;
                            if (!r.IsDBNull(idxNumScale))
                            {
                                numScale = Convert.ToInt16(r.GetInt32(idxNumScale));
                            }

                            // Only the exact text "YES" counts as nullable.
                            var isNullable = (r["IS_NULLABLE"] as String) == "YES";

                            // ntext is reported as nvarchar with length int.MaxValue. A (max)
                            // varchar or varbinary type reports length -1 and also becomes
                            // int.MaxValue, while nvarchar(50) keeps 50. The lowercase Contains
                            // test also catches nvarchar.
                            if (dataType == "ntext")
                            {
                                dataType = "nvarchar";
                                charMaxLength = int.MaxValue;
                            }
                            else if (dataType.ToLower().Contains("varchar") && charMaxLength == -1)
                            {
                                charMaxLength = int.MaxValue;
                            }
                            else if (dataType.ToLower().Contains("varbinary") && charMaxLength == -1)
                            {
                                charMaxLength = int.MaxValue;
                            }

                            var colInfo = new Sql.DataColumnInfo(column, dataType, charMaxLength, numPrecision, numScale, isNullable);

                            // Columns are grouped by table name using the dictionary's default
                            // comparer, which is case-sensitive, so lookups must use the name
                            // exactly as the catalog returns it.
                            if (_Columns.ContainsKey(table))
                            {
                                _Columns[table].Add(colInfo);
                            }
                            else
                            {
                                _Columns.Add(table, new List<Sql.DataColumnInfo>() { colInfo });
                            }
                        }

                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
                return _Columns;
            }
        }
        public override List<Sql.IndexInfo> Indexes
        {
            get
            {
                // Cached on first get like the others, but the data comes from Sql.GetIndexData,
                // which is not given this instance's connection spec.
                if (_Indexes == null)
                {
                    _Indexes = Sql.GetIndexData();
                }

                return _Indexes;
            }
        }

    }
}
