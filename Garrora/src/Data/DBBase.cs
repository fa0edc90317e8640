/*
 * Maps one table row to an object: a subclass names the table and reads its own columns, and this
 * base loads a row by ID and writes a chosen set of columns back. Read selects the row for the
 * current ID and passes it to LoadData, which sets ID and then calls the subclass's
 * LoadDataObject. Save inserts when ID is 0 and updates otherwise, binding one parameter per
 * FieldSaver. After an insert it stores the new identity in ID, so the next Save updates that row.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Garrora.Data
{
    /// <summary>
    /// Base class for simple objects that are read from and saved to a single database table.
    /// </summary>
    public abstract class DBBase
    {
        /// <summary>
        /// Save picks the mode from ID alone: 0 gives Insert, and any other value gives Update.
        /// </summary>
        private enum eSaveMode
        {
            Update = 0,
            Insert = 1,
        }

        public abstract string DatabaseTableName { get; }

        /// <summary>
        /// Only Read sets this, and only when its query returns a row; GetList-style callers that
        /// use LoadData directly leave it false.
        /// </summary>
        public bool WasReadFromDB { get; set; }

        public int ID { get; set; }

        protected DBBase()
        {
        }

        protected abstract void LoadDataObject(DbDataReader dr);

        public abstract void SaveAll();

        /// <summary>
        /// A DB null becomes default(T): null for string, 0 for int, false for bool and
        /// DateTime.MinValue for DateTime, so a null reads the same as those values.
        /// </summary>
        protected T GetValue<T>(DbDataReader dr, int ordinal)
        {
            if (!dr.IsDBNull(ordinal))
            {
                return dr.GetFieldValue<T>(ordinal);
            }
            return default(T);
        }

        protected SqlParameter GetParameter(string name, object value)
        {
            return new SqlParameter(name, value);
        }

        protected void Read()
        {
            // The query is built from the current ID, so ID must be set before Read; if no row
            // matches, nothing is loaded and every property keeps its value.
            string sqlText = $"select * from {DatabaseTableName} where id={ID}";
            DbConnection cn = null;
            var dr = Sql.ExecuteSQLGetDR(ref cn, sqlText);

            try
            {
                while (dr.Read())
                {
                    WasReadFromDB = true;
                    LoadData(dr);
                }
            }
            finally
            {
                // The reader is closed before the connection that Sql returned through the ref
                // argument.
                dr.Close();
                cn.Close();
                cn.Dispose();
            }
        }

        protected void LoadData(DbDataReader dr)
        {
            try
            {
                // ID is read before the subclass columns; a missing column makes GetOrdinal throw
                // IndexOutOfRangeException, which stops loading at that column and keeps the
                // values already set.
                ID = GetValue<int>(dr, dr.GetOrdinal("ID"));
                LoadDataObject(dr);
            }
            catch (IndexOutOfRangeException)
            {
            }
        }

        public void Save(List<FieldSaver> fieldsToSave)
        {
            string sqlText;
            var saveMode = eSaveMode.Update;

            // Example: fields Used and DataHash with ID 0 give insert into T (Used,DataHash)
            // VALUES (@Used,@DataHash); with ID 7 they give update T set
            // Used=@Used,DataHash=@DataHash where ID=7.
            if (ID == 0)
            {
                saveMode = eSaveMode.Insert;
                var columnNames = new List<string>();
                var parameterNames = new List<string>();
                foreach (var field in fieldsToSave)
                {
                    columnNames.Add($"{field.Name}");
                    parameterNames.Add($"@{field.Name}");
                }
                // SCOPE_IDENTITY returns the last identity made in this scope, so an identity
                // made by a trigger's insert into another table is not returned.
                sqlText = $"insert into {DatabaseTableName} ({string.Join(",", columnNames)}) VALUES ({string.Join(",", parameterNames)}); select SCOPE_IDENTITY() as NewID";
            }
            else
            {
                var assignments = new List<string>();
                foreach (var field in fieldsToSave)
                {
                    assignments.Add(string.Format("{0}=@{0}", field.Name));
                }
                sqlText = $"update {DatabaseTableName} set {string.Join(",", assignments)} where ID={ID}";
            }

            using (DbCommand command = new SqlCommand(sqlText))
            {
                foreach (var field in fieldsToSave)
                {
                    command.Parameters.Add(GetParameter(field.Name, field.GetValue()));
                }

                DbConnection cn = null;
                try
                {
                    var dr = Sql.ExecuteSQLWithCommandGetDR(ref cn, command);
                    if (saveMode == eSaveMode.Insert)
                    {
                        try
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // SCOPE_IDENTITY returns a numeric value rather than an int,
                                    // so it is converted instead of read with a typed getter.
                                    ID = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("NewID")));
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                finally
                {
                    // cn is closed only if the call handed back a connection.
                    if (cn != null)
                    {
                        cn.Close();
                        cn.Dispose();
                    }
                }
            }
        }
    }
}
