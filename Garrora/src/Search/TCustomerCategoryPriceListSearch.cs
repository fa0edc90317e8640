using System;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Populates ProductPricesCustomerCategory field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TCustomerCategoryPriceListField : TSearchableFieldClass
	{
		private const string customerPriceListTable = "ProductPricesCustomerCategory";

		/// <summary>
		/// productTable is declared but no field here uses it.
		/// </summary>
		private const string productTable = "_PRODUCT_Product";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string CustomerID = "Customer|(int)|" + customerPriceListTable + "|"
		        + "CustomerID|CUSTOMER_SELECT_BUTTON";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string ProductCategoryID = "Product Category|(int)|" + customerPriceListTable + "|"
				+ "ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";
	}

	/// <summary>
	/// Search over per-category customer prices; fields are all on the primary table, so GetJoins
	/// only recurses.
	/// </summary>
	public class TCustomerCategoryPriceListSearch : TSearch
	{
		/// <summary>
		/// Get list of items based on search criteria
		/// </summary>
		/// <param name="searchCriteriaItem">The search criteria item</param>
		/// <returns></returns>
		public List<TProductPricesCustomerCategory> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			TSearchCriteriaGroup scg = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			scg.Items.Add(searchCriteriaItem);
			return this.GetList(scg);
		}

		/// <summary>
		/// Get list of items based on search criteria
		/// </summary>
		/// <param name="searchCriteriaGroup">The search criteria group</param>
		/// <returns></returns>
		public List<TProductPricesCustomerCategory> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			return this.GetList(searchCriteriaGroup, ePreloadMode.NONE);
		}

		/// <summary>
		/// Get list of items based on search criteria
		/// </summary>
		/// <param name="searchCriteriaGroup">The search criteria group</param>
		/// <returns></returns>
		public List<TProductPricesCustomerCategory> GetList(TSearchCriteriaGroup searchCriteriaGroup, ePreloadMode preloadMode)
		{
			// PreloadMode is set on the instance before the query and stays set for later calls on
			// this object.
			this.PreloadMode = preloadMode;
			List<TBase> result = _GetList(searchCriteriaGroup);
			List<TProductPricesCustomerCategory> tresult = new List<TProductPricesCustomerCategory>();
			// Each result is cast one by one; a row of another type would throw
			// InvalidCastException.
			foreach (TSuperBase t in result)
			{
				tresult.Add((TProductPricesCustomerCategory)t);
			}
			return tresult;
		}

		protected override string GetPrimaryTableName()
		{
			return TProductPricesCustomerCategory.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TProductPricesCustomerCategory);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		protected override List<string> TablesShowingArchivedData()
		{
		    return new List<string>();
		}

		/// <summary>
		/// Only groups are handled; single criteria need no join because every field is on the
		/// primary table.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem childitem in ((TSearchCriteriaGroup)item).Items)
				{
					this.GetJoins(childitem, joinTables, joinOnClauses);
				}
			}
		}
	}
}
