/*
 * Defines which credit-item columns a search may filter on and turns a criteria tree into the
 * joins needed to reach them. Each field constant is a pipe-separated string: label, bracketed
 * type tag, table alias, column, and sometimes a fifth token such as PRODUCT_SELECT_BUTTON. The
 * alias constants at the top are spliced into those strings and also built into the ON clauses of
 * TCreditItemSearch, so both must change together. TCreditItemSearch passes criteria to the
 * TSearch base through _GetList. It requests an inner join to the credit header in GetForcedJoins,
 * and GetJoins adds other joins only for the nested field class a criterion belongs to.
 */
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
    public class TCreditItemField : TSearchableFieldClass
    {
        /// <summary>
        /// Aliases are the prefix followed by the table name. For example, AddJoinItem with
        /// "_CREDIT_" and "Credit" is paired with an ON clause naming [_CREDIT_Credit], so these
        /// constants must keep matching the prefixes passed in GetJoins.
        /// </summary>
        public const string creditItemTable = "CreditItem";
        public const string creditTable = "_CREDIT_Credit";
        public const string companyTable = "_COMPANY_Company";
        public const string productAllocationTable = "_PRODUCTALLOCATION_ProductAllocation";
        /// <summary>
        /// A second alias for ProductAllocation, distinct from productAllocationTable. A Product
        /// filter therefore joins its own copy of ProductAllocation, not the copy joined for
        /// ProductAllocation.ProductID filters.
        /// </summary>
        public const string product_productAllocationTable = "_PRODUCT_ProductAllocation";
        public const string productTable = "_PRODUCT_Product";

        // TCreditItem fields
        [GarroraCanFilter(false, true)]
        public const string ID = "Item ID|(string)|" + creditItemTable + "|ID";
        [GarroraCanFilter]
        public const string Description = "Description|(text)|" + creditItemTable + "|Description_PlainText";
        [GarroraCanFilter]
        public const string PartRef = "Part Reference|(string)|" + creditItemTable + "|PartReference";

        // Sub classes
        public class ProductAllocation
        {
            /// <summary>
            /// Fields are grouped by nested class because GetJoins chooses joins by testing which
            /// class holds the criterion's field with IsFieldInClass, not by reading the alias
            /// inside the string.
            /// </summary>
            [GarroraCanFilter]
            public const string ProductID = "Product|(int)|" + productAllocationTable + "|ProductID|PRODUCT_SELECT_BUTTON";
        }

        public class Product
        {
            [GarroraCanFilter]
            public const string CategoryID = "Product Category|(int)|" + productTable + "|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";
        }

        public class Company
        {
            [GarroraCanFilter]
            public const string AccountManagerID = "Account Manager|(int)|" + companyTable + "|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
        }

        /// <summary>
        /// Credit fields use the same _CREDIT_Credit alias that GetForcedJoins inner-joins, and the
        /// Credit branch of GetJoins requests its join under that same alias.
        /// </summary>
        public class Credit
        {
            [GarroraCanFilter]
            public const string CompanyID = "Customer|(int)|" + creditTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";

            [GarroraCanFilter]
            public const string CreditNo = "Credit No|(int)|" + creditTable + "|CreditNumber";

            [GarroraCanFilter]
            public const string CreditDate = "Credit Date|(datetime)|" + creditTable + "|CreditDate";
        }

    }

    public class TCreditItemSearch : TSearch
    {
        /// <summary>
        /// Wraps a single criterion in an AND group so both overloads share one query path; with a
        /// single member, the operator cannot change the result.
        /// </summary>
        public List<TCreditItem> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup sg = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            sg.Items.Add(searchCriteriaItem);
            return GetList(sg);
        }

        public List<TCreditItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Cast throws InvalidCastException if any returned element is not a TCreditItem.
            return _GetList(searchCriteriaGroup).Cast<TCreditItem>().ToList();
        }

        /// <summary>
        /// Unlike the service incident search, this list includes Company alongside Address and
        /// Contact.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>()
            {
                "Address",
                "Contact",
                "Company"
            };
        }

        protected override string GetPrimaryTableName()
        {
            return TCreditItem.DatabaseTableName;
        }

        protected override System.Type GetTBaseType_For_GetList()
        {
            return typeof(TCreditItem);
        }

        protected override System.Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // Inner-joins the credit header on Credit.ID = CreditItem.CreditID, so items whose
            // CreditID matches no credit row are excluded whenever this join is present.
            if (AddINNERJoinItem(joinTables, "_CREDIT_", "Credit", "Credit", true))
            {
                AddOnClauses(joinOnClauses, new string[] { "[" + TCreditItemField.creditTable + "].[ID]=[" + TCreditItemField.creditItemTable + "].[CreditID]" });
            }
        }

        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // Walks groups depth first with the same shared lists, so criteria nested at any level
            // add their joins; the group's AND/OR operator plays no part here.
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;

                if (IsFieldInClass(typeof(TCreditItemField.Credit), criteriaItem.Field)) // we are searching for field in our TSearchableFieldClass class - we don't need to worry about the database table name prefix as the field names are identical
                {
                    if (AddJoinItem(joinTables, "_CREDIT_", "Credit", "Credit", true, false))
                    {
                        AddOnClauses(joinOnClauses, new string[] { "[" + TCreditItemField.creditTable + "].[ID]=[" + TCreditItemField.creditItemTable + "].[CreditID]" });
                    }
                }
                else if (IsFieldInClass(typeof(TCreditItemField.Company), criteriaItem.Field))
                {
                    // Company fields are reached through a separate copy of the credit table
                    // aliased _COMPANY_Credit, then Company on that copy's CompanyID. The Company
                    // join and its ON clause are added only when the _COMPANY_Credit call returns
                    // true.
                    if (AddJoinItem(joinTables, "_COMPANY_", "Credit", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_Credit].[ID]=[" + TCreditItemField.creditItemTable + "].[CreditID]" });

                        AddJoinItem(joinTables, "_COMPANY_", "Company");
                        AddOnClauses(joinOnClauses, new string[] { "[" + TCreditItemField.companyTable + "].[ID]=[_COMPANY_Credit].[CompanyID]" });
                    }
                }
                else if (IsFieldInClass(typeof(TCreditItemField.ProductAllocation), criteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_PRODUCTALLOCATION_", "ProductAllocation", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] { "[" + TCreditItemField.productAllocationTable + "].[ID]=[" + TCreditItemField.creditItemTable + "].[ProductAllocationID]" });
                    }
                }
                else if (IsFieldInClass(typeof(TCreditItemField.Product), criteriaItem.Field))
                {
                    // Chains CreditItem.ProductAllocationID to _PRODUCT_ProductAllocation, then
                    // its ProductID to _PRODUCT_Product. Criteria on both a ProductAllocation and
                    // a Product field therefore join ProductAllocation twice under different
                    // aliases.
                    if (AddJoinItem(joinTables, "_PRODUCT_", "ProductAllocation", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] { "[" + TCreditItemField.product_productAllocationTable + "].[ID]=[" + TCreditItemField.creditItemTable + "].[ProductAllocationID]" });

                        AddJoinItem(joinTables, "_PRODUCT_", "Product");
                        AddOnClauses(joinOnClauses, new string[] { "[" + TCreditItemField.productTable + "].[ID]=[" + TCreditItemField.product_productAllocationTable + "].[ProductID]" });
                    }
                }
            }
        }
    }
}
