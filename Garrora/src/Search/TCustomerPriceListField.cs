using System.ComponentModel;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Populates ProductPricesCustomer field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TCustomerPriceListField : TSearchableFieldClass
	{
		private const string customerPriceListTable = "ProductPricesCustomer";

		private const string productTable = "_PRODUCT_Product";

		/// <summary>
		/// Product fields read from the "_PRODUCT_Product" alias, so a search using them must join
		/// the product table under that alias.
		/// </summary>
		public class Product
		{
			[GarroraCanFilter]
			public const string ProductCode = "Product Code|(int)|" + productTable + "|ProductCode";

			[GarroraCanFilter]
			public const string ProductCategoryID = "Product Category|(int)|" + productTable + "|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";
		}

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string CustomerID = "Customer|(int)|" + customerPriceListTable + "|"
		        + "CustomerID|CUSTOMER_SELECT_BUTTON";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string ProductID = "Product|(int)|" + customerPriceListTable + "|"
				+ "ProductID|PRODUCT_SELECT_BUTTON";
	}
}
