using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class GarroraCustomerPriceListSearch : TSearchableFieldClass
    {
        // ROOT TABLE - Skynet table that contains the row in which the XMLID belongs to (its the tablename in TBaseGarroraCustomerPriceList without the 'T' at the beginning)
        public const string garroraCustomerpriceTable = "GarroraCustomerPriceList";

        // Optional real properties that the xmlid in question in question has. Prefix field name with the skynet table name to make it unique
        [GarroraCanFilter]
        public const string ID = "ID|(int)|GarroraCustomerPriceList|ID";

        [GarroraCanFilter]
        public const string Garrora4CustomerID = "Garrora4CustomerID|(int)|GarroraCustomerPriceList|Garrora4CustomerID";

    }

    #region Search object

    /// <summary>
    /// The primary table and the list type both come from GalbeZoCustomerPriceList, so changing
    /// that class changes what this search reads.
    /// </summary>
    public class GalbeZoCustomerPriceListSearch : TSearch
    {
        /// <summary>
        /// Only criteria groups are walked, and nothing is ever added to joinTables or
        /// joinOnClauses. Every criterion therefore has to be on the primary table.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (var i in ((TSearchCriteriaGroup)item).Items)
                    GetJoins(i, joinTables, joinOnClauses);
            }
        }

        protected override string GetPrimaryTableName()
        {
            return GalbeZoCustomerPriceList.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(GalbeZoCustomerPriceList);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            // This means there are no 'V' classes (i.e. VContact for TContact), which is often the case.
            return null;
        }

        /// <summary>
        /// Empty list: no table is treated as showing archived data.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }
    }

    #endregion Search object
}
