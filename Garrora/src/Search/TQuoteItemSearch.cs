/*
 * Searches quote items. The GetList overloads wrap a single criterion in an AND group and cast the
 * base _GetList results to TQuoteItem. GetForcedJoins adds an inner join to the parent quote
 * whatever the criteria are. GetJoins adds classification joins when a criterion's Field names one
 * of the _QUOTE_ classification aliases. Address and Contact are listed as tables showing archived
 * data.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Search
{
    public class TQuoteItemSearch : TSearch
    {
        /// <summary>
        /// A single criterion becomes a one-item AND group before it is passed to the group
        /// overload.
        /// </summary>
        public new List<TQuoteItem> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);

            return GetList(searchCriteriaGroup);
        }

        public new List<TQuoteItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Cast<TQuoteItem> throws InvalidCastException for any result that is not a
            // TQuoteItem, and ToList copies the results into a new list.
            return _GetList(searchCriteriaGroup).Cast<TQuoteItem>().ToList();
        }

        /// <summary>
        /// This takes no criterion, so the quote join does not depend on which fields are filtered.
        /// The ON clause is added only when the join call returns true.
        /// </summary>
        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // if we don't include quote, we might have an unresolvable item
            if (AddINNERJoinItem(joinTables, "_QUOTE_", TQuoteField.quoteTable, "Quote", true))
            {
                AddOnClauses(joinOnClauses,
                    "[_QUOTE_QUOTE].[ID]=[QuoteItem].[QuoteID]"
                );
            }
        }

        /// <summary>
        /// A new list is built on each call, so callers never share or alter one copy.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { "Address", "Contact" };
        }

        protected override string GetPrimaryTableName()
        {
            return TQuoteItem.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TQuoteItem);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Groups recurse into their children. A leaf adds joins only when its Field contains
        /// '_QUOTE_' and one of the two classification substrings; any other field adds nothing
        /// here.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                TSearchCriteriaGroup tempItem = (TSearchCriteriaGroup)item;

                foreach (TSearchItem childItem in tempItem.Items)
                {
                    GetJoins(childItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem tempItem = (TSearchCriteriaItem)item;

                #region Classification search
                if (tempItem.Field.Contains("_QUOTE_") && tempItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // Link values: the quote is joined again under its own alias on the quote
                    // item's quote ID, and then its ClassificationLink rows with ForeignTable
                    // 'QUOTE'. The link join runs only when this first call returns true.
                    if (AddJoinItem(joinTables, "_QUOTE_CLASSIFICATIONLINK_", "QUOTE", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_QUOTE_CLASSIFICATIONLINK_QUOTE].[ID]=[QUOTEItem].[QUOTEID]"
                        );

                        AddJoinItem(joinTables, "_QUOTE_CLASSIFICATIONLINK_", TClassificationLinkField.classificationLinkTable);
                        AddOnClauses(joinOnClauses,
                            "[_QUOTE_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='QUOTE'",
                            "[_QUOTE_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_QUOTE_CLASSIFICATIONLINK_QUOTE].[ID]"
                            );
                    }
                }
                else if (tempItem.Field.Contains("_QUOTE_") && tempItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // This repeats the chain above under the _QUOTE_CLASSIFICATION_ prefix and
                    // then adds Classification on the link's ClassificationID. Each ON clause
                    // names the alias added just before it.
                    if (AddJoinItem(joinTables, "_QUOTE_CLASSIFICATION_", "QUOTE", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_QUOTE_CLASSIFICATION_QUOTE].[ID]=[QUOTEItem].[QUOTEID]"
                        );

                        AddJoinItem(joinTables, "_QUOTE_CLASSIFICATION_", TClassificationLinkField.classificationLinkTable);
                        AddOnClauses(joinOnClauses,
                          "[_QUOTE_CLASSIFICATION_ClassificationLink].[ForeignTable]='QUOTE'",
                          "[_QUOTE_CLASSIFICATION_ClassificationLink].[ForeignID]=[_QUOTE_CLASSIFICATION_QUOTE].[ID]"
                        );

                        AddJoinItem(joinTables, "_QUOTE_CLASSIFICATION_", TClassificationField.classificationTable);
                        AddOnClauses(joinOnClauses,
                        "[_QUOTE_CLASSIFICATION_Classification].[ID]=[_QUOTE_CLASSIFICATION_ClassificationLink].[ClassificationID]"
                      );
                    }
                }

                #endregion
            }
        }
    }
}
