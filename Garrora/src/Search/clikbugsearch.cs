/*
 * Describes the four version-number columns of the GarroraBug table as filterable search fields,
 * and sets up a search whose results are GalbeZoBug records read from that type's own table.
 * GetJoins walks the criteria tree so that every nested item is visited.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class GalbeZoBugField : TSearchableFieldClass
    {
        /// <summary>
        /// Every field string below embeds this table name at compile time, so renaming it changes
        /// all four constants together.
        /// </summary>
        public const string garroraBugTable = "GarroraBug";

        [GarroraCanFilter]
        public const string Major = $"Major|(int)|{garroraBugTable}|Major";
        [GarroraCanFilter]
        public const string Minor = $"Minor|(int)|{garroraBugTable}|Minor";
        [GarroraCanFilter]
        public const string Revision = $"Revision|(int)|{garroraBugTable}|Revision";
        [GarroraCanFilter]
        public const string Build = $"Build|(int)|{garroraBugTable}|Build";
    }

    public class GalbeZoBugSearch : TSearch
    {
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() {
            };
        }

        protected override string GetPrimaryTableName() // This is the main table used in the querying and for building up the TSearchResult
        {
            return GalbeZoBug.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(GalbeZoBug);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // Nested groups recurse depth-first into the same two lists, so criteria at any depth
            // are reached.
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
            }
        }
    }
}
