/*
 * Stores reported exception messages with one row per distinct message text, matched by the MD5
 * hash of that text. AddRemoteException is the entry point. It hashes the message and counts rows
 * with that hash. On the first report it creates a row with Count 1. On a repeat it loads the
 * first matching row, adds one to Count and moves LastVersionSeen forward if the reported version
 * is higher. UpdateSpecific recomputes MD5Hash from Message on every save, which keeps the stored
 * hash consistent with the lookup. GetList returns the rows not yet marked Complete, newest first.
 */
using Core;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace Garrora.Data
{
    /// <summary>
    /// One row per distinct exception message, keyed by the MD5 hash of the message text. Count
    /// records how many times the message has been reported.
    /// </summary>
    public class TRemoteException : TBase
    {
        /// <summary>
        /// Number of times the message has been reported: set to 1 on the first report and
        /// incremented on each repeat.
        /// </summary>
        private int _Count = default(int);

        private string _Message = default(string);

        private string _Notes = default(string);

        /// <summary>
        /// Filled from the database on load, but a save always replaces it with the hash of
        /// Message.
        /// </summary>
        private string _MD5Hash = default(string);

        /// <summary>
        /// Highest dotted version reported for this message, kept as text. It is compared with new
        /// reports through VersionInfo.
        /// </summary>
        private string _LastVersionSeen = default(string);

        /// <summary>
        /// Rows with Complete set are left out of GetList.
        /// </summary>
        private bool _Complete = default(bool);

        private int _CompleteInVersionID = default(int);




        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRemoteException)].DatabaseTable;

        public static string FriendlyName=TConst.ObjectMetadata[typeof(TRemoteException)].FriendlyName;

        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }

        [DatabaseFieldName("Count")]
        public int Count
        {
            get
            {
                return _Count;
            }
            set
            {
                if (propertyChangeChecks(this, _Count, value, "Count"))
                {
                    _Count = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("Message")]
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                if (propertyChangeChecks(this, _Message, value, "Message"))
                {

                    _Message = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("Notes")]
        public string Notes
        {
            get
            {
                return _Notes;
            }
            set
            {
                if (propertyChangeChecks(this, _Notes, value, "Notes"))
                {

                    _Notes = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Assigning this changes only the in-memory value. UpdateSpecific ignores it and writes
        /// the hash of Message instead.
        /// </summary>
        [DatabaseFieldName("MD5Hash")]
        public string MD5Hash
        {
            get
            {
                return _MD5Hash;
            }
            set
            {
                if (propertyChangeChecks(this, _MD5Hash, value, "MD5Hash"))
                {

                    _MD5Hash = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("LastVersionSeen")]
        public string LastVersionSeen
        {
            get
            {
                return _LastVersionSeen;
            }
            set
            {
                if (propertyChangeChecks(this, _LastVersionSeen, value, "LastVersionSeen"))
                {

                    _LastVersionSeen = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("Complete")]
        public bool Complete
        {
            get
            {
                return _Complete;
            }
            set
            {
                if (propertyChangeChecks(this, _Complete, value, "Complete"))
                {
                    _Complete = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("CompleteInVersionID")]
        public int CompleteInVersionID
        {
            get
            {
                return _CompleteInVersionID;
            }
            set
            {
                if (propertyChangeChecks(this, _CompleteInVersionID, value, "CompleteInVersionID"))
                {
                    _CompleteInVersionID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);

                }
            }
        }


        #region New
        public TRemoteException() : this(-1, eReadOptions.none)
        {
        }

        public TRemoteException(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            this._keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }
        #endregion

        #region AddRemoteException

        /// <summary>
        /// Records the report with no version, so LastVersionSeen stays as it is on a repeat.
        /// </summary>
        public static int AddRemoteException(string exceptionMessage)
        {
            return AddRemoteException(exceptionMessage, "");
        }

        public static int AddRemoteException(string exceptionMessage, string version)
        {
            // The first query stores the number of matching rows here, and the second stores the
            // ID of a matching row.
            int? IDToUseO;
            int IDToUse = 0;

            // The message is hashed here with the same function UpdateSpecific uses to fill
            // MD5Hash, so lookups match stored rows. The hash is placed inside quotes in the SQL.
            IDToUseO = Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from [RemoteException] where MD5Hash = '{0}' {!dad}", TCrypt.CalculateMD5Hash(exceptionMessage)));

            // This blank object is used only on the first-report path. On a repeat it is replaced
            // by the row loaded from the database.
            TRemoteException S = new TRemoteException();
            
            // The first sighting creates the row with Count 1. Message is set before Update so
            // that UpdateSpecific can hash it.
            if (IDToUseO.Value == 0)
            {
                S.Add();
                S.Message = exceptionMessage;
                S.LastVersionSeen = version;
                S.Count = 1;
                S.Update();
                // Update assigns the new row's ID, which becomes the return value.
                IDToUse = S.ID;
            }
            else
            {
                // If several rows share the hash, only the first id returned is incremented.
                IDToUseO = Sql.ExecuteGetFirstValue(Sql.Format("select id from [RemoteException] where MD5Hash = '{0}' {!dad}", TCrypt.CalculateMD5Hash(exceptionMessage)));

                // Null means no row matched this select even though the earlier count was above
                // zero. In that case nothing is updated and 0 is returned.
                if (IDToUseO != null)
                {
                    // The row is read with the Active option before Count and LastVersionSeen are
                    // changed.
                    S = new TRemoteException(IDToUseO.Value, eReadOptions.Active);
                    // An empty version never changes LastVersionSeen, but Count is still
                    // incremented.
                    if (version != "")
                    {
                        // VersionInfo throws for a version that does not have four numeric parts.
                        // The empty catch swallows this, so LastVersionSeen keeps its old value
                        // and Count is still incremented. For example, "2.1" fails while the third
                        // part is being read.
                        try
                        {
                            if (string.IsNullOrEmpty(S.LastVersionSeen))
                                S.LastVersionSeen = version;
                            else
                            {
                                // Check whether we should update the version number.
                                VersionInfo NewVersion = new VersionInfo(version);
                                VersionInfo CurrentVersion = new VersionInfo(S.LastVersionSeen);
                                bool NewNumberHigher = false;

                                if (NewVersion.Major != CurrentVersion.Major)
                                    NewNumberHigher = NewVersion.Major > CurrentVersion.Major;
                                else if (NewVersion.Minor != CurrentVersion.Minor)
                                    NewNumberHigher = NewVersion.Minor > CurrentVersion.Minor;
                                else if (NewVersion.Revision != CurrentVersion.Revision)
                                    NewNumberHigher = NewVersion.Revision > CurrentVersion.Revision;
                                else
                                    NewNumberHigher = NewVersion.Build > CurrentVersion.Build;

                                if (NewNumberHigher)
                                    S.LastVersionSeen = version;
                            }
                        }
                        catch
                        {
                        }
                    }
                    // The increment goes through the getter and the setter, so it passes the
                    // change check and marks the object for saving by Update.
                    S.Count++;
                    S.Update();
                    IDToUse = S.ID;
                }
            }

            // The result is 0 only when the second lookup finds no row.
            return IDToUse;
        }

        /// <summary>
        /// Parses a dotted version string into four integers taken from the first four parts. Any
        /// parts after the fourth are ignored. Fewer than four parts throws
        /// IndexOutOfRangeException, and a part that is not a number throws from Convert.ToInt32.
        /// </summary>
        private class VersionInfo
        {
            public string Version;
            public int Major;
            public int Minor;
            public int Revision;
            public int Build;

            public VersionInfo(string version)
            {
                // The original text is kept so ToString returns it unchanged.
                Version = version;
                string[] VersionSplit = version.Split('.');
                Major = System.Convert.ToInt32(VersionSplit[0]);
                Minor = System.Convert.ToInt32(VersionSplit[1]);
                Revision = System.Convert.ToInt32(VersionSplit[2]);
                Build = System.Convert.ToInt32(VersionSplit[3]);
            }

            public override string ToString()
            {
                return Version;
            }
        }

        #endregion

        #region GetList

        public static List<TRemoteException> GetList()
        {
            // Only reports not yet marked Complete are listed.
            return GetListSQL(Sql.Format("select * from {0} where [Complete]={false} {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Loads each returned row into a new object without setting a parent, then sorts the list
        /// in memory. GetListEnd in the finally block releases the reader on the early return and
        /// when an exception occurs.
        /// </summary>
        private static List<TRemoteException> GetListSQL(string sqlText)
        {
            List<TRemoteException> result = new List<TRemoteException>();
            TRemoteException o = new TRemoteException();
            DbContainer dbContainer = new DbContainer();
            // At -1 the row limit below never applies, so every row is read.
            int MaxRows = -1;

            try
            {
                dbContainer = TBase.GetListStart(sqlText, null, null, false);
                // A null reader gives an empty list.
                if (dbContainer.dataReader == null)
                    return result;

                int rows = 0;
                while (dbContainer.dataReader.Read())
                {
                    rows += 1;
                    o = new TRemoteException();
                    o.LoadData(dbContainer.dataReader, false);
                    result.Add(o);
                    if (MaxRows >= 0)
                        if (rows >= MaxRows)
                            break;
                }

                // Sorted newest first by DateAdded.
                result.Sort(delegate (TRemoteException a, TRemoteException b)
                {
                    // Comparing b to a instead of a to b reverses the order, so later DateAdded
                    // values come first.
                    return b.DateAdded.CompareTo(a.DateAdded);
                });
            }
            finally
            {
                TBase.GetListEnd(dbContainer, null);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Deleting a report archives its row instead of removing it.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            System.Collections.ArrayList columnsInfo = new System.Collections.ArrayList();
            int DraftAndVersionToUse = VersionNumber;
            // When nothing changed and this is not a draft save, no columns are written and ID and
            // VersionNumber stay as they are.
            if ((this.SomethingChanged || isDraft))
            {
                // MD5Hash is always derived from Message on save, so any value assigned to the
                // MD5Hash property is ignored. An empty or null Message stores an empty hash.
                string M = "";
                if (!string.IsNullOrEmpty(Message))
                    M = Core.TCrypt.CalculateMD5Hash(Message);

                columnsInfo.Add(new columnInfo("Count", Count));
                columnsInfo.Add(new columnInfo("Message", Message));
                columnsInfo.Add(new columnInfo("Notes", Notes));
                columnsInfo.Add(new columnInfo("MD5Hash", M));
                columnsInfo.Add(new columnInfo("LastVersionSeen", LastVersionSeen));
                columnsInfo.Add(new columnInfo("Complete", Complete));
                columnsInfo.Add(new columnInfo("CompleteInVersionID", CompleteInVersionID));
                // DoUpdate returns the row ID and passes back the version number through the ref
                // argument. Both are copied onto the object.
                ID = DoUpdate(columnsInfo, ref DraftAndVersionToUse, isDraft);
                VersionNumber = DraftAndVersionToUse;
            }
        }

        /// <summary>
        /// The fields are assigned directly without the setters, so loading raises no change
        /// notifications. If a column is missing, the reader throws and MissingColumnError reports
        /// it, while fields assigned before that column keep their loaded values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Count = AssignValue(_Count, dr["Count"]);
                _Message = AssignValue(_Message, dr["Message"]);
                _Notes = AssignValue(_Notes, dr["Notes"]);
                _MD5Hash = AssignValue(_MD5Hash, dr["MD5Hash"]);
                _LastVersionSeen = AssignValue(_LastVersionSeen, dr["LastVersionSeen"]);
                _Complete = AssignValue(_Complete, dr["Complete"]);
                _CompleteInVersionID = AssignValue(_CompleteInVersionID, dr["CompleteInVersionID"]);
            }
            catch (System.IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
