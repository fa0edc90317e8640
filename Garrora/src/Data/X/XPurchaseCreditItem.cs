/*
 * Holds one purchase credit line as read-only data loaded from the database. LoadDataSpecific
 * fills the stored fields from a row by matching column names. BuildResultSpecific attaches the
 * owning PurchaseCredit, and CreditRef, CreditDate, SupplierName and the formatted values read
 * through it, falling back to empty, null or unformatted output when it is absent. TotalNett
 * derives the discounted line value from quantity, purchase unit, price and discount. Attributes
 * map properties to columns and declare which values each derived property depends on.
 */
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Search;

namespace Garrora.Data.X {
	#region XPurchaseCreditItem

	public class XPurchaseCreditItem : XBase {

		#region Table

		/// <summary>
		/// The table name comes from the metadata registered for TPurchaseCreditItem, not from this
		/// class.
		/// </summary>
		protected override string GetDatabaseTableName {
			get {
				return TConst.ObjectMetadata[typeof(TPurchaseCreditItem)].DatabaseTable;
			}
		}
		public override TSearch GetSearchObject() {
			return new TPurchaseCreditItemSearch();
		}

		#endregion

		#region Fields

		[XField("PurchaseCreditID")]
		public int PurchaseCreditID { get; private set; }

		[XField("Quantity")]
		public decimal Quantity { get; private set; }

		[XField("Description_PlainText")]
		public string Description { get; private set; }

		[XField("PartReference")]
		public string PartReference { get; private set; }

		[XField("Total")]
		public decimal Total { get; private set; }

		[XField("Accepted")]
		public bool Accepted { get; private set; }

		[XField("TaxCodeID")]
		public int TaxCodeID { get; private set; }

		/// <summary>
		/// The property is named SageNominalCode but maps to column SageNominalCode2, so the
		/// LoadDataSpecific case uses the column string.
		/// </summary>
		[XField("SageNominalCode2")]
		public string SageNominalCode { get; private set; }

		[XField("AccountsDepartment")]
		public int AccountsDepartment { get; private set; }

		[XField("PriceEach")]
		public decimal PriceEach { get; private set; }

		[XField("UnitOfPurchase")]
		public int UnitOfPurchase { get; private set; }

		[XField("Discount")]
		public decimal Discount { get; private set; }

		#endregion

		#region Extra Properties

		///<summary>
		///Get the nett total of the line after discount, rounded to 2 decimal places
		///</summary>
		[XPropertyDependency("this", "PriceEach", "Discount", "UnitOfPurchase", "Quantity")]
		public decimal TotalNett {
			// Gross is the quantity divided by the purchase unit, times the price each, and
			// Discount is a percentage of gross; for example Quantity 10, UnitOfPurchase 5,
			// PriceEach 3 and Discount 10 give gross 6, discount 0.6 and 5.40, and the stored
			// Total column is not used.
			get {
				// A zero unit would divide by zero, so it is treated as 1.
				decimal unit = UnitOfPurchase == 0 ? 1 : UnitOfPurchase;
				decimal gross = Quantity / unit * PriceEach;
				decimal discountAmount = gross / 100m * Discount;
				return Garrora.Utilities.Rounding.Round(gross - discountAmount, 2);
			}
		}

		///<summary>
		///Get the TotalNett formatted with the Currency of the PurchaseCredit
		///</summary>
		[XPropertyDependency("PurchaseCredit", "Currency")]
		[XPropertyDependency("this", "TotalNett")]
		public string TotalNettFormatted {
			get {
				// Without a loaded credit or currency the value keeps the default decimal format.
				string s = TotalNett.ToString();
				if (PurchaseCredit != null && PurchaseCredit.Currency != null) {
					s = TotalNett.ToString(PurchaseCredit.Currency.DisplayFormat);
				}
				return s;
			}
		}

		///<summary>
		///Get the PriceEach formatted with the Currency of the PurchaseCredit
		///</summary>
		[XPropertyDependency("PurchaseCredit", "Currency")]
		[XPropertyDependency("this", "PriceEach")]
		public string PriceEachFormatted {
			get {
				string s = PriceEach.ToString();
				if (PurchaseCredit != null && PurchaseCredit.Currency != null) {
					s = PriceEach.ToString(PurchaseCredit.Currency.DisplayFormat);
				}
				return s;
			}
		}

