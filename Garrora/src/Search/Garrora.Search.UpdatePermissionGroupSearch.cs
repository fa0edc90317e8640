/*
 * Lists the Name, GroupFlavour and Enabled fields of UpdatePermissionGroup and searches that table
 * on them. All three fields point at the primary table, and GetJoins only recurses into criteria
 * groups, so no criterion adds a join.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    public class TUpdatePermissionGroupField : TSearchableFieldClass
    {
        #region UpdatePermissionGroup

        public const string updatePermissionGroupTable = "UpdatePermissionGroup";

        [GarroraCanFilter(false, true)]
        public const string Name = "Name" + "|" + "(string)" + "|" + updatePermissionGroupTable + "|" + "Name";

        [GarroraCanFilter(false, true)]
        public const string GroupFlavour = "GroupFlavour" + "|" + "(string)" + "|" + updatePermissionGroupTable + "|" + "GroupFlavour";

        [GarroraCanFilter(false, true)]
        public const string Enabled = "Enabled" + "|" + "(bool)" + "|" + updatePermissionGroupTable + "|" + "Enabled";
        #endregion UpdatePermissionGroup
    }

    public class TUpdatePermissionGroupSearch : TSearch
    {
        /// <summary>
        /// A criteria item that is not a group falls through with no join. That holds up only while
        /// every filterable field lives on the UpdatePermissionGroup table.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(subItem, joinTables, joinOnClauses);
                }
            }
        }

        protected override string GetPrimaryTableName()
        {
            return TUpdatePermissionGroup.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TUpdatePermissionGroup);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }
    }
}
