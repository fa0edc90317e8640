/*
 * Configures the search base for classification records. The primary table and the result type
 * come from TClassification, and no table is listed as showing archived data. GetJoins walks
 * nested criteria groups and adds one extra join only when a field declared in
 * TClassificationField.ClassificationTable appears.
 */
namespace Garrora.Search
{
    using System;

    public class TClassificationSearch : TSearch
    {
        protected override System.Collections.Generic.List<string> TablesShowingArchivedData()
        {
            return new System.Collections.Generic.List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return Garrora.Data.TClassification.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TClassification);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetJoins(TSearchItem item, System.Collections.Generic.List<TSearchQueryBuilder.JoinTable> joinTables, System.Collections.Generic.List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in (item as TSearchCriteriaGroup).Items)
                {
                    GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem criteriaItem = item as TSearchCriteriaItem;

                if (IsFieldInClass(typeof(Garrora.Search.TClassificationField.ClassificationTable), criteriaItem.Field))
                {
                    // The ON clause refers to the primary table as [Classification], the same text
                    // as TClassificationField.classificationTable, and links rows by
                    // ClassificationID. It is appended only when AddJoinItem returns true.
                    if (this.AddJoinItem(joinTables, "_Classification_", "ClassificationTable", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                                          "[_Classification_ClassificationTable].[ClassificationID]=[Classification].[ID]");
                    }
                }

            }
        }

    }
}
