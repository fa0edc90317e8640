/*
 * Copies rows from a source table into a destination table one row at a time, driven by a list of
 * mappings that says where each destination column gets its value. A subclass supplies the table
 * names, its specific map and ConvertSpecificData. The static Convert<T> stores the connection
 * specs and lookup dictionary in static fields, forwards the instance's DataImported event to
 * DataImportedStatic, and then calls ConvertSpecificData. Within a conversion,
 * GenerateSourceReader builds the select from the mappings, and ProcessRow turns each read row
 * into a parameterised insert. ProcessRow then reads back the new ID by its SyncGUID, sets
 * Grouping to that ID and records the old-to-new pair. Because the connection specs are static and
 * shared by every instance, Convert<T> must run before any method that reads them.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;

#endregion

namespace Garrora.Data
{
    /// <summary>
    /// Subclasses need a parameterless constructor so Convert&lt;T&gt; can create them. The base
    /// class supplies select and insert building, parameter binding, and retry of Access lock
    /// errors.
    /// </summary>
    public abstract class ConversionBase
    {
        /// <summary>
        /// The instance and static events share this signature. Conversion_DataImported passes all
        /// three arguments through unchanged.
        /// </summary>
        public delegate void DataImportedHandler(Type T, int number, int total);

        #region Static Members

        /// <summary>
        /// While true, BuildDynamicMappings returns the fifteen default columns from
        /// GenerateDefaultValues. It is static, so one setting applies to every conversion at once.
        /// </summary>
        public static bool AddDefaultBaseFields = true;

        /// <summary>
        /// Every Convert&lt;T&gt; call replaces this with its argument, so all instances see the
        /// dictionary from the most recent call.
        /// </summary>
        public static Dictionary<string, Dictionary<int, IDGroupingItemBase>> conversionLookupDictionary = null;

        #endregion

        #region Protected Members

        /// <summary>
        /// Convert&lt;T&gt; assigns this from its GetOverrideData argument, which defaults to null.
        /// </summary>
        protected Func<int, object> OnGetOverrideData;

        #endregion

        #region Abstract Methods

        /// <summary>
        /// ProcessRow calls this once per row and then calls AddRange on the returned list. If the
        /// same list instance is returned each time, the dynamic mappings pile up across rows.
        /// </summary>
        public abstract List<MapBase> GetSpecificMap();
        /// <summary>
        /// The name is placed inside square brackets in the select. It is also compared with
        /// literal table names to choose the where clause.
        /// </summary>
        public abstract string SourceTable { get; }
        /// <summary>
        /// Used inside square brackets as the target of the insert, the Grouping update and the
        /// SyncGUID lookup, and also as ForeignTable on the grouping item.
        /// </summary>
        public abstract string DestinationTable { get; }
        /// <summary>
        /// Convert&lt;T&gt; calls this with the destination connection first. A null or empty
        /// IDsToGet means GenerateSourceReader adds no ID filter.
        /// </summary>
        public abstract void ConvertSpecificData(DbConnection connection, DbConnection sourceConnection, List<int> IDsToGet = null);

        #endregion

        #region Virtual Methods
        protected virtual bool UseGrouping { get; set; }

        /// <summary>
        /// The base version ignores oldID and returns either the default columns or an empty list.
        /// GenerateSourceReader calls it with 0 before any row is read, and ProcessRow calls it
        /// with each row's ID, so an override can build per-row values.
        /// </summary>
        protected virtual List<MapBase> BuildDynamicMappings(int oldID)
        {
            var map = new List<MapBase>();

            if (AddDefaultBaseFields)
            {
                return GenerateDefaultValues(map);
            }

            return map;
        }

        #endregion

        #region Static Members

        /// <summary>
        /// SetUpConnection reads these specs. SetUpPameterValues uses
        /// DestinationConnection.ConnectionType to choose between SQL and Access parameter types.
        /// </summary>
        protected static IConnectionSpec SourceConnection { get; set; }
        protected static IConnectionSpec DestinationConnection { get; set; }

        #endregion
        #region Virtual Events
        /// <summary>
        /// Nothing in this class raises the event. Convert&lt;T&gt; subscribes
        /// Conversion_DataImported to it on each new instance.
        /// </summary>
        public virtual event DataImportedHandler DataImported;
        /// <summary>
        /// Receives every notification that Conversion_DataImported forwards from instances created
        /// by Convert&lt;T&gt;.
        /// </summary>
        public static event DataImportedHandler DataImportedStatic;

        #endregion

        #region Protected Methods
        /// <summary>
        /// Deletes every row of DestinationTable, opening the connection first if it is not already
        /// open. Exceptions are caught and discarded, so the method returns normally whether or not
        /// any rows were removed.
        /// </summary>
        protected void ClearTable(DbConnection connection)
        {
            var cmd = connection.CreateCommand();

            cmd.CommandText = "delete from " + DestinationTable;

            try
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Builds "Select &lt;columns&gt; From [SourceTable]", adds an optional where clause, and
        /// returns the reader from ExecuteReader. The dynamic mappings are appended to the caller's
        /// own mappings list, so that list is changed by this call.
        /// </summary>
        public virtual DbDataReader GenerateSourceReader(List<MapBase> mappings, DbConnection sourceConnection, List<string> AdditionalReadFields = null, List<int> IDsToGet = null)
        {
            try
            {
                // The ID is 0 because no source row has been read yet. With the defaults on, every
                // default has an empty SourceField, so none of them reach the select list.
                var dyanmicFields = BuildDynamicMappings(0);

                if (dyanmicFields != null) mappings.AddRange(dyanmicFields);

                var fields = "";

                foreach (var m in mappings)
                {
                    var fieldMap = m as FieldMapping;

                    if (fieldMap != null)
                    {
                        // Field mapping source names are bracketed. Dynamic source names below are
                        // added exactly as written.
                        fields += "[" + fieldMap.SourceField + "], ";
                    }

                    else
                    {
                        var dynamicMap = m as DynamicFieldMapping;

                        // The two wrapper names are markers, not columns. SetUpPameterValues reads
                        // the ID, Name, Password and Position columns, or the Auxiliary columns,
                        // in their place, so those columns must come in through field mappings or
                        // AdditionalReadFields.
                        if (dynamicMap != null && string.IsNullOrEmpty(dynamicMap.SourceField) == false
                            && dynamicMap.SourceField != "SignatureWrapper" && dynamicMap.SourceField != "AuxiliaryWrapper")
                        {
                            fields += dynamicMap.SourceField + ", ";
                        }
                    }
                }

                if (AdditionalReadFields != null)
                {
                    foreach (var additional in AdditionalReadFields)
                    {
                        if (string.IsNullOrEmpty(additional) == false)
                        {
                            fields += additional + ", ";
                        }
                    }
                }

                // The two trims remove the trailing separator. For example, "[A], [B], " becomes
                // "[A], [B]," and then "[A], [B]".
                fields = fields.TrimEnd();

                fields = fields.TrimEnd(',');

                var query = "Select " + fields + " From [" + SourceTable + "]";

                // An empty ID list is handled like null. For example, IDs {3, 7} on Addresses give
                // " Where ClientID In (3,7)", and on any table not named in these branches they
                // give " Where ID In (3,7)".
                if (IDsToGet != null && IDsToGet.Count > 0)
                {
                    var idsAsString = string.Join(",", IDsToGet.Select(n => n.ToString()).ToArray());

                    if (SourceTable == "Addresses" || SourceTable == "LinkedDocuments")
                    {
                        query += " Where ClientID In (" + idsAsString + ")";
                    }
                    else if (SourceTable == "CircuitDetailsLibrary")
                    {
                        query += " Where DistBoardID in ("+idsAsString+")";
                    }
                    else
                    {
                        query += " Where ID In (" + idsAsString + ")";
                    }

                }
                else if (SourceTable == "Reminders")
                {
                    // Without an ID list, only Reminders and Signatures get a fixed filter. Every
                    // other table reads all of its rows.
                    query += " Where Complete = 0";
                }
                else if (SourceTable == "Signatures")
                {
                    query += " Where Type = 1";
                }
                return ExecuteReader(sourceConnection, query);
            }
            catch (DbException Ex)
            {
                throw Ex;
            }
        }
        /// <summary>
        /// No Open call is made here, so the connection must already be open. Any exception,
        /// including one from an unopened connection, returns null instead of a reader, and callers
        /// have to check for that.
        /// </summary>
        public DbDataReader ExecuteReader(DbConnection sourceConnection,string selectQuery)
        {
             

            try
            {
                var oleCom = sourceConnection.CreateCommand();
                
                oleCom.CommandText = selectQuery;
                
                oleCom.CommandType = System.Data.CommandType.Text;
                
                return oleCom.ExecuteReader();
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Stores the shared connection specs and lookup dictionary, makes a new T, and wires its
        /// event and override callback before running ConvertSpecificData. The handler is attached
        /// to a fresh instance each time, so repeated calls never stack handlers on one object.
        /// </summary>
        public static void Convert<T>(IConnectionSpec source, IConnectionSpec destination, Dictionary<string, Dictionary<int, IDGroupingItemBase>> _conversionLookupDictionary, DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null, Func<int, object> GetOverrideData = null) where T : ConversionBase, new()
        {
            SourceConnection = source;
            DestinationConnection = destination;

            conversionLookupDictionary = _conversionLookupDictionary;

            var c = new T();

            c.DataImported += new DataImportedHandler(Conversion_DataImported);

            c.OnGetOverrideData = GetOverrideData;

            c.ConvertSpecificData(destinationConnection, sourceConnection, IDsToGet);
        }

        /// <summary>
        /// Forwards the notification only when something is subscribed to the static event, which
        /// avoids calling a null delegate.
        /// </summary>
        private static void Conversion_DataImported(Type T, int number, int total)
        {
            if (DataImportedStatic != null)
            {
                DataImportedStatic(T, number, total);
            }
        }

        /// <summary>
        /// For one source row, this builds the insert from the specific map plus the dynamic
        /// mappings, binds the values, and executes with lock retries. When doAdditionalProcessing
        /// is set, it then finds the new ID and records the mapping. throwException only governs
        /// SqlException and OleDbException. A failed (int) cast of the ID column, or a
        /// NullReferenceException, always propagates.
        /// </summary>
        public void ProcessRow(DbDataReader old_r, Dictionary<int, IDGroupingItemBase> d, DbConnection connection,
            bool enableIdentityInsert = false, bool doAdditionalProcessing = true, bool throwException = true)
        {
            try
            {
                var mappings = GetSpecificMap();

                int oldID = (int)old_r["ID"];

                // With identity insert on, only the specific map is used. The default columns,
                // SyncGUID among them, are left out of the insert.
                if (!enableIdentityInsert)
                {
                    mappings.AddRange(BuildDynamicMappings(oldID));
                }

                var insertQuery = BuildInsertQuery(mappings, enableIdentityInsert);

                var cmd = connection.CreateCommand();

                cmd.CommandText = insertQuery.ToString();
                string syncGuid;

                // Parameters are added in mapping order, which matches the placeholder order from
                // BuildInsertQuery. OleDb binds parameters by position, so the two orders must
                // agree.
                SetUpPameterValues(cmd, mappings, old_r, out syncGuid);

                // Lock failures are retried at once. Failures 1 to 3 retry silently, and the
                // fourth and each one after it show the prompt, because the count is only reset on
                // success. OK keeps looping and Cancel ends the loop with no row inserted.
                int AccessLockCount = 0;
                bool loop = true;
                while (loop)
                {
                    try
                    {
                        cmd.ExecuteNonQuery();
                        loop = false;
                        AccessLockCount = 0;
                    }
                    catch (System.Data.OleDb.OleDbException OEX)
                    {
                        // Only the Access lock message is retried. Any other OleDbException is
                        // rethrown.
                        if (OEX.Message.Contains("Could not update; currently locked"))
                        {
                            AccessLockCount++;
                            if (AccessLockCount > 3)
                            {
                                loop=ShowAccessErorrandSetConnection(ref connection);
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any exception other than OleDbException ends the loop after being
                        // written to the console. The additional processing below still runs.
                        loop = false;
                        Console.WriteLine(e.ToString());
                    }                  
                }

                var newid = 0;

                if (doAdditionalProcessing)
                {
                    // The lookup finds the inserted row by the SyncGUID value bound during
                    // parameter setup. It gives 0 when no row matches.
                    newid = GetIDFromImportedData(cmd, connection, syncGuid);

                    UpdateGroupingForImportedData(cmd, connection, newid);

                    // Grouping starts equal to the row's own new ID, matching the Grouping update
                    // that was just made.
                    var item = new IDGroupingItemBase { ID = newid, Grouping = newid, ForeignTable = DestinationTable };

                    // The first entry for an old ID is kept. A repeated old ID does not overwrite
                    // it, but the Add call on the next line still runs for every row.
                    if (!d.ContainsKey(oldID))
                    {
                        d.Add(oldID, item);
                    }

                    TDataConversionLookup.Add(oldID, SourceTable, newid, "[" + DestinationTable + "]");
                }
            }
            catch (SqlException)
            {
                if (throwException)
                {
                    throw;
                }
            }
            catch (OleDbException)
            {
                if (throwException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Shows a blocking dialog. OK builds and opens a new destination connection, assigns it
        /// through the ref parameter, and returns true. Cancel returns false. If SetUpConnection
        /// returns null because of an empty string or an unsupported type, Open throws
        /// NullReferenceException.
        /// </summary>
        public bool ShowAccessErorrandSetConnection(ref DbConnection connection)
        {
            var LeaveDelegate = false;
            if (MessageBox.Show("Access File is Lock Please check if it is open.","Warning",MessageBoxButtons.OKCancel,MessageBoxIcon.Error)==DialogResult.OK)
            {
                connection = SetUpConnection(eTarget.Destination);
                connection.Open();
                LeaveDelegate = true;
            }
            else
            {
                LeaveDelegate= false;
            }
            return LeaveDelegate;
        }
        private StringBuilder BuildInsertQuery(List<MapBase> mappings, bool turnOnIdentityInsert = false)
        {
            var insert = new StringBuilder();

            if (turnOnIdentityInsert)
            {
                insert.Append("SET IDENTITY_INSERT [" + DestinationTable + "] ON ");
            }

            insert.Append("INSERT INTO [" + DestinationTable + "] ( ");

            foreach (var m in mappings)
            {
                insert.Append("[" + m.TargetField + "], ");
            }

            // StringBuilder has no TrimEnd, so the text is trimmed as a string and the builder is
            // rebuilt from it.
            insert = new StringBuilder(insert.ToString().TrimEnd());

            insert = new StringBuilder(insert.ToString().TrimEnd(','));

            insert.Append(") Values (");

            foreach (var m in mappings)
            {
                insert.Append("@" + m.TargetField + ", ");
            }

            insert = new StringBuilder(insert.ToString().TrimEnd());
            insert = new StringBuilder(insert.ToString().TrimEnd(','));
            insert.Append(");");
            
            if (turnOnIdentityInsert)
            {
                insert.Append("SET IDENTITY_INSERT [" + DestinationTable + "] OFF ");
            }

            return insert;
        }


        public StringBuilder BuildUpdateQuery(List<MapBase> mappings, int ID)
        {
            var update = new StringBuilder();

            update.Append("UPDATE [" + DestinationTable + "] Set ");

            foreach (var m in mappings)
            {
                update.Append("[" + m.TargetField + "] = @" + m.TargetField + ", ");
            }

            update = new StringBuilder(update.ToString().TrimEnd());
            update = new StringBuilder(update.ToString().TrimEnd(','));
            update.Append(string.Format(" Where ID = {0}", ID));

            return update;
        }

        /// <summary>
        /// This reuses the insert command by replacing its text and clearing its parameters, so the
        /// command cannot run the insert again afterwards. Every matching row is read and the last
        /// one wins. Lock handling follows ProcessRow, and Cancel leaves the result at 0.
        /// </summary>
        public int GetIDFromImportedData(DbCommand cmd, DbConnection connection,string syncGUID)
        {
            var loop = true;
            int AccessLockCount = 0;
            int id = 0;
            cmd.CommandText = "Select ID From [" + DestinationTable + "] where SyncGUID = @SyncGUID";
            cmd.Parameters.Clear();
            var syncParam = cmd.CreateParameter();
            syncParam.ParameterName = "@SyncGUID";
            syncParam.Value = (object)syncGUID ?? DBNull.Value;
            cmd.Parameters.Add(syncParam);
            while (loop)
            {
                try
                {
                    var r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        // DBNull or any value that is not a boxed int, such as a long, gives 0.
                        id = r[0] as int? ?? 0;
                    }
                    r.Close();
                    loop = false;
                    AccessLockCount = 0;
                }
                catch (OleDbException OEX)
                {
                    if (OEX.Message.Contains("Could not update; currently locked"))
                    {
                        AccessLockCount++;
                        if (AccessLockCount > 3)
                        {
                            loop = ShowAccessErorrandSetConnection(ref connection);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Sets Grouping to the row's own ID on the same reused command. The SyncGUID parameter
        /// from the lookup stays attached, but the text does not reference it. If the ID is 0, the
        /// update matches only a row whose ID is 0. Cancel at the lock prompt leaves the update
        /// undone.
        /// </summary>
        public void UpdateGroupingForImportedData(DbCommand cmd, DbConnection connection, int id)
        {
            bool loop = true;
            int AccessLockCount = 0;
            while (loop)
            {
                try
                {
                    cmd.CommandText = $"UPDATE [{DestinationTable}] Set [Grouping] = {id} Where ID = {id}";
                    cmd.ExecuteNonQuery();
                    loop = false;
                }
                catch (OleDbException OEX)
                {
                    if (OEX.Message.Contains("Could not update; currently locked"))
                    {
                        AccessLockCount++;
                        if (AccessLockCount > 3)
                        {
                            loop = ShowAccessErorrandSetConnection(ref connection);

                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            
        }

        /// <summary>
        /// Each mapping is tested in order as a literal, then a field, then a dynamic mapping, and
        /// one parameter named "@" plus TargetField is added per mapping. If the destination type
        /// is neither SQL nor Access, no parameters are added. Only SqlException is caught here, so
        /// other exceptions reach ProcessRow.
        /// </summary>
        public void SetUpPameterValues(DbCommand cmd, List<MapBase> mappings, DbDataReader old_r, out string syncGUID)
        {
            syncGUID = "";
            try
            {
                foreach (var m in mappings)
                {
                    var literalMap = m as LiteralFieldMapping;

                    if (literalMap != null)
                    {
                        if (DestinationConnection.ConnectionType == eConnectionType.SQL)
                        {
                            cmd.Parameters.Add(new SqlParameter("@" + literalMap.TargetField, literalMap.LiteralValue));
                        }
                        else if (DestinationConnection.ConnectionType == eConnectionType.Access)
                        {
                            cmd.Parameters.Add(GenerateAccessParam(literalMap.TargetField, literalMap.LiteralValue));
                        }

                        continue;
                    }

                    var fieldMap = m as FieldMapping;

                    if (fieldMap != null)
                    {

                        var fieldValue = old_r[fieldMap.SourceField];

                        if (DestinationConnection.ConnectionType == eConnectionType.SQL)
                        {

                            //check if value really is DateTime otherwise set this value as NULL
                            if (fieldValue is DateTime || fieldValue is DateTime?)
                            {
                                DateTime date;

                                // The value is round-tripped through its string form. A DateTime
                                // from the reader normally parses back, so the else branch covers
                                // values that do not.
                                if (DateTime.TryParse(fieldValue.ToString(), out date))
                                {
                                    // These are the SqlDateTime limits, 1753-01-01 to 9999-12-31,
                                    // parsed from their string forms. The comparisons are strict,
                                    // so a date in the year 1700 or exactly at a limit is replaced
                                    // by SqlDateTime.MinValue.
                                    var minDateTime = DateTime.Parse(System.Data.SqlTypes.SqlDateTime.MinValue.ToString());
                                    var maxDateTime = DateTime.Parse(System.Data.SqlTypes.SqlDateTime.MaxValue.ToString());

                                    if (date > minDateTime && date < maxDateTime)
                                    {
                                        fieldValue = date;
                                    }
                                    else
                                    {
                                       fieldValue = System.Data.SqlTypes.SqlDateTime.MinValue;
                                    }

                                }
                                else
                                {
                                    fieldValue = null;
                                }
                            }

                            cmd.Parameters.Add(new SqlParameter("@" + fieldMap.TargetField, fieldValue));

                        }
                        else if (DestinationConnection.ConnectionType == eConnectionType.Access)
                        {
                            cmd.Parameters.Add(GenerateAccessParam(fieldMap.TargetField, fieldValue));
                        }

                        continue;
                    }

                    var dynamicMap = m as DynamicFieldMapping;

                    if (dynamicMap != null)
                    {
                        object oldField = null;
                        object result = null;
                        
                        // The marker names make the reader supply several columns in one wrapper
                        // object. A non-int ID becomes 0, and a DBNull column becomes an empty
                        // string through ToString.
                        if (dynamicMap.SourceField == "SignatureWrapper")
                        {
                            var wrapper = new SignatureWrapper(old_r["ID"] as int? ?? 0, old_r["Name"].ToString(), old_r["Password"].ToString(), old_r["Position"].ToString());
                            result = dynamicMap.F(wrapper);
                        }
                        else if (dynamicMap.SourceField== "AuxiliaryWrapper")
                        {
                            var wrapper = new AuxiliaryWrapper(old_r["ID"] as int? ?? 0, old_r["ClientName"].ToString(), old_r["Prefix"].ToString(),old_r["TemplateDescription"].ToString(),
                                                                old_r["TemplateCategory"].ToString(), old_r["LocationOfWorkDone"].ToString());
                            result = dynamicMap.F(wrapper);
                        }
                        else
                        {
                            // An empty SourceField passes null to F. The default column functions
                            // ignore their argument.
                            if (!string.IsNullOrEmpty(dynamicMap.SourceField))
                            {
                                oldField = old_r[dynamicMap.SourceField];
                            }
                            result = dynamicMap.F(oldField);
                        }
                     
                        // The result is converted to a string for the later SyncGUID lookup. A
                        // null result throws NullReferenceException here.
                        if(dynamicMap.TargetField=="SyncGUID")
                        {
                            syncGUID = result.ToString();
                        }

                        if (DestinationConnection.ConnectionType == eConnectionType.SQL)
                        {
                            cmd.Parameters.Add(new SqlParameter("@" + dynamicMap.TargetField, result));
                        }
                        else if (DestinationConnection.ConnectionType == eConnectionType.Access)
                        {
                            cmd.Parameters.Add(GenerateAccessParam(dynamicMap.TargetField, result));
                        }
                    }
                }
            }
            catch (SqlException)
            {
            }
        }


        /// <summary>
        /// Builds a typed OleDb parameter for an Access destination. A DateTime is sent as its
        /// string form with type Date. A byte array is sent as Binary sized to its length. A Guid
        /// or a string is sent as VarChar text. Anything else lets OleDb infer the type. A null
        /// value returns null instead of a parameter.
        /// </summary>
        private OleDbParameter GenerateAccessParam(string fieldName, object value)
        {
            if (value != null)
            {
                if (value is DateTime)
                {
                    return new OleDbParameter("@" + fieldName, OleDbType.Date) { Value = value.ToString() };
                }
                else if (value is byte[])
                {
                    // The arguments are size equal to the array length, input direction, not
                    // nullable, precision 0, scale 0, no source column, the current row version,
                    // and the array as the value.
                    return new OleDbParameter("@" + fieldName, OleDbType.Binary, ((byte[])value).Length, System.Data.ParameterDirection.Input, false, 0, 0, null, System.Data.DataRowVersion.Current, (byte[])value);
                }
                else if (value is Guid)
                {
                    return new OleDbParameter("@" + fieldName, OleDbType.VarChar) { Value = value.ToString() };
                }
                else if (value is string)
                {
                    return new OleDbParameter("@" + fieldName, OleDbType.VarChar) { Value = value.ToString() };
                }

                return new OleDbParameter("@" + fieldName, value);
            }

            return null;
        }

        /// <summary>
        /// Appends to the given list and returns that same list. Every function ignores its input.
        /// DateTime.Now and Guid.NewGuid run when parameters are bound, so each row gets fresh
        /// timestamps and a unique SyncGUID, which is what GetIDFromImportedData depends on.
        /// </summary>
        public List<MapBase> GenerateDefaultValues(List<MapBase> map)
        {
            map.Add(new DynamicFieldMapping((s) => { return DateTime.Now; }, "", "DateAdded"));
            map.Add(new DynamicFieldMapping((s) => { return DateTime.Now; }, "", "DateModified"));
            map.Add(new DynamicFieldMapping((s) => { return 0; }, "", "AddedUserID"));
            map.Add(new DynamicFieldMapping((s) => { return 0; }, "", "ModifiedUserID"));
            map.Add(new DynamicFieldMapping((s) => { return false; }, "", "Archived"));
            map.Add(new DynamicFieldMapping((s) => { return false; }, "", "Deleted"));
            map.Add(new DynamicFieldMapping((s) => { return false; }, "", "Queued"));
            map.Add(new DynamicFieldMapping((s) => { return false; }, "", "Demo"));
            map.Add(new DynamicFieldMapping((s) => { return 1; }, "", "VersionNumber"));
            map.Add(new DynamicFieldMapping((s) => { return 1; }, "", "CurrentVersion"));
            map.Add(new DynamicFieldMapping((s) => { return false; }, "", "__Draft"));
            map.Add(new DynamicFieldMapping((s) => { return false; }, "", "CreatedBySystem"));
            map.Add(new DynamicFieldMapping((s) => { return 0; }, "", "SyncStatus"));
            map.Add(new DynamicFieldMapping((s) => { return Guid.NewGuid(); }, "", "SyncGUID"));
            map.Add(new DynamicFieldMapping((s) => { return Guid.NewGuid(); }, "", "SyncVersionGUID"));
            return map;
        }

        public enum eTarget
        {
            Source,
            Destination
        }

        /// <summary>
        /// Returns an unopened connection from the chosen shared spec. It returns null for an empty
        /// connection string and for the CSV, Excel or unknown types. An unlisted target value
        /// falls back to Access with an empty string, which also gives null.
        /// </summary>
        public DbConnection SetUpConnection(eTarget target)
        {
            eConnectionType destinationConnectionType;
            string destinationConnectionString;

            switch (target)
            {
                case eTarget.Source:
                    destinationConnectionType = SourceConnection.ConnectionType;
                    destinationConnectionString = SourceConnection.ConnectionString;
                    break;

                case eTarget.Destination:
                    destinationConnectionType = DestinationConnection.ConnectionType;
                    destinationConnectionString = DestinationConnection.ConnectionString;
                    break;
                default:
                    destinationConnectionType = eConnectionType.Access;
                    destinationConnectionString = "";
                    break;
            }

            try
            {
                if (string.IsNullOrEmpty(destinationConnectionString))
                {
                    return null;
                }

                switch (destinationConnectionType)
                {
                    case eConnectionType.Access:

                        OleDbConnection cn = new OleDbConnection(destinationConnectionString);

                        return cn;

                    case eConnectionType.SQL:

                        return new SqlConnection(destinationConnectionString);

                    case eConnectionType.CSV:

                        return null;

                    case eConnectionType.Excel:

                        return null;

                    default:
                        return null;
                }
            }
            catch (SqlException Ex)
            {
                throw Ex;
            }
            catch (OleDbException Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Builds a new list on every call, so it can safely be returned from GetSpecificMap and
        /// extended per row. The first two entries rename columns, CertDate to CertiificateDate and
        /// CertNo to CertificateNumber. All the others keep the same name on both sides.
        /// </summary>
        public static List<MapBase> GetCertMainMapper()
        {
            return new List<MapBase>()
            {
                new FieldMapping("CertDate", "CertiificateDate"),
                new FieldMapping("CertNo", "CertificateNumber"),
                new FieldMapping("CompleteDate"),
                new FieldMapping("NoOfAddionalPages"),
                new FieldMapping("Title"),
                new FieldMapping("ClientName"),
                new FieldMapping("ClientPostCode"),
                new FieldMapping("DepartureNotes"),
                new FieldMapping("WorkDone"),
                new FieldMapping("LocationOfWorkDone"),
                new FieldMapping("PostCodeOfWorkDone"),
                new FieldMapping("ContractRef"),
                new FieldMapping("DesignName"),
                new FieldMapping("SupervisorName"),
                new FieldMapping("DesignNameDate"),
                new FieldMapping("SupervisorNameDate"),
                new FieldMapping("SubContractorTradingTitle"),
                new FieldMapping("SubContractorAddress"),
                new FieldMapping("SubContractorsPostCode"),
                new FieldMapping("SubContractorsELLATRANo"),
                new FieldMapping("SubContractorsELLATRABranchNo"),
                new FieldMapping("SubContractorsTelNo"),
                new FieldMapping("InAccordanceWithBS7671"),
                new FieldMapping("InAccordanceAmendedDate"),
                new FieldMapping("Reference"),
                new FieldMapping("FullName"),
                new FieldMapping("Position"),
                new FieldMapping("DeclarationDate"),
                new FieldMapping("EnrolmentRegistrationNo"),
                new FieldMapping("BranchNo"),
                new FieldMapping("AmendedDate"),
                new FieldMapping("ForAndOnBehalfOf"),
                new FieldMapping("Address"),
                new FieldMapping("InstallationIs"),
                new FieldMapping("VerificationOfExistingInstallation"),
                new FieldMapping("NextInspection"),
                new FieldMapping("CommentsOnInstallation"),
                new FieldMapping("ScheduleOfAdditionlRecords"),
                new FieldMapping("EstimatedAgeOfElectricalInstallation"),
                new FieldMapping("EvidenceOfAlterationsOrAdditions"),
                new FieldMapping("IfYesEstimatedAge"),
                new FieldMapping("DateOfPreviousInspection"),
                new FieldMapping("ElectricalInstallationCertificateNumber"),
                new FieldMapping("RecordsOfInstallAvaliable"),
                new FieldMapping("RecordsHeldBy"),
                new FieldMapping("PurposeOfReport"),
                new FieldMapping("ExtentOfElectricalInstallCoveredByReport"),
                new FieldMapping("AgreedLimitationsOnInspectionAndTesting"),
                new FieldMapping("SatisfactoryOrUnsatisfactory"),
                new FieldMapping("ReportConfirmedByName"),
                new FieldMapping("ReportConfirmedByDate"),
                new FieldMapping("ObservationsNoItemsAffectingSafety"),
                new FieldMapping("ObservationsFollowingRecomendations"),
                new FieldMapping("ObservationsRemedialWorkRecommendedFor"),
                new FieldMapping("ObservationsCorrectiveActionFor"),
                new FieldMapping("SummaryOfTheInspectionComments"),
                new FieldMapping("SummaryOfTheInspectionDate"),
                new FieldMapping("SummaryOfTheInspectionOverallAssessment"),
                new FieldMapping("OldID"),
                new FieldMapping("TypeOfDwelling"),
                new FieldMapping("DeclarationSatisfactoty"),
                new FieldMapping("NextInspectionType"),
                new FieldMapping("ContinuedCompliance"),
                new FieldMapping("CertExported"),
                new FieldMapping("CertExportedDate"),
                new FieldMapping("CertVoidBy"),
                new FieldMapping("DesignDepatureNotes"),
                new FieldMapping("DesignDepatureDate"),
                new FieldMapping("DesignerAddress"),
                new FieldMapping("SubContractorsTelephone"),
                new FieldMapping("SubContractorsFaxNo"),
                new FieldMapping("ClientTelNo"),
                new FieldMapping("DepatureDateString"),
                new FieldMapping("VoidReason"),
                new FieldMapping("PartPNumber"),
                new FieldMapping("Verififed"),
                new FieldMapping("ProjectReference"),
                new FieldMapping("GreenCertRef"),
                new FieldMapping("ImmediateActionForItems"),
                new FieldMapping("UrgentActionForItems"),
                new FieldMapping("InvestigationActionForItems"),
                new FieldMapping("ImprovementActionForItems"),
                new FieldMapping("Occupier"),
                new FieldMapping("PermittedExceptionsAppended"),
                new FieldMapping("RiskAssessmentAppended"),
                new FieldMapping("SpecialInstructionsPage"),
                new FieldMapping("SubContractorsEmail"),
                new FieldMapping("SubContractorsPerson"),
                new FieldMapping("ClientRefNo"),
                new FieldMapping("Complete"),
                new FieldMapping("CertVoid"),
                new FieldMapping("CertVoidDate")
            };
            }

        #endregion
    }

    #region Misc

    /// <summary>
    /// This is what F receives when a dynamic mapping's source is "SignatureWrapper".
    /// SetUpPameterValues fills EncryptedPassword from the source Password column.
    /// </summary>
    public class SignatureWrapper
    {
        public int oldID { get; set; }
        public string Name { get; set; }
        public string EncryptedPassword { get; set; }
        public string Position { get; set; }

        public SignatureWrapper(int oldId, string name, string encryptedPassword, string position)
        {
            oldID = oldId;
            Name = name;
            EncryptedPassword = encryptedPassword;
            Position = position;
        }
    }

    /// <summary>
    /// This is what F receives when a dynamic mapping's source is "AuxiliaryWrapper". Description
    /// comes from TemplateDescription, Category from TemplateCategory, and Location from
    /// LocationOfWorkDone.
    /// </summary>
    public class AuxiliaryWrapper
    {
        public int OldID { get; set; }
        public string ClientName { get; set; }
        public string Prefix { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string Location { get; set; }

        public AuxiliaryWrapper(int oldId, string client, string prefix, string desc, string category, string location)
        {
            OldID = oldId;
            ClientName = client;
            Prefix = prefix;
            Description = desc;
            Category = category;
            Location = location;
        }
    }

    /// <summary>
    /// Pairs a connection type with display text. ToString returns Description, so anything that
    /// shows the object as text shows that description.
    /// </summary>
    public class DataSourceConnections
    {
        /// <summary>
        /// A static, mutable list with two entries, Access and SQL Server, shared across the whole
        /// process.
        /// </summary>
        public static List<DataSourceConnections> SupportedDataProviders =
            new List<DataSourceConnections>()
            {
                new DataSourceConnections(){ProviderConnectionType = eConnectionType.Access,Description = "Microsoft Access (Microsoft Jet Engine)"},
                new DataSourceConnections(){ProviderConnectionType = eConnectionType.SQL,Description = "SQL Server"}
            };

        public eConnectionType ProviderConnectionType { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>
    /// Round-trips objects through XML text with XmlSerializer. Deserialize uses typeof(T), but
    /// Serialize uses the runtime type, so a derived instance is written with its own type.
    /// Serialize throws NullReferenceException on a null argument because of the GetType call.
    /// </summary>
    public class Serializer
    {
        public T Deserialize<T>(string input) where T : class
        {
            System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(T));

            using (StringReader sr = new StringReader(input))
            {
                return (T)ser.Deserialize(sr);
            }
        }

        public string Serialize<T>(T ObjectToSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(ObjectToSerialize.GetType());

            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, ObjectToSerialize);
                return textWriter.ToString();
            }
        }
    }

    #endregion

    #region Mapping classes

    /// <summary>
    /// TargetField serves as both the destination column name and the parameter name "@" plus
    /// TargetField, so it must be valid for both uses.
    /// </summary>
    public abstract class MapBase
    {
        public string TargetField { get; set; }
    }
    /// <summary>
    /// Binds the same value to every row. The constructor takes the value first and the target
    /// second.
    /// </summary>
    public class LiteralFieldMapping : MapBase
    {
        public object LiteralValue { get; set; }

        public LiteralFieldMapping(object v, string t)
        {
            LiteralValue = v;
            TargetField = t;
        }
    }

    /// <summary>
    /// Copies one source column straight to a target column. The constructors that take no target
    /// name use the source name for both. TargetType is not read during binding.
    /// </summary>
    public class FieldMapping : MapBase
    {
        public string SourceField { get; set; }
        public Type TargetType { get; set; }

        public FieldMapping(string s, string t)
        {
            SourceField = s;
            TargetField = t;
        }

        public FieldMapping(string s)
        {
            SourceField = s;
            TargetField = s;
        }

        public FieldMapping(string s, string t, Type type)
        {
            SourceField = s;
            TargetField = t;
            TargetType = type;
        }

        public FieldMapping(string s, Type type)
        {
            SourceField = s;
            TargetField = s;
            TargetType = type;
        }
    }

    public class DynamicFieldMapping : MapBase
    {
        public string SourceField { get; set; }

        public bool JSONOnly { get; set; }

        public bool IsGarroraDBProperty { get; set; }
        public string GarroraDbType { get; set; }

        /// <summary>
        /// Receives a source column value, a wrapper object, or null when SourceField is empty. Its
        /// return value is bound as the parameter. When TargetField is SyncGUID, it must not return
        /// null.
        /// </summary>
        public Func<object, object> F { get; set; }

        public DynamicFieldMapping(Func<object, object> f, string s, string t, bool jsonOnly = false,bool DbProperty=false,string dbType=null)
        {
            F = f;
            SourceField = s;
            TargetField = t;
            JSONOnly = jsonOnly;
            IsGarroraDBProperty = DbProperty;
            GarroraDbType = dbType;

        }
    }

    #endregion

    /// <summary>
    /// ProcessRow sets ID and Grouping to the new row ID and ForeignTable to the destination table,
    /// then stores the item under the source row's old ID.
    /// </summary>
    public class IDGroupingItemBase
    {
        public int ID { get; set; }
        public int Grouping { get; set; }
        public string ForeignTable { get; set; }
    }
}
