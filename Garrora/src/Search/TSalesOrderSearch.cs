/*
 * Runs sales order searches on the shared TSearch base. A single criterion is wrapped in an AND
 * group, the base _GetList returns the objects, and each one is cast to TSalesOrder. The overrides
 * give the base the primary table and result type, with null for the view type because this class
 * offers no view list. GetJoins walks the criteria tree and adds one aliased join chain per leaf
 * field, and PreloadMode is never set here.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class TSalesOrderSearch : TSearch
    {
        public List<TSalesOrder> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            group.Items.Add(searchCriteriaItem);
            return GetList(group);
        }

        public List<TSalesOrder> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<TBase> l = _GetList(searchCriteriaGroup);

            List<TSalesOrder> list = new List<TSalesOrder>();

            foreach (TSuperBase objBase in l)
            {
                // The cast is direct, so an element that is not a TSalesOrder throws.
                list.Add((TSalesOrder)objBase);
            }
            return list;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { "Address", "Contact" };
        }

        protected override string GetPrimaryTableName()
        {
            return TSalesOrder.DatabaseTableName;
        }

        protected override System.Type GetTBaseType_For_GetList()
        {
            return typeof(TSalesOrder);
        }

        protected override System.Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Groups recurse over their items and leaves take the first matching branch. A field that
        /// matches none adds no join, and the two lists are shared by the whole walk.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem i in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(i, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem sci = (TSearchCriteriaItem)item;
                
				#region SalesOrder Classifications
                //Sales Order Classification: '_SO_CLASSIFICATION_Classification'
                //Sales Order Classification Link: '_SO_CLASSIFICATIONLINK_ClassificationLink'
                if (sci.Field.Contains("_SO_") && sci.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
				{
					// Works like the company search, with 'SalesOrder' as ForeignTable.
					// "_CLASSIFICATIONLINK_ClassificationLink" cannot contain
					// "_CLASSIFICATION_Classification", so only one of these two tests can match a
					// field.
					if (AddJoinItem(joinTables, "_SO_CLASSIFICATIONLINK_", "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, "[_SO_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='SalesOrder'",
													"[_SO_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[SalesOrder].[ID]");
					}
				}
				else if (sci.Field.Contains("_SO_") && sci.Field.Contains("_CLASSIFICATION_Classification"))
				{
					if (AddJoinItem(joinTables, "_SO_CLASSIFICATION_", "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, "[_SO_CLASSIFICATION_ClassificationLink].[ForeignTable]='SalesOrder'",
													"[_SO_CLASSIFICATION_ClassificationLink].[ForeignID]=[SalesOrder].[ID]");
					
						AddJoinItem(joinTables, "_SO_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses, "[_SO_CLASSIFICATION_Classification].[ID]=[_SO_CLASSIFICATION_ClassificationLink].[ClassificationID]");
					}
				}
				
				#endregion
				
				#region SalesOrder Items
                else if (IsFieldInClass(typeof(TSalesOrderField.Items), sci.Field))
                {
                    // Items join on SOID, so an order yields one joined row for each matching
                    // item.
                    if (AddJoinItem(joinTables, "_SOITEM_", "SalesOrderItem", true))
                        AddOnClauses(joinOnClauses, "[_SOITEM_SalesOrderItem].[SOID]=[SalesOrder].[ID]");
                }
                #endregion

                #region Notes

                else if (IsFieldInClass(typeof(TSalesOrderField.Notes), sci.Field))
                {
                    // ForeignID and ForeignTable go in as two separate ON clauses.
                    if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
                        AddOnClauses(joinOnClauses, "[_NOTE_Note].[ForeignID]=[SalesOrder].[ID]", "[_NOTE_Note].[ForeignTable]='[SalesOrder]'");
                }
                #endregion

                #region SalesOrder Company

                else if (IsFieldInClass(typeof(TSalesOrderField.Company), sci.Field))
                {
                    // Joins from the order's CompanyID to the company's ID, which is the reverse
                    // of the Foreign-column links above.
                    if (AddJoinItem(joinTables, "_COMPANY_", "Company", true))
                        AddOnClauses(joinOnClauses, "[_COMPANY_Company].[ID]=[SalesOrder].[CompanyID]");
                }
                #endregion

                #region SalesOrder Address
                else if (IsFieldInClass(typeof(TSalesOrderField.SOAddress), sci.Field))
                {
                    // Invoice and delivery addresses both come from Address, so the distinct
                    // prefixes _SOADDRESS_ and _DELIVERYADDRESS_ let both aliases sit in one
                    // query. Each is matched by ID from its own column on the order.
                    if (AddJoinItem(joinTables, "_SOADDRESS_", "Address", true))
                        AddOnClauses(joinOnClauses, "[_SOADDRESS_Address].[ID]=[SalesOrder].[SOInvoiceAddressID]");
                }
                #endregion
                #region SalesOrder Delivery Address

                else if (IsFieldInClass(typeof(TSalesOrderField.DeliveryAddress), sci.Field))
                {
                    if (AddJoinItem(joinTables, "_DELIVERYADDRESS_", "Address", true))
                        AddOnClauses(joinOnClauses, "[_DELIVERYADDRESS_Address].[ID]=[SalesOrder].[DeliveryAddressID]");
                }
                #endregion
            }
        }
    }
}
