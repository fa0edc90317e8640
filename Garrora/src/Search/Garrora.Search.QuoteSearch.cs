/*
 * Searches quotes and returns them as TQuote, joining company, address, note, status and
 * classification tables when a criterion names a field from them. GetJoins walks the criteria tree
 * and gives each item the first branch that matches. Substring tests on the field text for quote
 * and company classifications come first, then the field-class tests. Multi-step branches build
 * chains of aliased joins, where each ON clause refers to the alias added just before it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Garrora.Data;
using System.Linq;
using System.Data.SqlClient;
using Core;

namespace Garrora.Search
{
    public class QuoteTemplateSearch : TSearch
    {
        public List<TQuote> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            // One item inside an AND group filters exactly as the item alone would, so this
            // overload can reuse the group path through _GetList.
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return GetList(searchCriteriaGroup);
        }

        public List<TQuote> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<TQuote> quoteList = new List<TQuote>();

            List<TBase> baseList = _GetList(searchCriteriaGroup);

            foreach (TBase baseItem in baseList)
            {
                quoteList.Add((TQuote)baseItem);
            }

            return quoteList;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            // A new list is built on each call, so a caller that changes the returned list does
            // not affect later searches.
            return new List<string>(){ "Address", "Contact", "Classification"};
        }

        protected override string GetPrimaryTableName()
        {
            return TQuote.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TQuote);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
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
                // The tests use case-sensitive Contains on the field text. A field naming
                // "_CLASSIFICATIONLINK_ClassificationLink" lands here, while one naming
                // "_CLASSIFICATION_Classification" goes to the next branch, because neither string
                // is a substring of the other.
                if (searchCriteriaItem.Field.Contains("_QUOTE_") && searchCriteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    if (AddJoinItem(joinTables, "_QUOTE_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses, "[_QUOTE_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Quote'", "[_QUOTE_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Quote].[ID]");
                    }
                }
                else if (searchCriteriaItem.Field.Contains("_QUOTE_") && searchCriteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // The alias comes out as [_QUOTE_CLASSIFICATION_ClassificationLink]. The
                    // Classification join that follows reuses the same prefix and is added after
                    // the link, because its ON clause names the link's ClassificationID.
                    if (AddJoinItem(joinTables, "_QUOTE_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses, "[_QUOTE_CLASSIFICATION_ClassificationLink].[ForeignTable]='Quote'", "[_QUOTE_CLASSIFICATION_ClassificationLink].[ForeignID]=[Quote].[ID]");
                        AddJoinItem(joinTables, "_QUOTE_CLASSIFICATION_", "Classification");
                        AddOnClauses(joinOnClauses, "[_QUOTE_CLASSIFICATION_Classification].[ID]=[_QUOTE_CLASSIFICATION_ClassificationLink].[ClassificationID]");
                    }
                }
                else if (searchCriteriaItem.Field.Contains("_COMPANY_") && searchCriteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // The company branches come before the plain TQuoteField.Company test further
                    // down. A company classification field therefore gets a chain from
                    // [Quote].[CompanyID] to Company, then to ClassificationLink rows with
                    // ForeignTable 'Company'. Only the first AddJoinItem result gates the chain;
                    // the results of the later calls are not checked.
                    if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATIONLINK_Company].[ID]=[Quote].[CompanyID]");
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "ClassificationLink");
                        AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Company'", "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATIONLINK_Company].[ID]");
                    }
                }
                else if (searchCriteriaItem.Field.Contains("_COMPANY_") && searchCriteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // This is a three-step chain: Quote.CompanyID to Company, Company.ID to
                    // ClassificationLink with ForeignTable 'Company', then the link's
                    // ClassificationID to Classification. All three use the
                    // "_COMPANY_CLASSIFICATION_" prefix, so their aliases stay distinct from the
                    // "_COMPANY_CLASSIFICATIONLINK_" ones above.
                    if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATION_Company].[ID]=[Quote].[CompanyID]");
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "ClassificationLink");
                        AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignTable]='Company'", "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATION_Company].[ID]");
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Classification");
                        AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATION_Classification].[ID]=[_COMPANY_CLASSIFICATION_ClassificationLink].[ClassificationID]");
                    }
                }
                else if (IsFieldInClass(typeof(TQuoteField.Company), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_COMPANY_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses, "[_COMPANY_Company].[ID]=[Quote].[CompanyID]");
                    }
                }
                else if (IsFieldInClass(typeof(TQuoteField.LocationAddress), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_Address].[ID]=[Quote].[LocationAddressID]");
                    }
                }
                else if (IsFieldInClass(typeof(TQuoteField.Notes), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
                    {
                        // Notes hang off the quote through ForeignID, and ForeignTable is compared
                        // with the bracketed literal '[Quote]'.
                        AddOnClauses(joinOnClauses, "[_NOTE_Note].[ForeignID]=[Quote].[ID]", "[_NOTE_Note].[ForeignTable]='[Quote]'");
                    }
                }
                else if (IsFieldInClass(typeof(TQuoteField.StatusClassification), searchCriteriaItem.Field))
                {
                    // Status is a Classification row joined under its own "_STATUS_" alias, so it
                    // can sit in the same query as the classification-link aliases above.
                    if (AddJoinItem(joinTables, "_STATUS_", "Classification", true))
                    {
                        AddOnClauses(joinOnClauses, "[_STATUS_Classification].[ID]=[Quote].[StatusClassificationID]");
                    }
                }
            }
        }
    }
}
