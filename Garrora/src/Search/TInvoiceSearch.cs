/*
 * Runs invoice searches: callers pass one criterion or a tree of criteria groups, the base class's
 * _GetList executes it against the Invoice table, and the results are cast to TInvoice. The
 * overrides supply the primary table, the record type and, through GetJoins, the joins each
 * criterion needs. GetJoins walks the criteria tree recursively and, for each leaf, picks a join
 * chain from the field string: first by substring for classification fields, then by the
 * TInvoiceField nested class the field belongs to. Every join goes into the shared joinTables and
 * joinOnClauses lists, with each table addressed as prefix plus table name.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    public class TInvoiceSearch : TSearch
    {
        /// <summary>
        /// Wraps the single criterion in a new AND group so it takes the same path as a group
        /// search; with only one item, the operator makes no difference.
        /// </summary>
        public List<TInvoice> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return GetList(searchCriteriaGroup);
        }
        /// <summary>
        /// The cast to TInvoice lines up with GetTBaseType_For_GetList; a record of any other type
        /// would throw InvalidCastException here. Results keep the order in which _GetList returns
        /// them.
        /// </summary>
        public List<TInvoice> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<TBase> resultsBase = _GetList(searchCriteriaGroup);
            List<TInvoice> results = new List<TInvoice>();
            foreach (TBase record in resultsBase)
            {
                results.Add((TInvoice)record);
            }
            return results;
        }

        protected override List<String> TablesShowingArchivedData()
        {
            return new List<string> { "Address", "Contact" };
        }

        protected override String GetPrimaryTableName()
        {
            return TInvoice.DatabaseTableName;
        }
        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Data.TInvoice);
        }
        protected override Type GetVBaseType_For_GetList()
        {
            return null; // there is no vInvoice
        }

        /// <summary>
        /// Called with the root item. Groups recurse into every child so that leaves at any depth
        /// are reached, and an item that is neither a group nor a criterion adds nothing.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<String> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteria = (TSearchCriteriaItem)item;
                // Classification fields are recognised by substrings of their table alias rather
                // than by class. A link alias such as
                // "_DELIVERYADDRESS_CLASSIFICATIONLINK_ClassificationLink" does not contain
                // "_CLASSIFICATION_Classification", so each pair of tests is mutually exclusive.
                if (searchCriteria.Field.Contains("_DELIVERYADDRESS_") && searchCriteria.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // The ON clauses and the rest of the chain are added only when this first
                    // AddJoinItem call returns true; when it returns false, nothing is added for
                    // this path. The chain has its own prefix, so it does not share the Address
                    // join of the plain delivery address branch.
                    if (AddJoinItem(joinTables, "_DELIVERYADDRESS_CLASSIFICATIONLINK_", "Address", true)) {
                        AddOnClauses(joinOnClauses, new String[] { "[_DELIVERYADDRESS_CLASSIFICATIONLINK_Address].[ID]=[" + TInvoiceField.invoiceTable + "].[DeliveryAddressID]" }); // join on delivery address id, rather than grouping for this search
                        AddJoinItem(joinTables, "_DELIVERYADDRESS_CLASSIFICATIONLINK_", "ClassificationLink");
                        // Delivery address links match on ForeignGrouping against the address
                        // Grouping, whereas the invoice and company links match on ForeignID.
                        AddOnClauses(joinOnClauses, new String[] { "[_DELIVERYADDRESS_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Address'", "[_DELIVERYADDRESS_CLASSIFICATIONLINK_ClassificationLink].[ForeignGrouping]=[_DELIVERYADDRESS_CLASSIFICATIONLINK_Address].[Grouping]" });
                    }
                }
                else if (searchCriteria.Field.Contains("_DELIVERYADDRESS_") && searchCriteria.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // Uses the same Address and ClassificationLink joins as the branch above,
                    // under a separate prefix, and adds Classification so that
                    // ParentClassifications can be read.
                    if (AddJoinItem(joinTables, "_DELIVERYADDRESS_CLASSIFICATION_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_DELIVERYADDRESS_CLASSIFICATION_Address].[ID]=[" + TInvoiceField.invoiceTable + "].[DeliveryAddressID]" }); // join on delivery address id, rather than grouping for this search
                        AddJoinItem(joinTables, "_DELIVERYADDRESS_CLASSIFICATION_", "ClassificationLink");
                        AddOnClauses(joinOnClauses, new String[] { "[_DELIVERYADDRESS_CLASSIFICATION_ClassificationLink].[ForeignTable]='Address'", "[_DELIVERYADDRESS_CLASSIFICATION_ClassificationLink].[ForeignGrouping]=[_DELIVERYADDRESS_CLASSIFICATION_Address].[Grouping]" });
                        AddJoinItem(joinTables, "_DELIVERYADDRESS_CLASSIFICATION_", "Classification");
                        AddOnClauses(joinOnClauses, new String[] { "[_DELIVERYADDRESS_CLASSIFICATION_Classification].[ID]=[_DELIVERYADDRESS_CLASSIFICATION_ClassificationLink].[ClassificationID]" });
                    }
                }
                else if (searchCriteria.Field.Contains("_INVOICE_") && searchCriteria.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // Invoice-level links need only one join. With invoiceTable set to "Invoice",
                    // the first clause reads
                    // [_INVOICE_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Invoice',
                    // and the second ties ForeignID to the invoice ID.
                    if (AddJoinItem(joinTables, "_INVOICE_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_INVOICE_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='" + TInvoiceField.invoiceTable + "'", "[_INVOICE_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[" + TInvoiceField.invoiceTable + "].[ID]" });
                    }
                }
                else if (searchCriteria.Field.Contains("_INVOICE_") && searchCriteria.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // The link is joined first because Classification is reached only through the
                    // link's ClassificationID.
                    if (AddJoinItem(joinTables, "_INVOICE_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_INVOICE_CLASSIFICATION_ClassificationLink].[ForeignTable]='" + TInvoiceField.invoiceTable + "'", "[_INVOICE_CLASSIFICATION_ClassificationLink].[ForeignID]=[" + TInvoiceField.invoiceTable + "].[ID]" });
                        AddJoinItem(joinTables, "_INVOICE_CLASSIFICATION_", "Classification");
                        AddOnClauses(joinOnClauses, new String[] { "[_INVOICE_CLASSIFICATION_Classification].[ID]=[_INVOICE_CLASSIFICATION_ClassificationLink].[ClassificationID]" });
                    }
                }
                else if (searchCriteria.Field.Contains("_COMPANY_") && searchCriteria.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // Company classifications go from the invoice's CompanyID to Company, then to
                    // link rows keyed on ForeignID with ForeignTable 'Company'.
                    if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_COMPANY_CLASSIFICATIONLINK_Company].[ID]=[" + TInvoiceField.invoiceTable + "].[CompanyID]" });
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "ClassificationLink");
                        AddOnClauses(joinOnClauses, new String[] { "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Company'", "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATIONLINK_Company].[ID]" });
                    }
                }
                else if (searchCriteria.Field.Contains("_COMPANY_") && searchCriteria.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_COMPANY_CLASSIFICATION_Company].[ID]=[" + TInvoiceField.invoiceTable + "].[CompanyID]" });
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "ClassificationLink");
                        AddOnClauses(joinOnClauses, new String[] { "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignTable]='Company'", "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATION_Company].[ID]" });
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Classification");
                        AddOnClauses(joinOnClauses, new String[] { "[_COMPANY_CLASSIFICATION_Classification].[ID]=[_COMPANY_CLASSIFICATION_ClassificationLink].[ClassificationID]" });
                    }
                }
                else if (IsFieldInClass(typeof(TInvoiceField.Items.ProductAllocation.Product), searchCriteria.Field))
                {
                    if (AddJoinItem(joinTables, "_PRODUCT_", "InvoiceItem", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_PRODUCT_InvoiceItem].[InvoiceID]=[" + TInvoiceField.invoiceTable + "].[ID]" });
                        AddJoinItem(joinTables, "_PRODUCT_", "ProductAllocation");
                        AddOnClauses(joinOnClauses, new String[] { "[_PRODUCT_ProductAllocation].[ID]=[_PRODUCT_InvoiceItem].[ProductAllocationID]" });
                        AddJoinItem(joinTables, "_PRODUCT_", "Product");
                        AddOnClauses(joinOnClauses, new String[] { "[_PRODUCT_Product].[ID]=[_PRODUCT_ProductAllocation].[ProductID]" });
                    }
                    return;
                }
                else if (IsFieldInClass(typeof(TInvoiceField.Items.ProductAllocation), searchCriteria.Field))
                {
                    if (AddJoinItem(joinTables, "_PRODUCTALLOCATION_", "InvoiceItem", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_PRODUCTALLOCATION_InvoiceItem].[InvoiceID]=[" + TInvoiceField.invoiceTable + "].[ID]" });
                        AddJoinItem(joinTables, "_PRODUCTALLOCATION_", "ProductAllocation");
                        AddOnClauses(joinOnClauses, new String[] { "[_PRODUCTALLOCATION_ProductAllocation].[ID]=[_PRODUCTALLOCATION_InvoiceItem].[ProductAllocationID]" });
                    }
                    return;
                }
                else if (IsFieldInClass(typeof(TInvoiceField.Items), searchCriteria.Field))
                {
                    if (AddJoinItem(joinTables, "_INVOICEITEM_", "InvoiceItem", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_INVOICEITEM_InvoiceItem].[InvoiceID]=[" + TInvoiceField.invoiceTable + "].[ID]" });
                    }
                    return;
                }
                else if (IsFieldInClass(typeof(TInvoiceField.Company), searchCriteria.Field))
                {
                    // Only Company.AccountManagerID reaches this branch, because the
                    // classification constants in that class were already caught by the substring
                    // tests above.
                    if (AddJoinItem(joinTables, "_COMPANY_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_COMPANY_Company].[ID]=[" + TInvoiceField.invoiceTable + "].[CompanyID]" });
                    }
                    return;
                }
                else if (IsFieldInClass(typeof(TInvoiceField.InvoiceAddress), searchCriteria.Field))
                {
                    if (AddJoinItem(joinTables, "_INVOICEADDRESS_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_INVOICEADDRESS_Address].[ID]=[" + TInvoiceField.invoiceTable + "].[InvoiceAddressID]" }); // join on invoice address id, rather than grouping for this search
                    }
                    return;
                }
                else if (IsFieldInClass(typeof(TInvoiceField.DeliveryAddress), searchCriteria.Field))
                {
                    if (AddJoinItem(joinTables, "_DELIVERYADDRESS_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_DELIVERYADDRESS_Address].[ID]=[" + TInvoiceField.invoiceTable + "].[DeliveryAddressID]" }); // join on delivery address id, rather than grouping for this search
                    }
                    return;
                }

                else if (IsFieldInClass(typeof(TInvoiceField.Notes), searchCriteria.Field))
                {
                    // Notes match on ForeignID against the invoice ID. With invoiceTable set to
                    // "Invoice", the second clause compares ForeignTable with the literal
                    // '[Invoice]', brackets included.
                    if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_NOTE_Note].[ForeignID]=[" + TInvoiceField.invoiceTable + "].[ID]", "[_NOTE_Note].[ForeignTable]='[" + TInvoiceField.invoiceTable + "]'" });
                    }
                    return;
                }
            }
        }
    }
}
