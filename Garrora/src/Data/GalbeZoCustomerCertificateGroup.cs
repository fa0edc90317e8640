/*
 * Maps rows of the table that TConst.ObjectMetadata lists for this type to objects that hold a
 * group name and an application flavour. A constructor given a positive ID loads one row through
 * ReadDatabase. The private GetList runs a query and builds one object per row, and LoadData fills
 * each one through LoadDataSpecific. Setters pass through propertyChangeChecks and
 * afterPropertyChanged. UpdateSpecific writes both columns through DoUpdate and stores the
 * returned ID and version number.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Data.Sql;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace Garrora.Data
{
    public class GalbeZoCustomerCertificateGroup : TBase
    {
        private string _GroupName;

        private Core.eMinorFlavour _ApplicationFlavour;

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

        [DatabaseFieldName("GroupName")]
        public string GroupName
        {
            get
            {
                return _GroupName;
            }

            set
            {
                if (propertyChangeChecks(this, _GroupName, value, nameof(GroupName)))
                {
                    _GroupName = value;
                    // Inside a setter, GetCurrentMethod().Name is the accessor's own name,
                    // set_GroupName, not the bare property name.
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("ApplicationFlavour")]
        public Core.eMinorFlavour ApplicationFlavour
        {
            get
            {
                return _ApplicationFlavour;
            }

            set
            {
                if (propertyChangeChecks(this, _ApplicationFlavour, value, nameof(ApplicationFlavour)))
                {
                    _ApplicationFlavour = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Read once when the type is initialised. GetDatabaseTableName and the query in GetList
        /// both use this value.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoCustomerCertificateGroup)].DatabaseTable;

        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoCustomerCertificateGroup)].FriendlyName;

        /// <summary>
        /// The ID of -1 fails the positive-ID test in the main constructor, so no database read
        /// happens.
        /// </summary>
        public GalbeZoCustomerCertificateGroup() : this(-1, TBase.eReadOptions.none)
        {
        }

        public GalbeZoCustomerCertificateGroup(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            // Only IDs above zero trigger a read, so 0 and -1 both give an unsaved object with
            // empty fields.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        public static List<GalbeZoCustomerCertificateGroup> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        private static List<GalbeZoCustomerCertificateGroup> GetList(string sqlText)
        {
            GalbeZoCustomerCertificateGroup GarroraCustomerCertificateGroup = new GalbeZoCustomerCertificateGroup();
            List<GalbeZoCustomerCertificateGroup> functionReturnValue = new List<GalbeZoCustomerCertificateGroup>();
            TSuperBase.DbContainer container = new TSuperBase.DbContainer();
            // While lastN stays at -1, the check inside the loop never breaks, so every returned
            // row is read.
            int lastN = -1;
            try
            {
                container = TSuperBase.GetListStart(sqlText);
                // With no reader the method returns an empty list, and the finally block still
                // calls GetListEnd on the container.
                if (container.dataReader == null)
                {
                    return functionReturnValue;
                }
                int childItemCount = 0;
                while (container.dataReader.Read())
                {
                    childItemCount++;
                    GarroraCustomerCertificateGroup = new GalbeZoCustomerCertificateGroup();
                    GarroraCustomerCertificateGroup.LoadData(container.dataReader, false);
                    functionReturnValue.Add(GarroraCustomerCertificateGroup);
                    if (lastN >= 0 && childItemCount >= lastN)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // This runs on every exit, including the early return and any exception thrown by
                // LoadData.
                TSuperBase.GetListEnd(container);
            }
            return functionReturnValue;
        }

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return TBase.eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnList = new ArrayList();
            int versionNumber = VersionNumber;
            // With no change and no draft, nothing is written, and ID and VersionNumber stay as
            // they were.
            if (SomethingChanged || isDraft)
            {
                columnList.Add(new TBase.columnInfo(nameof(GroupName), GroupName));
                // The flavour is stored as its enum name, so LoadDataSpecific can read it back
                // with Enum.TryParse. Renaming an enum member breaks rows that are already stored.
                columnList.Add(new TBase.columnInfo(nameof(ApplicationFlavour), ApplicationFlavour.ToString()));

                ID = DoUpdate(columnList, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _GroupName = TBase.AssignValue(_GroupName, dr["GroupName"]);
                
                string processName = string.Empty;
                try
                {
                    processName = TBase.AssignValue(processName, dr["ApplicationFlavour"]);
                    // If the text does not parse, TryParse sets the field to the enum's zero
                    // value. The empty catch swallows any error reading this column, so a missing
                    // ApplicationFlavour never reaches MissingColumnError.
                    Enum.TryParse(processName, out _ApplicationFlavour);
                }
                catch {}
            }
            catch (IndexOutOfRangeException ex)
            {
                // Reached when the GroupName column is absent, because the reader's name indexer
                // throws IndexOutOfRangeException for an unknown column.
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
