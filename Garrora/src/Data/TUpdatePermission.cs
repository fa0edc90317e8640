/*
 * Stores one update permission row: the customer and group it covers, whether alpha or beta builds
 * are allowed, a maximum version, flavour, CPU type, last seen version and an enabled flag.
 * LoadDataSpecific fills the backing fields from a reader, reading CompanyName only when the query
 * supplies that column. UpdateSpecific writes every tracked column back when something changed or
 * a draft is saved. Both public GetList overloads feed the private loop, one with a fixed select
 * of the whole table and one with SQL supplied by the caller. History keeping is off, and deleting
 * a row archives it.
 */
using Core;
namespace Garrora.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Data.Common;
    using System.Xml.Serialization;

    using Garrora.Components;
    using System.Security.Cryptography;


    public class TUpdatePermission : TBase
    {
        #region Variables

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TUpdatePermission)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TUpdatePermission)].FriendlyName;

        #endregion Variables

        #region Properties & Fields

        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }
        private int _CustomerId_InGarrora4_DB = -1;
        /// <summary>
        /// The customer's ID within the GARRORA4_DB.table customer
        /// </summary>
        public int CustomerId_InGarrora4_DB { get { return _CustomerId_InGarrora4_DB; } set { if (propertyChangeChecks(this, _CustomerId_InGarrora4_DB, value, "CustomerId_InGarrora4_DB")) { _CustomerId_InGarrora4_DB = value; afterPropertyChangedCMN("CustomerId_InGarrora4_DB"); } } }

        private bool _AllowAlpha = false;
        /// <summary>
        /// Whether current versions should allow updates to the given versions flagged as alphas
        /// </summary>
        public bool AllowAlpha { get { return _AllowAlpha; } set { if (propertyChangeChecks(this, _AllowAlpha, value, "AllowAlpha")) { _AllowAlpha = value; afterPropertyChangedCMN("AllowAlpha"); } } }

        private bool _AllowBeta = false;
        /// <summary>
        /// Whether current versions should allow updates to the given versions flagged as beta
        /// </summary>
        public bool AllowBeta { get { return _AllowBeta; } set { if (propertyChangeChecks(this, _AllowBeta, value, "AllowBeta")) { _AllowBeta = value; afterPropertyChangedCMN("AllowBeta"); } } }

        private string _MaxVersionNumber = null;
        /// <summary>
        /// The maximum version number that's allowed to update.
        /// </summary>
        public string MaxVersionNumber { get { return _MaxVersionNumber; } set { if (propertyChangeChecks(this, _MaxVersionNumber, value, "MaxVersionNumber")) { _MaxVersionNumber = value; afterPropertyChangedCMN("MaxVersionNumber"); } } }

        private eMajorFlavour _PackageFlavour;
        /// <summary>
        /// The package flavour that'll be set for instances
        /// </summary>
        public eMajorFlavour PackageFlavour { get { return _PackageFlavour; } set { if (propertyChangeChecks(this, _PackageFlavour, value, "PackageFlavour")) { _PackageFlavour = value; afterPropertyChangedCMN("PackageFlavour"); } } }


        private eCPUType _CpuType = eCPUType.anyCPU;
        /// <summary>
        /// CPU type that'll be set for instances
        /// </summary>
        public eCPUType CpuType { get { return _CpuType; } set { if (propertyChangeChecks(this, _CpuType, value, "CpuType")) { _CpuType = value; afterPropertyChangedCMN("CpuType"); } } }

        /// <summary>
        /// A plain auto-property outside the change tracking: setting it runs no
        /// propertyChangeChecks, and UpdateSpecific never writes it, so it only carries what a
        /// query returned.
        /// </summary>
        public string CompanyName { get; set; }

        private int _GroupID = -1;
        /// <summary>
        /// The group's ID
        /// </summary>
        public int GroupID { get { return _GroupID; } set { if (propertyChangeChecks(this, _GroupID, value, "GroupID")) { _GroupID = value; afterPropertyChangedCMN("GroupID"); } } }

        private bool _Enabled = false;
        /// <summary>
        /// Whether the update is enabled
        /// </summary>
        public bool Enabled { get { return _Enabled; } set { if (propertyChangeChecks(this, _Enabled, value, "Enabled")) { _Enabled = value; afterPropertyChangedCMN("Enabled"); } } }

        private string _LastSeenVersionNumber = null;
        /// <summary>
        /// The lastSeenVersionNumber that's indicating the newest version this company/group has ever seen
        /// </summary>
        public string LastSeenVersionNumber { get { return _LastSeenVersionNumber; } set { if (propertyChangeChecks(this, _LastSeenVersionNumber, value, "LastSeenVersionNumber")) { _LastSeenVersionNumber = value; afterPropertyChangedCMN("LastSeenVersionNumber"); } } }


        #endregion Properties & Fields

        #region Constructors & Destructors

        public TUpdatePermission() : this(-1)
        {
        }

        /// <summary>
        /// Reads with eReadOptions.Archived when the ID is positive. The parameterless constructor
        /// passes -1 and reads nothing.
        /// </summary>
        public TUpdatePermission(int ItemID) : this(ItemID, eReadOptions.Archived)
        {
        }

        public TUpdatePermission(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History keeping is off for every instance, set before any read.
            _keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }


        #endregion Constructors & Destructors

        #region Methods

        public static List<TUpdatePermission> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), false, null);
        }


        /// <summary>
        /// Runs the caller's SQL text exactly as given. The result must contain every column
        /// LoadDataSpecific reads, apart from CompanyName; otherwise loading stops at the first
        /// missing column and reports it.
        /// </summary>
        public static List<TUpdatePermission> GetList(string SQL)
        {
            return GetList(SQL, false, null);
        }

        private static List<TUpdatePermission> GetList(string sqlText, bool useLocking, TDataEventContainer dec)
        {
            TUpdatePermission aRow = null;
            List<TUpdatePermission> retList = new List<TUpdatePermission>();
            TSuperBase.DbContainer dbCon = new TSuperBase.DbContainer();
            // With -1 the row cap in the loop never fires.
            int maxRows = -1;
            int count;

            try
            {


                dbCon = GetListStart(sqlText);

                if (dbCon.dataReader == null)
                    return retList;

                count = 0;
                while (dbCon.dataReader.Read())
                {
                    count++;
                    aRow = new TUpdatePermission();
                    aRow.LoadData(dbCon.dataReader, false);
                    // After its data is loaded, each row gets the caller's locking choice and,
                    // when one is given, the shared event container.
                    aRow.UseLockingForThisObject = useLocking;
                    if (dec != null)
                        aRow.AddEventContainer(dec);

                    retList.Add(aRow);
                    if (maxRows >= 0 && count >= maxRows)
                        break;
                }

                // There is no catch, so exceptions reach the caller after GetListEnd runs in the
                // finally block.
                return retList;
            }
            finally
            {
                GetListEnd(dbCon);
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // CompanyName has its own catch, so a query without that column sets it to an
                // empty string and loading continues. Other columns have no such fallback.
                try
                {
                    CompanyName = AssignValue(CompanyName, dr["CompanyName"]);
                }
                catch (IndexOutOfRangeException)
                {
                    CompanyName = "";
                }

                // These columns are required: a missing one jumps to the outer catch and skips
                // everything after it, including LastSeenVersionNumber and Enabled.
                _CustomerId_InGarrora4_DB = AssignValue(_CustomerId_InGarrora4_DB, dr["CustomerId_InGarrora4_DB"]);
                _AllowAlpha = AssignValue(_AllowAlpha, dr["AllowAlpha"]);
                _AllowBeta = AssignValue(_AllowBeta, dr["AllowBeta"]);
                _MaxVersionNumber = AssignValue(_MaxVersionNumber, dr["MaxVersionNumber"]);
                _GroupID = AssignValue(_GroupID, dr["GroupID"]);

                try
                {
                    // Parsed by name with case ignored. A missing column, empty text or an unknown
                    // name all fall back to DEV, because the catch takes every exception.
                    string PackageFlavourStr = string.Empty;
                    PackageFlavourStr = AssignValue(PackageFlavourStr, dr["PackageFlavour"]);
                    _PackageFlavour = (eMajorFlavour)Enum.Parse(typeof(eMajorFlavour), PackageFlavourStr, true);
                }
                catch
                {
                    _PackageFlavour = eMajorFlavour.DEV;
                }

                try
                {
                    string cpuStr = string.Empty;
                    cpuStr = AssignValue(cpuStr, dr["CpuType"]);
                    // Same pattern as the flavour block, falling back to anyCPU.
                    _CpuType = (eCPUType)Enum.Parse(typeof(eCPUType), cpuStr, true);
                }
                catch
                {
                    _CpuType = eCPUType.anyCPU;
                }

                // These are read after the enum blocks, so they are only reached when every
                // earlier required column exists.
                _LastSeenVersionNumber = AssignValue(_LastSeenVersionNumber, dr["LastSeenVersionNumber"]);
                _Enabled = AssignValue(_Enabled, dr["Enabled"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList updateColumns = new ArrayList();
            int SR_VersionNumber_toUse = VersionNumber;
            try
            {

                // An unchanged object that is not a draft is not written. CompanyName is not among
                // the saved columns.
                if (SomethingChanged || isDraft)
                {
                    updateColumns.Add(new columnInfo("CustomerId_InGarrora4_DB", CustomerId_InGarrora4_DB));
                    updateColumns.Add(new columnInfo("AllowAlpha", AllowAlpha));
                    updateColumns.Add(new columnInfo("AllowBeta", AllowBeta));
                    updateColumns.Add(new columnInfo("MaxVersionNumber", MaxVersionNumber));
                    // PackageFlavour is passed as its name, while CpuType on the next line is
                    // passed as the enum value itself.
                    updateColumns.Add(new columnInfo("PackageFlavour", PackageFlavour.ToString()));
                    updateColumns.Add(new columnInfo("CpuType", CpuType));
                    updateColumns.Add(new columnInfo("LastSeenVersionNumber", LastSeenVersionNumber));
                    updateColumns.Add(new columnInfo("GroupID", GroupID));
                    updateColumns.Add(new columnInfo("Enabled", Enabled));

                    // DoUpdate returns the row ID and passes the new version back through the ref
                    // variable, which is then copied to VersionNumber.
                    ID = DoUpdate(updateColumns, ref SR_VersionNumber_toUse, isDraft);
                    VersionNumber = SR_VersionNumber_toUse;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Methods
    }

}
