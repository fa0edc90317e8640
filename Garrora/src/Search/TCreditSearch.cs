/*
 * Runs credit searches: it turns search criteria into a list of TCredit and describes which tables
 * to join for each field in TCreditField. The base TSearch calls the protected overrides for the
 * primary table, the result type and the join lists. GetJoins walks the criteria tree and, for
 * each criterion, adds an aliased join chain chosen by the text of the field string or by which
 * nested field class declares it. Every chain hangs off the Credit table, and each branch uses its
 * own alias prefix, so two filters on related data can join the same table twice under different
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search

{
    public class TCreditSearch : TSearch
    {
        /// <summary>
        /// Wraps a single criterion in an AND group so that both overloads share one code path.
        /// </summary>
        public List<TCredit> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return GetList(searchCriteriaGroup);
        }

        /// <summary>
        /// The base _GetList returns TBase items, and this method copies them into a typed list one
        /// by one.
        /// </summary>
        public List<TCredit> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<Garrora.Data.TBase> list = this._GetList(searchCriteriaGroup);
            List<Garrora.Data.TCredit> creditList = new List<Garrora.Data.TCredit>();
            foreach (Garrora.Data.TSuperBase suBase in list)
            {
                // The explicit cast throws InvalidCastException if any element is not a TCredit.
                // GetTBaseType_For_GetList names TCredit as the result type.
                creditList.Add((Garrora.Data.TCredit)suBase);
            }
            return creditList;
        }

        protected override string GetPrimaryTableName()
        {
            return Garrora.Data.TCredit.DatabaseTableName;
        }



        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TCredit);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            // Returns null, so no second type is given for the list.
            return null;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            // Credit search names no tables in this list. TFGasSearch names Address.
            return new List<string>();
        }




        /// <summary>
        /// Recurses through groups, so criteria nested at any depth contribute joins. Each leaf
        /// adds to the same joinTables and joinOnClauses lists passed down from the top.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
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
                // Branch order matters. The text tests on classification aliases come first
                // because those constants are declared inside TCreditField.Company. Nested item
                // classes are tested from the deepest (Product) out to Items.
                TSearchCriteriaItem Table = (TSearchCriteriaItem)item;
                // Example: ClassificationLinkValueNumber carries
                // _CREDIT_CLASSIFICATIONLINK_ClassificationLink. It matches here and adds one
                // join, limited to link rows with ForeignTable 'Credit' and ForeignID equal to the
                // credit's ID.
                if ((Table.Field.Contains("_CREDIT_") && Table.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink")))
                {
                    // ON clauses are appended only when AddJoinItem returns true. In every branch,
                    // all later joins and clauses sit inside this check, so a chain is added as a
                    // whole or not at all.
                    if (this.AddJoinItem(joinTables, "_CREDIT_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_CREDIT_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Credit'",
                            "[_CREDIT_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Credit].[ID]"
                            );
                    }
                }
                else if (Table.Field.Contains("_CREDIT_") && Table.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // ClassificationID needs two steps. First the credit's link rows are joined
                    // under the _CREDIT_CLASSIFICATION_ prefix, then the Classification row named
                    // by each link's ClassificationID.
                    if (this.AddJoinItem(joinTables, "_CREDIT_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_CREDIT_CLASSIFICATION_ClassificationLink].[ForeignTable]='Credit'",
                            "[_CREDIT_CLASSIFICATION_ClassificationLink].[ForeignID]=[Credit].[ID]"
                            );
                        // This join is what gives the field's
                        // _CREDIT_CLASSIFICATION_Classification alias a source.
                        this.AddJoinItem(joinTables, "_CREDIT_CLASSIFICATION_", "Classification");
                        this.AddOnClauses(joinOnClauses,
                            "[_CREDIT_CLASSIFICATION_Classification].[ID]=[_CREDIT_CLASSIFICATION_ClassificationLink].[ClassificationID]"
                            );
                    }
                }
                else if (Table.Field.Contains("_COMPANY_") && Table.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // Customer values sit on the company, not the credit. So the chain first joins
                    // Company on Credit.CompanyID, then the company's link rows with ForeignTable
                    // 'Company'.
                    if (this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "Company", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_COMPANY_CLASSIFICATIONLINK_Company].[ID]=[Credit].[CompanyID]"
                            );
                        this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "ClassificationLink");
                        this.AddOnClauses(joinOnClauses,
                            "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Company'",
                            "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATIONLINK_Company].[ID]"
                            );
                    }
                }
                else if (Table.Field.Contains("_COMPANY_") && Table.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // This is the longest classification chain: Company on Credit.CompanyID, then
                    // the company's link rows, then Classification. Every alias uses the
                    // _COMPANY_CLASSIFICATION_ prefix, which keeps them apart from the link-value
                    // chain above.
                    if (this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Company", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_COMPANY_CLASSIFICATION_Company].[ID]=[Credit].[CompanyID]"
                            );
                        this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "ClassificationLink");
                        this.AddOnClauses(joinOnClauses,
                            "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignTable]='Company'",
                            "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATION_Company].[ID]"
                            );
                        this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Classification");
                        this.AddOnClauses(joinOnClauses,
                            "[_COMPANY_CLASSIFICATION_Classification].[ID]=[_COMPANY_CLASSIFICATION_ClassificationLink].[ClassificationID]"
                            );
                    }
                }

                else if (this.IsFieldInClass(typeof(TCreditField.DeliveryAddress), Table.Field))
                {
                    // This branch joins only the delivery address row referenced by
                    // Credit.DeliveryAddressID.
                    if (this.AddJoinItem(joinTables, "_DELIVERYADDRESS_", "Address", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_DELIVERYADDRESS_Address].[ID]=[Credit].[DeliveryAddressID]"
                            );
                    }
                }
                else if (this.IsFieldInClass(typeof(TCreditField.CreditAddress), Table.Field))
                {
                    // This branch joins only the credit address row referenced by
                    // Credit.CreditAddressID.
                    if (this.AddJoinItem(joinTables, "_CREDITADDRESS_", "Address", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_CREDITADDRESS_Address].[ID]=[Credit].[CreditAddressID]"
                            );
                    }
                }
                    //Notes
                else if (this.IsFieldInClass(typeof(TCreditField.Notes), Table.Field))
                {
                    // Notes are matched by ForeignID and a ForeignTable value, not by a key column
                    // on Credit.
                    if (this.AddJoinItem(joinTables, "_NOTE_", "Note", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_NOTE_Note].[ForeignID]=[Credit].[ID]",
                            "[_NOTE_Note].[ForeignTable]='[Credit]'"
                            );
                    }
                }
                //product items
                else if (this.IsFieldInClass(typeof(TCreditField.Items.ProductAllocation.Product), Table.Field))
                {
                    // Tested before ProductAllocation and Items, so a product category filter gets
                    // the full CreditItem, ProductAllocation, Product chain under the _PRODUCT_
                    // prefix.
                    if (this.AddJoinItem(joinTables, "_PRODUCT_", "CreditItem", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_PRODUCT_CreditItem].[CreditID]=[Credit].[ID]"
                            );
                        this.AddJoinItem(joinTables, "_PRODUCT_", "ProductAllocation");
                        this.AddOnClauses(joinOnClauses,
                            "[_PRODUCT_ProductAllocation].[ID]=[_PRODUCT_CreditItem].[ProductAllocationID]"
                            );
                        this.AddJoinItem(joinTables, "_PRODUCT_", "Product");
                        this.AddOnClauses(joinOnClauses,
                            "[_PRODUCT_Product].[ID]=[_PRODUCT_ProductAllocation].[ProductID]"
                            );
                    }
                }
                else if (this.IsFieldInClass(typeof(TCreditField.Items.ProductAllocation), Table.Field))
                {
                    // Here the chain stops at ProductAllocation, which is enough for the ProductID
                    // column. It uses the _PRODUCTALLOCATION_ prefix.
                    if (this.AddJoinItem(joinTables, "_PRODUCTALLOCATION_", "CreditItem", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_PRODUCTALLOCATION_CreditItem].[CreditID]=[Credit].[ID]"
                            );
                        this.AddJoinItem(joinTables, "_PRODUCTALLOCATION_", "ProductAllocation");
                        this.AddOnClauses(joinOnClauses,
                            "[_PRODUCTALLOCATION_ProductAllocation].[ID]=[_PRODUCTALLOCATION_CreditItem].[ProductAllocationID]"
                            );
                    }
                }
                else if (this.IsFieldInClass(typeof(TCreditField.Items), Table.Field))
                {
                    // Item fields need only the credit's item rows, joined on CreditItem.CreditID.
                    if (this.AddJoinItem(joinTables, "_CREDITITEM_", "CreditItem", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_CREDITITEM_CreditItem].[CreditID]=[Credit].[ID]"
                            );
                    }
                }

                else if (this.IsFieldInClass(typeof(TCreditField.Company), Table.Field))
                {
                    // This branch is reached by AccountManagerID. It joins the credit's company so
                    // that the _COMPANY_Company alias exists.
                    if (this.AddJoinItem(joinTables, "_COMPANY_", "Company", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_COMPANY_Company].[ID]=[Credit].[CompanyID]"
                            );
                    }
                }

            }
        }
    }
}
