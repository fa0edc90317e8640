/*
 * Defines the filterable fields of qualifications and a search over TQualification records. Fields
 * on the qualification table need no join. The two Item fields make GetJoins join the
 * qualification items that point back at the qualification.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class TQualificationField : TSearchableFieldClass
    {
        public const string qualificationTable = "Qualification";

        /// <summary>
        /// This prefix-plus-table name matches the AddJoinItem(joinTables, "_QUALIFICATIONITEM_",
        /// "QualificationItem", true) call in GetJoins.
        /// </summary>
        public const string qualificationItemTable = "_QUALIFICATIONITEM_QualificationItem";

        /// <summary>
        /// Both company fields end with SUPPLIER_SELECT_BUTTON after the column.
        /// </summary>
        [GarroraCanFilter]
        public const string AcreditingCompanyID = $"Accreditation Body|(int)|{qualificationTable}|AcreditingCompanyID|SUPPLIER_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string TrainingCompanyID = $"Training Provider|(int)|{qualificationTable}|TrainingCompanyID|SUPPLIER_SELECT_BUTTON";

        [GarroraCanFilter]
        public const string Title = $"Description/Title|(string)|{qualificationTable}|Title";

        /// <summary>
        /// RegulationID carries the same QUALIFICATION_REGULATION_DROPDOWN token as the Regulation
        /// field of the item search.
        /// </summary>
        [GarroraCanFilter]
        public const string RegulationID = $"Regulation|(int)|{qualificationTable}|RegulationID|QUALIFICATION_REGULATION_DROPDOWN";

        [GarroraCanFilter]
        public const string Reference = $"Reference|(string)|{qualificationTable}|Reference";

        /// <summary>
        /// Item fields live in the items table, so a filter on them needs the join added in
        /// GetJoins. Both are marked (false, true).
        /// </summary>
        public class Item
        {
            [GarroraCanFilter(false, true)]
            public const string ForeignID = $"ForeignID|(int)|{qualificationItemTable}|ForeignID";
            [GarroraCanFilter(false, true)]
            public const string ForeignTable = $"ForeignTable|(int)|{qualificationItemTable}|ForeignTable";
        }
    }

    public class TQualificationSearch : TSearch
    {
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() {
            };
        }

        protected override string GetPrimaryTableName() // This is the main table used in the querying and for building up the TSearchResult
        {
            return TQualification.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TQualification);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Walks groups depth-first. Only a leaf whose Field is in the Item class adds a join.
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
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;

                if (IsFieldInClass(typeof(TQualificationField.Item), criteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_QUALIFICATIONITEM_", "QualificationItem", true))
                    {
                        // Each item row is tied to its qualification by QualificationID, so one
                        // qualification can match several item rows.
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[{TQualificationField.qualificationItemTable}].[QualificationID]=[{TQualificationField.qualificationTable}].[ID]",
                        });
                    }
                }
            }
        }
    }
}
