/*
 * Reads update permission records through the X data framework. XField properties map table
 * columns, and XForeignKey properties declare left joins to the company, the permission group and
 * the adding and modifying users. XPropertyDependency names expose a display value from each join.
 * LoadDataSpecific copies the plain columns from a data reader by field name, and
 * BuildResultSpecific fills the joined objects; a name property returns an empty string when its
 * join found no row.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Data.Common;
using Garrora.Data;
using Garrora.Data.X;

namespace Garrora.Data_Classes.X
{
	public class XUpdatePermission : XBase
	{
        /// <summary>
        /// The table name comes from the metadata of TUpdatePermission, so this view reads the same
        /// table as that class.
        /// </summary>
        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TUpdatePermission)].DatabaseTable;
        public override Search.TSearch GetSearchObject()
		{
            return new Search.TUpdatePermissionSearch();
		}
        #region Fields

        #region CustomerId_InGarrora4_DB
        /// <summary>
        /// This column is the key that the Company join matches against Company.ID.
        /// </summary>
        [XField("CustomerId_InGarrora4_DB")]
        public int CustomerId_InGarrora4_DB { get; private set; }

        #endregion
        #region Company
        /// <summary>
        /// Joins Company on CustomerId_InGarrora4_DB. It is a LEFT join that also reads archived
        /// companies, so a permission still loads when its company is archived or missing.
        /// </summary>
        [XForeignKey("Company", "ID", "CustomerId_InGarrora4_DB", Data.X.eXReadOption.ActiveAndArchived, Data.X.eXJoinType.LEFT)]
        public XCompany Company { get; private set; }

        /// <summary>
        /// Returns an empty string, not null, when no company was joined.
        /// </summary>
        [XGroupable]
        [XPropertyDependency("Company", "DisplayName")]
        public string CompanyName { get { return Company == null ? "" : Company.DisplayName; } }

        #endregion
        #region GroupID
        /// <summary>
        /// GroupID is the join column for Group, matched against UpdatePermissionGroup.ID.
        /// </summary>
        [XField("GroupID")]
        public int GroupID { get; private set; }

        #endregion
        #region Enabled
        [XField("Enabled")]
        public bool Enabled { get; private set; }

        #endregion
        #region Group
        /// <summary>
        /// Unlike the company and user joins, this one reads only active groups. A permission whose
        /// group is archived therefore gets a null Group and an empty GroupName.
        /// </summary>
        [XForeignKey("UpdatePermissionGroup", "ID", "GroupID", Data.X.eXReadOption.Active, Data.X.eXJoinType.LEFT)]
        public XUpdatePermissionGroup Group { get; private set; }

        [XGroupable]
        [XPropertyDependency("Group", "Name")]
        public string GroupName { get { return Group == null ? "" : Group.Name; } }

        #endregion
        #region AllowAlpha
        [XField("AllowAlpha")]
        public bool AllowAlpha { get; private set; }

        #endregion
        #region AllowBeta
        [XField("AllowBeta")]
        public bool AllowBeta { get; private set; }

        #endregion
        #region MaxVersionNumber
        [XField("MaxVersionNumber")]
        public string MaxVersionNumber { get; private set; }

        #endregion
        #region PackageFlavour
        [XField("PackageFlavour")]
        public Core.eMajorFlavour PackageFlavour { get; private set; }

        #endregion
        #region CpuType
        [XField("CpuType")]
        public eCPUType CpuType { get; private set; }
        #endregion

        #region LastSeenVersionNumber
        [XField("LastSeenVersionNumber")]
        public string LastSeenVersionNumber { get; private set; }

        #endregion
        #region AddedUser

        /// <summary>
        /// AddedUserID is used only as the join column, and no property of this class exposes it.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", Data.X.eXReadOption.ActiveAndArchived, Data.X.eXJoinType.LEFT)]
        public XUser AddedUser { get; private set; }

        [XGroupable]
        [XPropertyDependency("AddedUser", "DisplayName")]
        public string AddedUserName { get { return AddedUser == null ? string.Empty : AddedUser.DisplayName; } }

        #endregion
        #region ModifiedUser

        [XForeignKey("User", "ID", "ModifiedUserID", Data.X.eXReadOption.ActiveAndArchived, Data.X.eXJoinType.LEFT)]
        public XUser ModifiedUser { get; private set; }

        [XGroupable]
        [XPropertyDependency("ModifiedUser", "DisplayName")]
        public string ModifiedUserName { get { return ModifiedUser == null ? string.Empty : ModifiedUser.DisplayName; } }

        #endregion
        #endregion

        #region Custom Record Loader
        /// <summary>
        /// Only columns named in the switch are copied, and any other field item is passed over.
        /// XAssignValue receives the property's current value as its first argument, which for the
        /// enum cases is the default member's name.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var fieldItem in nonXBaseFieldItems)
            {
                string fieldName = fieldItem.FieldName;
                switch (fieldName)
                {
                    case "CustomerId_InGarrora4_DB":
                        CustomerId_InGarrora4_DB = XAssignValue(CustomerId_InGarrora4_DB, dr[fieldItem.Ordinal]);
                        break;
                    case "GroupID":
                        GroupID = XAssignValue(GroupID, dr[fieldItem.Ordinal]);
                        break;
                    case "AllowAlpha":
                        AllowAlpha = XAssignValue(AllowAlpha, dr[fieldItem.Ordinal]);
                        break;
                    case "AllowBeta":
                        AllowBeta = XAssignValue(AllowBeta, dr[fieldItem.Ordinal]);
                        break;
                    case "MaxVersionNumber":
                        MaxVersionNumber = XAssignValue(MaxVersionNumber, dr[fieldItem.Ordinal]);
                        break;
                    case "PackageFlavour":
                        Core.eMajorFlavour mf;
                        // The Garrora4U name is passed as the default string. If the stored text
                        // is not a member name, TryParse fails and leaves mf as
                        // default(eMajorFlavour), the zero value, not Garrora4U.
                        System.Enum.TryParse<Core.eMajorFlavour>(XAssignValue(Core.eMajorFlavour.Garrora4U.ToString(), dr[fieldItem.Ordinal]), out mf);
                        PackageFlavour = mf;
                        break;
                    // As with PackageFlavour, anyCPU is only the default text. A stored value that
                    // is not an eCPUType name leaves CpuType at the enum's zero value.
                    case "CpuType":
                        eCPUType cpuType;
                        System.Enum.TryParse<eCPUType>(XAssignValue(eCPUType.anyCPU.ToString(), dr[fieldItem.Ordinal]), out cpuType);
                        CpuType = cpuType;
                        break;
                    case "LastSeenVersionNumber":
                        LastSeenVersionNumber = XAssignValue(LastSeenVersionNumber, dr[fieldItem.Ordinal]);
                        break;
                    case "Enabled":
                        Enabled = XAssignValue(Enabled, dr[fieldItem.Ordinal]);
                        break;
                }
            }
        }
        #endregion


        /// <summary>
        /// Each XForeignKey property has one call here, named with nameof so the string follows a
        /// rename of the property.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XUpdatePermission, XCompany>(path, stuff, nameof(Company));
            ReadSingleton<XUpdatePermission, XUser>              (path, stuff, nameof(AddedUser));
            ReadSingleton<XUpdatePermission, XUser>              (path, stuff, nameof(ModifiedUser));
            ReadSingleton<XUpdatePermission, XUpdatePermissionGroup>(path, stuff, nameof(Group));
        }
    }
}
#pragma warning restore 1591
