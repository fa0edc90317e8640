/*
 * Describes one update package: its four-part version, storage GUID, SHA hash, flavour, assembly
 * stability and CPU type, all stored as one row. Loading maps columns onto the backing fields and
 * parses the three enum columns from their names. When an enum value is absent or cannot be
 * parsed, it falls back to a fixed default; saving writes the enums back as names.
 * PackageDownloadLink builds a zip path from an app setting and the GUID, and CompareTo orders
 * packages by version so that lists can be sorted. Rows are read through the private GetList loop,
 * and deleting a package archives it.
 */
using Core;
namespace Garrora.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Windows.Forms;
    using System.Data.Common;
    using System.Xml.Serialization;
    using System.IO;

    using Garrora.Components;


    public class TUpdatePackage : TBase, IComparable<TUpdatePackage>
    {
        #region Variables

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TUpdatePackage)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TUpdatePackage)].FriendlyName;

        #endregion Variables

        #region Properties & Fields

        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        public string PackageVersionNumber
        {
            get
            {
                return $"{PackageMajor}.{PackageMinor}.{PackageBuild}.{PackageRevision}";
            }
        }

        /// <summary>
        /// Major and minor start from constants in Core.Const; loading overwrites them with the
        /// row's values.
        /// </summary>
        private int _PackageMajor = Core.Const.cExportVersion;
        /// <summary>
        /// The package's major version number
        /// </summary>
        public int PackageMajor { get { return _PackageMajor; } set { if (propertyChangeChecks(this, _PackageMajor, value, "PackageMajor")) { _PackageMajor = value; afterPropertyChangedCMN("PackageMajor"); } } }

        private int _PackageMinor = Core.Const.cMinor;
        /// <summary>
        /// The package's minor version number
        /// </summary>
        public int PackageMinor { get { return _PackageMinor; } set { if (propertyChangeChecks(this, _PackageMinor, value, "PackageMinor")) { _PackageMinor = value; afterPropertyChangedCMN("PackageMinor"); } } }

        private int _PackageBuild = -1;
        /// <summary>
        /// The package build number
        /// </summary>
        public int PackageBuild { get { return _PackageBuild; } set { if (propertyChangeChecks(this, _PackageBuild, value, "PackageBuild")) { _PackageBuild = value; afterPropertyChangedCMN("PackageBuild"); } } }

        private int _PackageRevision = -1;
        /// <summary>
        /// The package revision number
        /// </summary>
        public int PackageRevision { get { return _PackageRevision; } set { if (propertyChangeChecks(this, _PackageRevision, value, "PackageRevision")) { _PackageRevision = value; afterPropertyChangedCMN("PackageRevision"); } } }

        /// <summary>
        /// Null until set or loaded. Once loading reaches the PackageGuid column, the field is
        /// never null, because a failed read stores Guid.Empty.
        /// </summary>
        private Guid? _PackageGuid;
        /// <summary>
        /// A guid to reference the package location that's being stored on the server
        /// </summary>
        public Guid? PackageGuid { get { return _PackageGuid; } set { if (propertyChangeChecks(this, _PackageGuid, value, "PackageGuid")) { _PackageGuid = value; afterPropertyChangedCMN("PackageGuid"); } } }

        private string _ShaHash = null;
        /// <summary>
        /// The SHA hashcode of the package zip
        /// </summary>
        public string ShaHash { get { return _ShaHash; } set { if (propertyChangeChecks(this, _ShaHash, value, "ShaHash")) { _ShaHash = value; afterPropertyChangedCMN("ShaHash"); } } }

        private eMajorFlavour _PackageFlavour;
        /// <summary>
        /// The package flavour that'll be set for instances
        /// </summary>
        public eMajorFlavour PackageFlavour { get { return _PackageFlavour; } set { if (propertyChangeChecks(this, _PackageFlavour, value, "PackageFlavour")) { _PackageFlavour = value; afterPropertyChangedCMN("PackageFlavour"); } } }

        private BuildInfo.AssemblyStability _AssemblyStability;
        /// <summary>
        /// The stability of the assembly
        /// </summary>
        public BuildInfo.AssemblyStability AssemblyStability { get { return _AssemblyStability; } set { if (propertyChangeChecks(this, _AssemblyStability, value, "AssemblyStability")) { _AssemblyStability = value; afterPropertyChangedCMN("AssemblyStability"); } } }

        private eCPUType _CpuType = eCPUType.anyCPU;
        /// <summary>
        /// CPU type that'll be set for instances
        /// </summary>
        public eCPUType CpuType { get { return _CpuType; } set { if (propertyChangeChecks(this, _CpuType, value, "CpuType")) { _CpuType = value; afterPropertyChangedCMN("CpuType"); } } }

        /// <summary>
        /// The path is built from the app setting GarroraRemoteUpdatePackageStorePath plus
        /// "&lt;guid&gt;.zip". When the setting is absent, a placeholder folder name is used
        /// instead. A null PackageGuid turns into an empty string, giving just ".zip".
        /// </summary>
        public string PackageDownloadLink
        {
            get
            {
                string folderPath = ConfigurationManager.AppSettings["GarroraRemoteUpdatePackageStorePath"];
                if (folderPath != null)
                    return System.IO.Path.Combine(folderPath, PackageGuid.ToString() + ".zip");
                else
                    return "directory-path-not-set-in-web.config" + @"\" + PackageGuid.ToString() + ".zip";
            }
        }

        #endregion Properties & Fields

        #region Constructors & Destructors

        public TUpdatePackage() : this(-1)
        {
        }

        /// <summary>
        /// A bare ID reads with eReadOptions.Archived. The parameterless constructor comes through
        /// here with -1, so nothing is read.
        /// </summary>
        public TUpdatePackage(int ItemID) : this(ItemID, eReadOptions.Archived)
        {
        }

        public TUpdatePackage(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History keeping is off for every instance, set before any read.
            _keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }


        #endregion Constructors & Destructors

        #region Methods

        public static List<TUpdatePackage> GetList()
        {
            // Rows come back without locking and without an event container.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), false, null);
        }

        private static List<TUpdatePackage> GetList(string sqlText, bool useLocking, TDataEventContainer dec)
        {
            TUpdatePackage aRow = null;
            List<TUpdatePackage> retList = new List<TUpdatePackage>();
            TSuperBase.DbContainer dbCon = new TSuperBase.DbContainer();
            // With -1 the row cap in the loop never fires.
            int maxRows = -1;
            int count;

            try
            {


                dbCon = GetListStart(sqlText);

                // A missing reader gives an empty list; GetListEnd still runs in the finally
                // block.
                if (dbCon.dataReader == null)
                    return retList;

                count = 0;
                while (dbCon.dataReader.Read())
                {
                    count++;
                    aRow = new TUpdatePackage();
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

                // There is no catch here, so a failure in the query or in a row load reaches the
                // caller after GetListEnd has run.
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
                // The four version numbers and the hash are read plainly. A missing column among
                // these jumps to the outer catch and skips every later column.
                _PackageMajor = AssignValue(_PackageMajor, dr["PackageMajor"]);

                _PackageMinor = AssignValue(_PackageMinor, dr["PackageMinor"]);

                _PackageBuild = AssignValue(_PackageBuild, dr["PackageBuild"]);

                _PackageRevision = AssignValue(_PackageRevision, dr["PackageRevision"]);

                _ShaHash = AssignValue(_ShaHash, dr["ShaHash"]);

                try
                {
                    // The inner catch takes any exception, including a missing column. So the
                    // outer missing-column report never sees PackageGuid, PackageFlavour,
                    // AssemblyStability or CpuType; each falls back to its own default instead.
                    Guid tempGuid = Guid.Empty;
                    tempGuid = AssignValue(tempGuid, dr["PackageGuid"]);
                    _PackageGuid = tempGuid;
                }
                catch
                {
                    _PackageGuid = Guid.Empty;
                }

                try
                {
                    string PackageFlavourStr = string.Empty;
                    PackageFlavourStr = AssignValue(PackageFlavourStr, dr["PackageFlavour"]);
                    // Name matching ignores case, so dev and DEV both parse. Empty or unknown text
                    // makes Enum.Parse throw, which leads to DEV.
                    _PackageFlavour = (eMajorFlavour)Enum.Parse(typeof(eMajorFlavour), PackageFlavourStr, true);
                }
                catch
                {
                    _PackageFlavour = eMajorFlavour.DEV;
                }

                try
                {
                    string AssemblyStabilityStr = string.Empty;
                    AssemblyStabilityStr = AssignValue(AssemblyStabilityStr, dr["AssemblyStability"]);
                    // Missing, empty or unknown stability text becomes Release.
                    _AssemblyStability = (BuildInfo.AssemblyStability)Enum.Parse(typeof(BuildInfo.AssemblyStability), AssemblyStabilityStr, true);
                }
                catch
                {
                    _AssemblyStability = BuildInfo.AssemblyStability.Release;
                }

                try
                {
                    string cpuStr = string.Empty;
                    cpuStr = AssignValue(cpuStr, dr["CpuType"]);
                    // Missing, empty or unknown CPU text becomes anyCPU, the same value a new
                    // object starts with.
                    _CpuType = (eCPUType)Enum.Parse(typeof(eCPUType), cpuStr, true);
                }
                catch
                {
                    _CpuType = eCPUType.anyCPU;
                }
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

            // Nothing is written unless something changed or a draft is being saved; otherwise ID
            // and VersionNumber stay as they are.
            if (SomethingChanged || isDraft)
            {
                updateColumns.Add(new columnInfo("PackageMajor", PackageMajor));
                updateColumns.Add(new columnInfo("PackageMinor", PackageMinor));
                updateColumns.Add(new columnInfo("PackageBuild", PackageBuild));
                updateColumns.Add(new columnInfo("PackageRevision", PackageRevision));
                updateColumns.Add(new columnInfo("ShaHash", ShaHash));
                // The GUID is passed as a nullable value, so a package whose GUID was never set
                // passes null.
                updateColumns.Add(new columnInfo("PackageGuid", PackageGuid));
                // Enums are stored as their names, which matches the case-insensitive Enum.Parse
                // used on load.
                updateColumns.Add(new columnInfo("PackageFlavour", PackageFlavour.ToString()));
                updateColumns.Add(new columnInfo("AssemblyStability", AssemblyStability.ToString()));
                updateColumns.Add(new columnInfo("CpuType", CpuType.ToString()));

                // DoUpdate returns the row ID and passes the new version back through the ref
                // variable.
                ID = DoUpdate(updateColumns, ref SR_VersionNumber_toUse, isDraft);
                VersionNumber = SR_VersionNumber_toUse;
            }
        }
        #endregion Methods

        #region IComparable interface

        /// <summary>
        /// Compares packages by major, minor, build and revision number
        /// </summary>
        public int CompareTo(TUpdatePackage other)
        {
            if (PackageMajor > other.PackageMajor)
                return 1;
            else if (PackageMajor < other.PackageMajor)
                return -1;
            else
            {
                if (PackageMinor > other.PackageMinor)
                    return 1;
                else if (PackageMinor < other.PackageMinor)
                    return -1;
                else
                {
                    if (PackageBuild > other.PackageBuild)
                        return 1;
                    else if (PackageBuild < other.PackageBuild)
                        return -1;
                    else
                    {
                        if (PackageRevision > other.PackageRevision)
                            return 1;
                        else if (PackageRevision < other.PackageRevision)
                            return -1;
                        else
                            return 0;

                    }
                }
            }
        }
        #endregion
    }

}
