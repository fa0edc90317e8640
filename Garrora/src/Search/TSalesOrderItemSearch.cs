/*
 * Runs sales order item searches on the TSearch base with SalesOrderItem as the primary table,
 * returning TSalesOrderItem objects. It follows the invoice item search closely: GetForcedJoins
 * adds the sales order behind each item through SOID, and GetJoins walks the criteria tree adding
 * a join chain per field kind. The classification branch differs, giving each classification field
 * an alias pair named from the field's display name and joining straight to the item's SOID.
 */
namespace Garrora.Search
{
    using Garrora.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TSalesOrderItemSearch : TSearch
    {
        public List<Garrora.Data.TSalesOrderItem> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            // A one-item AND group filters exactly as the item alone.
            var searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return this.GetList(searchCriteriaGroup);
        }

        public List<Garrora.Data.TSalesOrderItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // The one-argument _GetList, as in the invoice item search; Cast throws if any result
            // is not a TSalesOrderItem.
            return this._GetList(searchCriteriaGroup).Cast<Garrora.Data.TSalesOrderItem>().ToList();
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { "Address", "Contact", "Company" };
        }

        protected override string GetPrimaryTableName()
        {
            return TSalesOrderItem.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TSalesOrderItem);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetForcedJoins(List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // Manufacture the SalesOrder junction.
            if (this.AddINNERJoinItem(joinTables, "_SALESORDER_", "SalesOrder", "SalesOrder", true))
            {
                // Ties [_SALESORDER_SalesOrder] to the item's SOID column, the sales order key
                // every branch below also uses.
                this.AddOnClauses(joinOnClauses, string.Format("[{0}SalesOrder].[ID]=[SalesOrderItem].[SOID]", "_SALESORDER_"));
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
                if (criteriaItem.Field.Contains("_SALESORDER_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // The display name goes into the alias prefix, so classification criteria with
                    // different display names get separate link and classification joins; for a
                    // display name Region the link alias becomes
                    // _SALESORDER_Region_CLASSIFICATION_ClassificationLink.
                    var fieldDescriptor = GetFieldDescriptor(criteriaItem.Field);
                    if (this.AddJoinItem(joinTables, "_SALESORDER_" + fieldDescriptor.DisplayName + "_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        // Link rows are limited to ForeignTable 'SalesOrder' and matched on
                        // [SalesOrderItem].[SOID] directly, so this branch does not rely on the
                        // forced SalesOrder alias.
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}ClassificationLink].[{1}]='{2}'", "_SALESORDER_" + fieldDescriptor.DisplayName + "_CLASSIFICATION_", "ForeignTable", "SalesOrder"), "[_SALESORDER_" + fieldDescriptor.DisplayName + "_CLASSIFICATION_ClassificationLink].[ForeignID]=[SalesOrderItem].[SOID]");
                        // Classification joins on the link's ClassificationID under the same
                        // display-name prefix, only when the link call above returned true.
                        this.AddJoinItem(joinTables, "_SALESORDER_" + fieldDescriptor.DisplayName + "_CLASSIFICATION_", "Classification");
                        this.AddOnClauses(joinOnClauses, "[_SALESORDER_" + fieldDescriptor.DisplayName + "_CLASSIFICATION_Classification].[ID]=[_SALESORDER_" + fieldDescriptor.DisplayName + "_CLASSIFICATION_ClassificationLink].[ClassificationID]");
                    }
                }
                else if (this.IsFieldInClass(typeof(TSalesOrderItemField.SalesOrder), criteriaItem.Field))
                {
                    // Same alias arguments and ON text as GetForcedJoins, plus a trailing false;
                    // the clause is appended only when this call returns true.
                    if (this.AddJoinItem(joinTables, "_SALESORDER_", "SalesOrder", "SalesOrder", true, false))
                    {
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}SalesOrder].[ID]=[SalesOrderItem].[SOID]", "_SALESORDER_"));
                    }
                }
                else if (this.IsFieldInClass(typeof(TSalesOrderItemField.Company), criteriaItem.Field))
                {
                    // Company fields reach Company through a second SalesOrder alias,
                    // _COMPANY_SalesOrder, joined on SOID, then on that order's CompanyID.
                    if (this.AddJoinItem(joinTables, "_COMPANY_", "SalesOrder", true))
                    {
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}SalesOrder].[ID]=[SalesOrderItem].[SOID]", "_COMPANY_"));
                        this.AddJoinItem(joinTables, "_COMPANY_", "Company");
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}Company].[ID]=[{1}SalesOrder].[CompanyID]", "_COMPANY_", "_COMPANY_"));
                    }
                }
                else if (this.IsFieldInClass(typeof(TSalesOrderItemField.ProductAllocation), criteriaItem.Field))
                {
                    if (this.AddJoinItem(joinTables, "_PRODUCTALLOCATION_", "ProductAllocation", true))
                    {
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}ProductAllocation].[ID]=[SalesOrderItem].[ProductAllocationID]", "_PRODUCTALLOCATION_"));
                    }
                }
                else if (this.IsFieldInClass(typeof(TSalesOrderItemField.Product), criteriaItem.Field))
                {
                    // Product fields join ProductAllocation again under _PRODUCT_, apart from the
                    // _PRODUCTALLOCATION_ alias, then Product on its ProductID.
                    if (this.AddJoinItem(joinTables, "_PRODUCT_", "ProductAllocation", true))
                    {
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}ProductAllocation].[ID]=[SalesOrderItem].[ProductAllocationID]", "_PRODUCT_"));
                        this.AddJoinItem(joinTables, "_PRODUCT_", "Product");
                        this.AddOnClauses(joinOnClauses, string.Format("[{0}Product].[ID]=[{1}ProductAllocation].[ProductID]", "_PRODUCT_", "_PRODUCT_"));
                    }
                }
            }
        }
    }
}
