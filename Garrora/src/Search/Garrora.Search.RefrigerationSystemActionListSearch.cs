/*
 * Defines the filterable fields of ActionList rows and a search that returns only action lists
 * attached to a refrigeration system. Each field constant packs a label, type, table and column,
 * plus an optional control name, separated by "|". GetForcedJoins adds an INNER join to
 * RefrigerationSystem matched on ForeignID and ForeignTable, which drops action lists with no
 * matching system. GetJoins adds the same alias when a criterion names a RefrigerationSystem
 * field.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class TRefrigerationSystemActionListField : TSearchableFieldClass
    {
        #region ActionList
        public const string actionListTable = "ActionList";

        [GarroraCanFilter(false, true)]
        public const string ID = "ID" + "|" + "(int)" + "|" + actionListTable + "|" + "ID";

        [GarroraCanFilter(false, true)]
        public const string ForeignID = "ForeignID" + "|" + "(int)" + "|" + actionListTable + "|" + "ForeignID";

        [GarroraCanFilter(false, true)]
        public const string ForeignTable = "ForeignTable" + "|" + "(string)" + "|" + actionListTable + "|" + "ForeignTable";

        [GarroraCanFilter(false, false)]
        public const string TemplateID = "Action List" + "|" + "(int)" + "|" + actionListTable + "|" + "TemplateID" + "|" + "SYSTEM_ACTION_LISTS_DROPDOWN";
        #endregion ActionList

        #region Refrigeration System
        /// <summary>
        /// Holds the same alias that GetForcedJoins and GetJoins build from "_REFRIGERATIONSYSTEM_"
        /// plus "RefrigerationSystem".
        /// </summary>
        private const string sytemSystemTable = "_REFRIGERATIONSYSTEM_RefrigerationSystem";

        public class RefrigerationSystem
        {
        }
        #endregion Refrigeration System
    }

    public class TRefrigerationSystemActionListSearch : TSearch
    {
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return TActionList.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TActionList);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (AddINNERJoinItem(joinTables, "_REFRIGERATIONSYSTEM_", "RefrigerationSystem", true))
            {
                // The ON clause puts the literal first,
                // '[RefrigerationSystem]'=[ActionList].[ForeignTable], which means the same as the
                // reversed form. Because this is an INNER join, rows whose ForeignTable names
                // another table fall out of every result.
                AddOnClauses(joinOnClauses, "[_REFRIGERATIONSYSTEM_RefrigerationSystem].[ID]=[ActionList].[ForeignID]", "'[RefrigerationSystem]'=[ActionList].[ForeignTable]");
            }
        }

        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(subItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                if (IsFieldInClass(typeof(TRefrigerationSystemActionListField.RefrigerationSystem), searchCriteriaItem.Field))
                {
                    // Uses the same alias and ON clauses as GetForcedJoins, and appends them here
                    // only when AddJoinItem returns true.
                    if (AddJoinItem(joinTables, "_REFRIGERATIONSYSTEM_", "RefrigerationSystem", true))
                    {
                        AddOnClauses(joinOnClauses, "[_REFRIGERATIONSYSTEM_RefrigerationSystem].[ID]=[ActionList].[ForeignID]", "'[RefrigerationSystem]'=[ActionList].[ForeignTable]");
                    }
                }
            }
        }
    }
}
