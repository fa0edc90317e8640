using Garrora.Interfaces;
namespace Garrora.Data {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Runtime.Serialization;
    using Garrora.Printing;

    /// <summary>
    /// Class to hold privleges
    /// because all privileges are set per user only, we have to use some structure to contain & manage them
    /// </summary>
    [DataContract]
    public class TGroupPriv : TBase, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, IIsSyncable
    {
        public new static string DatabaseTableName = TConst.ObjectMetadata[typeof(TGroupPriv)].DatabaseTable;
        public new static string FriendlyName = TConst.ObjectMetadata[typeof(TGroupPriv)].FriendlyName;


        private int _GroupID;
        private string _PrivName;

        public bool CheckPrivOnUpdate = true;

        #region Generic init/private tables etc
        /// <summary>
        /// this inserts the default group privileges when a new database is first set up
        /// </summary>
        public static void InsertDefaults()
        {
            List<TPrivilege> Privs = TPrivilege.GetList();

            //first we want to set admin to be able to do stuff, this is basically the admin version of stuff that any users should be able to do
            var adminCanDo = new TGroup(TGroup.GetID("Admin"));

            foreach (TPrivilege p in Privs)
            {
                // Admin gets every privilege except those whose Class is the remote or jobs class;
                // those are left to the dedicated groups set up below.
                if (p.Class != "Garrora Remote" && p.Class != "Garrora Jobs")
                {
                    // The constructor with createIfNotFound true writes the row itself when
                    // (GroupID, PrivName) is missing, so the unused local is intended. Rows are
                    // written without privilege checks and without network notify.
                    var udefaultAll = new TGroupPriv(adminCanDo.ID, p.Enum.ToString(), true, true, false, false);
                }
            }
            // Update is called after the loop, so the group rows written above already exist when
            // the group itself is saved.
            adminCanDo.Update();

            //setup garrora remote group defaults
            var remoteGroup = new TGroup(TGroup.GetID("Garrora Remote"));
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2CommunicationCanAccess, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2CommunicationCanCreate, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2DiaryCanAccess, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2DiaryCanCreate, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2DiaryCanEdit, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2DocumentsTCCanAccess, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2CanViewReminders, true, true);            
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2JobsCanAccess, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2JobsCanAccessDocuments, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2JobsCanCreate, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2JobsCanCreatePDF, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2JobsCanEdit, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2JobsCanViewSiteDocuments, true, true);
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2JobsNotesvisible, true, true);           
            remoteGroup.AddPrivilege(TConst.ePriv.GarroraRemote2PlannedWorkVisitsCanAccess, true, true);
            remoteGroup.Update();

            //setup garrora jobs group defaults
            //foreach priv in enum, only set those privs that are clk jobs for the default group
            var jobsGroup = new TGroup(TGroup.GetID("Garrora Jobs"));
            // Enum.GetValues lists every member of the enum. Any ePriv whose name starts with
            // "GarroraJobs" is granted, so adding a member with that prefix widens the jobs group
            // defaults with no other change.
            foreach (TConst.ePriv p in Enum.GetValues(typeof(TConst.ePriv)))
            {
                if(p.ToString().StartsWith("GarroraJobs"))
                {
                    jobsGroup.AddPrivilege(p, true, true);
                }
            }
            jobsGroup.Update();

            //now we want to set user to be able to do back office stuff, the stuff that shouldn't be in the admin copy of stuff
            var userCanDo = new TGroup(TGroup.GetID("User"));
            //ensure the main user can have a look at the Archived outcomes and contracts etc.
            userCanDo.AddPrivilege(TConst.ePriv.AccessContracts, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanOpenDocuments, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanExportData, true, true);

            userCanDo.AddPrivilege(TConst.ePriv.AccessJobSheets, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCreateJobs, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditCompletedJobsheets, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditJobs, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessJobTemplates, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCreateJobTemplates, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditJobTemplates, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanApplyJobTemplates, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanDeleteJobTemplates, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCompleteAnyJob, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCompleteOwnJob, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessNews, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanAccessPrintTemplateEditor, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessProducts, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessProjects, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessPurchasing, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCreatePurchaseCredit, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCreatePurchaseInvoice, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCreatePurchaseOrder, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditPurchaseCredit, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditPurchaseInvoice, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditPurchaseOrder, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessQuotes, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCreateQuote, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditQuote, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessSales, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCreateSalesOrder, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditSalesOrder, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanViewOwnSales, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessInvoices, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCreateCredits, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanCreateInvoices, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditCredits, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditInvoices, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessSitesAndEquipment, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.CanEditOwnTimesheets, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessTools, true, true);
            userCanDo.AddPrivilege(TConst.ePriv.AccessVehicles, true, true);
            userCanDo.Update();
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Copies only the key pair (GroupID, PrivName). No database read or write happens, and the
        /// copy keeps ID -1.
        /// </summary>
        public TGroupPriv(TGroupPriv source):this(source.GroupID, source.PrivName)
        {            
        }


        /// <summary>
        /// Looks up the row by (groupID, privName). If the row is missing and createIfNotFound is
        /// false, the object keeps ID -1 with empty fields, and nothing is thrown.
        /// </summary>
        public TGroupPriv(int groupID, string privName, bool createIfNotFound, bool disableLockingEtc = false, bool checkPrivOnUpdate = true, bool notify = true) : this(-1, eReadOptions.Any_USE_WITH_CARE)
        {
            var id = TGroupPriv.GetID(groupID, privName);

            //if the record cannot be found and @createIfNotFound is true then the record will be created
            if (!id.HasValue)
            {
                if (createIfNotFound)
                {
                    // The new record is built on a separate instance. Its ID and key fields are
                    // copied back to this object in the created case.
                    TGroupPriv dup = new TGroupPriv();

                    dup.CheckPrivOnUpdate = checkPrivOnUpdate;

                    dup.Notify = notify;

                    if (disableLockingEtc)
                    {
                        dup.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    }                    

                    // Add runs before the key fields are set, and only the Update that follows
                    // saves GroupID and PrivName.
                    dup.Add();

                    dup.PrivName = privName;
                    dup.GroupID = groupID;
                    dup.Update();
                    ID = dup.ID;
                    _GroupID = groupID;
                    _PrivName = privName;
                }
            }
            else
            {
                //if the record is found then it will be loaded from the databse and set to the parent group of this object
                ID = id.Value;
                // For a found row, ReadDatabase fills GroupID and PrivName from the stored values.
                this.ReadDatabase();
            }
        }

        /// <summary>
        /// Sets the key fields in memory only. Nothing is read from or written to the database.
        /// </summary>
        public TGroupPriv(int groupID, string privName) : this(-1, eReadOptions.Any_USE_WITH_CARE)
        {
            _GroupID = groupID;
            _PrivName = privName;
        }

        public TGroupPriv() : this(-1, eReadOptions.Any_USE_WITH_CARE)
        {
            // standard constructor
        }

        public TGroupPriv(int ItemID, eReadOptions readOptions) : base(ItemID, readOptions)
        {
            _databaseTableName = TGroupPriv.DatabaseTableName;

            // Only a positive ID triggers a read. The value -1 used by the other constructors
            // means a new, unsaved record.
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }
        #endregion

        protected override string GetObjectFriendlyName => TGroupPriv.FriendlyName;

        protected override string GetDatabaseTableName => TGroupPriv.DatabaseTableName;

        public bool IsSendToAll { get; set; }

        /// <summary>
        /// privilegeName is put inside quotes in the SQL text. Returns null when no row matches.
        /// </summary>
        public static int? GetID(int groupID, string privilegeName)
        {
            var query = Sql.Format("select ID from [GroupPriv] where [GroupID] = {0} AND [PrivName] = '{1}' {!dad}", groupID, privilegeName);
            return Sql.ExecuteGetFirstValue(query);
        }

        /// <summary>
        /// Matches on a PrivID column, not on PrivName.
        /// </summary>
        public static int? GetID(int groupID, int privilegeID)
        {
            var query = Sql.Format("select ID from [GroupPriv] where [GroupID] = {0} AND [PrivID] = {1} {!dad}", groupID, privilegeID);
            return Sql.ExecuteGetFirstValue(query);
        }       

        /// <summary>
        /// Assumes the count query always returns a value. Value on a null result would throw.
        /// </summary>
        public static bool IsPrivUsed(string privName)
        {
            var num = Sql.Format("select count(*) from {0} where [PrivName] = '{1}' {!dad}", TGroupPriv.DatabaseTableName, privName);
            return Sql.ExecuteGetFirstValue(num).Value > 0;
        }

        /// <summary>
        /// Equality and the hash use only (GroupID, PrivName), so two rows with different IDs but
        /// the same pair count as equal, for example in a HashSet.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool a = false;
            if (obj != null && this.GetType() == obj.GetType())
            {
                TGroupPriv o = (TGroupPriv)obj;
                a = this.GroupID == o.GroupID && this.PrivName == o.PrivName;
            }
            return a;
        }

        public override int GetHashCode()
        {
            // The "|" separator keeps the pairs distinct, e.g. group 1 with priv "2X" gives
            // "1|2X", which differs from group 12 with priv "X", giving "12|X".
            return (this.GroupID.ToString() + "|" + this.PrivName).GetHashCode();
        }

        [DataMember]
        public int GroupID
        {
            get { return _GroupID; }
            set
            {
                this.propertyChangeChecks();
                _GroupID = value;
            }
        }

        [DatabaseFieldName("PrivName")]
        [DataMember]
        public string PrivName
        {
            get { return _PrivName; }
            set
            {
                propertyChangeChecks();
                _PrivName = value;
            }
        }

        [DataMember]
        public TPrivilege Privilege
        {
            // Resolved from the name on every read. Gives null when the name matches no known
            // privilege, and the empty setter lets serialization pass it over.
            get { return TPrivilege.NameToPriv(_PrivName); }

            set { }
        }
       
        [DataMember]
        public string Description
        {
            get
            {
                if (this.Privilege == null)
                {
                    // An unknown name is still shown, e.g. "UNKNOWN (OldPriv)", so stale rows stay
                    // visible.
                    return "UNKNOWN (" + _PrivName + ")";
                }
                return this.Privilege.Description;
            }

            set { }
        }

        /// <summary>
        /// Returns group-privilege row IDs, not privilege IDs, for the given groups, limited to
        /// privileges whose Class is exactly "Garrora Jobs: Jobs".
        /// </summary>
        public static List<int> GetGarroraJobsGroupPrivs(int[] groupIDs)
        {
            //get all job privs from the list of privs
            var jobPrivs = TPrivilege.GetList().FindAll(c => c.Class == "Garrora Jobs: Jobs");

            //concat the names for an sql IN statement            
            var jobPrivNames = string.Join("', '", jobPrivs.Select(p => p.Name));
            // The Join gives a'', ''b, and the outer quotes turn it into 'a', 'b' for the IN list.
            // With no job privileges the list becomes '' and matches no row.
            jobPrivNames = jobPrivNames.Insert(0, "'");
            jobPrivNames += "'";

            //get the user rows which contain the privileges
            var sql = Sql.Format("Select ID From {0} Where 1=1 {!dad}", TGroupPriv.DatabaseTableName);
            // An empty groupIDs array produces "GroupID in ()", which is not valid SQL.
            sql += " and GroupID in (" + string.Join(", ", groupIDs) + ") and PrivName in (" + jobPrivNames + ")";
            return Sql.ExecuteSQLGetIntList(sql);
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return TBase.eDeleteMethod.Delete;
        }

        public static List<TGroupPriv> GetList()
        {
            return TGroupPriv.GetList(Sql.Format("select * from {0} where 1=1 {!dad}", TGroupPriv.DatabaseTableName));
        }

        public static List<TGroupPriv> GetListForGroup(int groupID)
        {
            return TGroupPriv.GetList(Sql.Format("select * from {0} where GroupID = {1} {!dad}", TGroupPriv.DatabaseTableName, groupID));
        }

        public static List<TBase> GetBaseListForGroup(int groupID)
        {
            var sqlText = Sql.Format("select * from {0} where GroupID = {1} {!dad}", TGroupPriv.DatabaseTableName, groupID);

            List<TBase> baseList = new List<TBase>();
            var groupPrivList = TGroupPriv.GetList(sqlText);

            foreach (var gp in groupPrivList)
            {
                baseList.Add(gp);
            }

            return baseList;
        }

        public static List<TGroupPriv> GetListForPriv(string privName)
        {
            return TGroupPriv.GetList(Sql.Format("select * from {0} where privName = '{1}' {!dad}", TGroupPriv.DatabaseTableName, privName));
        }

        private static List<TGroupPriv> GetList(string sqlText)
        {
            TGroupPriv x = new TGroupPriv();
            List<TGroupPriv> list = new List<TGroupPriv>();
            TSuperBase.DbContainer container = null;
            // max stays -1, so the break below never fires and every row is read.
            int max = -1;    // maximum number of items to return, if available

            try
            {
                container = GetListStart(sqlText);

                // A null reader gives an empty list instead of an error.
                if (container.dataReader == null)
                {
                    return list;
                }

                int nr = 0;
                while (container.dataReader.Read())
                {
                    ++nr;

                    x = new TGroupPriv();
                    x.LoadData(container.dataReader);
                    list.Add(x);

                    if (max >= 0 && nr >= max) break;
                }

                // The list is sorted in memory by GroupID, then PrivName, so callers always get a
                // stable order no matter what the query returns.
                list = list.OrderBy(a => a.GroupID).ThenBy(b => b.PrivName).ToList();
            }
            finally
            {
                // The reader is always released, including on the early return and on exceptions.
                TSuperBase.GetListEnd(container);
            }

            return list;
        }

        public override string ToString()
        {
            return string.Format("GroupID {0} / PrivName {1}", this._GroupID, this._PrivName);
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnValues = new ArrayList();
            int currentVersionNr = this.VersionNumber;

            // The non-short-circuit | evaluates both operands. A draft is saved even when nothing
            // has changed.
            if (SomethingChanged | isDraft)
            {
                // The stored state is read before DoUpdate overwrites it, so PrivCheck can compare
                // the old row with the new one.
                TGroupPriv orig = new TGroupPriv(ID, eReadOptions.Any_USE_WITH_CARE);

                columnValues.Add(new columnInfo("GroupID", GroupID));
                columnValues.Add(new columnInfo("PrivName", PrivName));
                ID = DoUpdate(columnValues, ref currentVersionNr, isDraft);
                VersionNumber = currentVersionNr;

                // Skipped when CheckPrivOnUpdate is off (as in the defaults set-up) or when the
                // base recursion guard is not set. An unknown privilege name skips the check too.
                if (CheckPrivOnUpdate && FailSafeFlagToStopRecursivnessInUpdate)
                {
                    if (Privilege != null)
                    {
                        PrivCheck.Check(orig, Privilege.Enum);
                    }
                }
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _GroupID = AssignValue(_GroupID, dr["GroupID"]);
                _PrivName = AssignValue(_PrivName, dr["PrivName"]);

                //fix for backwards compat: it seems that in a previous vesion the priv names where being changed to camel case
                //this is a valid thing to do in c# but c# will not then try to enumerate into that privilege
                //therefore this fix will change the priv name to its real name if it contains an enum value that is exactly the same as it
                TConst.ePriv p;
                // The case-insensitive parse maps a stored name such as "accessquotes" back to the
                // enum's exact spelling, so PrivName comparisons and NameToPriv match. Names that
                // are not in the enum are left as stored.
                if (Enum.TryParse(_PrivName, true, out p) && p.ToString() != _PrivName)
                {
                    _PrivName = p.ToString();
                }
            }
            catch (IndexOutOfRangeException x)
            {
                // A missing column turns into a named error for this table instead of a raw index
                // exception.
                MissingColumnError(TGroupPriv.DatabaseTableName, x.Message);
            }
        }
    }
}
