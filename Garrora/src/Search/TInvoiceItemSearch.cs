/*
 * Runs invoice item searches on the TSearch base with InvoiceItem as the primary table, returning
 * TInvoiceItem objects from _GetList. GetForcedJoins adds the invoice behind each item, and
 * GetJoins walks the criteria tree adding a join chain for each invoice classification, invoice,
 * company, product allocation or product field it meets. The invoice classification join refers to
 * the invoice alias written by the forced join, so the two hooks depend on each other.
 */
namespace Garrora.Search
{
    using Garrora.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TInvoiceItemSearch : TSearch
    {
        /// <summary>
        /// Wraps the single item in a one-item AND group, which filters exactly as the item alone.
        /// </summary>
        public List<Garrora.Data.TInvoiceItem> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            var searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return this.GetList(searchCriteriaGroup);
        }

        public List<Garrora.Data.TInvoiceItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Uses the one-argument _GetList, without the NestedQuery mode that the equipment
            // search passes.
            return this._GetList(searchCriteriaGroup).Cast<Garrora.Data.TInvoiceItem>().ToList();
        }

        protected override List<string> TablesShowingArchivedData()
        {
            // Same three table names as the sales order item search; the equipment search returns
            // an empty list.
            return new List<string>() { "Address", "Contact", "Company" };
        }

        protected override string GetPrimaryTableName()
        {
            return TInvoiceItem.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TInvoiceItem);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetForcedJoins(List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // Manufacture the Invoice junction.
            if (this.AddINNERJoinItem(joinTables, "_INVOICE_", "Invoice", "Invoice", true))
            {
                // The ON clause names the invoice as [_INVOICE_INVOICE], the same text the
                // classification branch below joins against.
                this.AddOnClauses(joinOnClauses, string.Format("[{0}INVOICE].[ID]=[InvoiceItem].[InvoiceID]", "_INVOICE_"));
            }
        }

        protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (var searchItem in (item as TSearchCriteriaGroup).Items)
                {
                    this.GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                var criteriaItem = item as TSearchCriteriaItem;
                // Tested before the Invoice class; Invoice fields also contain _INVOICE_ but not
                // _CLASSIFICATION_Classification, so they fall through to the next branch.
                if (criteriaItem.Field.Contains("_INVOICE_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    if (this.AddJoinItem(joinTables, "_INVOICE_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        // Link rows are limited to ForeignTable 'Invoice' and joined against
                        // [_INVOICE_INVOICE].[ID].
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}ClassificationLink].[{1}]='{2}'", "_INVOICE_CLASSIFICATION_", "ForeignTable", "Invoice"), "[_INVOICE_CLASSIFICATION_ClassificationLink]" + "." + "[ForeignID]=[_INVOICE_INVOICE].[ID]");
                        // Classification is joined on the link's ClassificationID, and only when
                        // the link call above returned true.
                        this.AddJoinItem(joinTables, "_INVOICE_CLASSIFICATION_", "Classification");
                        this.AddOnClauses(joinOnClauses, "[_INVOICE_CLASSIFICATION_Classification]" + ".[ID]=" + "[_INVOICE_CLASSIFICATION_ClassificationLink]" + ".[" + "ClassificationID" + "]");
                    }
                }
                else if (this.IsFieldInClass(typeof(TInvoiceItemField.Invoice), criteriaItem.Field))
                {
                    // Same alias arguments and ON text as GetForcedJoins, plus a trailing false;
                    // the clause is appended only when this call returns true.
                    if (this.AddJoinItem(joinTables, "_INVOICE_", "Invoice", "Invoice", true, false))
                    {
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}INVOICE].[ID]=[InvoiceItem].[InvoiceID]", "_INVOICE_"));
                    }
                }
                else if (this.IsFieldInClass(typeof(TInvoiceItemField.Company), criteriaItem.Field))
                {
                    // Company fields get a second Invoice join under the _COMPANY_ prefix, then
                    // Company on that invoice's CompanyID; the Customer field in Invoice instead
                    // filters the invoice's own CompanyID.
                    if (this.AddJoinItem(joinTables, "_COMPANY_", "Invoice", true))
                    {
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}Invoice].[ID]=[InvoiceItem].[InvoiceID]", "_COMPANY_"));
                        this.AddJoinItem(joinTables, "_COMPANY_", "Company");
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}Company].[ID]=[{0}Invoice].[CompanyID]", "_COMPANY_"));
                    }
                }
                else if (this.IsFieldInClass(typeof(TInvoiceItemField.ProductAllocation), criteriaItem.Field))
                {
                    if (this.AddJoinItem(joinTables, "_PRODUCTALLOCATION_", "ProductAllocation", true))
                    {
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}ProductAllocation].[ID]=[InvoiceItem].[ProductAllocationID]", "_PRODUCTALLOCATION_"));
                    }
                }
                else if (this.IsFieldInClass(typeof(TInvoiceItemField.Product), criteriaItem.Field))
                {
                    // Product fields join ProductAllocation again under the _PRODUCT_ prefix, so a
                    // search with both allocation and product criteria carries two
                    // ProductAllocation aliases.
                    if (this.AddJoinItem(joinTables, "_PRODUCT_", "ProductAllocation", true))
                    {
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}ProductAllocation].[ID]=[InvoiceItem].[ProductAllocationID]", "_PRODUCT_"));
                        this.AddJoinItem(joinTables, "_PRODUCT_", "Product");
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}Product].[ID]=[{1}ProductAllocation].[ProductID]", "_PRODUCT_", "_PRODUCT_"));
                    }
                }
            }
        }
    }
}
