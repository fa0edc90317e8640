/*
 * Records diagnostic messages as rows of a database table through the TBase persistence machinery,
 * and also writes them to log files. The static Write overloads all lead to one method. It filters
 * by the configured debug level and output flags, builds a new row, fills in the caller's file,
 * method and line from the stack, and calls Update. UpdateSpecific then stamps machine and version
 * data and writes the columns. The force variants skip the level check, and a failed save is
 * written to the debug file instead. Static readers fetch rows by id or newest first, and a shared
 * stopwatch times code between TimerStart and TimerStop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Web;
using System.IO;
using WF = System.Windows.Forms;
using System.Diagnostics;
using Garrora.Data;
using System.Reflection;
using ic = System.Collections;
using System.Runtime.Serialization.Formatters.Binary;

namespace Garrora.Data
{
    /// <summary>
    /// Lock and Unlock both return false, and the constructor turns object locking off, so debug
    /// rows are saved without locking.
    /// </summary>
    public class TDebug : TBase
    {
        /// <summary>
        /// The table and friendly names come from shared metadata keyed by this type, read once
        /// when the class is first used.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TDebug)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TDebug)].FriendlyName;

        private string _Message;
        private int _LineNumber;
        private string _MethodName;
        private string _FileName;
        private string _ApplicationVersion;
        private string _CoreVersion;
        private string _MachineName;
        private int _DebugLevel;

        #region Locking
        public override bool Lock()
        {
            return false;
        }
        public override bool Unlock()
        {
            return false;
        }
        #endregion
        #region friendly name
        protected override string GetObjectFriendlyName { get { return TDebug.FriendlyName; } }
        protected override string GetDatabaseTableName { get { return TDebug.DatabaseTableName; } }
        #endregion

        #region properties
        public string Message
        {
            get { return this._Message; }
            // Message, LineNumber, MethodName, FileName and DebugLevel run the parameterless check
            // and then always assign. The version properties below assign only when the check on
            // old and new values passes, and then report the change.
            set { this.propertyChangeChecks(); this._Message = value; }
        }

        public int LineNumber
        {
            get { return this._LineNumber; }
            set { this.propertyChangeChecks(); this._LineNumber = value; }
        }

        public string MethodName
        {
            get { return this._MethodName; }
            set { this.propertyChangeChecks(); this._MethodName = value; }
        }

        public string FileName
        {
            get { return this._FileName; }
            set { this.propertyChangeChecks(); this._FileName = value; }
        }

        public string ApplicationVersion
        {
            get { return this._ApplicationVersion; }
            // The name handed to afterPropertyChanged comes from reflection on the setter itself,
            // so it is "set_ApplicationVersion", not "ApplicationVersion".
            set { if (this.propertyChangeChecks(this, this._ApplicationVersion, value, "ApplicationVersion")) { this._ApplicationVersion = value; this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        public string CoreVersion
        {
            get { return this._CoreVersion; }
            set { if (this.propertyChangeChecks(this, this._CoreVersion, value, "CoreVersion")) { this._CoreVersion = value; this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        /// <summary>
        /// There is no setter. UpdateSpecific fills the field from the user info on each save, and
        /// the read methods load it from the row.
        /// </summary>
        public string MachineName
        {
            get { return this._MachineName; }
        }

        public int DebugLevel
        {
            get { return this._DebugLevel; }
            set { this.propertyChangeChecks(); this._DebugLevel = value; }
        }
        #endregion
        #region constructors
        /// <summary>
        /// Chains with ID -1, so no database read happens; the write methods use this to start a
        /// new row.
        /// </summary>
        public TDebug()
            : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// A positive ID loads that row at once. Zero or a negative ID leaves an empty object with
        /// only the table name set.
        /// </summary>
        public TDebug(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            this.UseLockingForThisObject = false;
            this._databaseTableName = TDebug.DatabaseTableName;
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }
        #endregion
        #region static public methods

        public static TDebug GetMostRecent(string databaseGUID, string filename)
        {
            // Takes the highest id matching the database GUID and file name; the values are
            // formatted straight into the query text by Sql.Format.
            int? id = Sql.ExecuteGetFirstValue(Sql.Format("select max(id) from debug where _SKYNET_DatabaseGUID = '{0}' and filename = '{1}' {!dad} ", databaseGUID, filename));
            // With an id, the full row is loaded through the reading constructor with the Active
            // option. With no id coming back, the method returns null.
            if (id.HasValue) return new TDebug(id.Value, TBase.eReadOptions.Active);
            return null;
        }
        /// <summary>
        /// Same lookup as above, with the method name as an extra filter.
        /// </summary>
        public static TDebug GetMostRecent(string databaseGUID, string filename, string methodName)
        {
            int? id = Sql.ExecuteGetFirstValue(Sql.Format("select max(id) from debug where _SKYNET_DatabaseGUID = '{0}' and filename = '{1}' and methodName = '{2}' {!dad} ", databaseGUID, filename, methodName));
            if (id.HasValue) return new TDebug(id.Value, TBase.eReadOptions.Active);
            return null;
        }
        /// <summary>
        /// When TDbConfig.www is set, the message is written in bold into the current HTTP
        /// response. Otherwise a modal message box shows it and blocks the caller until it is
        /// closed.
        /// </summary>
        public static void Popup(string message)
        {
            if (TDbConfig.www)
            {
                System.Web.HttpContext.Current.Response.Write(string.Format("<b>{0}</b><br/>", message));
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(message);
            }
        }
        /// <summary>
        /// Logs at the Everything level; whether the message is kept still depends on the threshold
        /// check in the main Write.
        /// </summary>
        public static void Write(string message)
        {
            TDebug.Write(Core.eDebugType.Everything, message);
        }
        public static void Write(string message, string methodName)
        {
            TDebug.Write(Core.eDebugType.Everything, message, "", methodName, 0);
        }

        public static void Write(Core.eDebugType dt, string message)
        {
            TDebug.Write(dt, message, "", "", 0);
        }

        /// <summary>
        /// The worker behind the Write overloads. Caller details in the saved row are read from the
        /// stack, not taken from these parameters. Every exception, including a null message, is
        /// swallowed by the outer catch, so logging never breaks the caller.
        /// </summary>
        public static void Write(Core.eDebugType dt, string message, string fileName, string methodName, int lineNumber)
        {
            try
            {
                // Relies on the numeric order of the enum: a type whose value is below the
                // configured DebugLevel is dropped without any output.
                if (dt >= TDbConfig.Debug.DebugLevel)
                {
                    // added the [debug] check because a message in a debug the data object can cause an infinite loop because of 
                    // we the debug table being filtered by the active databases
                    // it means the debug table does not show the archived records. if we add an archived debug record
                    // that causes another add to the debug table and so on.
                    if (((TDbConfig.Debug.DebugOutputMethods & Core.Const.DebugOutputMethods.DATABASE)) > 0
                        && message.ToLower().IndexOf("[debug]") < 0 && DebugTableExisits)
                    {
                        // Any failure while building or saving the row sends a marker line and
                        // then the message to the debug file, so the message still lands
                        // somewhere.
                        try
                        {
                            // A new, unsaved object with ID -1; Add is called on it before any
                            // field is set.
                            TDebug r = new TDebug();
                            r.Add(false);
                            r.Message = message;
                            // Each lookup uses its own throwaway TDebug. GetCallingStackFrame
                            // skips frames that belong to this type, so the frame found is the
                            // nearest caller in the same namespace outside this class.
                            r.FileName = new TDebug().GetMethodFileName();
                            r.MethodName = new TDebug().GetMethodMethodName();
                            r.LineNumber = new TDebug().GetMethodLineNumber();

                            // if all the fields aren't there we have to get the debug to a file
                            r.Update();

                        }
                        catch (Exception e)
                        {
                            WriteToFile(@"*** File to file because SQL exception [" + e.Message + @"]");
                            WriteToFile(message);
                        }
                    }
                    // File output does not depend on the database branch. With both flags set and
                    // a failed save, the message is written to the file twice: once by the catch
                    // above and once here.
                    if ((TDbConfig.Debug.DebugOutputMethods & Core.Const.DebugOutputMethods.FILE) > 0)
                    {
                        TDebug.WriteToFile(message);
                    }
                }
            }
            catch (Exception)
            {
                // just swallow it
            }
        }
        /// <summary>
        /// Writes to a file chosen by the caller, with a month-first timestamp, whatever the level
        /// or output flags; I/O errors are swallowed.
        /// </summary>
        public static void WriteForceToFile(string fileName, string message)
        {
            try
            {
                StreamWriter sw = File.AppendText(fileName);
                sw.WriteLine(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff") + ": " + message);
                sw.Close();
            }
            catch (Exception)
            {
                // just swallow it
            }
        }

        /// <summary>
        /// Logs the debug no matter of the debug level
        /// </summary>
        /// <param name="message">Message to log</param>
        public static void WriteIfGarrora(string message)
        {
            // Logs only when the activation company name equals one of two fixed names; for any
            // other name the message is dropped.
            if (TContext.Current.ActivationInfo.CompanyName == "Garrora Limited" || TContext.Current.ActivationInfo.CompanyName == "Sam Sample")
            {
                TDebug.WriteForceQuick(message);
            }
        }


        /// <summary>
        /// Saves only the message text, with no stack lookups and no level or output checks. If
        /// DebugTableExisits is false, nothing is written at all, not even to a file.
        /// </summary>
        private static void WriteForceQuick(string message)
        {

            // added the [debug] check because a message in a debug the data object can cause an infinite loop because of 
            // we the debug table being filtered by the active databases
            // it means the debug table does not show the archived records. if we add an archived debug record
            // that causes another add to the debug table and so on.
            if (DebugTableExisits)
            {
                try
                {
                    TDebug r = new TDebug();
                    r.Add(false);
                    r.Message = message;

                    // if all the fields aren't there we have to get the debug to a file
                    r.Update();
                }
                catch (Exception e)
                {
                    WriteToFile(@"*** File to file because SQL exception [" + e.Message + @"]");
                    WriteToFile(message);
                }
            }

        }
        public static void WriteForce(string message)
        {
            TDebug.WriteForce(message, "");
        }
        /// <summary>
        /// Ignores the level and output flags. The caller details are best effort: a failure in the
        /// stack lookups is swallowed, so the message is still saved.
        /// </summary>
        public static void WriteForce(string message, string methodName)
        {

            // added the [debug] check because a message in a debug the data object can cause an infinite loop because of 
            // we the debug table being filtered by the active databases
            // it means the debug table does not show the archived records. if we add an archived debug record
            // that causes another add to the debug table and so on.
            if (DebugTableExisits)
            {
                try
                {
                    TDebug r = new TDebug();
                    r.Add(false);
                    r.Message = message;
                    try
                    {
                        r.FileName = new TDebug().GetMethodFileName();
                        // The method name is looked up from the stack only when no methodName is
                        // supplied.
                        if (string.IsNullOrEmpty(methodName))
                        {
                            r.MethodName = new TDebug().GetMethodMethodName();
                        }
                        r.LineNumber = new TDebug().GetMethodLineNumber();
                    }
                    catch (Exception)
                    {

                    }

                    // if all the fields aren't there we have to get the debug to a file
                    r.Update();

                }
                catch (Exception e)
                {
                    WriteToFile(@"*** File to file because SQL exception [" + e.Message + @"]");
                    WriteToFile(message);
                }
            }

        }

        /// <summary>
        /// Appends to an error log in the user's temp folder, stamped with the default date format;
        /// any failure is ignored.
        /// </summary>
        static public void WriteToFileInTemp(string s)
        {
            try
            {
                StreamWriter sw = File.AppendText(Path.GetTempPath() + "\\garrora.error.log");
                sw.WriteLine(DateTime.Now.ToString() + ": " + s);
                sw.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Appends to the configured debug file with a day-first timestamp; I/O errors are
        /// swallowed, so file logging cannot raise.
        /// </summary>
        private static void WriteToFile(string s)
        {
            try
            {
                StreamWriter sw = File.AppendText(TConst.DEBUG_FILE);
                sw.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss.ffff") + ": " + s);
                sw.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A single static stopwatch, so only one timing runs at a time: a second TimerStart resets
        /// the first.
        /// </summary>
        static Stopwatch debugStopwatch;

        /// <summary>
        /// The stopwatch is created on first use, then reset and started. The start message is
        /// logged before timing begins, so its cost is not counted.
        /// </summary>
        public static void TimerStart(bool consoleOnly)
        {
            TDebug._write(consoleOnly, "Timer started");
            if (debugStopwatch == null) debugStopwatch = new Stopwatch();
            debugStopwatch.Reset();
            debugStopwatch.Start();
        }
        public static long TimerStop(bool consoleOnly)
        {
            return TimerStop(consoleOnly, "");
        }
        /// <summary>
        /// Needs a prior TimerStart, because the stopwatch is created there. For 250 elapsed ms, an
        /// empty label logs "TIMER END: 250ms" and the label "Load" logs "Load: 250ms".
        /// </summary>
        public static long TimerStop(bool consoleOnly, string s)
        {

            debugStopwatch.Stop();
            long d = debugStopwatch.ElapsedMilliseconds;
            if (s == "")
            {
                TDebug._write(consoleOnly, "TIMER END: " + d.ToString() + "ms");
            }
            else
            {
                TDebug._write(consoleOnly, s + ": " + d.ToString() + "ms");
            }
            return d;
        }

        /// <summary>
        /// The text always goes to the console; consoleOnly only decides whether it also goes
        /// through Write at the Everything level.
        /// </summary>
        private static void _write(bool consoleOnly, string s)
        {
            if (!consoleOnly)
            {
                TDebug.Write(s);
            }
            Console.WriteLine(s);
        }

        /// <summary>
        /// Reads the elapsed milliseconds without stopping the stopwatch, so it can be called
        /// mid-timing; TimerStart must have run first.
        /// </summary>
        public static double TimerDuration()
        {
            return debugStopwatch.ElapsedMilliseconds;
        }
        #endregion
        #region static list
        /// <summary>
        /// Rows with an id above minID for one database GUID, in whatever order the database
        /// returns them.
        /// </summary>
        public static List<TDebug> GetList(string databaseGUID, int minID)
        {
            return TDebug.GetList(Sql.Format("select * from {0} where id > {1} and _SKYNET_DatabaseGUID = '{2}' {!dad}", TDebug.DatabaseTableName, minID, databaseGUID));
        }
        /// <summary>
        /// The newest rows by descending id; for example, top 50 gives the 50 highest ids for that
        /// GUID.
        /// </summary>
        public static List<TDebug> GetListTop(string databaseGUID, int top)
        {
            return TDebug.GetList(Sql.Format("select top {1} * from {0} where _SKYNET_DatabaseGUID = '{2}' {!dad} order by id desc", TDebug.DatabaseTableName, top, databaseGUID));
        }
        public static List<TDebug> GetList(string databaseGUID, string originatorDBGUID, int minID)
        {
            return TDebug.GetList(Sql.Format("select * from {0} where id > {1} and _SKYNET_DatabaseGUID = '{2}' and OriginatorDBGUID = '{3}' {!dad}", TDebug.DatabaseTableName, minID, databaseGUID, originatorDBGUID));
        }
        public static List<TDebug> GetListTop(string databaseGUID, string originatorDBGUID, int top)
        {
            return TDebug.GetList(Sql.Format("select top {1} * from {0} where _SKYNET_DatabaseGUID = '{2}' and OriginatorDBGUID = '{3}' {!dad} order by id desc", TDebug.DatabaseTableName, top, databaseGUID, originatorDBGUID));
        }
        /// <summary>
        /// Opens a reader through GetListStart and loads each row into a new TDebug via LoadData.
        /// GetListEnd runs in finally, so the reader and connection close even if loading throws. A
        /// null reader gives an empty list.
        /// </summary>
        private static List<TDebug> GetList(string sqlText)
        {
            TDebug o = new TDebug();
            List<TDebug> returnList = new List<TDebug>();
            TSuperBase.DbContainer dbcon = new TSuperBase.DbContainer();
            int top = -1;

            try
            {
                dbcon = TSuperBase.GetListStart(sqlText);

                if ((dbcon.dataReader) == null)
                {
                    return returnList;
                }
                int row = 0;
                while ((dbcon.dataReader).Read())
                {
                    row += 1;
                    o = new TDebug();
                    o.LoadData(dbcon.dataReader, false);
                    returnList.Add(o);
                    if (top >= 0 && row >= top)
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbcon);
            }
            return returnList;
        }
        #endregion
        #region Abstract Methods
        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting a debug row archives it instead of removing it.
            return eDeleteMethod.Archive;
        }
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            int VersionNo = this.VersionNumber;
            ArrayList alChanges = new ArrayList();
            TUserInfo ui = TBase.GetUserInfo();
            // Machine name and versions are set on the fields directly on every save, before the
            // change test. They reflect the saving process and do not count as a change on their
            // own.
            this._MachineName = ui.MachineName;
            this._ApplicationVersion = TContext.Current.ApplicationVersion;
            this._CoreVersion = TContext.Current.CoreVersion;

            // Columns are written only if something changed, and the version number from DoUpdate
            // is copied back.
            if (this.SomethingChanged)
            {
                alChanges.Add(new TBase.columnInfo("message", this.Message));
                alChanges.Add(new TBase.columnInfo("Filename", this.FileName));
                alChanges.Add(new TBase.columnInfo("MethodName", this.MethodName));
                alChanges.Add(new TBase.columnInfo("LineNumber", this.LineNumber));
                alChanges.Add(new TBase.columnInfo("ApplicationVersion", this.ApplicationVersion));
                alChanges.Add(new TBase.columnInfo("CoreVersion", this.CoreVersion));
                alChanges.Add(new TBase.columnInfo("MachineName", this.MachineName));
                alChanges.Add(new TBase.columnInfo("DebugLevel", this.DebugLevel));
                this.DoUpdate(alChanges, ref VersionNo, false);
                this.VersionNumber = VersionNo;
            }
        }
        protected override void ReadDatabase()
        {
            // Loads the row for this object's ID. If no row matches, the fields keep their current
            // values.
            DbDataReader dr = this.ReadDbRow();
            if (dr != null)
            {
                try
                {
                    if (dr.Read())
                    {
                        // ID is converted directly; the other columns go through
                        // TBase.AssignValue, which also receives the field's current value.
                        this._ID = Convert.ToInt32(dr["ID"]);
                        this._LineNumber = TBase.AssignValue(this._LineNumber, dr["LineNumber"]);
                        this._FileName = TBase.AssignValue(this._FileName, dr["FileName"]);
                        this._MethodName = TBase.AssignValue(this._MethodName, dr["MethodName"]);
                        this._Message = TBase.AssignValue(this._Message, dr["Message"]);
                        this._ApplicationVersion = TBase.AssignValue(this._ApplicationVersion, dr["ApplicationVersion"]);
                        this._CoreVersion = TBase.AssignValue(this._CoreVersion, dr["CoreVersion"]);
                        this._MachineName = TBase.AssignValue(this._MachineName, dr["MachineName"]);
                        this._DateAdded = TBase.AssignValue(this._DateAdded, dr["DateAdded"]);
                        this._DateModified = TBase.AssignValue(this._DateModified, dr["DateModified"]);
                        this._DebugLevel = TBase.AssignValue(this._DebugLevel, dr["DebugLevel"]);
                    }
                }
                finally
                {
                    // The reader and connection are closed here even when a conversion above
                    // throws.
                    dr.Close();
                    this.CloseConnection();
                }
            }
        }
        /// <summary>
        /// Fills the fields for one row of a list query, and reads fewer columns than ReadDatabase.
        /// A missing column raises IndexOutOfRangeException, which is passed to MissingColumnError
        /// instead of propagating.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._LineNumber = TBase.AssignValue(this._LineNumber, dr["LineNumber"]);
                this._FileName = TBase.AssignValue(this._FileName, dr["FileName"]);
                this._MethodName = TBase.AssignValue(this._MethodName, dr["MethodName"]);
                this._Message = TBase.AssignValue(this._Message, dr["Message"]);
                this._ApplicationVersion = TBase.AssignValue(this._ApplicationVersion, dr["ApplicationVersion"]);
                this._CoreVersion = TBase.AssignValue(this._CoreVersion, dr["CoreVersion"]);
                this._MachineName = TBase.AssignValue(this._MachineName, dr["MachineName"]);
            }
            catch (IndexOutOfRangeException e)
            {
                TBase.MissingColumnError(TDebug.DatabaseTableName, e.Message);
            }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Skips two frames, this method and its direct caller inside TDebug. It then takes the
        /// first frame whose declaring type shares TDebug's namespace but is neither TDebug nor an
        /// interface, and returns null if none does. The true flag asks for file and line data,
        /// which needs debug symbols.
        /// </summary>
        private StackFrame GetCallingStackFrame()
        {

            StackFrame s = null;
            StackTrace t = new StackTrace(2, true);
            Type ourType = this.GetType();
            foreach (StackFrame sf in t.GetFrames())
            {
                Type type = sf.GetMethod().DeclaringType;
                if ((type != ourType) && (type.Namespace == ourType.Namespace)
                    && (!type.IsInterface))
                {
                    s = sf;
                    break;
                }
            }
            return s;
        }

        /// <summary>
        /// Gives "-- unknown --" when there is no frame and an empty string when the frame has no
        /// file data. Otherwise it keeps only the part after the last backslash, so a path ending
        /// in "\Data\TItem.cs" becomes "TItem.cs".
        /// </summary>
        private string GetMethodFileName()
        {

            string filename = "-- unknown --";
            StackFrame sf = this.GetCallingStackFrame();
            if (sf != null)
            {
                sf.GetMethod();
                filename = sf.GetFileName();
                if (filename != null)
                {
                    filename = filename.Substring(filename.LastIndexOf('\\') + 1);
                }
                else
                {
                    filename = "";
                }
            }

            return filename;
        }
        /// <summary>
        /// Gives "-- unknown --" when there is no frame and an empty string when the frame has no
        /// method.
        /// </summary>
        private string GetMethodMethodName()
        {
            string methodName = "-- unknown --";
            StackFrame sf = this.GetCallingStackFrame();
            if (sf != null)
            {
                MethodBase mb = sf.GetMethod();
                methodName = ((mb != null) ? mb.Name : "");
            }
            return methodName;
        }
        /// <summary>
        /// Gives 0 when there is no frame; GetFileLineNumber also returns 0 when line data is
        /// missing.
        /// </summary>
        private int GetMethodLineNumber()
        {
            int line = 0;
            StackFrame sf = this.GetCallingStackFrame();
            if (sf != null)
            {
                line = sf.GetFileLineNumber();
            }
            return line;
        }
        #endregion
    }
}
