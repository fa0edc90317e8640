/*
 * Builds one Sage TransactionPost from this invoice and commits it with Update, returning Update's
 * result. Header fields are set first (reference, currency, optional foreign rate, account, dates,
 * type, details), then one line per item with a positive net amount, then an optional carriage
 * line. Each line copies its DATE back from the header, so the header date must be written before
 * lines are added. Whether amounts go into foreign or home fields depends on ForeignRate being
 * positive. Any exception, including the validation errors thrown here, is rewrapped as a
 * SageException, with the SDO engine's last error code and text added when available.
 */
using System;

namespace Garrora.Accounting.Providers.Sage50
{
	public partial class SageInvoice : Garrora.Accounting.Interfaces.IInvoice, Garrora.Accounting.Interfaces.IStringNumbered
	{
		#region Private Methods

		private bool PostTransaction()
		{
			bool retVal = false;
			// A null, zero or negative ForeignRate all mean a home-currency posting.
			bool isForeign = false;
			if (ForeignRate.HasValue && ForeignRate.Value > 0)
				isForeign = true;
			dynamic item = null;

			try {
				dynamic transactionPost = WorkSpace.CreateObject("TransactionPost");
				WorkSpace.CreateObject("ControlData");
				WorkSpace.CreateObject("NominalData");

				// Null or "0" leaves INV_REF unset. The 30-character limit applies to the number
				// alone, and Prefix is added in front afterwards, so prefix "S" with a
				// 35-character number gives 31 characters.
				if (this.InvoiceNumber != null && this.InvoiceNumber != "0") {
					SDOHelper.Write(transactionPost.Header, "INV_REF", this.Prefix + Utils.LimitChars(this.InvoiceNumber.ToString(), 30));
				}

				int currCode = 0;
				// The currency code must parse as an integer. A null or non-numeric code throws
				// before any line is added, and the catch below wraps that exception as the inner
				// error.
				if (Int32.TryParse(this.ForeignCurrencyCode, out currCode)) {
					SDOHelper.Write(transactionPost.Header, "CURRENCY", currCode);
				}
				else {
					throw new SageException("The Currency Code \"" + this.ForeignCurrencyCode + "\" was not recognised.");
				}

				if (isForeign) {
					SDOHelper.Write(transactionPost.Header, "FOREIGN_RATE", this.ForeignRate);
				}
				SDOHelper.Write(transactionPost.Header, "ACCOUNT_REF", Utils.LimitChars(this.AccountRef, 8));
				SDOHelper.Write(transactionPost.Header, "DATE", this.InvoiceDate);
				SDOHelper.Write(transactionPost.Header, "POSTED_DATE", this.InvoiceDate);
				SDOHelper.Write(transactionPost.Header, "TYPE",
				                SageAccountsProvider.ConvertToSageTransactionType(WorkSpace, this.PaymentType));
				SDOHelper.Write(transactionPost.Header, "DETAILS", Utils.LimitChars(this.GlobalDetails, 60));
				// Only items with NetAmount above zero become lines. Zero or negative items are
				// skipped entirely, whatever their foreign amounts.
				foreach (InvoiceItem itm in this.Items.FindAll((InvoiceItem o) => (o.NetAmount > 0))) {
					item = SDOHelper.Add(transactionPost.Items);
					SDOHelper.Write(item, "TYPE",
					                SageAccountsProvider.ConvertToSageTransactionType(WorkSpace, this.PaymentType));
					SDOHelper.Write(item, "INTERNAL_REF",
					                Utils.LimitChars(itm.ExtOrderRef, 30));
					SDOHelper.Write(item, "NOMINAL_CODE",
					                Utils.LimitChars(itm.NominalCode, 8));
					SDOHelper.Write(item, "TAX_CODE", itm.TaxCode);
					// Sales lines need only a project ID. Purchase lines need both an ID and a
					// cost code, and the cost code is attached only if it loads; otherwise the
					// line still carries the project ID.
					if (this.PaymentType == Garrora.Accounting.TransactionType.SalesInvoice
					    || this.PaymentType == Garrora.Accounting.TransactionType.SalesCredit) {
						if (itm.SageProjectId.HasValue) {
							SDOHelper.Write(item, "PROJECT_ID", itm.SageProjectId.Value);
						}
					}
					else if (this.PaymentType == Garrora.Accounting.TransactionType.PurchaseInvoice
					         || this.PaymentType == Garrora.Accounting.TransactionType.PurchaseCredit) {
						if (itm.SageProjectId.HasValue && !String.IsNullOrEmpty(itm.SageProjectCostCode)) {
							SDOHelper.Write(item, "PROJECT_ID", itm.SageProjectId.Value);
							object costCode = itm.SageProjectCostCode;
							dynamic projCostCode = WorkSpace.CreateObject("ProjectCostCode");
							if (projCostCode.Load(ref costCode)) {
								item.CostCode = projCostCode;
							}
						}
					}
					// Foreign postings write only the foreign amount fields. Home postings write
					// net and tax, plus AMOUNT_PAID taken from FullNetAmount.
					if (isForeign) {
						SDOHelper.Write(item, "FOREIGN_NET_AMOUNT",
						                itm.ForeignNetAmount);
						SDOHelper.Write(item, "FOREIGN_TAX_AMOUNT",
						                itm.ForeignTaxAmount);
						SDOHelper.Write(item, "FOREIGN_AMOUNT_PAID",
						                itm.ForeignAmountPaid);
					}
					else {
						SDOHelper.Write(item, "AMOUNT_PAID",
						                itm.FullNetAmount);
						SDOHelper.Write(item, "NET_AMOUNT",
						                itm.NetAmount);
						SDOHelper.Write(item, "TAX_AMOUNT",
						                itm.TaxAmount);
					}
					SDOHelper.Write(item, "DATE", (DateTime)SDOHelper.Read(transactionPost.Header, "DATE"));
					SDOHelper.Write(item, "DETAILS",
					                Utils.LimitChars(itm.Description, 60));
					short deptNum = 0;
					// A department that is not a 16-bit integer, such as an empty string or
					// "40000", throws and ends the post before Update is called.
					if (Int16.TryParse(itm.Department, out deptNum)) {
						SDOHelper.Write(item, "DEPT_NUMBER", deptNum);
					}
					else {
						throw new SageException("The Dept Number \"" + itm.Department + "\" was not recognised.");
					}
				}
				// The test uses the home-currency CarriageNet even when the line receives foreign
				// amounts.
				if (this.CarriageNet > 0.0) {
					item = SDOHelper.Add(transactionPost.Items);
					SDOHelper.Write(item, "TYPE",
					                SageAccountsProvider.ConvertToSageTransactionType(WorkSpace, this.PaymentType));
					SDOHelper.Write(item, "NOMINAL_CODE",
					                Utils.LimitChars(this.CarriageNominalCode, 8));
					SDOHelper.Write(item, "TAX_CODE", this.CarriageTaxCode);
					if (isForeign) {
						SDOHelper.Write(item, "FOREIGN_NET_AMOUNT",
						                this.CarriageForeignNetAmount);
						SDOHelper.Write(item, "FOREIGN_TAX_AMOUNT",
						                this.CarriageForeignTaxAmount);
					}
					else {
						SDOHelper.Write(item, "NET_AMOUNT", this.CarriageNet);
						SDOHelper.Write(item, "TAX_AMOUNT", this.CarriageTax);
					}
					SDOHelper.Write(item, "DATE", (DateTime)SDOHelper.Read(transactionPost.Header, "DATE"));
					SDOHelper.Write(item, "DETAILS", "CARRIAGE");
				}
				// Update runs only after every line has been built, so any earlier throw skips it.
				retVal = transactionPost.Update();
			}
			catch (Exception err) {
				if (SDOEngine.LastError != null) {
					throw new SageException("Failed to post transaction\n\n" + SDOEngine.LastError.Code.ToString() + " - " + SDOEngine.LastError.Text, err);
				}
				else {
					throw new SageException("Failed to post transaction", err);
				}
			}
			return retVal;
		}
		#endregion
	}
}
