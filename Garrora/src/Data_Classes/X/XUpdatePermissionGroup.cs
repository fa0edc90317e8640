/*
 * Reads update permission groups through the X data framework. XField properties map the group's
 * columns, and two left joins bring in the adding and modifying users. LoadDataSpecific and
 * BuildResultSpecific then fill the plain and the joined values from a query result.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Data.Common;
using Garrora.Data;
using Garrora.Data.X;

namespace Garrora.Data_Classes.X
{
	public class XUpdatePermissionGroup : XBase
	{
        /// <summary>
        /// The table name is taken from TUpdatePermissionGroup's metadata, so both classes address
        /// one table.
        /// </summary>
        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TUpdatePermissionGroup)].DatabaseTable;
        #region Fields
        #region Name
        [XField("Name")]
        public string Name { get; private set; }

        #endregion
        #region Description
        [XField("Description")]
        public string Description { get; private set; }

        #endregion
        #region Enabled
        [XField("Enabled")]
        public bool Enabled { get; private set; }
        #endregion

        #region GroupVersionNumber
        [XField("GroupVersionNumber")]
        public string GroupVersionNumber { get; private set; }

        #endregion
        #region GroupFlavour
        [XField("GroupFlavour")]
        public Core.eMajorFlavour GroupFlavour { get; private set; }

        #endregion
        #region AddedUser

        /// <summary>
        /// Archived users are read too, so the name still resolves after the user is archived; it
        /// is empty only when no user row matches.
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

        public override Search.TSearch GetSearchObject()
        {
            return new Search.TUpdatePermissionGroupSearch();
        }

        #region Custom Record Loader
        /// <summary>
        /// Only the five columns in the switch are copied, and XAssignValue gets the current
        /// property value as its first argument.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var fieldItem in nonXBaseFieldItems)
            {
                string fieldName = fieldItem.FieldName;
                switch (fieldName)
                {
                    case "Name":
                        Name = XAssignValue(Name, dr[fieldItem.Ordinal]);
                        break;
                    case "Description":
                        Description = XAssignValue(Description, dr[fieldItem.Ordinal]);
                        break;
                    case "Enabled":
                        Enabled = XAssignValue(Enabled, dr[fieldItem.Ordinal]);
                        break;
                    case "GroupVersionNumber":
                        GroupVersionNumber = XAssignValue(GroupVersionNumber, dr[fieldItem.Ordinal]);
                        break;
                    case "GroupFlavour":
                        Core.eMajorFlavour mf;
                        // If the stored text is not a member name, TryParse fails and GroupFlavour
                        // becomes the zero value of eMajorFlavour, not the Garrora4U default
                        // string.
                        System.Enum.TryParse<Core.eMajorFlavour>(XAssignValue(Core.eMajorFlavour.Garrora4U.ToString(), dr[fieldItem.Ordinal]), out mf);
                        GroupFlavour = mf;
                        break;
                }
            }
        }
        #endregion


        /// <summary>
        /// Only the two user joins exist, so they are the only singletons read here. Name,
        /// GroupFlavour and the other plain columns come from LoadDataSpecific.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XUpdatePermissionGroup, XUser>(path, stuff, nameof(AddedUser));
            ReadSingleton<XUpdatePermissionGroup, XUser>              (path, stuff, nameof(ModifiedUser));
        }
    }
}
#pragma warning restore 1591
