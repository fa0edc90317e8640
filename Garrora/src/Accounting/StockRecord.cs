/*
 * Describes a stock item with its codes, prices, quantities and nominal accounts. It also holds a
 * list of price list entries, each of which formats its own price from an attached currency.
 */
using System.Collections.Generic;

namespace Garrora.Accounting
{
    public class StockRecord_PriceListItem
    {
        public string CurrencyCode { get; set; }
        public double Price { get; set; }
        public string PriceListName { get; set; }

        /// <summary>
        /// With no Currency attached, the price falls back to two decimal places, so 12.5 becomes
        /// "12.50". Otherwise the currency's DisplayFormat is used.
        /// </summary>
        public string Price_Formatted
        {
            get
            {
                if (Currency == null)
                {
                    return Price.ToString("0.00");
                }

                return Price.ToString(Currency.DisplayFormat);
            }
        }

        public Garrora.Data.TCurrency Currency { get; set; }
    }

    public class StockRecord
	{
		public StockRecord()
		{
			// The list starts empty rather than null, so callers can add to it or enumerate it at
			// once. Because it is a public field, it can still be replaced.
			PriceListItems = new List<StockRecord_PriceListItem>();
		}

		/// <summary>
		/// Concatenation treats a null part as empty, so code "ABC" with no description gives "ABC
		/// ".
		/// </summary>
		public string DescriptionAndProductCode
		{
			get {
				return ProductCode + " " + Description;
			}
		}

		public string ProductCode { get; set; }
		public string Description { get; set; }
		public string Description2 { get; set; }
		public double SalesPrice { get; set; }
		public double QuantityInStock { get; set; }
		public double ReorderQuantity { get; set; }
		public double ReorderLevel { get; set; }
		public double QuantityFree { get; set; }
		public string SalesNominalCode { get; set; }

		public string PurchaseNominalCode { get; set; }

		public string SalesNominalCode_CC { get; set; }

		public string PurchaseNominalCode_CC { get; set; }

		public string SalesNominalCode_Dept { get; set; }

		public string PurchaseNominalCode_Dept { get; set; }

		public string TaxCode { get; set; }
		public string PurchaseTaxCode { get; set; }
		public string UnitOfSale { get; set; }
		public StockItemType Type { get; set; }
		public int Department { get; set; }
		public string ManufacturerRef { get; set; }
		public double Weight { get; set; }
		public string CurrencyCode { get; set; }
		public double CostPrice { get; set; }
		public string Name { get; set; }
		public List<StockRecord_PriceListItem> PriceListItems;
	}
}