		/// <summary>
		/// Attached by BuildResultSpecific under this property name, and the derived properties
		/// check it for null before reading from it.
		/// </summary>
		[XForeignKey("PurchaseCredit", "ID", "PurchaseCreditID", eXReadOption.Active, eXJoinType.LEFT)]
		public XPurchaseCredit PurchaseCredit { get; private set; }

		[XPropertyDependency("PurchaseCredit", "CreditRef")]
		public string CreditRef {
			get {
				if (PurchaseCredit != null) {
					return PurchaseCredit.CreditRef;
				}
				return "";
			}
		}

		///<summary>
		///Get the PurchaseCredit Date
		///</summary>
		[XPropertyDependency("PurchaseCredit", "CreditDate")]
		[XGroupable]
		public System.DateTime? CreditDate {
			get {
				if (PurchaseCredit != null) {
					return PurchaseCredit.CreditDate;
				}
				return null;
			}
		}

		#region Tax Code

		/// <summary>
		/// Resolved from TaxCodeID, since LoadDataSpecific has no case for it.
		/// </summary>
		[XPrecachedObjectProperty("TaxCodeID")]
		public XTaxCode TaxCode { get; private set; }

		[XPropertyDependency("this", "TaxCode")]
		public int? TaxCode_Code {
			// Returns null when no tax code is resolved, so a missing code stays distinct from
			// code 0.
			get {
				if (TaxCode != null) {
					return TaxCode.Code;
				}
				return null;
			}
		}

		#endregion
		#region Supplier

		[XPropertyDependency("PurchaseCredit", "SupplierName")]
		public string SupplierName {
			get {
				if (PurchaseCredit != null) {
					return PurchaseCredit.SupplierName;
				}
				return string.Empty;
			}
		}
		#endregion
		#endregion

		#region Build Result Specific
		/// <summary>
		/// Reads the linked PurchaseCredit under the current path, using the name of the
		/// PurchaseCredit property and its XForeignKey attribute.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff) {
			this.ReadSingleton<XPurchaseCreditItem, XPurchaseCredit>(path, stuff, "PurchaseCredit", true);
		}
		#endregion

		#region IO

		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems) {
			// Only the columns in the given list are assigned, each read by ordinal, and any name
			// without a case is skipped.
			foreach (FieldItem fi in nonXBaseFieldItems) {
				switch (fi.FieldName) {
					case "PurchaseCreditID":
						PurchaseCreditID = XAssignValue(PurchaseCreditID, dr[fi.Ordinal]);
						break;
					case "Total":
						Total = XAssignValue(Total, dr[fi.Ordinal]);
						break;
					case "TaxCodeID":
						TaxCodeID = XAssignValue(TaxCodeID, dr[fi.Ordinal]);
						break;
					case "SageNominalCode2":
						SageNominalCode = XAssignValue(SageNominalCode, dr[fi.Ordinal]);
						break;
					case "AccountsDepartment":
						AccountsDepartment = XAssignValue(AccountsDepartment, dr[fi.Ordinal]);
						break;
					case "Description_PlainText":
						Description = XAssignValue(Description, dr[fi.Ordinal]);
						break;
					case "PartReference":
						PartReference = XAssignValue(PartReference, dr[fi.Ordinal]);
						break;
					case "Quantity":
						Quantity = XAssignValue(Quantity, dr[fi.Ordinal]);
						break;
					case "PriceEach":
						PriceEach = XAssignValue(PriceEach, dr[fi.Ordinal]);
						break;
					case "UnitOfPurchase":
						UnitOfPurchase = XAssignValue(UnitOfPurchase, dr[fi.Ordinal]);
						break;
					case "Discount":
						Discount = XAssignValue(Discount, dr[fi.Ordinal]);
						break;
					case "Accepted":
						Accepted = XAssignValue(Accepted, dr[fi.Ordinal]);
						break;
				}
			}
		}
		#endregion

	}

	#endregion
}
