/*
 * Carries one invoice line as settable properties with no logic of their own: stock, nominal and
 * tax codes, quantities and prices, base and foreign amounts, comments, and tracking and project
 * references.
 */
namespace Garrora.Accounting
{
	public class InvoiceItem
	{
		public string StockCode { get; set; }
		public string Description { get; set; }
		public string NominalCode { get; set; }

		public string NominalCode_CC { get; set; }
		public string NominalCode_Dept { get; set; }

		public string TaxCode { get; set; }
		public double OrderQuantity { get; set; }
		public double UnitPrice { get; set; }

		public double NetAmount { get; set; }

		public double FullNetAmount { get; set; }

		public double TaxAmount { get; set; }

        /// <summary>
        /// Held beside TaxAmount, but nothing here does the rounding or keeps the two values
        /// consistent.
        /// </summary>
        public double TaxAmountNotRounded { get; set; }

        public double ForeignNetAmount { get; set; }
		public double ForeignTaxAmount { get; set; }
		public double ForeignAmountPaid { get; set; }

		public string Comment1 { get; set; }
		public string Comment2 { get; set; }
		public string UnitOfSale { get; set; }
		public double DiscountAmount { get; set; }
		public double DiscountRate { get; set; }
		public double TaxRate { get; set; }

		public string Text { get; set; }

		public string Department { get; set; }

		public string ExtOrderRef { get; set; }

		/// <summary>
		/// This is a nullable decimal, unlike the double amounts above, so an absent total can be
		/// told apart from zero.
		/// </summary>
		public decimal? TotalTax { get; set; }

		public int? SageProjectId { get; set; }
		public string SageProjectRef { get; set; }
		public string SageProjectCostCode { get; set; }

		public int StockId { get; set; }

		public string TrackingName { get; set; }
		public string TrackingOptionName { get; set; }
	}
}
